// Stand-in for the Unity engine: LineRenderer (takes its points and widths; draws nothing).
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;

		public void SetVertexCount(int count) { }

		public void SetPosition(int index, Vector3 position) { }

		public void SetWidth(float start, float end) { }
	}
}
