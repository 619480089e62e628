// Stand-in for the Unity engine: GUIStyle and GUIStyleState (name, state backgrounds and text colours, font size); a string converts to the skin's style of that name.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public string name { get; set; } = string.Empty;
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = Copy(other.normal);
			hover = Copy(other.hover);
			active = Copy(other.active);
			fontSize = other.fontSize;
		}

		static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }

		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
	}
}
