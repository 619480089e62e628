// Stand-in for the Unity engine: BoxCollider (centre and size).
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override void LocalBox(ref Vector3 c, ref Vector3 s)
		{
			c = center;
			s = size;
		}
	}
}
