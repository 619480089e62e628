// Stand-in for the Unity engine: Renderer (enabled flag, its own material instances, bounds from the transform).
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;

		private Material[] mats;

		// A renderer without a material gets a blank one on first use.
		public Material material
		{
			get
			{
				Blank();
				return mats[0];
			}
			set
			{
				if (mats == null || mats.Length == 0) mats = new Material[1];
				mats[0] = value;
			}
		}

		public Material[] materials
		{
			get
			{
				Blank();
				return (Material[])mats.Clone();
			}
			set { mats = (Material[])value.Clone(); }
		}

		private void Blank()
		{
			if (mats == null || mats.Length == 0) mats = new Material[] { new Material() };
		}

		// A unit cube at the transform, scaled by it.
		public Bounds bounds { get { return new Bounds(transform.position, transform.localScale); } }

		// A clone does not share its materials with the original.
		internal override void EngineCloned(Component original)
		{
			if (mats == null) return;
			for (int i = 0; i < mats.Length; i++)
				if (mats[i] != null) mats[i] = new Material(mats[i]);
		}
	}
}
