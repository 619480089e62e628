// Stand-in for the Unity engine: CharacterController (Move moves the transform; nothing is in the way, and a move that does not go up lands) and CollisionFlags.
namespace UnityEngine
{
	public enum CollisionFlags { None = 0, Sides = 1, Below = 4, CollidedSides = 1, CollidedBelow = 4 }

	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		public float height = 2f;
		public float radius = 0.5f;
		public float stepOffset = 0.3f;
		public bool detectCollisions = true;

		private CollisionFlags flags;

		public CollisionFlags collisionFlags { get { return flags; } }

		public bool isGrounded { get { return (flags & CollisionFlags.Below) != 0; } }

		public CollisionFlags Move(Vector3 motion)
		{
			if (!enabled) return CollisionFlags.None;
			transform.position = transform.position + motion;
			flags = motion.y <= 0f ? CollisionFlags.Below : CollisionFlags.None;
			return flags;
		}

		internal override void LocalBox(ref Vector3 c, ref Vector3 s)
		{
			c = center;
			s = new Vector3(radius * 2f, height > radius * 2f ? height : radius * 2f, radius * 2f);
		}
	}
}
