// Stand-in for the Unity engine: Rigidbody (velocity moves its transform each frame, with gravity unless kinematic).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;

		internal override void EngineFrame(float deltaTime)
		{
			if (isKinematic) return;
			if (useGravity) velocity = velocity + Physics.gravity * deltaTime;
			transform.position = transform.position + velocity * deltaTime;
		}
	}
}
