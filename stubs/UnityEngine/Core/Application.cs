// Stand-in for the Unity engine: Application (player facts and level loading, done at the end of the frame).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Application
	{
		// Level indexes: the boot scene is 0, each new level name gets the next index.
		internal static readonly List<string> levels = new List<string> { "" };
		internal static string pendingLevel;
		internal static AsyncOperation pendingOperation;

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static string dataPath { get { return EngineHost.DataPath; } }
		public static string srcValue { get { return ""; } }
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }

		public static void Quit() { EngineHost.QuitRequested = true; }

		public static void LoadLevel(string name) { pendingLevel = name; }
		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			LoadLevel(levelName);
			return pendingOperation = new AsyncOperation();
		}

		// End of frame: the old scene goes (save DontDestroyOnLoad objects), the host builds the new one, then OnLevelWasLoaded.
		internal static void LoadPending()
		{
			string name = pendingLevel;
			AsyncOperation operation = pendingOperation;
			if (name == null) return;
			pendingLevel = null;
			pendingOperation = null;
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.m_destroyed && go.transform.parent == null && !go.m_keepOnLoad) go.EngineDestroy(true);
			if (!levels.Contains(name)) levels.Add(name);
			loadedLevelName = name;
			loadedLevel = levels.IndexOf(name);
			EngineHost.RaiseLevelLoading(name);
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.active) foreach (MonoBehaviour b in go.Behaviours()) if (b.m_awoken && !b.m_destroyed) b.Message("OnLevelWasLoaded", true, loadedLevel);
			if (operation != null) operation.m_done = true;
		}
	}
}
