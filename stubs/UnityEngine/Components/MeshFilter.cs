// Stand-in for the Unity engine: MeshFilter (its own mesh instance).
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		private Mesh _mesh;

		// A filter without a mesh gets a new empty one, as in Unity.
		public Mesh mesh
		{
			get
			{
				if (_mesh == null) _mesh = new Mesh();
				return _mesh;
			}
			set { _mesh = value; }
		}

		// A clone does not share its mesh with the original.
		internal override void EngineCloned(Component original)
		{
			if (_mesh != null) _mesh = _mesh.Copy();
		}
	}
}
