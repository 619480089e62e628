// Stand-in for the Unity engine: PlayerPrefs, string values kept in the file EngineHost.PlayerPrefsFile (written on every change).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string loadedFrom;

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { string v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Prefs[key] = value ?? string.Empty; Save(); }

		// One line a key: key and value separated by a tab, with \ \t \n \r escaped.
		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> p in Prefs)
				sb.Append(Escape(p.Key)).Append('\t').Append(Escape(p.Value)).Append('\n');
			File.WriteAllText(loadedFrom, sb.ToString());
		}

		// the host's reset: the next read starts from the file
		internal static void EngineReset() { prefs = null; }

		static Dictionary<string, string> Prefs
		{
			get
			{
				string path = Path.GetFullPath(EngineHost.PlayerPrefsFile);
				if (prefs != null && loadedFrom == path) return prefs;
				prefs = new Dictionary<string, string>();
				loadedFrom = path;
				if (!File.Exists(path)) return prefs;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] f = line.Split('\t');
					if (f.Length == 2) prefs[Unescape(f[0])] = Unescape(f[1]);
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
