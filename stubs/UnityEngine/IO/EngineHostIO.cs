// Stand-in for the Unity engine: the host's input and GUI side of EngineHost (keys, mouse, clicks, typing, what the GUI drew, where PlayerPrefs are kept).
using System.Collections.Generic;

namespace UnityEngine
{
	// One control drawn by OnGUI.
	public class GUIRecord
	{
		public string kind;	// "label", "button", "textfield", "passwordfield", "texture", "group", "scrollbar"
		public string text;
		public string style;
		public Rect rect;	// absolute GUI coordinates
	}

	public static partial class EngineHost
	{
		// What the last complete frame's OnGUI pass drew.
		public static List<GUIRecord> Drawn { get { return GUI.drawn; } }

		public static string PlayerPrefsFile { get; set; } = "PlayerPrefs.txt";

		public static void PressKey(KeyCode key) { Input.Press(key); }
		public static void ReleaseKey(KeyCode key) { Input.Release(key); }
		public static void SetMouse(float x, float y) { Input.guiMouse = new Vector2(x, y); }
		public static void TypeText(string text) { Input.inputString += text; }

		// A left click at GUI point (x, y) in the next frame.
		public static void ClickAt(float x, float y)
		{
			SetMouse(x, y);
			Input.Click(0);
			GUI.ArmClick(x, y);
		}

		// Clicks the centre of the button drawn on the last frame whose label, else whose style name, is the text.
		public static bool Click(string labelOrStyle)
		{
			GUIRecord found = GUI.drawn.Find(r => r.kind == "button" && r.text == labelOrStyle);
			if (found == null) found = GUI.drawn.Find(r => r.kind == "button" && r.style == labelOrStyle);
			if (found == null) return false;
			ClickAt(found.rect.x + found.rect.width / 2f, found.rect.y + found.rect.height / 2f);
			return true;
		}
	}
}
