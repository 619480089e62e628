// Stand-in for the Unity engine: GUIUtility; nothing is rendered, so rotating the GUI matrix changes no recorded rect.
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}
}
