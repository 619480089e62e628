// Stand-in for the Unity engine: GUILayout, its selection grid laid out in fixed cells from the current group's corner.
namespace UnityEngine
{
	public static class GUILayout
	{
		const float CellWidth = 100f, CellHeight = 20f;

		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style)
		{
			for (int i = 0; i < texts.Length; i++)
			{
				if (GUI.Button(new Rect((i % xCount) * CellWidth, (i / xCount) * CellHeight, CellWidth, CellHeight), texts[i], style)) selected = i;
			}
			return selected;
		}
	}
}
