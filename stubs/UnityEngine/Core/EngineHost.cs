// Stand-in for the Unity engine: the host's side of the player loop (frames, time, level loading, log lines, reset).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static float FrameTime = 1f / 30f;
		// What Application.dataPath answers (the current directory unless the host says otherwise).
		public static string DataPath = Directory.GetCurrentDirectory();
		// Set by Application.Quit: the host ends the player.
		public static bool QuitRequested { get; internal set; }

		// Raised by Application.LoadLevel once the old scene is gone: the host builds the new scene here.
		public static event Action<string> LevelLoading;
		// Every Debug.Log/LogWarning/LogError line and every exception thrown by a script.
		public static event Action<LogType, string> Log;

		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

		internal static void RaiseLevelLoading(string level) { if (LevelLoading != null) LevelLoading(level); }
		internal static void WriteLog(LogType type, object message)
		{
			if (Log != null) Log(type, message == null ? "Null" : message.ToString());
		}

		// A new prefab asset, as Unity loads one from the project: its components wake only in the copies Instantiate makes.
		public static GameObject Prefab(string name)
		{
			GameObject prefab = new GameObject(name);
			prefab.MakePrefab();
			return prefab;
		}

		public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
		public static void Wait(float seconds) { Frames((int)Math.Ceiling(seconds / FrameTime - 0.0001f)); }

		public static void Frame()
		{
			Time.frameCount++;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += FrameTime;

			foreach (MonoBehaviour b in Running())
				if (!b.m_started) { b.m_started = true; b.Message("Start"); }
			foreach (MonoBehaviour b in Running()) if (b.m_started) b.Message("Update");
			Coroutine.ResumeAll();
			foreach (MonoBehaviour b in Running()) if (b.m_started) b.Message("LateUpdate");
			foreach (MonoBehaviour b in Running()) if (b.m_started) b.Message("FixedUpdate");
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.active) foreach (Component c in go.components.ToArray()) if (!c.m_destroyed) c.EngineFrame(Time.deltaTime);

			GUI.EngineBeginFrame();
			foreach (MonoBehaviour b in Running()) if (b.m_started) b.Message("OnGUI");
			GUI.EngineEndFrame();

			foreach (KeyValuePair<Object, float> d in pendingDestroys.ToArray())
				if (d.Value <= Time.time) { pendingDestroys.Remove(d); if (d.Key) d.Key.EngineDestroy(true); }
			Application.LoadPending();
			Input.EngineEndFrame();
		}

		// Enabled, woken behaviours of active objects, taken afresh for each pass; ones destroyed meanwhile are skipped.
		static IEnumerable<MonoBehaviour> Running()
		{
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.active)
					foreach (MonoBehaviour b in go.Behaviours())
						if (b.m_enabled && b.m_awoken && !b.m_destroyed && go.active) yield return b;
		}

		// Back to an empty world: every object gone at once (no messages), time at 0, no pending loads, input and GUI cleared, PlayerPrefs read afresh from their file.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray()) go.EngineDestroy(false);
			GameObject.all.Clear();
			pendingDestroys.Clear();
			Coroutine.running.Clear();
			Time.frameCount = 0;
			Time.time = 0f;
			Time.deltaTime = 0f;
			Time.realtimeSinceStartup = 0f;
			Time.timeScale = 1f;
			QuitRequested = false;
			Application.pendingLevel = null;
			Application.pendingOperation = null;
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
			Application.levels.RemoveRange(1, Application.levels.Count - 1);
			GUI.EngineReset();
			Input.EngineReset();
			PlayerPrefs.EngineReset();
		}
	}
}
