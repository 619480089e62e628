// Stand-in for the Unity engine: LineRenderer (its points and widths; draws nothing).
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;

		private Vector3[] positions = new Vector3[2];
		private float startWidth = 1f, endWidth = 1f;

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}
}
