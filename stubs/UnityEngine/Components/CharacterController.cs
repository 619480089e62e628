// Stand-in for the Unity engine: CharacterController (Move moves the transform; no scene is written, so the one floor is the plane y = 0: a move that would end below it stops on it and reports Below, one that ends above it reports none; nothing else is in the way) and CollisionFlags.
namespace UnityEngine
{
	/// <summary>
	/// Unity also has Above (2); this stub lacks it.
	/// </summary>
	public enum CollisionFlags { None = 0, Sides = 1, Below = 4, CollidedSides = 1, CollidedBelow = 4 }

	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		public float height = 2f;
		public float radius = 0.5f;
		public float stepOffset = 0.3f;
		public bool detectCollisions = true;

		public CollisionFlags Move(Vector3 motion)
		{
			if (!enabled) return CollisionFlags.None;
			Vector3 p = transform.position + motion;
			if (p.y > 0f) { transform.position = p; return CollisionFlags.None; }
			transform.position = new Vector3(p.x, 0f, p.z);
			return CollisionFlags.Below;
		}

		internal override void LocalBox(ref Vector3 c, ref Vector3 s)
		{
			c = center;
			s = new Vector3(radius * 2f, height > radius * 2f ? height : radius * 2f, radius * 2f);
		}
	}
}
