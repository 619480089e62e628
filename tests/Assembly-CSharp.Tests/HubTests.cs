/*
 * Tests the Hero Factory hub's consoles. Boot subscribes BuildHub to the HeroFactory level load,
 * so the player skeleton, the cameras, the controller and five Station consoles exist in the
 * static fields before TestGame.Boot returns. Two frames then follow. The tests drive areas by
 * sending OnTriggerEnter and OnTriggerExit messages and by publishing HeroFactory events or
 * console button events. They check screens, light intensities, whether the player can be
 * controlled, player data paths and drawn text. Each Boot reassigns the static fields, so every
 * test calls Boot first.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The Hero Factory hub: the host builds the HeroFactory level's consoles as its scene holds them, the boot loads it
	// through the data so GameSceneManager parses them, then the tests send what Unity's triggers and the screens would.
	public class HubTests
	{
		/// <summary>
		/// Each name is added as an empty clip under the same name.
		/// </summary>
		static readonly string[] Clips = { "idle", "idle_look_around", "walk", "run", "walk_backwards", "strafe_left", "strafe_right",
			"jump_vertical", "jump_horizontal", "death", "fight_idle", "melee_attack", "hit_reaction", "raise_the_roof_dance" };

		/// <summary>
		/// Set by BuildHub on each Boot. The last test expects fmv to be gone once Boot has run.
		/// </summary>
		static GameObject player, mainCamera, fmv;
		static Light characterLight;
		static GameItem_HeroFactoryController controller;

		static GameObject Obj(string name, Transform parent = null, params Type[] components)
		{
			GameObject go = new GameObject(name);
			// Zeroing the local position after parenting puts the child on its parent.
			if (parent != null) { go.transform.parent = parent; go.transform.localPosition = Vector3.zero; }
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		static GameObject Parsable(string name, Transform parent, params Type[] components)
		{
			GameObject go = Obj(name, parent, components);
			go.tag = "Parsable";
			return go;
		}

		// a hero skeleton with the bones, connectors and components its scripts look up
		internal static GameObject Skeleton(string name, Transform parent, Vector3 at)
		{
			// The bone chain runs root/middleSpine/rightArm/rightElbow/rightWrist/rightHand, with
			// CON_01 to CON_17 under middleSpine.
			GameObject skeleton = Parsable(name, parent);
			skeleton.layer = LayerMask.NameToLayer("Player");
			skeleton.transform.position = at;
			Transform spine = Obj("middleSpine", Obj("root", skeleton.transform).transform).transform;
			Obj("rightHand", Obj("rightWrist", Obj("rightElbow", Obj("rightArm", spine).transform).transform).transform);
			Obj("aim", skeleton.transform);
			Obj("follower", skeleton.transform, typeof(PathFollower));
			for (int i = 1; i <= 17; i++) Obj("CON_" + i.ToString("00"), spine);
			Animation animation = skeleton.AddComponent<Animation>();
			foreach (string clip in Clips) animation.AddClip(new AnimationClip { name = clip }, clip);
			skeleton.AddComponent<ThirdPersonController>();
			skeleton.AddComponent<ThirdPersonPlayerAttack>();
			skeleton.AddComponent<Targetable>();
			return skeleton;
		}

		// a console: the trigger area with its lights and snap locator, the console's own class on a parsable child
		static GameObject Station(string name, string item, Type type, Vector3 at)
		{
			// Layout: the root at the given position, an Area child with the area script, a Snap
			// locator one unit behind the root, main and kick lights, and the console's class on a
			// parsable child, so the console sits at "Area/" plus its item name.
			GameObject root = Obj(name);
			root.transform.position = at;
			GameObject areaObject = Obj("Area", root.transform, typeof(GameItem_HeroFactoryArea));
			GameItem_HeroFactoryArea area = areaObject.GetComponent<GameItem_HeroFactoryArea>();
			area.snapLocator = Obj("Snap", root.transform).transform;
			area.snapLocator.localPosition = new Vector3(0, 0, -1);
			area.mainLight = Obj("Main Light", root.transform, typeof(Light)).GetComponent<Light>();
			area.kickLight = Obj("Kick Light", root.transform, typeof(Light)).GetComponent<Light>();
			// Only the kick light starts at 0.5. The first test checks it still reads 0.5 once the
			// area is active.
			area.kickLight.intensity = 0.5f;
			Parsable(item, areaObject.transform, type);
			return root;
		}

		static void BuildHub()
		{
			// The player starts at z = -3, behind the hero select console at z = 10.
			player = Skeleton("PlayerSkeleton_03", null, new Vector3(0, 0, -3));
			mainCamera = Obj("Main Camera", null, typeof(Camera));
			mainCamera.tag = "MainCamera";
			mainCamera.transform.position = new Vector3(0, 2, -8);
			mainCamera.AddComponent<SpringFollowCamera>().target = player.transform;
			Parsable("CameraManager", null);
			fmv = Obj("FMV");
			characterLight = Obj("Character Light", null, typeof(Light)).GetComponent<Light>();
			controller = Parsable("HeroFactoryController_Main", null, typeof(GameItem_HeroFactoryController)).GetComponent<GameItem_HeroFactoryController>();
			controller.characterLight = characterLight;

			// the hero carousel: five stands on the pivot, a skeleton for each but the middle one, which the player takes
			controller.heroSelectArea = Station("Hero Select", "CharacterCarousel_Main", typeof(GameItem_CharacterCarousel), new Vector3(0, 0, 10));
			Transform carousel = controller.heroSelectArea.transform.Find("Area/CharacterCarousel_Main");
			Transform pivot = Obj("Carousel Pivot", carousel).transform;
			for (int i = 1; i <= 5; i++)
			{
				Transform stand = Obj("HeroManager_Stand_0" + i, pivot).transform;
				// Stands are turned (i - 3) × 11°: -22, -11, 0, 11 and 22.
				stand.localRotation = Quaternion.Euler(0, (i - 3) * 11f, 0);
				// The Stand child's local offset is its stand's own rotation applied to (0, 0, 6).
				// For example, i = 4 gives about (1.14, 0, 5.89).
				Obj("Stand", stand).transform.localPosition = stand.localRotation * new Vector3(0, 0, 6);
				// Builds PlayerSkeleton_01, 02, 04 and 05 under the carousel, offset by (i, 0,
				// -2).
				if (i != 3) Skeleton("PlayerSkeleton_0" + i, carousel, carousel.position + new Vector3(i, 0, -2));
			}

			controller.levelSelectArea = Station("Level Select", "LevelSelect_Main", typeof(GameItem_LevelSelect), new Vector3(10, 0, 0));
			// Finds the LevelSelect on Area/LevelSelect_Main.
			GameItem_LevelSelect levelSelect = controller.levelSelectArea.GetComponentInChildren(typeof(GameItem_LevelSelect)) as GameItem_LevelSelect;
			levelSelect.cameraPivot = Obj("Camera Pivot", levelSelect.transform, typeof(FaceXY));
			levelSelect.effectsMesh = Obj("Effects", levelSelect.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();

			// rndArea holds the area component rather than the station root. Its player is turned
			// to face the console but not snapped.
			controller.rndArea = Station("RnD", "RnD_Main", typeof(GameItem_RnD), new Vector3(-10, 0, 0)).GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea;
			controller.rndArea.snapPlayerOnTrigger = false;
			controller.rndArea.facePlayerOnTrigger = true;

			controller.statisticsScreenArea = Station("Statistics", "StatisticsScreen_Main", typeof(GameItem_StatisticsScreen), new Vector3(0, 0, -10));
			// The statistics area has a camera transition with a 2-second in-time. The first test
			// checks the screen only shows after Time.time passes 2.
			TransitionCamera transition = controller.statisticsScreenArea.transform.Find("Area").gameObject.AddComponent<TransitionCamera>();
			transition.ICameraScriptComponent = "SpringFollowCamera";
			transition.matchCamera = Obj("Statistics Camera", controller.statisticsScreenArea.transform, typeof(Camera)).GetComponent<Camera>();
			transition.matchCamera.transform.localPosition = new Vector3(0, 2, -4);
			transition.inTime = 2f;

			controller.redeemCodeScreenArea = Station("Redeem", "HFRedeemConsole_Main", typeof(GameItem_HFRedeemConsole), new Vector3(-10, 0, -10));
			// A BoxCollider on the console item, for the colliderOn and colliderOff button events.
			controller.redeemCodeScreenArea.transform.Find("Area/HFRedeemConsole_Main").gameObject.AddComponent<BoxCollider>();
			Area(controller.redeemCodeScreenArea).snapPlayerOnTrigger = false;
		}

		// boots the game (as a new player in the tutorial, else as a returning player), which loads the HeroFactory level built here; the frames after it run the scene's Start
		static void Boot(bool tutorial = false, int statePort = 0)
		{
			// Builds the hub only for the HeroFactory load, and unsubscribes even if Boot throws.
			Action<string> build = level => { if (level == "HeroFactory") BuildHub(); };
			EngineHost.LevelLoading += build;
			try { TestGame.Boot(statePort, newPlayer: tutorial); }
			finally { EngineHost.LevelLoading -= build; }
			// Two frames after the boot.
			EngineHost.Frames(2);
		}

		static GameItem_HeroFactoryArea Area(GameObject root) { return root.GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea; }
		static T Item<T>(string name) where T : GameItem { return (T)FacadeManager.gameSceneFacade.getGameItemReference(name).Value.GameItem; }
		static void Dispatch(string evt) { FacadeManager.Instance.publicDispatchEvent(evt); }
		static bool Visible(EScreenType type) { return TestGame.Screen<ScreenSuperclass>(type).isVisible; }
		static string Data(string path) { return FacadeManager.dataFacade.getItem(path).Value.String; }
		static void Enter(Component area, GameObject who) { area.gameObject.SendMessage("OnTriggerEnter", who.GetComponent<Collider>()); }
		static void Exit(Component area, GameObject who) { area.gameObject.SendMessage("OnTriggerExit", who.GetComponent<Collider>()); }
		static bool Controllable(GameObject skeleton) { return skeleton.GetComponent<Targetable>().isActiveTarget; }
		static bool Drawn(string text) { return EngineHost.Drawn.Any(r => r.text == text); }
		static Transform Find(GameObject root, string path) { return root.transform.Find(path); }

		// a console button event, addressed to the parsed console item
		static void Button(string item, string evt)
		{
			// Adds a hostButton under "events", addressed to the parsed object path of the named
			// console, then publishes it.
			TreeItem button = FacadeManager.Instance.getItem("events").addItem(TreeItem.createTreeItem("hostButton"));
			button.getItem("target", TreeItem.CreationMode.Create).Value.String = "facades.gameSceneFacade.gameSceneManager.objects." + item;
			button.getItem("event", TreeItem.CreationMode.Create).Value.String = evt;
			FacadeManager.Instance.publicDispatchEvent(button);
		}

		[Fact]
		public void AreaTriggerShowsTheBarAndActivationSnapsThePlayerThenOpensStatisticsAfterTheTransition()
		{
			Boot();
			GameItem_HeroFactoryArea area = Area(controller.statisticsScreenArea);
			// The main light is off until the area is activated.
			Assert.Equal(0f, area.mainLight.intensity);
			Enter(area, player);
			Assert.True(area.triggerActive);
			Assert.True(Visible(EScreenType.STATISTICS_SCREEN_ENTRY_BAR));

			// Activation takes control from the player, turns the main light to 1 and leaves the
			// kick light at 0.5.
			Dispatch("HeroFactory.statisticsScreenBtn");
			Assert.False(Controllable(player));
			Assert.Equal(1f, area.mainLight.intensity);
			Assert.Equal(0.5f, area.kickLight.intensity);
			// After 1.2 s the player stands on the snap locator, and the screen is still hidden
			// until the transition ends.
			EngineHost.Wait(1.2f);
			Assert.Equal(area.snapLocator.position, player.transform.position);
			Assert.False(Visible(EScreenType.STATISTICS_SCREEN));
			TestGame.FramesUntil(() => Visible(EScreenType.STATISTICS_SCREEN));
			Assert.True(Time.time > 2f);

			// Deactivation gives control back and turns the main light off.
			Dispatch("HeroFactory.deactivateCurrentArea");
			Assert.True(Controllable(player));
			Assert.Equal(0f, area.mainLight.intensity);
		}

		// with the shipped roster of five, and one of four: the stand that comes round takes the hero two along from the new one
		[Theory]
		[InlineData(null, "Breez", "Surge")]
		[InlineData("Breez", "Surge", "Evo")]
		public void CarouselOpensHeroSelectSkipsRotateThePivotWriteTheHeroAndLeaveWithTheChosenSkeleton(string dropped, string last, string comesBack)
		{
			// When a hero is named, it is removed from the avatar data on every level load during
			// Boot, which shrinks the roster to four. Null leaves the handler unsubscribed.
			Action<string> drop = level => FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.avatarDataFacade").removeItem(dropped);
			if (dropped != null) EngineHost.LevelLoading += drop;
			try { Boot(); }
			finally { EngineHost.LevelLoading -= drop; }
			Transform pivot = Find(controller.heroSelectArea, "Area/CharacterCarousel_Main/Carousel Pivot");
			Enter(Area(controller.heroSelectArea), player);
			Assert.True(Visible(EScreenType.CAROSEL_SCREEN_ENTRY_BAR));
			Dispatch("HeroFactory.caroselScreenBtn");
			TestGame.FramesUntil(() => Visible(EScreenType.HERO_SELECT));
			// Opening hero select parents the player to the middle stand.
			Assert.Same(pivot.Find("HeroManager_Stand_03/Stand"), player.transform.parent);

			// Two next events with no frame between them leave the pivot at 11°, one stand's step.
			// The current hero becomes Furno on skeleton "02", and PlayerSkeleton_05 shows Surge.
			Dispatch("HeroFactory.nextHeroSelect");
			Dispatch("HeroFactory.nextHeroSelect");
			EngineHost.Wait(2.1f);
			Assert.Equal(11f, pivot.eulerAngles.y, 2);
			Assert.Equal("Furno", Data("persistantDataFacade.playerDataFacade.currentHero"));
			Assert.Equal("02", Data("persistantDataFacade.playerDataFacade.currentSkeleton"));
			Assert.True(Drawn("FURNO"));
			Assert.Equal("Surge", Item<GameItem_PlayerSkeleton>("PlayerSkeleton_05").currentHero);

			Dispatch("HeroFactory.prevHeroSelect");
			EngineHost.Wait(2.1f);
			Assert.Equal(comesBack, Item<GameItem_PlayerSkeleton>("PlayerSkeleton_05").currentHero);
			Dispatch("HeroFactory.prevHeroSelect");
			EngineHost.Wait(2.1f);
			// Two prev events, with waits, take the pivot from 11° to 349°, which is -11°.
			// Skeleton "04" then holds the row's last hero: Breez with the full roster, Surge with
			// Breez dropped.
			Assert.Equal(349f, pivot.eulerAngles.y, 2);
			Assert.Equal(last, Data("persistantDataFacade.playerDataFacade.currentHero"));
			Assert.Equal("04", Data("persistantDataFacade.playerDataFacade.currentSkeleton"));
			Assert.True(Drawn(last.ToUpper()));

			Dispatch("HeroFactory.deactivateCurrentArea");
			// On leaving, PlayerSkeleton_04 becomes the player, the camera's target and the
			// controllable skeleton.
			GameObject chosen = GameObject.Find("PlayerSkeleton_04");
			Assert.Same(chosen, FacadeManager.gameSceneFacade.findPlayer().gameObject);
			Assert.Same(chosen.transform, mainCamera.GetComponent<SpringFollowCamera>().target);
			Assert.True(Controllable(chosen));
		}

		[Fact]
		public void LevelSelectStartsAtTheCurrentHerosMissionAndSkipsShowTheNextLocation()
		{
			Boot();
			FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentHero").Value.String = "Evo";
			// Evo has done his own mission and the next one, so the mission screen has nothing to warn about
			TreeItem done = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getItem("generalGameStats");
			// Marks missions 3 and 4 as completed for Evo.
			done.getItem("completedMission03").Value.Int = done.getItem("completedMission04").Value.Int = 1;
			MissionDataFacade missions = (MissionDataFacade)FacadeManager.dataFacade.getItem("persistantDataFacade.missionDataFacade");
			GameItem_LevelSelect levelSelect = Item<GameItem_LevelSelect>("LevelSelect_Main");
			Enter(Area(controller.levelSelectArea), player);
			Assert.True(Visible(EScreenType.LEVEL_SELECT_ENTRY_BAR));
			Assert.Same(player.transform, levelSelect.cameraPivot.GetComponent<FaceXY>().target);

			Dispatch("HeroFactory.levelSelectBtn");
			TestGame.FramesUntil(() => Visible(EScreenType.SELECT_MISSION_SCREEN));
			TreeItem selected = FacadeManager.Instance.getItem("events.HF_Level_Select.selectLevel");
			// Selection starts at Evo's mission index 2, which is Volcano on Level3_1, with that
			// level's texture on the effects mesh.
			Assert.Equal(2, missions.currentMission);
			Assert.Equal("Volcano", selected.getItem("level").Value.String);
			Assert.Equal("Level3_1", selected.getItem("scene").Value.String);
			Assert.Contains("Log: \"SELECT_MISSION_SCREEN\" recieved event: selectLevel", TestGame.Log);
			Assert.Same(FacadeManager.Instance.getItem("prototypes.additionalAssets.Level3_1").Value.Texture2D, levelSelect.effectsMesh.material.mainTexture);
			// After 1.5 s the effects mesh is fully opaque.
			EngineHost.Wait(1.5f);
			Assert.Equal(1f, levelSelect.effectsMesh.material.color.a);

			// Next moves to index 3. The alpha dips in the next frame, and after 1.1 s the
			// selection shows Ocean Base with Level4_1's texture.
			Dispatch("HeroFactory.nextLevelSelect");
			Assert.Equal(3, missions.currentMission);
			EngineHost.Frame();
			Assert.True(levelSelect.effectsMesh.material.color.a < 1f);
			EngineHost.Wait(1.1f);
			Assert.Equal("Ocean Base", selected.getItem("level").Value.String);
			Assert.Same(FacadeManager.Instance.getItem("prototypes.additionalAssets.Level4_1").Value.Texture2D, levelSelect.effectsMesh.material.mainTexture);
		}

		[Fact]
		public void RnDBarButtonTurnsThePlayerToTheConsoleOpensResearchAndLeavingHidesAndDeactivates()
		{
			Boot();
			GameItem_HeroFactoryArea area = controller.rndArea;
			Vector3 at = player.transform.position;
			Enter(area, player);
			// Waits half a second before clicking the bar's "Research and development" button.
			// Click returns whether the button was hit.
			EngineHost.Wait(0.5f);
			Assert.True(EngineHost.Click("Research and development"));
			TestGame.FramesUntil(() => Visible(EScreenType.RESEARCH_AND_DEVELOPMENT));
			// Snapping is off for this area, so the player stays where he stood.
			Assert.Equal(at, player.transform.position);
			Vector3 toConsole = area.snapLocator.position - player.transform.position;
			// Yaw must match the direction to the snap locator flattened to the horizontal plane,
			// within 1 degree.
			Assert.Equal(Quaternion.LookRotation(new Vector3(toConsole.x, 0, toConsole.z)).eulerAngles.y, player.transform.eulerAngles.y, 1);
			Assert.False(Controllable(player));
			Assert.False(Visible(EScreenType.HERO_FACTORY));

			// Leaving deactivates the area, restores control and the hub screen, and turns the
			// light off.
			Exit(area, player);
			Assert.False(area.triggerActive);
			Assert.True(Controllable(player));
			Assert.Equal(0f, area.mainLight.intensity);
			Assert.True(Visible(EScreenType.HERO_FACTORY));
		}

		[Fact]
		public void RedeemConsoleSkipsItsBarInTheTutorialElseItsButtonOpensCodeEntryAndItsColliderToggles()
		{
			// Boots as a new tutorial player against the state service and waits until the web
			// service reports signed in.
			TestGame.WithStateService("Player1", (service, port) => { Boot(tutorial: true, statePort: port); TestGame.FramesUntil(() => FacadeManager.webServiceFacade.IsSignedIn); });
			GameItem_HeroFactoryArea area = Area(controller.redeemCodeScreenArea);
			Enter(area, player);
			Assert.False(Visible(EScreenType.ENTER_CODE_ENTRY_BAR));
			Exit(area, player);
			// With the tutorial flag cleared, the same entry now shows the bar.
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial = false;
			Enter(area, player);
			Assert.True(Visible(EScreenType.ENTER_CODE_ENTRY_BAR));

			// signed in, one Return on the bar's Enter code activates the console, which opens code entry, and submits nothing
			TestGame.FramesUntil(() => Drawn("Enter code"));
			// Holds Return for one frame on the bar's drawn "Enter code" button, which activates
			// the console.
			EngineHost.PressKey(KeyCode.Return);
			EngineHost.Frame();
			EngineHost.ReleaseKey(KeyCode.Return);
			TestGame.FramesUntil(() => Visible(EScreenType.ENTER_CODE_SCREEN));
			Assert.False(Controllable(player));
			Assert.True(area.mainLight.intensity > 0f);
			EngineHost.Wait(1f);
			Assert.DoesNotContain("Log: Analytics: Code submitted", TestGame.Log);	// a submit logs this at once, then keeps the refused code
			Assert.Equal("", PlayerPrefs.GetString(EnterCodeScreen.LAST_CODE));	// as the boot's empty prefs had it
			Assert.True(Visible(EScreenType.ENTER_CODE_SCREEN));

			Collider console = Find(controller.redeemCodeScreenArea, "Area/HFRedeemConsole_Main").GetComponent<Collider>();
			// The console's collider follows the colliderOff and colliderOn button events.
			Button("HFRedeemConsole_Main", "colliderOff");
			Assert.False(console.enabled);
			Button("HFRedeemConsole_Main", "colliderOn");
			Assert.True(console.enabled);
		}

		[Fact]
		public void ControllerStartsLightsOffAndTheAreaIgnoresTheCameraLaterEntriesAndVisitorsWithoutAController()
		{
			Boot();
			// After Boot the character light is off and the FMV object is destroyed.
			Assert.False(characterLight.enabled);
			Assert.True(fmv == null);
			GameItem_HeroFactoryArea area = Area(controller.statisticsScreenArea);
			// A camera with a collider entering the area neither activates it nor shows the bar.
			Enter(area, mainCamera.AddComponent<SphereCollider>().gameObject);
			Assert.False(area.triggerActive);
			Assert.False(Visible(EScreenType.STATISTICS_SCREEN_ENTRY_BAR));

			// A visitor with only a BoxCollider shows the bar. The player's later entry is not
			// taken, so activation leaves no player, the lights off and no statistics screen after
			// 2.5 s.
			GameObject visitor = Obj("Visitor", null, typeof(BoxCollider));
			Enter(area, visitor);
			Assert.True(Visible(EScreenType.STATISTICS_SCREEN_ENTRY_BAR));
			Enter(area, player);
			Dispatch("HeroFactory.statisticsScreenBtn");
			EngineHost.Wait(2.5f);
			Assert.Null(area.player);
			Assert.Equal(0f, area.mainLight.intensity);
			Assert.False(Visible(EScreenType.STATISTICS_SCREEN));
		}
	}
}
