// Stand-in for the Unity engine: RaycastHit (what a ray query found).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}
}
