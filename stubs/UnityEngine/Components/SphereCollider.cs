// Stand-in for the Unity engine: SphereCollider (centre and radius).
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override void LocalBox(ref Vector3 c, ref Vector3 s)
		{
			c = center;
			s = Vector3.one * (radius * 2f);
		}
	}
}
