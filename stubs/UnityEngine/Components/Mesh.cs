// Stand-in for the Unity engine: Mesh (vertex, uv and colour arrays; the getters return copies, as Unity's do).
namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector2[] _uv = new Vector2[0];
		private Color[] _colors = new Color[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uv.Clone(); }
			set { _uv = (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])_colors.Clone(); }
			set { _colors = (Color[])value.Clone(); }
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name;
			m._vertices = _vertices;
			m._uv = _uv;
			m._colors = _colors;
			return m;
		}
	}
}
