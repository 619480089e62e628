// Stand-in for the Unity engine: Physics (gravity; there is no collision world: a ray with a RaycastHit hits the nearest enabled collider whose bounds it crosses, the other queries find nothing).
namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// As in Unity, a collider the ray starts inside is not hit.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				Bounds b = c.bounds;
				float near = float.MinValue, far = float.MaxValue;
				if (c.enabled && Slab(ray.origin.x, ray.direction.x, b.min.x, b.max.x, ref near, ref far) && Slab(ray.origin.y, ray.direction.y, b.min.y, b.max.y, ref near, ref far)
					&& Slab(ray.origin.z, ray.direction.z, b.min.z, b.max.z, ref near, ref far) && near >= 0f && (hitInfo.collider == null || near < hitInfo.distance))
				{
					hitInfo.collider = c;
					hitInfo.distance = near;
					hitInfo.point = ray.GetPoint(near);
				}
			}
			return hitInfo.collider != null;
		}

		// Narrows [near, far], the part of the ray inside the box, by one axis; false once nothing is left.
		static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
		{
			if (Mathf.Abs(direction) < 0.000001f) return origin >= min && origin <= max;
			float t0 = (min - origin) / direction, t1 = (max - origin) / direction;
			near = Mathf.Max(near, Mathf.Min(t0, t1));
			far = Mathf.Min(far, Mathf.Max(t0, t1));
			return near <= far;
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
