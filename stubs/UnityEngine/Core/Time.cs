// Stand-in for the Unity engine: Time (game time advanced by the host's frames).
namespace UnityEngine
{
	public static class Time
	{
		/// <summary>
		/// Public in Unity; internal in this stub.
		/// </summary>
		internal static int frameCount;
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}
}
