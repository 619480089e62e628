// Stand-in for the Unity engine: Rigidbody (velocity moves its transform each frame, with gravity if it uses it; no scene is written, so the one floor is the plane y = 0: a gravity body that would fall below it stops on it, as a CharacterController move does).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		public bool useGravity = true;

		internal override void EngineFrame(float deltaTime)
		{
			if (useGravity) velocity = velocity + Physics.gravity * deltaTime;
			transform.position = transform.position + velocity * deltaTime;
			if (!useGravity || transform.position.y > 0f) return;
			transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
			velocity = Vector3.zero;
		}
	}
}
