// Stand-in for the Unity engine: GUISkin, the standard styles and the custom styles, found by name (case-insensitive).
using System;

namespace UnityEngine
{
	public class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
		public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in new GUIStyle[] { box, label, button, textField, verticalScrollbar })
			{
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			}
			if (customStyles == null) return null;
			foreach (GUIStyle s in customStyles)
			{
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			}
			return null;
		}

		// An unknown name gives a blank style of that name.
		public GUIStyle GetStyle(string styleName)
		{
			return FindStyle(styleName) ?? new GUIStyle { name = styleName };
		}
	}
}
