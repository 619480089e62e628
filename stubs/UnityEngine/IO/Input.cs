// Stand-in for the Unity engine: Input, fed by the host (held keys with one-frame down/up edges, mouse, typed text, the two movement axes).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly bool[] mouseDown = new bool[3], mouseUp = new bool[3];	// the host only clicks: a button is held for its click frame
		static bool resetThisFrame;
		internal static Vector2 guiMouse;	// GUI coordinates, y down

		public static string inputString { get; internal set; } = string.Empty;
		public static Vector3 mousePosition { get { return new Vector3(guiMouse.x, Screen.height - guiMouse.y, 0f); } }

		public static bool GetKey(KeyCode key) { return !resetThisFrame && held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return !resetThisFrame && down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !resetThisFrame && up.Contains(key); }
		public static bool GetMouseButton(int button) { return !resetThisFrame && mouseDown[button]; }
		public static bool GetMouseButtonDown(int button) { return !resetThisFrame && mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return !resetThisFrame && mouseUp[button]; }

		public static bool anyKey
		{
			get { return !resetThisFrame && (held.Count > 0 || down.Count > 0 || System.Array.IndexOf(mouseDown, true) >= 0); }
		}

		/// <summary>
		/// Any name but "Fire1" just gives false here, unlike Unity, which throws when the button
		/// is not set up in the input manager.
		/// </summary>
		public static bool GetButtonDown(string buttonName)
		{
			return buttonName == "Fire1" && (GetMouseButtonDown(0) || GetKeyDown(KeyCode.LeftControl));
		}

		/// <summary>
		/// An unknown axis name gives 0 here, unlike Unity, which throws when the axis is not set
		/// up.
		/// </summary>
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
				case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
				default: return 0f;
			}
		}

		public static void ResetInputAxes() { resetThisFrame = true; }

		static float Axis(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2)
		{
			return ((GetKey(plus) || GetKey(plus2)) ? 1f : 0f) - ((GetKey(minus) || GetKey(minus2)) ? 1f : 0f);
		}

		internal static void Press(KeyCode key)
		{
			if (held.Add(key)) down.Add(key);
		}

		internal static void Release(KeyCode key)
		{
			if (held.Remove(key)) up.Add(key);
		}

		// A click: the button goes down and up within the next frame.
		internal static void Click(int button)
		{
			mouseDown[button] = true;
			mouseUp[button] = true;
		}

		internal static void EngineEndFrame()
		{
			down.Clear();
			up.Clear();
			for (int i = 0; i < 3; i++) mouseDown[i] = mouseUp[i] = false;
			inputString = string.Empty;
			resetThisFrame = false;
		}

		internal static void EngineReset()
		{
			EngineEndFrame();
			held.Clear();
			guiMouse = new Vector2(0f, 0f);
		}
	}
}
