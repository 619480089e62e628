using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using ZALVITIA.net.stateservice;

namespace GameTests
{
	// Boots the game as the player program does: the KickStart object with the shipped XML data, frames until it has started.
	public static class TestGame
	{
		public static readonly List<string> Log = new List<string>();
		/// <summary>
		/// Subscribed once for the whole test run. Each boot clears Log, so a timeout message shows
		/// only the current boot.
		/// </summary>
		static TestGame() { EngineHost.Log += (type, text) => Log.Add(type + ": " + text); }

		// a returning player's saved game, an overlay of the player data as the game saves it: the tutorials done
		const string ReturningPlayer = "<HERO_FACTORY_BREAKOUT><overlay overlayType=\"override\" path=\"\"/><unnamedTreeItem><facades><dataFacade><persistantDataFacade><playerDataFacade>"
			+ "<isPlayerDoingTutorial value=\"false\"/><hasCompletedTutorials value=\"true\"/></playerDataFacade></persistantDataFacade></dataFacade></facades></unnamedTreeItem></HERO_FACTORY_BREAKOUT>";

		// statePort: where the state service is looked for (a port with nothing on it when none is given);
		// a returning player's save is loaded after the data, a new player boots from the data alone
		public static KickStart Boot(int statePort = 0, bool newPlayer = false)
		{
			EngineHost.Reset();
			Log.Clear();
			EngineHost.PlayerPrefsFile = Path.Combine(Path.GetTempPath(), "game-tests.prefs");
			File.Delete(EngineHost.PlayerPrefsFile);
			// Every static reference field of FacadeManager is nulled so nothing from an earlier
			// boot survives. The wait at the end checks screenFacade != null, and a leftover
			// facade would end it at once. Value-type fields keep their values.
			foreach (FieldInfo field in typeof(FacadeManager).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!field.FieldType.IsValueType) field.SetValue(null, null);
			AStateServiceRequest.IsSignedIn = false;
			AStateServiceRequest.Username = "";

			KickStart kickStart = PlayerBoot.CreateKickStart();
			string port = (statePort == 0 ? FreePort() : statePort).ToString();
			for (int i = 0; i < kickStart.xmls.Length; i++)
				kickStart.xmls[i] = new TextAsset(kickStart.xmls[i].name, kickStart.xmls[i].text.Replace("127.0.0.1:8642", "127.0.0.1:" + port));
			if (!newPlayer) kickStart.xmls = kickStart.xmls.Append(new TextAsset("save", ReturningPlayer)).ToArray();
			FramesUntil(() => FacadeManager.screenFacade != null && FacadeManager.gameSceneFacade.currentSceneId == "HeroFactory" && Application.loadedLevelName == "HeroFactory");
			return kickStart;
		}

		// runs frames, letting real time pass for what the game fetches, until the condition holds (at most 10 s)
		public static void FramesUntil(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition())
			{
				if (DateTime.Now > end) throw new TimeoutException("the game did not get there: " + string.Join("\n", Log));
				EngineHost.Frame();
				Thread.Sleep(2);
			}
		}

		// runs the body while the state service stands by on a free port for the user name ("": signed out), then stops it
		public static void WithStateService(string userName, Action<StateServiceServer, int> body)
		{
			int port = FreePort();
			StateServiceServer service = new StateServiceServer(port, userName);
			service.Start();
			try { body(service, port); }
			finally { service.Stop(); }
		}

		// adds an event to the booted game's data as a scene's data would hold it: path "Group.name", its XML attributes
		public static void AddEvent(string path, string attributes)
		{
			// The path needs at least one dot, or ids[1] throws. Anything after a second dot is
			// dropped.
			string[] ids = path.Split('.');
			((XMLData)FacadeManager.dataFacade.getItem("dataServicesFacade.XMLData")).addXMLFromString(
				"<events><" + ids[0] + "><" + ids[1] + " " + attributes + "/></" + ids[0] + "></events>");
		}

		public static int FreePort()
		{
			// Port 0 asks the system for an unused port. The listener is stopped before returning,
			// so the caller can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static T Screen<T>(EScreenType type) where T : ScreenSuperclass
		{
			ScreenManager manager = (ScreenManager)FacadeManager.Instance.getItem("facades.screenFacade.screenManager");
			return (T)manager[type];
		}
	}
}
