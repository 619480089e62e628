// Stand-in for the Unity player: boots the game through KickStart, runs frames at a fixed 1/30 s and takes
// commands, one a line, from standard input; prints every line the game logs.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
	// frames run at the pace of real time, so what the game fetches has the time to arrive
	static void Run(int frames)
	{
		for (int i = 0; i < frames && !EngineHost.QuitRequested; i++)
		{
			Stopwatch clock = Stopwatch.StartNew();
			EngineHost.Frame();
			int left = (int)(EngineHost.FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (left > 0) Thread.Sleep(left);
		}
	}

	static void Main()
	{
		EngineHost.Log += (type, text) => Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
		PlayerBoot.CreateKickStart();
		Run(30);

		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line == "" || line.StartsWith("#")) continue;
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
			Console.WriteLine("> " + line);
			switch (command)
			{
				case "frames": Run(int.Parse(argument)); break;
				case "wait": Run((int)Math.Ceiling(float.Parse(argument, CultureInfo.InvariantCulture) / EngineHost.FrameTime)); break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(argument, true, out key)) { Console.WriteLine("no key '" + argument + "'"); break; }
					EngineHost.PressKey(key);
					Run(1);
					EngineHost.ReleaseKey(key);
					Run(1);
					break;
				case "click":
					if (EngineHost.Click(argument)) Run(2);
					else Console.WriteLine("no button '" + argument + "' on the screen");
					break;
				case "type": EngineHost.TypeText(argument); Run(1); break;
				case "mouse":
					string[] xy = argument.Split(' ');
					EngineHost.SetMouse(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
					Run(1);
					break;
				case "screen":
					foreach (GUIRecord record in EngineHost.Drawn)
						Console.WriteLine(record.kind + " '" + record.text + "' style=" + record.style + " at " + record.rect);
					break;
				case "quit": return;
				default: Console.WriteLine("commands: frames N, wait S, key NAME, click TEXT, type TEXT, mouse X Y, screen, quit"); break;
			}
		}
	}
}
