// Stand-in for the Unity engine: RenderSettings (the scene's fog colour).
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	}
}
