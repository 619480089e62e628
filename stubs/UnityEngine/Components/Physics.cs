// Stand-in for the Unity engine: Physics (gravity; there is no collision world, so queries find nothing).
namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, float distance, int layerMask)
		{
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			return false;
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			return false;
		}
	}
}
