// Stand-in for the Unity engine: Debug and LogType (every line goes to EngineHost.Log).
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { EngineHost.WriteLog(LogType.Log, message); }
		public static void LogWarning(object message) { EngineHost.WriteLog(LogType.Warning, message); }
		public static void LogError(object message) { EngineHost.WriteLog(LogType.Error, message); }
		internal static void Exception(Exception e) { EngineHost.WriteLog(LogType.Exception, e); }
	}
}
