// Stand-in for the Unity engine: PlayerPrefs, string/int/float values kept in the file EngineHost.PlayerPrefsFile (written on every change).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string loadedFrom;

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static void SetString(string key, string value) { Prefs[key] = value ?? string.Empty; Save(); }
		public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Prefs[key] = value; Save(); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }

		// One line a key: type letter, key and value separated by tabs, with \ \t \n \r escaped.
		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> p in Prefs)
			{
				string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				string value = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(loadedFrom, sb.ToString());
		}

		static Dictionary<string, object> Prefs
		{
			get
			{
				string path = Path.GetFullPath(EngineHost.PlayerPrefsFile);
				if (prefs != null && loadedFrom == path) return prefs;
				prefs = new Dictionary<string, object>();
				loadedFrom = path;
				if (!File.Exists(path)) return prefs;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] f = line.Split('\t');
					if (f.Length != 3) continue;
					string value = Unescape(f[2]);
					if (f[0] == "i") prefs[Unescape(f[1])] = int.Parse(value, CultureInfo.InvariantCulture);
					else if (f[0] == "f") prefs[Unescape(f[1])] = float.Parse(value, CultureInfo.InvariantCulture);
					else prefs[Unescape(f[1])] = value;
				}
				return prefs;
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}
}
