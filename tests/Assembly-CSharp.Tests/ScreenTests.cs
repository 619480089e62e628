/*
 * Drives the game's screens end to end through the engine host. Each test boots the game,
 * dispatches events by their dotted paths, clicks drawn buttons found by label or style, or
 * presses keys, then asserts on which screens are visible, what was drawn and the data the screens
 * changed. Listen grafts a Listener item into the XML data and points events at it, so a test can
 * see which events a screen sent. WithScenes hooks BuildScene onto level loading, so each level
 * loaded inside it gets the objects the screens look up. The helpers share the host's drawn list
 * and the facade singletons, so every assertion reads the state left by the frames the last helper
 * advanced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZALVITIA.net.stateservice;

namespace GameTests
{
	public class ScreenTests
	{
		// plays the part of whatever an event targets (a scene item, the scene manager): records the events that reach it
		public class Listener : TreeItem
		{
			/// <summary>
			/// every event item that reaches the listener, in arrival order with repeats kept;
			/// tests read Single, Last and Count from it, so a second delivery of one event shows
			/// as a second entry
			/// </summary>
			public readonly List<TreeItem> heard = new List<TreeItem>();
			public override void receiveEvent(TreeItem e) { heard.Add(e); }
			/// <summary>
			/// matched by the event item's id, which the tests give as the last part of the
			/// listened path, e.g. Heard("nextHeroSelect") for HeroFactory.nextHeroSelect
			/// </summary>
			public bool Heard(string id) { return heard.Any(e => e.getId() == id); }
		}

		/// <summary>
		/// takes an event's dotted path under events; tests set its parameters by writing the
		/// event's child items before the call, as ShowHelp and ShowNode do
		/// </summary>
		static void Dispatch(string evt) { FacadeManager.Instance.publicDispatchEvent(evt); }
		/// <summary>
		/// reads the isVisible flag of the screen object TestGame.Screen holds for that type, so it
		/// also works for screens that draw nothing yet
		/// </summary>
		static bool Visible(EScreenType type) { return TestGame.Screen<ScreenSuperclass>(type).isVisible; }
		/// <summary>
		/// exact match on the text of any drawn record, whatever its kind or style
		/// </summary>
		static bool Drawn(string text) { return EngineHost.Drawn.Any(r => r.text == text); }
		// clicks the button (by label, else style; the nth of that name) once it has come to rest
		static void Click(string label, int nth = 0)
		{
			Rect? last = null;
			// Skip(nth) picks the nth matching button in drawing order; when fewer than nth + 1
			// match, the cast to Rect? makes FirstOrDefault give null rather than an empty rect
			Func<Rect?> find = () => EngineHost.Drawn.Where(r => r.kind == "button" && (r.text == label || r.style == label)).Select(r => (Rect?)r.rect).Skip(nth).FirstOrDefault();
			// done only when two frames in a row find the same rect; null never counts as still,
			// and last starts at null, so it takes at least two frames and keeps waiting while a
			// button is absent or sliding in
			TestGame.FramesUntil(() => { Rect? now = find(); bool still = now != null && now.Equals(last); last = now; return still; });
			// clicks the middle of the settled rect, e.g. x 10, y 20, width 100, height 40 lands
			// at (60, 40)
			EngineHost.ClickAt(last.Value.x + last.Value.width / 2f, last.Value.y + last.Value.height / 2f);
			// two frames after the click give the screen time to handle it and send its events
			// before the caller asserts
			EngineHost.Frames(2);
		}
		/// <summary>
		/// a frame after the press and another after the release, so both the key-down and the
		/// key-up each get a frame
		/// </summary>
		static void Key(KeyCode key) { EngineHost.PressKey(key); EngineHost.Frame(); EngineHost.ReleaseKey(key); EngineHost.Frame(); }
		static TreeItem Data(string path) { return FacadeManager.Instance.getItem(path); }
		/// <summary>
		/// the data item that takes extra XML; Listen and the demo test grow the tree through it
		/// </summary>
		static XMLData Xml { get { return (XMLData)Data("facades.dataFacade.dataServicesFacade.XMLData"); } }

		// a level as its scene holds what the screens look up: the main camera with its music source and the camera manager; a mission's the hero too
		static void BuildScene(string level)
		{
			GameObject camera = new GameObject("Main Camera");
			camera.AddComponent<Camera>();
			// the MainCamera tag is what Camera.main finds
			camera.tag = "MainCamera";
			// the pause test finds this source by the path "Main Camera/Primary Music Source", so
			// its name and parent matter
			GameObject music = new GameObject("Primary Music Source");
			music.transform.parent = camera.transform;
			music.AddComponent<AudioSource>();
			new GameObject("CameraManager").tag = "Parsable";
			// every level but HeroFactory is treated as a mission: its camera follows a
			// PlayerSkeleton_03 skeleton placed at the origin
			if (level != "HeroFactory") camera.AddComponent<SpringFollowCamera>().target = HubTests.Skeleton("PlayerSkeleton_03", null, Vector3.zero).transform;
		}

		// boots with that scene (as a returning player unless new) and waits until the boot's transition has gone
		static void Boot(int statePort = 0, bool newPlayer = false)
		{
			// the boot runs inside WithScenes so the first level it loads already holds its scene
			// objects
			WithScenes(() => TestGame.Boot(statePort, newPlayer));
			// the boot's transition screen going away is the sign the game has settled; tests only
			// dispatch after it
			TestGame.FramesUntil(() => !Visible(EScreenType.TRANSITION_SCREEN));
		}

		// runs the body while the host builds each level loaded as its scene would
		static void WithScenes(Action body)
		{
			// removed again in finally, so a failing body never leaves BuildScene hooked into
			// later tests; level loads outside WithScenes get no scene objects
			EngineHost.LevelLoading += BuildScene;
			try { body(); }
			finally { EngineHost.LevelLoading -= BuildScene; }
		}

		// routes the events to a listener, beside or instead of their shipped targets
		static Listener Listen(params string[] eventPaths)
		{
			// the type attribute names Listener by its assembly-qualified name, so the data tree
			// builds a Listener at probe.listener
			Xml.addXMLFromString("<probe><listener type=\"" + typeof(Listener).AssemblyQualifiedName + "\"/></probe>");
			foreach (string path in eventPaths)
			{
				// AddEvent gives the event a definition pointing at the probe
				TestGame.AddEvent(path, "target=\"probe.listener\"");
				// writing the target item as well leaves probe.listener as the event's target
				// after AddEvent, whatever target the event had before
				Data("events." + path + ".target").Value.String = "probe.listener";
			}
			// the instance in the tree is returned, so heard holds exactly what was dispatched to
			// that item
			return (Listener)Data("probe.listener");
		}

		static void ShowHelp(string text)
		{
			// the text goes in the event's zibText parameter, and each call overwrites it;
			// HelpPopUpsQueueAndOkShowsTheNext relies on each dispatch being made before the next
			// call sets new text
			Data("events.Global.helpPopUpWithSpecificText.zibText").Value.String = text;
			Dispatch("Global.helpPopUpWithSpecificText");
		}

		// boots signed in (the state service standing by and keeping the saves), runs the body, stops the service
		static void SignedIn(Action<StateServiceServer> body)
		{
			// the body runs only after Boot has used the service's port, so it starts signed in as
			// Player1 with the service up for its whole run
			TestGame.WithStateService("Player1", (service, port) => { Boot(port); body(service); });
		}

		static PlayerDataFacade Player { get { return FacadeManager.dataFacade.persistantDataFacade.playerDataFacade; } }
		static HeroPointsFacade Points { get { return FacadeManager.dataFacade.heroPointsFacade; } }

		[Fact]
		public void EscapeOpensPauseAndResumeClosesIt()
		{
			Boot();
			Key(KeyCode.Escape);
			TestGame.FramesUntil(() => Visible(EScreenType.PAUSE_SCREEN));
			Click("Resume");
			// Resume puts time back to full at once, before the pause screen has finished hiding
			Assert.Equal(1f, Time.timeScale);
			TestGame.FramesUntil(() => !Visible(EScreenType.PAUSE_SCREEN));
			Assert.True(Visible(EScreenType.HERO_FACTORY));
		}

		/// <summary>
		/// each row: the event that shows the bar, its button's label, the event that button sends,
		/// and the bar's screen type
		/// </summary>
		[Theory]
		[InlineData("showCaroselScreenEntryBar", "Choose hero", "caroselScreenBtn", EScreenType.CAROSEL_SCREEN_ENTRY_BAR)]
		[InlineData("showRnDScreenEntryBar", "Research and development", "rndScreenBtn", EScreenType.RESEARCH_AND_DEVELOPMENT_ENTRY_BAR)]
		[InlineData("showStatisticsScreenEntryBar", "Statistics", "statisticsScreenBtn", EScreenType.STATISTICS_SCREEN_ENTRY_BAR)]
		[InlineData("showLevelSelectEntryBar", "Select mission", "levelSelectBtn", EScreenType.LEVEL_SELECT_ENTRY_BAR)]
		public void EntryBarSendsItsButtonAndSlidesOut(string show, string label, string sent, EScreenType type)
		{
			Boot();
			// listening is set up before the bar is shown, so the send is not missed
			Listener console = Listen("HeroFactory." + sent);
			Dispatch("HeroFactory." + show);
			Assert.True(Visible(type));
			Click(label);
			// the sent event is checked only after the bar has slid out
			TestGame.FramesUntil(() => !Visible(type));
			Assert.True(console.Heard(sent));
		}

		[Fact]
		public void EnterCodeEntryBarSignedOutAsksToSignIn()
		{
			// booted without a state service, so the player is signed out
			Boot();
			Dispatch("HeroFactory.showEnterCodeEntryBar");
			TestGame.FramesUntil(() => Drawn("Enter code"));
			// Return takes the bar's action; signed out, it asks for sign-in instead of opening
			// the code screen
			Key(KeyCode.Return);
			TestGame.FramesUntil(() => Drawn("Sign in to enter a code."));
			Assert.False(Visible(EScreenType.ENTER_CODE_SCREEN));
		}

		[Fact]
		public void RefusedCodeShowsTheErrorScreenAndKeepsTheCode()
		{
			// signed in, the code goes to the state service, which refuses it: no points are added
			// and the code stays in PlayerPrefs under LAST_CODE
			SignedIn(service =>
			{
				Dispatch("HeroFactory.showCodeEntryScreen");
				TestGame.FramesUntil(() => Drawn("Submit"));
				EngineHost.TypeText("ABCD-1234");
				// a frame after typing so the field takes the text before Submit is clicked
				EngineHost.Frame();
				Click("Submit");
				TestGame.FramesUntil(() => Visible(EScreenType.HERO_POINT_ERROR_SCREEN));
				Assert.Equal(0, Points.currentHeroPoints);
				Assert.Equal("ABCD-1234", PlayerPrefs.GetString(EnterCodeScreen.LAST_CODE));
			});
		}

		[Fact]
		public void CodeSuccessHandlerShowsTheConfirmationWithThePoints()
		{
			Boot();
			Dispatch("HeroFactory.showCodeEntryScreen");
			EnterCodeScreen screen = TestGame.Screen<EnterCodeScreen>(EScreenType.ENTER_CODE_SCREEN);
			TestGame.FramesUntil(() => Drawn("Submit"));
			// the success handler is called directly, without a service, once the screen is drawn
			screen.onCodeValidateSucess();
			TestGame.FramesUntil(() => Visible(EScreenType.HERO_POINT_CONFIRMATION_SCREEN));
			Assert.False(Visible(EScreenType.ENTER_CODE_SCREEN));
		}

		[Fact]
		public void TutorialCodeGivesItsPointsOnce()
		{
			Boot(newPlayer: true);
			// two rounds with the same code: the first ends on the confirmation, the second on the
			// error screen
			for (int i = 0; i < 2; i++)
			{
				Dispatch("HeroFactory.showCodeEntryScreen");
				EngineHost.Wait(5f);
				Key(KeyCode.Return);
				TestGame.FramesUntil(() => Visible(i == 0 ? EScreenType.HERO_POINT_CONFIRMATION_SCREEN : EScreenType.HERO_POINT_ERROR_SCREEN));
				Click("OK");
				Help("Spend your hero points in research and development.");	// what the tutorial does with them
			}
			// 50 after both rounds shows the second entry added nothing
			Assert.Equal(50, Points.currentHeroPoints);
		}

		// the splash holds the game still for 2 s of real time; then it goes, shows the HUD and sends the resume
		[Theory]
		[InlineData("Black Phantom", EScreenType.BOSS_SCREEN_BLACK_PHANTOM)]
		[InlineData("Jawblade", EScreenType.BOSS_SCREEN_JAWBLADE)]
		[InlineData("Toxic Reaper", EScreenType.BOSS_SCREEN_TOXIC_REAPER)]
		[InlineData("Thornraxx", EScreenType.BOSS_SCREEN_THORNRAXX)]
		[InlineData("Splitface", EScreenType.BOSS_SCREEN_SPLITFACE)]
		public void BossSplashPausesTheGameForItsTime(string boss, EScreenType type)
		{
			Boot();
			Listener listener = Listen("CommonGame.resumeAfterBossScreen");
			Data("events.CommonGame.showBossScreen.boss").Value.String = boss;
			Dispatch("CommonGame.showBossScreen");
			Assert.True(Visible(type));
			// waits for the pause to begin, then times it in real time until the time scale is
			// back at 1; 1.9 to 4 s leaves room for frame timing around the splash's 2 s
			TestGame.FramesUntil(() => Time.timeScale == 0f);
			System.Diagnostics.Stopwatch paused = System.Diagnostics.Stopwatch.StartNew();
			TestGame.FramesUntil(() => Time.timeScale == 1f);
			Assert.InRange(paused.Elapsed.TotalSeconds, 1.9, 4);
			TestGame.FramesUntil(() => !Visible(type));
			Assert.True(Visible(EScreenType.HUD_SCREEN));
			Assert.True(listener.Heard("resumeAfterBossScreen"));
			// after the splash the HUD is live enough to open the pause screen
			Click("Pause");	// the HUD's pause button
			Assert.True(Visible(EScreenType.PAUSE_SCREEN));
		}

		[Fact]
		public void TopBarCounterEasesToTheNewHeroPoints()
		{
			Boot();
			Points.addHeroPoints(120);
			TestGame.FramesUntil(() => EngineHost.Drawn.Any(r => r.style == "dynamicFontTwo"));
			// right after the points change, the counter is below 120; int.Parse throws if the
			// drawn text is not a number
			Assert.Contains(EngineHost.Drawn, r => r.style == "dynamicFontTwo" && int.Parse(r.text) < 120);
			// after 1.2 s the counter has reached 120 and is drawn in its resting style
			EngineHost.Wait(1.2f);
			Assert.Contains(EngineHost.Drawn, r => r.style == "rightAlignWhiteLbl" && r.text == "120");
		}

		[Fact]
		public void HeroSelectArrowsSendNextAndPrevious()
		{
			Boot();
			// both arrows' events are listened, so hearing only next after > shows the arrows send
			// different events
			Listener carousel = Listen("HeroFactory.nextHeroSelect", "HeroFactory.prevHeroSelect");
			Dispatch("HeroFactory.showHeroSelect");
			Click(">");
			Assert.True(carousel.Heard("nextHeroSelect"));
			Assert.False(carousel.Heard("prevHeroSelect"));
			Click("<");
			Assert.True(carousel.Heard("prevHeroSelect"));
		}

		// a new player's research: its prompt and explanations, a research of the gun that spends hero points and completes,
		// then back to the tutorial level, before its wall
		[Fact]
		public void ResearchTutorialUpgradesTheGunAndGoesBackToTheWall()
		{
			Boot(newPlayer: true);
			// cast to its facade type so the test can read slot state and finish research
			ResearchAndDevelopmentFacade rnd = (ResearchAndDevelopmentFacade)Data("facades.dataFacade.researchAndDevelopmentFacade");
			Points.addHeroPoints(100);
			Dispatch("HeroFactory.showRnD");
			Help("Click on your gun to upgrade it.");
			// the pop-up's item is chosen by the event's heroItemId parameter
			Data("events.RD.showPopUp.heroItemId").Value.String = "gun01";
			Dispatch("RD.showPopUp");
			Help("Research upgrades an item for hero points.");
			// while the tutorial points at Research, the button is drawn as a label in the
			// rndConfirmBtn style
			Assert.Contains(EngineHost.Drawn, r => r.kind == "label" && r.style == "rndConfirmBtn");	// Research emphasised
			Click("Research");
			Assert.True(rnd.slotIsResearching(0));
			Assert.True(Points.currentHeroPoints < 100);
			Help("Research takes time. Buy now finishes it at once.");
			// the research is completed directly rather than waited out
			rnd.completeCurrentResearch(0);
			TestGame.FramesUntil(() => Drawn("Your gun is upgraded. Back to the wall!"));
			Assert.True(Player.getItem("hasUpgradedTutorialGun").Value.Bool);
			// adds the tutorial controls only when Level1_1 loads; other levels are left alone
			Action<string> wall = level =>	// the tutorial level holds its controls
			{
				if (level != "Level1_1") return;
				GameObject controls = new GameObject("TutorialControls_Main") { tag = "Parsable" };
				new GameObject("Path Pickups").transform.parent = controls.transform;
				controls.AddComponent<GameItem_TutorialControls>();
			};
			// hooked before WithScenes hooks BuildScene, so both run on the Level1_1 load; removed
			// in finally even if the load fails
			EngineHost.LevelLoading += wall;
			try
			{
				WithScenes(() => { Click("OK"); TestGame.FramesUntil(() => Application.loadedLevelName == "Level1_1"); });
				// two frames after the load before the checkpoint is read
				EngineHost.Frames(2);
			}
			finally { EngineHost.LevelLoading -= wall; }
			Assert.Equal("Before Wall", FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint);
		}

		[Fact]
		public void ResearchNotificationShowsTheItem()
		{
			Boot();
			// gun01 levelled up once from its first level, which the pop-up must show as Level 2
			FacadeManager.dataFacade.heroItemFacade["gun01"].state.levelUp(0);	// the first hero's gun, researched once
			Data("events.RD.notifyResearchComplete.heroItemId").Value.String = "gun01";
			Dispatch("RD.notifyResearchComplete");
			Assert.True(Visible(EScreenType.NOTIFICATION_POP_UP));
			// gun01 has no localised name, so the name drawn comes from its id
			TestGame.FramesUntil(() => Drawn("Gun01"));	// its name, from its id where the localisation has none
			Assert.Contains(EngineHost.Drawn, r => r.style == "whiteLbl" && r.text == "Level 2");
		}

		[Fact]
		public void StatisticsArrowsStepThroughTheMissions()
		{
			Boot();
			Dispatch("HeroFactory.showStatisticsScreen");
			TestGame.FramesUntil(() => Drawn("Codes entered"));	// statistics by their names
			Click("Achievements");
			Rect row = EngineHost.Drawn.First(r => r.text == "Secret hunter").rect;
			// moving the mouse to the row's top-left corner hovers the achievement without
			// clicking it
			EngineHost.SetMouse(row.x, row.y);
			TestGame.FramesUntil(() => Drawn("Find 15 secrets"));	// hovering an achievement describes it
			// from the mission shown first, > steps to Hero Factory Storage and two < steps reach
			// Jungle
			Click(">");
			Assert.True(Drawn("Hero Factory Storage"));
			Click("<");
			Click("<");
			Assert.True(Drawn("Jungle"));
		}

		[Fact]
		public void HelpPopUpsQueueAndOkShowsTheNext()
		{
			Boot();
			ShowHelp("First message");
			ShowHelp("Second message");
			// both messages were dispatched before any frame ran; only the first shows, the second
			// waits its turn
			TestGame.FramesUntil(() => FacadeManager.screenFacade.isHelpDialogShowing());
			Assert.True(Drawn("First message"));
			Assert.False(Drawn("Second message"));
			// the clone of the zib camera from the data is found by name; while a help shows it
			// renders into a texture
			Camera zibCam = GameObject.Find("ZibCam(Clone)").camera;	// the data's zib camera renders Zib for the message
			Assert.True(zibCam.enabled);
			Assert.NotNull(zibCam.targetTexture);
			Click("OK");
			TestGame.FramesUntil(() => Drawn("Second message"));
		}

		[Fact]
		public void TransitionClosesTheDoorsAndSendsTheMidway()
		{
			Boot();
			Listener scenes = Listen("Global.sceneTransitionMidway");
			// the transition screen is up at once and sends the midway event once its doors have
			// closed
			Dispatch("Global.startTransition");
			Assert.True(Visible(EScreenType.TRANSITION_SCREEN));
			TestGame.FramesUntil(() => scenes.Heard("sceneTransitionMidway"));
			// dispatched by hand in place of the scene manager, which takes part in the scene
			// change
			Dispatch("Global.scene_exited");	// the scene manager's next step, which hides every screen
			TestGame.FramesUntil(() => !Visible(EScreenType.TRANSITION_SCREEN));
		}

		// leaving a scene shows Loading; the next scene's arrival (the HeroFactory's scene_loaded) takes it away
		[Fact]
		public void LoadingScreenShowsWhileTheNextSceneLoads()
		{
			Boot();
			bool shownAtLoad = false;
			// records at the moment any level starts loading whether the loading screen is up and
			// drawing Loading...; each load overwrites it
			Action<string> load = name => shownAtLoad = Visible(EScreenType.LOADING_SCREEN) && Drawn("Loading...");
			EngineHost.LevelLoading += load;
			try
			{
				Dispatch("CommonGame.quitToHeroFactory");
				// the handler is removed in finally, so a failed wait leaves no hook behind
				TestGame.FramesUntil(() => shownAtLoad);
			}
			finally { EngineHost.LevelLoading -= load; }
			Assert.False(Visible(EScreenType.LOADING_SCREEN));
			Assert.True(Visible(EScreenType.HERO_FACTORY));
		}

		[Fact]
		public void IntroStartGoesToTheHeroFactory()
		{
			Boot();
			// a test event that asks the screen facade to change to the intro screen
			TestGame.AddEvent("IntroScreen.show", "target=\"facades.screenFacade\" event=\"changeScreen\" screen=\"IntroScreen\"");
			Dispatch("IntroScreen.show");
			List<string> loaded = new List<string>();
			// collects the names of levels as they start loading
			Action<string> load = loaded.Add;
			EngineHost.LevelLoading += load;
			try
			{
				Click("Start");
				// right after Start, the intro has gone and the transition has taken over
				Assert.False(Visible(EScreenType.INTRO_SCREEN));
				Assert.True(Visible(EScreenType.TRANSITION_SCREEN));
				TestGame.FramesUntil(() => loaded.Contains("HeroFactory"));
			}
			finally { EngineHost.LevelLoading -= load; }
		}

		[Fact]
		public void MissionOutroContinueGoesBackToTheHeroFactory()
		{
			Boot();
			Listener scenes = Listen("CommonGame.quitToHeroFactory");
			Dispatch("CommonGame.endOfMission");
			// ending a mission shows the outro; its Continue sends quitToHeroFactory and closes it
			Assert.True(Visible(EScreenType.MISSION_OUTRO_SCREEN));
			Click("Continue");
			TestGame.FramesUntil(() => scenes.Heard("quitToHeroFactory"));
			Assert.False(Visible(EScreenType.MISSION_OUTRO_SCREEN));
		}

		/// <summary>
		/// opens the hero manager, then presses the given node through the event's node parameter;
		/// the manager screen is returned so tests can read its avatar data
		/// </summary>
		static HeroManagerScreen ShowNode(string node)
		{
			Dispatch("HeroFactory.showHeroManager");
			Data("events.HeroManager.nodePressScreen.node").Value.String = node;
			Dispatch("HeroManager.nodePressScreen");
			return TestGame.Screen<HeroManagerScreen>(EScreenType.HERO_MANAGER);
		}

		[Fact]
		public void HeroManagerEquipsAnItemTheHeroHasAndSendsOneNotYetResearchedToResearch()
		{
			Boot();
			Listener skeleton = Listen("HeroManager.heroItemChange03");
			ShowNode("05");
			// the first itemBox is sword01 at level 1, which the hero has, so pressing it sends
			// one change event
			Click("itemBox");	// sword01, level 1
			TreeItem change = skeleton.heard.Single();
			// the connector name is CON_ followed by the node, here CON_05; with no rotation or
			// colour chosen yet the change carries 0,0,0 and colour slot -1
			Assert.Equal("CON_05", change.getItem("connectorName").Value.String);
			Assert.Equal("sword01", change.getItem("heroItemLookUp").Value.String);
			Assert.Equal("0,0,0", change.getItem("rotationEuler").Value.String);
			Assert.Equal(-1, change.getItem("colorSlot").Value.Int);
			Assert.Equal(0, FacadeManager.dataFacade.heroItemFacade["sword02"].state.level);	// Furno's: level 0 for Rocka
			// an item not yet researched opens research with that item in focus, and sends no
			// second change event
			Click("friendBoxSmall");
			TestGame.FramesUntil(() => Visible(EScreenType.RESEARCH_AND_DEVELOPMENT));
			Assert.Equal("sword02", Player.getItem("heroItemFocus").Value.String);
			Assert.Single(skeleton.heard);
		}

		[Fact]
		public void HeroManagerRotateAndColourOptionsChangeTheItem()
		{
			Boot();
			Listener skeleton = Listen("HeroManager.heroItemChange03");
			HeroManagerScreen hm = ShowNode("09");
			// the Rotate option opens the rotate and flip buttons
			Click("Rotate");
			Click("flipBtn");	// gun01 may not point down: flipping keeps its rotation
			Assert.Equal("0,0,0", skeleton.heard.Last().getItem("rotationEuler").Value.String);
			Click("rotateBtn");
			// each rotate turns the item -90 degrees about Y from the last rotation, here 0,0,0
			Assert.Equal("0,-90,0", skeleton.heard.Last().getItem("rotationEuler").Value.String);
			Click("Back");
			Click("Colour");
			// the seventh colour overlay, index 6, gives colour slot 6
			Click("colourButtonOverlay", 6);
			Assert.Equal(6, skeleton.heard.Last().getItem("colorSlot").Value.Int);
			// pressing on the gradient bar recolours that palette slot with the bar's colour there
			Texture2D bar = Data(Data("lookUp.gradBar").Value.String).Value.Texture2D;
			// the whole bar is filled red, so whatever point the press lands on reads red
			bar.SetPixels(Enumerable.Repeat(new Color(1f, 0f, 0f, 1f), bar.width * bar.height).ToArray());
			// Last picks the gradient bar drawn last
			Rect at = EngineHost.Drawn.Last(r => r.style == "colourGradBar").rect;
			EngineHost.ClickAt(at.x + at.width / 2f, at.y + at.height / 2f);
			EngineHost.Frames(2);
			Assert.Equal(new Color(1f, 0f, 0f, 1f), hm.avatarData.Palette.getColor(6));
		}

		// a new player's hero manager leads, help by help, through an item, its colour and its rotation to the tutorial's end
		[Fact]
		public void HeroManagerTutorialLeadsThroughAnItemItsColourAndRotationToItsEnd()
		{
			Boot(newPlayer: true);
			Listener skeleton = Listen("HeroManager.heroItemChange03");
			// node 09 holds the connector the tutorial starts on
			ShowNode("09");
			Help("Pick an item for this connector.");
			Click("itemBox");	// the gun
			Assert.Equal("gun01", skeleton.heard.Last().getItem("heroItemLookUp").Value.String);
			Help("Now give your item a colour.");
			Click("Colour");
			// the tutorial offers only colour overlay 9, which gives colour slot 9
			Click("colourButtonOverlay", 9);	// the one colour the tutorial offers
			Assert.Equal(9, skeleton.heard.Last().getItem("colorSlot").Value.Int);
			Click("Back");
			Help("Now turn your item the way you want it.");
			Click("Rotate");
			Click("flipBtn");
			Click("Back");
			Help("Your hero is ready. Go!");
			// the last help's OK ends the tutorials, so the player is no longer doing one
			TestGame.FramesUntil(() => Player.HasCompletedTutorials);
			Assert.False(Player.IsPlayerDoingTutorial);
			Assert.Contains(EngineHost.Drawn, r => r.kind == "label" && r.style == "contBtn");	// the forward button emphasised
		}

		// the help message shows; its OK sends it away
		static void Help(string text)
		{
			// waits for the text, clicks OK and waits until no help dialog shows, so the next Help
			// cannot be satisfied by this dialog or click its OK
			TestGame.FramesUntil(() => Drawn(text));
			Click("OK");
			TestGame.FramesUntil(() => !FacadeManager.screenFacade.isHelpDialogShowing());
		}

		// a new player's hero select: the welcome and the right arrow alone; once the carousel has turned, its help unlocks Modify
		[Fact]
		public void HeroSelectTutorialTurnsTheCarouselThenUnlocksModify()
		{
			Boot(newPlayer: true);
			Listener carousel = Listen("HeroFactory.nextHeroSelect", "HeroFactory.prevHeroSelect");
			Dispatch("HeroFactory.showHeroSelect");
			Help("Welcome to the Hero Factory! Turn the carousel to meet your heroes.");
			// in the first tutorial step the left arrow and Modify do nothing: no event is sent
			// and the manager stays hidden
			Click("<");
			Click("Modify");
			Assert.False(carousel.Heard("prevHeroSelect"));
			Assert.False(Visible(EScreenType.HERO_MANAGER));
			Click(">");
			Assert.True(carousel.Heard("nextHeroSelect"));
			// dispatched by hand in place of the carousel
			Dispatch("HeroFactory.charSelTutorial2");	// as the carousel sends once it has turned
			Help("Good. Now modify your hero.");
			Click("Modify");
			TestGame.FramesUntil(() => Visible(EScreenType.HERO_MANAGER));
		}

		[Fact]
		public void ResearchBuyNowLevelsTheItemUpAndTheOfferComesBack()
		{
			SignedIn(service =>
			{
				// the pop-up sends RD.unlock once its outro has ended, which lets the grid ask
				// again
				Listener rnd = Listen("RD.unlock");
				HeroItem gun = FacadeManager.dataFacade.heroItemFacade["gun01"];
				Points.addHeroPoints(1000);
				Dispatch("HeroFactory.showRnD");
				Data("events.RD.showPopUp.heroItemId").Value.String = "gun01";
				// two rounds: Buy now takes gun01 to level 2, then to level 3
				for (int level = 2; level <= 3; level++)
				{
					// the count before the round, so the wait below needs an unlock sent in this
					// round
					int unlocks = rnd.heard.Count;
					Dispatch("RD.showPopUp");
					Click("Buy now");
					Assert.Equal(level, gun.state.level);
					Assert.True(Visible(EScreenType.NOTIFICATION_POP_UP));
					// the grid (locked meanwhile) asks again only once the pop-up's outro has ended and unlocked it
					TestGame.FramesUntil(() => rnd.heard.Count > unlocks);
				}
				Assert.True(Points.currentHeroPoints < 1000);
				// the spending and level changes reach the state service as a save
				TestGame.FramesUntil(() => service.LastSave != null);
			});
		}

		[Fact]
		public void MissionLaunchOpensTheBriefingWhoseLaunchStartsTheMission()
		{
			Boot();
			// marks mission 01 completed in the player's stats before the level select opens
			Data("facades.dataFacade.persistantDataFacade.playerDataFacade.missionStats.generalGameStats.completedMission01").Value.Int = 1;
			Dispatch("HeroFactory.showLevelSelect");
			TreeItem select = Data("events.HF_Level_Select.selectLevel");
			// first the Volcano mission on Level3_1: Zib's help is dismissed and its Launch leaves
			// the player on the select screen
			select.getItem("level").Value.String = "Volcano";
			select.getItem("scene").Value.String = "Level3_1";
			Dispatch("HF_Level_Select.selectLevel");
			Click("OK");	// Zib: only the mission's hero may go
			Click("Launch");
			Assert.True(Visible(EScreenType.SELECT_MISSION_SCREEN));
			// then Hero Factory Storage on Level1_1, whose Launch opens the briefing and sets
			// currentMission
			select.getItem("level").Value.String = "Hero Factory Storage";
			select.getItem("scene").Value.String = "Level1_1";
			Dispatch("HF_Level_Select.selectLevel");
			Click("Launch");
			TestGame.FramesUntil(() => Visible(EScreenType.MISSION_BRIEFING_SCREEN));
			Assert.Equal("Level1_1", Player.getItem("currentMission").Value.String);
			TestGame.FramesUntil(() => Drawn("Black Phantom is loose in the Hero Factory storage. Find him and cuff him."));
			Points.addHeroPoints(100);
			// the briefing's Launch loads Level1_1 inside WithScenes so the mission level gets its
			// camera, music and hero
			WithScenes(() =>
			{
				Click("Launch");
				TestGame.FramesUntil(() => Application.loadedLevelName == "Level1_1");
			});
			Assert.True(FacadeManager.gameSceneFacade.isGameScene());

			// the mission HUD once loaded; the mission's timer runs and the hero's armour repairs
			TestGame.FramesUntil(() => Visible(EScreenType.HUD_SCREEN) && !Visible(EScreenType.LOADING_SCREEN) && !Visible(EScreenType.TRANSITION_SCREEN));
			Assert.True(FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.ActivateMission);
			GameStatsFacade game = FacadeManager.gameSceneFacade.gameStatsFacade;
			// armour is lowered first so repair has room to raise it
			game.removeHealth(5);
			float time = game.MissionTime, health = game.HealthFloat;
			EngineHost.Wait(1f);
			// one second of waiting moves the mission time by 0.9 to 1.1 s
			Assert.InRange(game.MissionTime - time, 0.9f, 1.1f);
			Assert.True(game.HealthFloat > health);
			Points.addHeroPoints(5);
			// points added during the mission count as gained in its stats
			Assert.Equal(5, game.HeroPointsGained);
		}

		[Fact]
		public void PauseSoundButtonsWriteTheAudioSettings()
		{
			Boot();
			AudioFacade audio = FacadeManager.audioFacade;
			// the source BuildScene put under the camera plays the hub's music once booted
			AudioSource source = GameObject.Find("Main Camera/Primary Music Source").audio;
			Assert.True(source.isPlaying);
			Assert.Equal("music_heroFactory", source.clip.name);
			// sound effects set to half through the data before the pause screen opens
			Data("facades.audioFacade.sfxVolume").Value.Float = 0.5f;
			float sfx = audio.sfxVolume, music = audio.musicVolume;
			Click("Pause");
			TestGame.FramesUntil(() => Time.timeScale == 0f);	// shown
			EngineHost.Frame();
			// the pause screen has no Exit mission button in the hub
			Assert.False(Drawn("Exit mission"));	// not in the hub
			Assert.Equal(28 + 15, EngineHost.Drawn.Count(r => r.style == "volPip"));	// the pips as the volumes stand: music full, sound effects half
			Click("Mute");
			Assert.True(audio.isMute);
			Click("Unmute");
			Assert.False(audio.isMute);
			Click("-");	// sound effects
			// each press moves a volume by 1/28, e.g. sound effects from 0.5 to about 0.4643
			Assert.Equal(sfx - 1f / 28f, audio.sfxVolume, 4);
			Click("+", 1);	// music, never above full
			// the second + belongs to music, and music is held at 1 if it was already full
			Assert.Equal(Math.Min(1f, music + 1f / 28f), audio.musicVolume, 4);
		}

		[Fact]
		public void PauseExitInAMissionShowsTheOutro()
		{
			Boot();
			// the mission's scene is set through the launch event's scene parameter
			Data("events.HeroFactory.launchMission.scene").Value.String = "Level1_1";
			WithScenes(() =>
			{
				Dispatch("HeroFactory.launchMission");
				TestGame.FramesUntil(() => Application.loadedLevelName == "Level1_1");
			});
			// the mission level plays its own music through the same source
			Assert.Equal("music_level01", GameObject.Find("Main Camera/Primary Music Source").audio.clip.name);
			TestGame.FramesUntil(() => !Visible(EScreenType.TRANSITION_SCREEN));
			// Escape in the mission opens the pause screen, which has Exit mission
			Key(KeyCode.Escape);	// the mission HUD's pause
			Click("Exit mission");
			TestGame.FramesUntil(() => Visible(EScreenType.MISSION_OUTRO_SCREEN));
			Assert.False(Visible(EScreenType.PAUSE_SCREEN));
		}

		[Fact]
		public void DemoEndFreezesTimeAndExitRestartsTheTutorial()
		{
			Boot();
			// the demo flag and screen are added after the boot, then scene_loaded is dispatched
			// again
			Xml.addXMLFromString("<facades><dataFacade><isDemo value=\"true\"/></dataFacade></facades>");
			FacadeManager.screenFacade.addScreen(EScreenType.DEMO_SCREEN);
			Dispatch("Global.scene_loaded");
			Listener game = Listen("HeroFactory.triggerCompleteRestartOfTutorial");
			Dispatch("HeroFactory.showDemoScreen");
			// the demo screen stops time when shown; its Exit puts it back to 1 and hides the
			// screen
			TestGame.FramesUntil(() => Time.timeScale == 0f);
			Click("Exit");
			TestGame.FramesUntil(() => game.Heard("triggerCompleteRestartOfTutorial"));
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Visible(EScreenType.DEMO_SCREEN));
		}

		// the debug selection grid closes the groups it opens, on the frame a click changes its cell and on the frames it does not
		[Fact]
		public void DebugSelectionGridKeepsItsGroupsBalanced()
		{
			Boot();
			// a GUITest object is added to the scene; its Grid 4 click must leave no GUI Error in
			// the log
			new GameObject("GUITest").AddComponent<GUITest>();
			Click("Grid 4");
			Assert.DoesNotContain(TestGame.Log, line => line.Contains("GUI Error"));
		}

		[Fact]
		public void HeroSelectBarsShowTheSelectedHerosStats()
		{
			Boot();
			Dispatch("HeroFactory.showHeroSelect");
			// Furno chosen through the select event's hero parameter, then two seconds for the
			// bars to settle
			Data("events.HF_Character_Select.selectHero.hero").Value.String = "Furno";
			Dispatch("HF_Character_Select.selectHero");
			EngineHost.Wait(2f);
			Avatar furno = Player["Furno"];
			HeroItemFacade items = FacadeManager.dataFacade.heroItemFacade;
			// each of Furno's stats over the highest of its kind among hero items, in the range 0
			// to 1
			float[] expected = { (float)furno.Armour / items.highestArmour, (float)furno.Repair / items.highestRepair, (float)furno.LongDamage / items.highestGunDamage,
				(float)furno.Range / items.highestGunRange, (float)furno.ShortDamage / items.highestMeleeDamage, (float)furno.Attack / items.highestMeleeAttack };
			float[] drawn = EngineHost.Drawn.Where(r => r.style == "charStatBar").Select(r => r.rect.width).ToArray();
			// a full bar is 114 px wide, e.g. a ratio of 0.5 gives 57 px; both sides are rounded
			// and sorted, so the order the bars are drawn in does not matter
			Assert.Equal(expected.Select(v => Math.Round(114f * v)).OrderBy(v => v), drawn.Select(v => Math.Round((double)v)).OrderBy(v => v));
		}

		[Fact]
		public void HeroSelectModifyOpensTheManagerAndBackSavesAndLeaves()
		{
			SignedIn(service =>
			{
				// leaving the hero select sends deactivateCurrentArea
				Listener area = Listen("HeroFactory.deactivateCurrentArea");
				Dispatch("HeroFactory.showHeroSelect");
				// Modify opens the hero manager; the hero select is then shown again for its Back
				Click("Modify");
				TestGame.FramesUntil(() => Visible(EScreenType.HERO_MANAGER));
				Dispatch("HeroFactory.showHeroSelect");
				Click("Back");
				TestGame.FramesUntil(() => Visible(EScreenType.HERO_FACTORY));
				Assert.False(Visible(EScreenType.HERO_SELECT));
				Assert.True(area.Heard("deactivateCurrentArea"));
				// leaving with Back also saves to the state service
				TestGame.FramesUntil(() => service.LastSave != null);
			});
		}
	}
}
