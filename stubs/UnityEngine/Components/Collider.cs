// Stand-in for the Unity engine: Collider (enabled and trigger flags, world bounds from the transform; collides with nothing).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Bounds bounds
		{
			get
			{
				Vector3 c = Vector3.zero, s = Vector3.one;
				LocalBox(ref c, ref s);
				return new Bounds(transform.position + transform.rotation * Vector3.Scale(c, transform.localScale), Vector3.Scale(s, transform.localScale));
			}
		}

		// The collider's box in its own space: a unit cube unless the shape says otherwise.
		internal virtual void LocalBox(ref Vector3 center, ref Vector3 size)
		{
		}
	}
}
