// Stand-in for the Unity engine: LightmapData (a far and a near lightmap texture).
namespace UnityEngine
{
	public class LightmapData
	{
		public Texture2D lightmapFar;
		public Texture2D lightmapNear;
	}
}
