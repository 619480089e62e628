// Stand-in for the Unity engine: LightmapSettings (the scene's lightmaps; none until set).
namespace UnityEngine
{
	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
	}
}
