// Stand-in for the Unity engine: Screen, a fixed 800 x 600 window.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}
}
