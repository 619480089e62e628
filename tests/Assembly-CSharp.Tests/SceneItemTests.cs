/*
 * Drives the game's scene items through an engine host and checks what they do. Each test builds a
 * level's objects inside the LevelLoading handler, loads that level through Level, then sends the
 * trigger, mouse and data events that Unity and the game would, and asserts on states, positions,
 * stats, log lines and drawn text. The helpers reach the booted game through FacadeManager, so
 * Data, Dispatch, SceneEvent, Item, Stat and Stats are only usable after Level has run. Event
 * writes a data event into the tree, so a test adds an event before it dispatches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The host's part: builds a level's objects as its scene would, loads it so GameSceneManager parses them, then sends
	// the callbacks Unity's physics and mouse would and the data events the game would.
	public class SceneItemTests
	{
		/// <summary>
		/// One collider shared by every test and passed to trigger callbacks as a visitor that is
		/// not the player. Doors, checkpoints, pickups and laser-free items react to it, while the
		/// teleporter and the help condition ignore it and react only to the player's
		/// CharacterController.
		/// </summary>
		static readonly Collider Other = new GameObject("Visitor").AddComponent<BoxCollider>();

		// boots (as a returning player unless new), then loads the level whose objects build() makes; the frame after the load has run Start
		static void Level(string level, Action build, bool newPlayer = false)
		{
			// A returning player is the default; newPlayer: true makes the tutorial paths run, as
			// the tutorial and hero manager tests rely on.
			TestGame.Boot(newPlayer: newPlayer);
			// The name check keeps build from running for any other level loaded while the handler
			// is attached. Building inside LevelLoading puts the objects in place before
			// GameSceneManager parses the level.
			Action<string> handler = name => { if (name == level) build(); };
			EngineHost.LevelLoading += handler;
			// The finally block detaches the handler even when the load throws, so a later load in
			// the same test (the loader trigger moving to Level2_1) never runs this build.
			try { Application.LoadLevel(level); EngineHost.Frames(2); }
			finally { EngineHost.LevelLoading -= handler; }
		}

		/// <summary>
		/// Components are added before parenting; with a null parent the object stays at the scene
		/// root.
		/// </summary>
		static GameObject Obj(string name, Transform parent = null, params Type[] components)
		{
			GameObject go = new GameObject(name);
			foreach (Type t in components) go.AddComponent(t);
			if (parent != null) go.transform.parent = parent;
			return go;
		}

		/// <summary>
		/// Components are added to the object EngineHost.Prefab returns, which the tests then hand
		/// to references, spawners and checkpoints as their prefab.
		/// </summary>
		static GameObject Prefab(string name, params Type[] components)
		{
			GameObject go = EngineHost.Prefab(name);
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		// adds the component with its fields set before it wakes, as a scene's saved component is
		static T Add<T>(GameObject go, Action<T> set) where T : Component
		{
			// With the object inactive, AddComponent does not run the component's Awake. set fills
			// the fields first and reactivating runs Awake with them in place. Without this, a
			// CheckpointReference would wake with no prefab and its default radius.
			go.active = false;
			T component = go.AddComponent<T>();
			set(component);
			go.active = true;
			return component;
		}

		/// <summary>
		/// Only objects with this tag become registered scene items; the parsing test shows an
		/// untagged object gets no GameItem.
		/// </summary>
		static GameObject Parsable(string name, params Type[] components)
		{
			GameObject go = Obj(name, null, components);
			go.tag = "Parsable";
			return go;
		}

		// runs frames until the condition holds or the game time runs out; says whether it held
		static bool Within(float seconds, Func<bool> condition)
		{
			// The condition is checked before each frame and the loop adds FrameTime per frame, so
			// it stops at the first frame where the condition holds. If it already holds, no frame
			// runs.
			for (float t = 0; t < seconds && !condition(); t += EngineHost.FrameTime) EngineHost.Frame();
			// Checking again after the loop counts a condition that became true on the last frame
			// allowed.
			return condition();
		}

		/// <summary>
		/// Reads a node of the data tree by dotted path, such as
		/// "events.HeroFactory.lockedJumpMessage".
		/// </summary>
		static TreeItem Data(string path) { return FacadeManager.Instance.getItem(path); }
		/// <summary>
		/// Publishes a data event by name; it only reaches a target once Event has added that name
		/// to the tree.
		/// </summary>
		static void Dispatch(string evt) { FacadeManager.Instance.publicDispatchEvent(evt); }
		/// <summary>
		/// Sends a scene event with no sender to one target object, the way items in the scene
		/// signal each other.
		/// </summary>
		static void SceneEvent(GameObject target, string evt) { FacadeManager.gameSceneFacade.triggerGameSceneEvent(null, evt, new[] { target }); }
		/// <summary>
		/// Returns null for a name that was never registered, as the untagged locator shows.
		/// </summary>
		static GameItemReference Item(string name) { return FacadeManager.gameSceneFacade.getGameItemReference(name); }
		/// <summary>
		/// Stats are stored as strings and parsed with the invariant culture, so a value like "1.5"
		/// reads the same in any locale. Index 0 holds the general game stats (the doodad with
		/// generalGameStat writes there) and index 1 the stats the tests read for the loaded
		/// mission.
		/// </summary>
		static float Stat(int mission, string key) { return float.Parse(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getStatValue(mission, key), System.Globalization.CultureInfo.InvariantCulture); }
		/// <summary>
		/// Waits one second of game time so the dialog can appear, then asserts that a button
		/// labelled OK was there to click.
		/// </summary>
		static void Dismiss() { EngineHost.Wait(1f); Assert.True(EngineHost.Click("OK")); }
		/// <summary>
		/// Matches drawn text exactly, so a message is only seen once its full string is on screen.
		/// </summary>
		static bool Shown(string text) { return EngineHost.Drawn.Any(d => d.text == text); }
		static GameStatsFacade Stats { get { return FacadeManager.gameSceneFacade.gameStatsFacade; } }

		/// <summary>
		/// Prefix under which registered scene objects sit in the data tree; Objects + "Door_Main"
		/// is the target path for the door.
		/// </summary>
		const string Objects = "facades.gameSceneFacade.gameSceneManager.objects.";

		// a data event of the test's scene, added to the tree as that scene's data: "Group.name" sends evt to target
		static void Event(string path, string target, string evt, string more = "")
		{
			// Builds the event's attribute text. For example, Event("Level1_1.toggleDoor", Objects
			// + "Door_Main", "toggle") stores target="facades...objects.Door_Main" event="toggle"
			// followed by a space and any extra attributes, such as the teleport locator.
			TestGame.AddEvent(path, "target=\"" + target + "\" event=\"" + evt + "\" " + more);
		}

		/// <summary>
		/// Names of the clips the player's Animation gets as empty clips. The action area test
		/// later checks that jump_horizontal and jump_vertical are playing.
		/// </summary>
		static readonly string[] Clips = { "idle", "idle_look_around", "walk", "run", "walk_backwards", "strafe_left", "strafe_right",
			"jump_vertical", "jump_horizontal", "death", "fight_idle", "melee_attack", "hit_reaction", "raise_the_roof_dance" };

		// the player skeleton with the bones and components its scripts look up, the main camera and the camera manager
		static GameObject Player(Vector3 at)
		{
			// The tagged name is what parsing uses; the GameItem_PlayerSkeleton the action area
			// tests fetch from this object is not added here.
			GameObject player = Parsable("PlayerSkeleton_03");
			player.layer = LayerMask.NameToLayer("Player");
			player.transform.position = at;
			// Builds root and then middleSpine under the player; the arm chain and the connector
			// objects hang off the spine.
			Transform spine = Obj("middleSpine", Obj("root", player.transform).transform).transform;
			Obj("rightHand", Obj("rightWrist", Obj("rightElbow", Obj("rightArm", spine).transform).transform).transform);
			Obj("aim", player.transform);
			Obj("follower", player.transform, typeof(PathFollower));
			// Names pad to two digits, so i = 1 gives "CON_01" and i = 17 gives "CON_17",
			// seventeen objects in all.
			for (int i = 1; i <= 17; i++) Obj("CON_" + i.ToString("00"), spine);
			Animation animation = player.AddComponent<Animation>();
			foreach (string clip in Clips) animation.AddClip(new AnimationClip { name = clip }, clip);
			player.AddComponent<ThirdPersonController>();
			player.AddComponent<ThirdPersonPlayerAttack>();
			player.AddComponent<Targetable>();
			// The camera starts 2 units up and 5 behind the player and follows its transform.
			GameObject camera = Obj("Main Camera", null, typeof(Camera));
			camera.transform.position = at + new Vector3(0, 2, -5);
			camera.AddComponent<SpringFollowCamera>().target = player.transform;
			Parsable("CameraManager");
			return player;
		}

		[Fact]
		public void LevelLoadParsesAndRegistersParsableObjects()
		{
			// Kept outside the build lambda so it can still be checked after the load has run.
			GameObject unparsed = null;
			Level("Level1_1", () =>
			{
				Parsable("Locator_Start");
				Parsable("Nothing_Here");
				unparsed = Obj("Locator_NotTagged");
			});
			// The object named Locator_Start is parsed into a GameItem_Locator, while
			// Nothing_Here, with no matching item type, gets the plain GameItem.
			Assert.IsType<GameItem_Locator>(Item("Locator_Start").Value.GameItem);
			// The item points back at the very reference instance that the registry returns.
			Assert.Same(Item("Locator_Start"), Item("Locator_Start").Value.GameItem.treeItemReference);
			Assert.Equal(typeof(GameItem), Item("Nothing_Here").Value.GameItem.GetType());
			Assert.Null(Item("Locator_NotTagged"));
			Assert.Null(unparsed.GetComponent<GameItem>());
			// Only the two tagged objects are counted; the untagged locator is never seen by the
			// parser.
			Assert.Contains("Log: 2 parsable GameObjects found", TestGame.Log);
		}

		[Fact]
		public void DoorOpensOnTriggerTogglesBySwitchAndEventAndLocks()
		{
			GameObject door = null, sw = null, listener = null;
			Level("Level1_1", () =>
			{
				door = Parsable("Door_Main");
				// The two panels the door slides apart; once the door is open they rest at y 4 and
				// y -4.
				Obj("door1", door.transform); Obj("door2", door.transform);
				// LightSwitch turns the Light on and off on the "Turn On" and "Turn Off" events
				// the door sends.
				listener = Obj("Listener", null, typeof(LightSwitch), typeof(Light));
				GameItem_Door script = door.AddComponent<GameItem_Door>();
				script.onDoorOpen.eventToSend = "Turn On"; script.onDoorOpen.receivers = new[] { listener };
				script.onDoorClose.eventToSend = "Turn Off"; script.onDoorClose.receivers = new[] { listener };
				sw = Parsable("Switch_Main");
				// The switch drives this door; its Hit child carries the trigger that takes clicks
				// and trigger entries.
				sw.AddComponent<GameItem_Switch>().targetDoor = door;
				Obj("Hit", sw.transform, typeof(GameItem_SwitchTrigger));
			});
			// Added after the load, so the toggle event exists only in this test's tree.
			Event("Level1_1.toggleDoor", Objects + "Door_Main", "toggle");
			GameItem_Door d = door.GetComponent<GameItem_Door>();
			Transform door1 = door.transform.Find("door1"), door2 = door.transform.Find("door2");
			door.SendMessage("OnTriggerEnter", Other);
			// Thirty frames are enough for the door to finish opening; the panel positions are
			// checked with a tolerance of three decimals.
			EngineHost.Frames(30);
			Assert.Equal(EState.OPEN, d.state);
			Assert.Equal(4f, door1.position.y, 3);
			Assert.Equal(-4f, door2.position.y, 3);
			Assert.True(listener.GetComponent<Light>().enabled);
			door.SendMessage("OnTriggerExit", Other);
			EngineHost.Frames(30);
			Assert.Equal(EState.CLOSED, d.state);
			Assert.False(listener.GetComponent<Light>().enabled);

			// A click on the switch starts the door moving at once, with no frame needed in
			// between.
			sw.transform.Find("Hit").gameObject.SendMessage("OnMouseDown");
			Assert.Equal(EState.OPENING, d.state);
			// A toggle mid-motion reverses the door: OPENING becomes CLOSING, and a click on the
			// door reverses it again.
			Dispatch("Level1_1.toggleDoor");
			Assert.Equal(EState.CLOSING, d.state);
			door.SendMessage("OnMouseDown");
			Assert.Equal(EState.OPENING, d.state);

			// Locking makes a door that is opening close, and while it is locked neither the
			// switch's trigger nor the door's own trigger reopens it.
			SceneEvent(door, "Lock");
			Assert.Equal(EState.CLOSING, d.state);
			sw.transform.Find("Hit").gameObject.SendMessage("OnTriggerEnter", Other);
			door.SendMessage("OnTriggerEnter", Other);
			Assert.Equal(EState.CLOSING, d.state);
			SceneEvent(door, "Unlock");
			// After unlocking, calling the switch's hit directly opens the door again.
			sw.GetComponent<GameItem_Switch>().hit();
			Assert.Equal(EState.OPENING, d.state);
		}

		[Fact]
		public void TeleporterCarriesThePlayerPadToPadWithControlDisabledThenRestored()
		{
			GameObject player = null, padA = null, padB = null, door = null;
			Level("Level1_1", () =>
			{
				// The player starts one unit from pad A, which sits at the origin.
				player = Player(new Vector3(0, 0, -1));
				padA = Parsable("Teleporter_A");
				padB = Parsable("Teleporter_B");
				padB.transform.position = new Vector3(20, 0, 0);
				door = Parsable("Door_B");
				Obj("door1", door.transform);
				GameItem_Teleporter a = padA.AddComponent<GameItem_Teleporter>(), b = padB.AddComponent<GameItem_Teleporter>();
				// The pads point at each other; only pad B has a door, which opens as the player
				// arrives.
				a.goToTeleporter = b; b.goToTeleporter = a;
				b.door = door.AddComponent<GameItem_Door>();
			});
			Targetable target = player.GetComponent<Targetable>();
			// A collider other than the player's controller does not start a teleport, so control
			// stays with the player.
			padA.SendMessage("OnTriggerEnter", Other);
			EngineHost.Frame();
			Assert.True(target.isActiveTarget);
			// The player's CharacterController starts the teleport, and control is taken away on
			// the next frame.
			padA.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			EngineHost.Frame();
			Assert.False(target.isActiveTarget);
			// The timing is traced in steps: after 0.3 s the player stands on pad A at the origin,
			// and after another 0.3 s on pad B at x 20 with B's door still closed. About 1.1 s
			// later the door is opening and control is back, 1.7 s after entry.
			EngineHost.Wait(0.3f);
			Assert.Equal(Vector3.zero, player.transform.position);
			EngineHost.Wait(0.3f);
			Assert.Equal(20f, player.transform.position.x, 3);
			Assert.Equal(EState.CLOSED, door.GetComponent<GameItem_Door>().state);
			EngineHost.Wait(1.1f);
			Assert.Equal(EState.OPENING, door.GetComponent<GameItem_Door>().state);
			Assert.True(target.isActiveTarget);
			// the destination pad does not send the player straight back
			padB.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			// Five frames after stepping onto pad B, the player has still not moved back from x
			// 20.
			EngineHost.Frames(5);
			Assert.Equal(20f, player.transform.position.x, 3);
		}

		static GameItem_Laser Laser(string name, Transform parent, float on, float off, float z = 0)
		{
			// The LineRenderer draws the beam and the BoxCollider is the area that hurts.
			GameObject go = Obj(name, parent, typeof(LineRenderer), typeof(BoxCollider));
			// Only a laser with no parent is tagged, so lasers inside a set are not registered as
			// scene items.
			if (parent == null) go.tag = "Parsable";
			GameItem_Laser laser = go.AddComponent<GameItem_Laser>();
			// The end points lie 10 units apart along x, at the given z. The laser sizes its
			// collider from them, which is why the test expects a depth of 10.
			laser.startPoint = Obj("Start", parent).transform; laser.startPoint.position = new Vector3(-5, 0, z);
			laser.endPoint = Obj("End", parent).transform; laser.endPoint.position = new Vector3(5, 0, z);
			// Each laser starts active and flashing on, then stays on for onDuration seconds and
			// off for offDuration seconds.
			laser.initActiveState = ActiveState.ACTIVE; laser.initFlashState = FlashState.ON;
			laser.onDuration = on; laser.offDuration = off;
			return laser;
		}

		[Fact]
		public void LaserFlashesHurtsThePlayerAndSwitchesByEventSetAndLight()
		{
			GameObject player = null, listener = null, set = null, lightHolder = null;
			GameItem_Laser laser = null;
			Level("Level1_1", () =>
			{
				player = Player(new Vector3(0, 0, -10));
				listener = Obj("Listener", null, typeof(LightSwitch), typeof(Light));
				// One second on and one second off, so within 1.1 s the laser changes state once.
				laser = Laser("Laser_Main", null, 1f, 1f);
				laser.onLaserStart.eventToSend = "Turn On"; laser.onLaserStart.receivers = new[] { listener };
				laser.onLaserStop.eventToSend = "Turn Off"; laser.onLaserStop.receivers = new[] { listener };
				set = Obj("Area One Laser");
				// Three lasers at z 50, well away from the player; each sits under its own LaserN
				// child of the set object that LaserSet is given.
				for (int i = 1; i <= 3; i++) Laser("Laser", Obj("Laser" + i, set.transform).transform, 1f, 1f, 50);
				lightHolder = Obj("Lights", null, typeof(LaserLight));
				Obj("Laser Light", lightHolder.transform, typeof(Light));
				// The light holder follows only Laser_Main, so its Laser Light turns on and off
				// with that laser.
				lightHolder.GetComponent<LaserLight>().lasers.Add(laser);
			});
			Event("Level1_1.laserToggle", Objects + "Laser_Main", "toggle");
			Light laserLight = lightHolder.transform.Find("Laser Light").GetComponent<Light>();
			Assert.Equal(new Vector3(0.1f, 0.5f, 10f), laser.GetComponent<BoxCollider>().size);
			// After its first second on, the laser goes off. The door-style listener and the laser
			// light go off with it, and both come back when the laser turns on again.
			Assert.True(Within(1.1f, () => !laser.IsOn()));
			Assert.False(listener.GetComponent<Light>().enabled);
			Assert.False(laserLight.enabled);
			Assert.True(Within(1.1f, () => laser.IsOn()));
			Assert.True(listener.GetComponent<Light>().enabled);
			Assert.True(laserLight.enabled);

			int health = Stats.Health;
			// (1, 0, 0.3) lies inside the beam between (-5, 0, 0) and (5, 0, 0), so three frames
			// there cost health.
			player.transform.position = new Vector3(1, 0, 0.3f);
			EngineHost.Frames(3);
			Assert.True(Stats.Health < health);

			// Toggling stops the laser by the next frame. It then stays off through 2.5 s, longer
			// than one 2 s flash cycle, and does no harm.
			Dispatch("Level1_1.laserToggle");
			EngineHost.Frame();
			Assert.False(laser.IsOn());
			health = Stats.Health;
			EngineHost.Wait(2.5f);
			Assert.False(laser.IsOn());
			Assert.Equal(health, Stats.Health);
			Dispatch("Level1_1.laserToggle");
			Assert.True(Within(1.1f, () => laser.IsOn()));

			// LaserSet is found by name in the assembly that holds GameItem_Laser and built with
			// the set object as its only constructor argument. SetEnable is then called through
			// reflection.
			object laserSet = Activator.CreateInstance(typeof(GameItem_Laser).Assembly.GetType("LaserSet"), new object[] { set });
			GameItem_Laser[] setLasers = set.GetComponentsInChildren<GameItem_Laser>();
			laserSet.GetType().GetMethod("SetEnable").Invoke(laserSet, new object[] { false });
			EngineHost.Frame();
			// One frame after SetEnable(false), all three lasers in the set are off, and three
			// seconds after SetEnable(true) all are on.
			Assert.All(setLasers, l => Assert.False(l.IsOn()));
			laserSet.GetType().GetMethod("SetEnable").Invoke(laserSet, new object[] { true });
			EngineHost.Wait(3f);
			Assert.All(setLasers, l => Assert.True(l.IsOn()));
		}

		[Fact]
		public void CheckpointMovesTheRespawnPointAndDeactivates()
		{
			GameObject reference = null, player = null;
			Level("Level1_1", () =>
			{
				player = Player(Vector3.zero);
				reference = Obj("Before Wall");
				reference.transform.position = new Vector3(7, 0, 3);
				// Fields are set before wake because the reference creates its checkpoint from
				// them as it wakes; radius 4 reaches the instance's SphereCollider.
				Add<CheckpointReference>(reference, cr => { cr.radius = 4; cr.onlyOnce = false; cr.prefab = Prefab("CheckpointPrefab", typeof(SphereCollider), typeof(CheckpointTrigger)); });
			});
			// The PrefabInstance that the reference leaves on its own object holds the created
			// checkpoint.
			GameObject checkpoint = reference.GetComponent<PrefabInstance>().instance;
			Assert.Equal(4f, checkpoint.GetComponent<SphereCollider>().radius);
			checkpoint.SendMessage("OnTriggerEnter", Other);
			// Entering the checkpoint records the name of the reference's object, not of the
			// instance.
			Assert.Equal("Before Wall", Stats.Checkpoint);
			Dispatch("CommonGame.respawnPlayer");
			// Respawn puts the player at the reference's position, (7, 0, 3).
			Assert.Equal(new Vector3(7, 0, 3), player.transform.position);
			Stats.Checkpoint = "Start";
			// After Deactivate, entering leaves the recorded checkpoint as "Start", even though
			// onlyOnce is false.
			SceneEvent(reference, "Deactivate");
			checkpoint.SendMessage("OnTriggerEnter", Other);
			Assert.Equal("Start", Stats.Checkpoint);
		}

		static GameObject[] Pickups(string id)
		{
			// The p check uses Unity's object truth test, so destroyed pickups are skipped. Names
			// are compared exactly, so pickups are found by the id they are named after, such as
			// "smallScore", "dropScore" or "blueprint".
			return UnityEngine.Object.FindObjectsOfType(typeof(GameItem_Pickup)).Cast<GameItem_Pickup>().Where(p => p && p.name == id).Select(p => p.gameObject).ToArray();
		}

		// the pickup's prefab carries the trigger the player walks into, which tells the pickup through ChildTrigger
		static void Collect(GameObject pickup)
		{
			// The first child is the shown part of the pickup.
			GameObject shown = pickup.transform.GetChild(0).gameObject;
			shown.AddComponent<ChildTrigger>();
			// One frame lets the new ChildTrigger start before the trigger arrives. The frame
			// after lets collection take effect, since Unity destroys objects at the end of a
			// frame.
			EngineHost.Frame();
			shown.SendMessage("OnTriggerEnter", Other);
			EngineHost.Frame();
		}

		/// <summary>
		/// A tagged object whose component has its fields set before it wakes, as placeholders read
		/// their pickup id when they wake.
		/// </summary>
		static T Placeholder<T>(string name, Action<T> set) where T : Component { return Add(Parsable(name), set); }

		[Fact]
		public void PlaceholdersSpawnPickupsAndCollectingGivesScoreHealthPointsStatsAndBlueprints()
		{
			Level("Level1_1", () =>
			{
				// Records secret 2 as collected before the placeholders wake, so only secret
				// placeholder 1 yields a pickup, as the single secret pickup shows.
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter("secretItemCollected2", true, 1, 1);
				Player(new Vector3(0, 0, -20));
				Placeholder<GameItem_PickupPlaceholder>("PickupPlaceholder_1", p => p.pickupId = "smallScore");
				Placeholder<GameItem_PickupPlaceholder>("PickupPlaceholder_2", p => p.pickupId = "health");
				Placeholder<GameItem_PickupPlaceholder>("PickupPlaceholder_3", p => p.pickupId = "heroPoints");
				// An id with no pickup makes the placeholder log an error instead of spawning.
				Placeholder<GameItem_PickupPlaceholder>("PickupPlaceholder_4", p => p.pickupId = "noSuchPickup");
				Placeholder<GameItem_SecretPickupPlaceholder>("SecretPickupPlaceholder_1", p => { p.pickupId = "secret"; p.secretPickupNumber = 1; });
				Placeholder<GameItem_SecretPickupPlaceholder>("SecretPickupPlaceholder_2", p => { p.pickupId = "secret"; p.secretPickupNumber = 2; });
				Placeholder<GameItem_BlueprintPickupPlaceholder>("BlueprintPickupPlaceholder_1", p => { p.heroItemName = "gun02"; p.blueprintNumber = 1; });
			});
			// Every placeholder is gone after the load, leaving only the pickups it spawned.
			Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(GameItem_PickupPlaceholder)));
			Assert.Contains("Error: Pickup \"noSuchPickup\" specified by PickupPlaceholder not found", TestGame.Log);
			Assert.Single(Pickups("secret"));
			int score = Stats.Score, points = FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints;
			float picked = Stat(0, "pickUpsCollected");
			Collect(Pickups("smallScore")[0]);
			Assert.Empty(Pickups("smallScore"));
			// A small score pickup adds 100 to the score. It adds 1 to the general pickups count
			// and brings the mission count to 1.
			Assert.Equal(score + 100, Stats.Score);
			Assert.Equal(picked + 1, Stat(0, "pickUpsCollected"));
			Assert.Equal(1, Stat(1, "pickUpsCollected"));

			// Health lowered by 15, and the health pickup then brings it to 20.
			Stats.removeHealth(15);
			Collect(Pickups("health")[0]);
			Assert.Equal(20, Stats.Health);
			Collect(Pickups("heroPoints")[0]);
			Assert.Equal(points + 5, FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints);

			Collect(Pickups("secret")[0]);
			// Secret number 1 is recorded as secretItemCollected1 in the mission stats and counted
			// once in the general numSecretsFound.
			Assert.Equal(1, Stat(1, "secretItemCollected1"));
			Assert.Equal(1, Stat(0, "numSecretsFound"));

			HeroItem gun = FacadeManager.dataFacade.heroItemFacade["gun02"];
			// Locks gun02's blueprint first, so the pickup is seen to unlock it and record
			// blueprint number 1.
			gun.state.blueprintLocked = true;
			Collect(Pickups("blueprint")[0]);
			Assert.False(gun.state.blueprintLocked);
			Assert.Equal(1, Stat(1, "blueprintItemCollected1"));
			Assert.Equal(1, Stat(0, "blueprintsCollected"));
		}

		[Fact]
		public void DroppedPickupsTimeOutButPausedOnesStay()
		{
			Level("Level1_1", () => Player(new Vector3(0, 0, -20)));
			Event("Level1_1.pausePickups", "facades.gameSceneFacade", "pauseAllPickups");
			Event("Level1_1.resumePickups", "facades.gameSceneFacade", "resumeAllPickups");
			// Two score drops at the origin, named dropScore, which time out unless paused.
			FacadeManager.dataFacade.pickupsFacade.spawnRandomPickups(2, Vector3.zero, PickupType.SCORE);
			Assert.Equal(2, Pickups("dropScore").Length);
			Dispatch("Level1_1.pausePickups");
			// The game-time wait and the real-time sleep together cover a timeout read from either
			// clock, and both drops are still there after them.
			EngineHost.Wait(1f);
			System.Threading.Thread.Sleep(1200);
			EngineHost.Frame();
			Assert.Equal(2, Pickups("dropScore").Length);
			Dispatch("Level1_1.resumePickups");
			// Once resumed, the drops time out and frames run until none is left.
			TestGame.FramesUntil(() => Pickups("dropScore").Length == 0);
		}

		static PrefabReferenceSpawner Spawner(string name, GameObject reference, Action<PrefabReferenceSpawner> set)
		{
			// The reference is set before the caller's settings, so set can still change it.
			return Add<PrefabReferenceSpawner>(Obj(name), sp => { sp.prefabReference = reference; set(sp); });
		}

		static PrefabReference Reference(string name, GameObject prefab, bool createOnAwake)
		{
			// With createOnAwake the reference creates its instance as it wakes; without it, it
			// waits for a Create event or a spawner.
			return Add<PrefabReference>(Obj(name), r => { r.prefab = prefab; r.createOnAwake = createOnAwake; });
		}

		[Fact]
		public void PrefabReferencesSpawnersTriggersAndAsteroidSpinner()
		{
			PrefabReference crate = null, drone = null, rock = null;
			PrefabReferenceSpawner auto = null, clicked = null, left = null;
			GameObject button = null, loader = null, spinner = null;
			Level("Level1_1", () =>
			{
				Player(new Vector3(0, 0, -30));
				crate = Reference("Crate", Prefab("CratePrefab"), true);
				drone = Reference("Drone", Prefab("DronePrefab"), false);
				// A rate of 60 per minute with no variance is one spawn a second, so after 3.1 s
				// the limit of 2 is reached and auto-spawning is switched off.
				auto = Spawner("AutoSpawner", drone.gameObject, sp => { sp.spawnRatePerMinute = 60; sp.spawnRateVariance = 0; sp.autoSpawnLimit = 2; });
				clicked = Spawner("ClickSpawner", drone.gameObject, sp => sp.autoSpawn = false);
				clicked.transform.position = new Vector3(3, 0, 0);
				button = Obj("Button", null, typeof(MouseTrigger));
				MouseTrigger mouse = button.GetComponent<MouseTrigger>();
				// The button sends "Spawn" to the click spawner and may fire only once, so the
				// second mouse-up adds nothing.
				mouse.receiver = clicked.gameObject; mouse.eventNameToSend = "Spawn"; mouse.timesCanBeTriggered = 1;
				rock = Reference("Rock", Prefab("RockPrefab", typeof(Rigidbody)), false);
				// The rock spawner sits at y 10 and flings toward Target at the origin, which is
				// straight down.
				left = Spawner("Left", rock.gameObject, sp => { sp.autoSpawn = false; sp.flingTarget = Obj("Target").transform; });
				left.transform.position = new Vector3(0, 10, 0);
				spinner = Parsable("AsteroidSpinner_Main");
				// The spinner fires rocks through the given spawners once a stage event starts it.
				Add<GameItem_AsteroidSpinner>(spinner, s => { s.asteroidReference = rock.gameObject; s.prefabReferenceSpawners = new[] { left.gameObject }; });
				loader = Obj("Loader", null, typeof(LevelLoaderTrigger));
				loader.GetComponent<LevelLoaderTrigger>().levelToLoad = "Level2_1";
			});
			// The created instance takes the reference's name and is parented under the reference;
			// Create adds a second child.
			Assert.Equal("Crate", crate.LastInstance.name);
			Assert.Same(crate.transform, crate.LastInstance.transform.parent);
			SceneEvent(crate.gameObject, "Create");
			Assert.Equal(2, crate.transform.childCount);

			EngineHost.Wait(3.1f);
			Assert.Equal(2, auto.senderList.senders.Count);
			Assert.False(auto.autoSpawn);
			// The drone reference is registered as a scene item though its object carries no
			// Parsable tag.
			Assert.NotNull(Item("Drone"));

			button.SendMessage("OnMouseUp");
			button.SendMessage("OnMouseUp");
			Assert.Single(clicked.senderList.senders);
			// A spawn appears at its spawner's position, (3, 0, 0).
			Assert.Equal(new Vector3(3, 0, 0), clicked.LastSpawnedObject.transform.position);

			Event("Level1_1.asteroidsStageOne", Objects + "AsteroidSpinner_Main", "stageOne");
			Event("Level1_1.asteroidsPause", Objects + "AsteroidSpinner_Main", "pauseFiring");
			Dispatch("Level1_1.asteroidsStageOne");
			EngineHost.Wait(2.1f);
			Rigidbody[] rocks = UnityEngine.Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>().Where(r => r.name == "RockPrefab(Clone)").ToArray();
			Assert.Single(rocks);
			// Flung from (0, 10, 0) toward the origin, the rock falls at 10 or more with no
			// sideways speed.
			Assert.True(rocks[0].velocity.y <= -10f && rocks[0].velocity.x == 0f);
			Dispatch("Level1_1.asteroidsPause");
			EngineHost.Wait(2.1f);
			// While firing is paused, 2.1 s pass without a second rock.
			Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>(), r => r.name == "RockPrefab(Clone)");

			Assert.Equal("Level1_1", Application.loadedLevelName);
			// Moved to (0, 0, -25), five units from the player at (0, 0, -30); about a second
			// later Level2_1 is loaded.
			loader.transform.position = new Vector3(0, 0, -25);
			EngineHost.Wait(1.1f);
			Assert.Equal("Level2_1", Application.loadedLevelName);
		}

		[Fact]
		public void CanMachineCountsClicksSpawnsGoesCrazyAndPaysOutEveryHundred()
		{
			GameObject machine = null, smoke = null;
			PrefabReferenceSpawner spawner = null;
			Level("Level1_1", () =>
			{
				PrefabReference can = Reference("Can", Prefab("CanPrefab"), false);
				spawner = Spawner("CanSpawner", can.gameObject, sp => { sp.autoSpawn = false; sp.flingTarget = Obj("Tray").transform; });
				// Cans spawn at height 1.5, and the score payout appears there too.
				spawner.transform.position = new Vector3(0f, 1.5f, 0f);
				smoke = Obj("Smoke", null, typeof(ParticleEmitter));
				machine = Obj("CanMachine");
				Add<GameItem_CanMachine>(machine, m => { m.receiver = spawner.gameObject; m.smokePlume = smoke; });
			});
			MissionStatisticsFacade stats = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats;
			// One click counts one general canMachineClicks and spawns one can.
			machine.SendMessage("OnMouseUp");
			Assert.Equal(1, Stat(0, "canMachineClicks"));
			Assert.Single(spawner.senderList.senders);
			// Clicks 2 to 15 start the smoke. Ten frames later the spawner has sent 25, more than
			// the 15 clicks, from the burst.
			for (int i = 0; i < 14; i++) machine.SendMessage("OnMouseUp");
			Assert.True(smoke.GetComponent<ParticleEmitter>().emit);
			EngineHost.Frames(10);
			Assert.Equal(25, spawner.senderList.senders.Count);
			// Five seconds on, the smoke stops and the spawn count stays the same over the next
			// frames.
			EngineHost.Wait(5f);
			Assert.False(smoke.GetComponent<ParticleEmitter>().emit);
			int spawned = spawner.senderList.senders.Count;
			EngineHost.Frames(5);
			Assert.Equal(spawned, spawner.senderList.senders.Count);

			// 15 clicks plus 84 is 99, so the next click makes 100 and pays out one small score
			// pickup.
			stats.incrementInt("canMachineClicks", 84, 0);
			Assert.Empty(Pickups("smallScore"));
			machine.SendMessage("OnMouseUp");
			GameObject payout = Pickups("smallScore").Single();
			Assert.Equal(1.5f, payout.transform.position.y);
			EngineHost.Wait(2f);
			// After 2 s the payout lies at y 0, and it is still there a second later.
			Assert.Equal(0f, payout.transform.position.y);	// flung out, it falls to the floor and stays there to be picked up
			EngineHost.Wait(1f);
			Assert.Equal(0f, payout.transform.position.y);
		}

		[Fact]
		public void SceneEventReactorsAndDataEventBridges()
		{
			GameObject sound = null, cull = null, hidden = null, lights = null, lift = null, alarm = null, steam = null, flow = null, arrow = null, player = null;
			Level("Level1_1", () =>
			{
				player = Player(Vector3.zero);
				sound = Obj("Sound", null, typeof(AudioSource), typeof(SoundTrigger));
				// A named clip so the source has something to play before Stop is sent.
				sound.GetComponent<AudioSource>().clip = new AudioClip { name = "hum" };
				hidden = Obj("Wall");
				Obj("Brick", hidden.transform, typeof(MeshRenderer));
				cull = Obj("Cull", null, typeof(SceneCullWidget));
				// The widget hides and shows the renderers under the object whose name it holds,
				// here Wall's Brick.
				cull.GetComponent<SceneCullWidget>().objectName = "Wall";
				lights = Parsable("SceneEventDispatcher_Lights");
				lights.AddComponent<GameItem_SceneEventDispatcher>().targetList = new[] { Obj("Lamp", null, typeof(Light), typeof(LightSwitch)) };
				lights.GetComponent<GameItem_SceneEventDispatcher>().targetList[0].GetComponent<Light>().enabled = false;
				lift = Parsable("TwoStateObject_Lift");
				lift.transform.position = new Vector3(0, 5, 0);
				GameItem_TwoStateObject two = lift.AddComponent<GameItem_TwoStateObject>();
				// Deactivating moves the lift to LiftDown at the origin, and activating returns it
				// to its start at (0, 5, 0). A click dispatches mouseEvent.
				two.inactiveLocation = Obj("LiftDown").transform; two.mouseEvent = "Level1_1.liftClicked";
				alarm = Parsable("Alarm_Main", typeof(Light), typeof(MeshRenderer), typeof(AudioSource));
				alarm.GetComponent<Light>().enabled = false;
				alarm.GetComponent<AudioSource>().clip = new AudioClip { name = "siren" };
				steam = Parsable("ParticleEmitter_Steam", typeof(ParticleEmitter));
				flow = Obj("Current", null, typeof(UnderwaterCurrentFlow));
				arrow = Obj("Arrow1", flow.transform, typeof(Arrow), typeof(ChildTrigger));
				arrow.GetComponent<Arrow>().arrowLength = 3;
			});
			sound.GetComponent<AudioSource>().Play();
			SceneEvent(sound, "Stop");
			Assert.False(sound.GetComponent<AudioSource>().isPlaying);

			SceneEvent(cull, "Hide");
			Assert.False(hidden.transform.GetChild(0).GetComponent<MeshRenderer>().enabled);
			SceneEvent(cull, "Show");
			Assert.True(hidden.transform.GetChild(0).GetComponent<MeshRenderer>().enabled);

			Event("Level1_1.lightsOn", Objects + "SceneEventDispatcher_Lights", "Turn On");
			Event("Level1_1.liftDown", Objects + "TwoStateObject_Lift", "deactivate");
			Event("Level1_1.liftUp", Objects + "TwoStateObject_Lift", "activate");
			// The lift's mouse event name is wired to the alarm, so clicking the lift turns the
			// alarm on.
			Event("Level1_1.liftClicked", Objects + "Alarm_Main", "on");
			Event("Level1_1.alarmOff", Objects + "Alarm_Main", "off");
			Event("Level1_1.steamOn", Objects + "ParticleEmitter_Steam", "on");
			Dispatch("Level1_1.lightsOn");
			Assert.True(GameObject.Find("Lamp").GetComponent<Light>().enabled);

			Dispatch("Level1_1.liftDown");
			Assert.Equal(Vector3.zero, lift.transform.position);
			Dispatch("Level1_1.liftUp");
			Assert.Equal(new Vector3(0, 5, 0), lift.transform.position);
			lift.SendMessage("OnMouseDown");
			Assert.True(alarm.GetComponent<Light>().enabled);
			// The alarm's siren plays on a loop while its light is on.
			Assert.True(alarm.GetComponent<AudioSource>().isPlaying && alarm.GetComponent<AudioSource>().loop);
			EngineHost.Wait(0.75f);
			// After 0.75 s the alarm has dimmed its light below 0.5 and hidden its renderer, so it
			// pulses instead of staying lit.
			Assert.True(alarm.GetComponent<Light>().intensity < 0.5f && !alarm.GetComponent<MeshRenderer>().enabled);
			Dispatch("Level1_1.alarmOff");
			Assert.False(alarm.GetComponent<AudioSource>().isPlaying);

			Assert.False(steam.GetComponent<ParticleEmitter>().emit);
			Dispatch("Level1_1.steamOn");
			Assert.True(steam.GetComponent<ParticleEmitter>().emit);

			// Pointing the arrow along +x sets the current's direction.
			arrow.transform.rotation = Quaternion.LookRotation(Vector3.right);
			arrow.SendMessage("OnTriggerEnter", Other);
			UnderwaterCurrentFlow current = flow.GetComponent<UnderwaterCurrentFlow>();
			// The current takes the arrow's length of 3 as its strength and the arrow's forward as
			// its normal, and the arrow turns green.
			Assert.Equal(3f, current.Strength, 3);
			Assert.Equal(1f, current.Normal.x, 3);
			Assert.Equal(Arrow.ColorName.Green, arrow.GetComponent<Arrow>().arrowColor);
			// "flow off" drops the strength to 0.
			SceneEvent(flow, "flow off");
			Assert.Equal(0f, current.Strength);

		}

		[Fact]
		public void LogInConsoleAreaIsSetUpByTheControllerAndActivatesOnTheButton()
		{
			GameObject player = null, areaObject = null, console = null;
			Level("HeroFactory", () =>
			{
				player = Player(new Vector3(0, 0, -3));
				GameObject logIn = Obj("LogIn Area");
				areaObject = Obj("Area", logIn.transform, typeof(GameItem_HeroFactoryArea));
				areaObject.GetComponent<GameItem_HeroFactoryArea>().snapLocator = Obj("Snap", logIn.transform).transform;
				console = Parsable("HFLogInConsole_Main");
				// The console and the area share the LogIn Area parent that the controller is
				// given; through it the area finds the console as its area class.
				console.transform.parent = logIn.transform;
				console.AddComponent<GameItem_HFLogInConsole>();
				Add<GameItem_HeroFactoryController>(Parsable("HeroFactoryController_Main"), c => c.logInConsoleArea = logIn);
			});
			GameItem_HeroFactoryArea area = areaObject.GetComponent<GameItem_HeroFactoryArea>();
			Assert.Same(console.GetComponent<GameItem_HFLogInConsole>(), area.GetAreaClass());
			// Only the player's controller entering marks the area's trigger active.
			areaObject.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			Assert.True(area.triggerActive);
			Event("Level1_1.logInButton", Objects + "HFLogInConsole_Main", "LogInBtn");
			Dispatch("Level1_1.logInButton");
			Assert.False(player.GetComponent<Targetable>().isActiveTarget);
			// After LogInBtn the player loses control and, 1.2 s later, stands at the origin where
			// the Snap locator is.
			EngineHost.Wait(1.2f);
			Assert.Equal(Vector3.zero, player.transform.position);
			// Leaving the area clears the trigger and gives control back.
			areaObject.SendMessage("OnTriggerExit", player.GetComponent<CharacterController>());
			Assert.False(area.triggerActive);
			Assert.True(player.GetComponent<Targetable>().isActiveTarget);
		}

		// an action area prefab as the scene's ActionAreaReference points at it, with the can/can't visuals and the locked pop-up
		static ActionAreaReference ActionArea(string name, EActionType type, int level, Vector3 at, Transform target = null)
		{
			// Each call builds its own prefab, so the jump and climb areas do not share one.
			GameObject prefab = EngineHost.Prefab("ActionArea");
			GameItem_ActionArea area = prefab.AddComponent<GameItem_ActionArea>();
			area.visualIndicator = Obj("Indicator", prefab.transform);
			// The trigger child passes entries up through ChildTrigger; the tests send them to
			// this child by its name.
			Obj("trigger", prefab.transform, typeof(BoxCollider), typeof(ChildTrigger));
			area.canJumpObject = EngineHost.Prefab("CanJump"); area.cantJumpObject = EngineHost.Prefab("CantJump");
			area.canClimbObject = EngineHost.Prefab("CanClimb"); area.cantClimbObject = EngineHost.Prefab("CantClimb");
			// The climb visuals need a MeshFilter, while the other visuals get none.
			area.canClimbObject.AddComponent<MeshFilter>(); area.cantClimbObject.AddComponent<MeshFilter>();
			area.canAttackObject = EngineHost.Prefab("CanAttack"); area.cantAttackObject = EngineHost.Prefab("CantAttack");
			area.reqX = EngineHost.Prefab("ReqX");
			// The ReqX pop-up holds a renderer child named Level.
			Obj("Level", area.reqX.transform, typeof(MeshRenderer));
			GameObject go = Obj(name);
			go.transform.position = at;
			// The reference creates the area from the prefab as it wakes, so type, required level
			// and shoot target must be set first.
			return Add<ActionAreaReference>(go, r => { r.prefab = prefab; r.actionType = type; r.itemLevelNeeded = level; r.shootTarget = target; });
		}

		[Fact]
		public void ActionAreasLockByHeroItemLevelExplainAndSendJumps()
		{
			GameObject player = null;
			ActionAreaReference jump = null, climb = null;
			Level("Level1_1", () =>
			{
				player = Player(Vector3.zero);
				// The jump area is 2 units from the player, close enough to react, while the
				// ladder is 50 units away.
				jump = ActionArea("Ramp", EActionType.JUMP, 2, new Vector3(0, 0, 2));
				climb = ActionArea("Ladder", EActionType.CLIMB, 2, new Vector3(50, 0, 0));
			});
			GameItem_PlayerSkeleton skeleton = player.GetComponent<GameItem_PlayerSkeleton>();
			GameItem_ActionArea area = jump.LastInstance.GetComponent<GameItem_ActionArea>();
			TreeItem message = Data("events.HeroFactory.lockedJumpMessage");
			EngineHost.Frames(3);
			// The jump needs level 2, so three frames in it is locked and its cutscene has played
			// once.
			Assert.False(area.isAbleToAction);
			Assert.Single(TestGame.Log, "Log: PLAYING CUTSCENE: LockedJumpCutScene");
			// The locked message names the item to upgrade, foot01, and the level needed, 2.
			Assert.Equal("foot01", message.getItem("itemId").Value.String);
			Assert.Equal(2, message.getItem("level").Value.Int);
			Assert.True(Within(2f, () => Shown("Your feet need upgrading to make this jump.")));
			// Clearing the item id shows that walking back fills it in again without replaying the
			// cutscene.
			message.getItem("itemId").Value.String = "";
			// walking away and back explains again with the message alone
			player.transform.position = new Vector3(0, 0, 20);
			EngineHost.Frames(2);
			player.transform.position = Vector3.zero;
			EngineHost.Frames(2);
			Assert.Equal("foot01", message.getItem("itemId").Value.String);
			Assert.Single(TestGame.Log, "Log: PLAYING CUTSCENE: LockedJumpCutScene");

			Assert.True(climb.LastInstance.collider.enabled);	// the locked ladder blocks the way
			// Raising the left foot item a level, followed by Upgraded, unlocks the jump and
			// removes the ladder's blocking collider.
			skeleton.leftFootHeroItem.state.levelUp(skeleton.leftFootHeroItem.state.currentCharIndex);
			SceneEvent(jump.gameObject, "Upgraded");
			SceneEvent(climb.gameObject, "Upgraded");
			Assert.True(area.isAbleToAction);
			Assert.False(climb.LastInstance.collider.enabled);
			// A player entering the unlocked jump trigger plays jump_horizontal, and the climb
			// trigger plays jump_vertical once the jump has had 1.5 s to finish.
			jump.LastInstance.transform.Find("trigger").gameObject.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("jump_horizontal"));
			EngineHost.Wait(1.5f);
			climb.LastInstance.transform.Find("trigger").gameObject.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("jump_vertical"));
		}

		[Fact]
		public void ShootAndMeleeAreasHoldTheirTargetsUntilTheWeaponsAreUpgraded()
		{
			GameObject player = null;
			Targetable shotTarget = null, smashTarget = null;
			ActionAreaReference shoot = null, melee = null;
			Level("Level1_1", () =>
			{
				player = Player(Vector3.zero);
				shotTarget = Obj("GooValve", null, typeof(Targetable)).GetComponent<Targetable>();
				smashTarget = Obj("GooWall", null, typeof(Targetable)).GetComponent<Targetable>();
				// The shoot area holds the valve target and the melee area, 50 units off, holds
				// the wall.
				shoot = ActionArea("Valve", EActionType.SHOOT, 2, new Vector3(0, 0, 2), shotTarget.transform);
				melee = ActionArea("Wall", EActionType.MELEE, 2, new Vector3(50, 0, 0), smashTarget.transform);
			});
			GameItem_PlayerSkeleton skeleton = player.GetComponent<GameItem_PlayerSkeleton>();
			EngineHost.Frames(3);
			Assert.False(shotTarget.isActiveTarget);
			Assert.Contains("Log: PLAYING CUTSCENE: LockedShootCutScene", TestGame.Log);
			// The shoot message names the skeleton's long-ranged item as the one to upgrade.
			Assert.Equal(skeleton.longRangedHeroItem.name, Data("events.HeroFactory.lockedShootMessage.itemId").Value.String);
			Assert.True(Within(2f, () => Shown("Your weapon needs upgrading to break this.")));
			Dismiss();
			// Moving to (50, 0, -2) brings the player next to the melee area, which plays its own
			// locked cutscene and message.
			player.transform.position = new Vector3(50, 0, -2);
			Assert.True(Within(2f, () => TestGame.Log.Contains("Log: PLAYING CUTSCENE: LockedMeleeCutScene")));
			Assert.False(smashTarget.isActiveTarget);
			Assert.True(Within(2f, () => Shown("Your melee weapon needs upgrading to smash this.")));

			foreach (HeroItem item in new[] { skeleton.longRangedHeroItem, skeleton.shortRangedHeroItem }) item.state.levelUp(item.state.currentCharIndex);
			SceneEvent(shoot.gameObject, "Upgraded");
			SceneEvent(melee.gameObject, "Upgraded");
			EngineHost.Frame();
			// After both weapons level up, a target becomes active only while the player is near
			// its area; the wall becomes active as melee only.
			Assert.True(smashTarget.isActiveTarget && smashTarget.isMeleeOnly);
			Assert.False(shotTarget.isActiveTarget);
			player.transform.position = Vector3.zero;
			EngineHost.Frame();
			// Back at the origin, the valve is active and the wall is not.
			Assert.True(shotTarget.isActiveTarget);
			Assert.False(smashTarget.isActiveTarget);
		}

		[Fact]
		public void TutorialSpawnsPiecesHoldsTanksAndTellsProgressWithTheHelpCondition()
		{
			GameObject player = null, tutorial = null, tank = null, melee = null, condition = null;
			Level("Level1_1", () =>
			{
				player = Player(new Vector3(0, 0, -20));
				tutorial = Parsable("TutorialControls_Main");
				Obj("Step", Obj("Path Pickups", tutorial.transform).transform);
				tank = Obj("GooTank", null, typeof(Targetable));
				melee = Obj("MeleeGooTank", null, typeof(Targetable));
				// Two pickup locations; both become legoPiece1 pickups and the Path Pickups step
				// gives one legoPiece2.
				Add<GameItem_TutorialControls>(tutorial, c => { c.gooTanks = new[] { tank }; c.meleeGooTank = melee; c.pickUplocations = new[] { Obj("Piece1"), Obj("Piece2") }; });
				condition = Parsable("HelpPopUpTutorialCondition_Tanks");
				GameItem_HelpPopUpTutorialCondition help = condition.AddComponent<GameItem_HelpPopUpTutorialCondition>();
				// The help condition shows Tutorial_JumpHelp and dispatches its listed event,
				// which enables the goo tanks.
				help.zibHelpTextId = "Tutorial_JumpHelp"; help.eventIds = new[] { "Level1_1.enableGooTanks" };
			}, newPlayer: true);
			// The entry message appears only because the level was loaded for a new player.
			Assert.True(Within(3f, () => Shown("This is villain storage. Collect the pieces and find the wall.")));	// a new player's entry
			Dismiss();
			Assert.False(tank.GetComponent<Targetable>().isActiveTarget);
			Assert.False(melee.GetComponent<Targetable>().isActiveTarget);
			Assert.Equal(2, Pickups("legoPiece1").Length);
			Assert.Single(Pickups("legoPiece2"));
			// No object named Piece1 remains once the tutorial has spawned its pieces.
			Assert.Null(GameObject.Find("Piece1"));
			Collect(Pickups("legoPiece2")[0]);
			Assert.True(Within(2f, () => Shown("Well done! Collect all the pieces.")));
			foreach (GameObject piece in Pickups("legoPiece1")) Collect(piece);
			Assert.True(Within(3f, () => Shown("You have every piece. Move on!")));

			// A collider other than the player's does not set off the help condition.
			condition.SendMessage("OnTriggerEnter", Other);
			Assert.False(tank.GetComponent<Targetable>().isActiveTarget);
			condition.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			Assert.True(tank.GetComponent<Targetable>().isActiveTarget);
			// The condition writes its help id into the help pop-up data before the text is shown.
			Assert.Equal("Tutorial_JumpHelp", Data("events.CommonGame.helpPopUp.helpId").Value.String);
			Assert.True(Within(3f, () => Shown("Run up the ramp to jump the gap.")));
			Dismiss();

			// The meleeGooTank scene event activates the melee tank and shows its help.
			SceneEvent(tutorial, "meleeGooTank");
			Assert.True(melee.GetComponent<Targetable>().isActiveTarget);
			Assert.True(Within(3f, () => Shown("Get close and smash this goo tank.")));
			Dismiss();
			// Destroying the last goo tank brings the "destroyed" message, and after it no help
			// dialog remains.
			UnityEngine.Object.Destroy(tank);
			Assert.True(Within(3f, () => Shown("Goo tanks destroyed!")));
			Dismiss();
			Assert.True(Within(3f, () => !FacadeManager.screenFacade.isHelpDialogShowing()));

			// the help that has the player try the wall gives the player control back once it is dismissed
			player.GetComponent<ThirdPersonController>().DisableController();
			// Setting the help id and dispatching the pop-up shows that help without the
			// condition.
			Data("events.CommonGame.helpPopUp.helpId").Value.String = "HF_intro_tryBlastingWallNow";
			Dispatch("CommonGame.helpPopUp");
			Assert.True(Within(3f, () => Shown("Now try blasting the wall with your upgraded gun.")));
			Dismiss();
			EngineHost.Frames(2);
			Assert.True(player.GetComponent<Targetable>().isActiveTarget);
		}

		[Fact]
		public void ToxicSludgeFadesInHurtsWhatStandsInItEveryHalfSecondAndDriesUp()
		{
			GameObject player = null, sludge = null;
			Level("Level1_1", () =>
			{
				player = Player(new Vector3(0, 0, -20));
				sludge = Obj("Sludge", null, typeof(GameItem_ToxicSludge));
				Obj("SludgeCollider", sludge.transform, typeof(BoxCollider), typeof(ChildTrigger));
				Obj("Smoke", sludge.transform, typeof(ParticleEmitter));
				Obj("Decal", sludge.transform, typeof(MeshRenderer));
			});
			GameItem_ToxicSludge toxic = sludge.GetComponent<GameItem_ToxicSludge>();
			GameObject trigger = sludge.transform.Find("SludgeCollider").gameObject;
			MeshRenderer decal = sludge.transform.Find("Decal").GetComponent<MeshRenderer>();
			// The decal is hidden until sludge is spawned.
			Assert.False(decal.enabled);
			toxic.SpawnSludge(4, 4, 10, player.transform);
			Assert.True(decal.enabled && toxic.HasSludge());
			Assert.True(sludge.transform.Find("Smoke").GetComponent<ParticleEmitter>().emit);
			EngineHost.Wait(1f);
			int health = Stats.Health;
			// A second after spawning, standing in the sludge costs health. A second stay straight
			// after costs nothing, as the damage is spaced in time.
			trigger.SendMessage("OnTriggerStay", player.GetComponent<CharacterController>());
			Assert.True(Stats.Health < health);
			health = Stats.Health;
			trigger.SendMessage("OnTriggerStay", player.GetComponent<CharacterController>());
			Assert.Equal(health, Stats.Health);
			EngineHost.Wait(3.1f);
			// About 4.1 s after spawning, the sludge has dried up and standing in it does no harm.
			Assert.False(decal.enabled || toxic.HasSludge());
			trigger.SendMessage("OnTriggerStay", player.GetComponent<CharacterController>());
			Assert.Equal(health, Stats.Health);
		}

		[Fact]
		public void PathEndNodesStartThePlayerFollowingAndLocatorTeleports()
		{
			GameObject player = null;
			GameItem_PathNode[] nodes = new GameItem_PathNode[3];
			Level("Level1_1", () =>
			{
				player = Player(Vector3.zero);
				GameItem_Path path = Parsable("Path_Main").AddComponent<GameItem_Path>();
				for (int i = 0; i < 3; i++)
				{
					nodes[i] = Parsable("PathNode_" + i).AddComponent<GameItem_PathNode>();
					// Nodes sit at x 0, 10 and 20 and are added to the path in that order, so
					// nodes 0 and 2 are its ends.
					nodes[i].transform.position = new Vector3(i * 10, 0, 0);
					path.nodes.Add(nodes[i]);
				}
				Parsable("Locator_Start").transform.position = new Vector3(5, 1, 5);
			});
			PathFollower follower = player.transform.Find("follower").GetComponent<PathFollower>();
			// Entering the middle node does not start following.
			nodes[1].gameObject.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			Assert.Null(follower.Node);
			nodes[2].gameObject.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			// Entering the end node starts the follower backwards, sitting at the node whose Next
			// is that end node.
			Assert.True(follower.Backwards);
			Assert.Same(nodes[2], follower.Node.Next);
			Assert.Contains("Log: Follow mode activated for PlayerSkeleton_03", TestGame.Log);

			// The locator attribute names the object and its GameItem; the teleport puts the
			// player at (5, 1, 5).
			Event("Level1_1.teleportToStart", "facades.gameSceneFacade", "teleportPlayer", "locator=\"Locator_Start:GameItem\"");
			Dispatch("Level1_1.teleportToStart");
			Assert.Equal(new Vector3(5, 1, 5), player.transform.position);
		}

		// the hub's nodes, one for each connector the hero items use; opening the hero manager brings them in (in the
		// tutorial only the gun's answers, the others come in disabled), they answer the mouse, and a click takes them all out
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void HeroManagerNodesComeInWhenItOpensAnswerTheMouseAndAllGoOutOnAClick(bool newPlayer)
		{
			// One id for each node. Index 3, "09", is the gun's node and index 2, "05", the
			// sword's.
			string[] ids = { "01", "03", "05", "09", "13" };
			GameItem_node[] nodes = new GameItem_node[ids.Length];
			Level("HeroFactory", () =>
			{
				Player(Vector3.zero);
				for (int i = 0; i < ids.Length; i++)
				{
					GameObject go = Parsable("node_" + ids[i]);
					// x is 1.5 times i minus 4.5, so the nodes sit at -4.5, -3, -1.5, 0 and 1.5,
					// all at height 1.5.
					go.transform.position = new Vector3(1.5f * i - 4.5f, 1.5f, 0);
					// One UV with x 0.25 marks a node as not highlighted; hovering moves it to
					// 0.75.
					go.AddComponent<MeshFilter>().mesh.uv = new[] { new Vector2(0.25f, 0) };
					// set runs inside Add before i changes, so capturing the loop variable gives
					// each node its own id.
					nodes[i] = Add<GameItem_node>(go, n => { n.id = ids[i]; n.waypointObjectArray = new[] { Obj("W0").transform, Obj("W1").transform, Obj("W2").transform, null }; });
				}
			}, newPlayer);
			// Twelve frames after the load every node is still out; it takes the showHeroManager
			// event to bring them in.
			EngineHost.Frames(12);
			Assert.All(nodes, n => Assert.Equal(ENodeState.OUT, n.currentState));
			Dispatch("HeroFactory.showHeroManager");
			EngineHost.Frames(12);
			foreach (GameItem_node n in nodes)
			{
				bool answers = !newPlayer || n.id == "09";
				Assert.Equal(answers ? ENodeState.IN : ENodeState.FADING_IN, n.currentState);
				// Only a node that answers the mouse gets a MeshCollider; a new player's nodes
				// other than "09" stay fading in without one.
				Assert.Equal(answers, n.GetComponent<MeshCollider>() != null);
			}
			// the hero manager screen points the mouse at the nodes through the main camera
			Camera camera = FacadeManager.gameSceneFacade.findMainCamera();
			// WorldToScreenPoint measures y from the bottom while the mouse is measured from the
			// top, so y is flipped. A node at screen y 100 on a 600-high screen is pointed at with
			// 500.
			Func<GameItem_node, Vector2> on = n => { Vector3 at = camera.WorldToScreenPoint(n.transform.position); return new Vector2(at.x, UnityEngine.Screen.height - at.y); };
			GameItem_node gun = nodes[3], sword = nodes[2];
			EngineHost.SetMouse(on(sword).x, on(sword).y);
			EngineHost.Frame();
			// Hovering highlights the sword only when it answers, and moving the mouse to the
			// corner clears the gun's highlight.
			Assert.Equal(newPlayer ? 0.25f : 0.75f, sword.GetComponent<MeshFilter>().mesh.uv[0].x, 3);
			EngineHost.SetMouse(on(gun).x, on(gun).y);
			EngineHost.Frame();
			Assert.Equal(0.75f, gun.GetComponent<MeshFilter>().mesh.uv[0].x, 3);
			EngineHost.SetMouse(0, 0);
			EngineHost.Frame();
			Assert.Equal(0.25f, gun.GetComponent<MeshFilter>().mesh.uv[0].x, 3);
			EngineHost.ClickAt(on(gun).x, on(gun).y);
			EngineHost.Frame();
			// A click on the gun's node records "09" as the pressed node. Twelve frames later all
			// nodes are out and their colliders are gone.
			Assert.Equal("09", Data("events.HeroManager.nodePressScreen.node").Value.String);
			EngineHost.Frames(12);
			Assert.All(nodes, n => Assert.Equal(ENodeState.OUT, n.currentState));
			Assert.All(nodes, n => Assert.Null(n.GetComponent<MeshCollider>()));
		}

		[Fact]
		public void AchievementDoodadChangesStatsWithinItsTimerAndStatCheck()
		{
			SceneAchievementDoodad counter = null, timed = null;
			Level("Level1_1", () =>
			{
				counter = Obj("Counter", null, typeof(SceneAchievementDoodad)).GetComponent<SceneAchievementDoodad>();
				counter.key = "shotsFired"; counter.intValue = 2;
				// Increments are checked against the stat itself: each applies only while
				// shotsFired is below 3.
				counter.checkAgainstOtherStat = "shotsFired"; counter.checkAgainstOtherStatOperator = "<"; counter.checkAgainstOtherStatValue = "3";
				timed = Obj("Timed", null, typeof(SceneAchievementDoodad)).GetComponent<SceneAchievementDoodad>();
				timed.key = "canMachineClicks"; timed.intValue = 5; timed.generalGameStat = true;
				// Increments count only while the started timer is under 2 s, and this doodad
				// writes to the general stats.
				timed.timedAchievementDuration = 2; timed.timerAction = SceneAchievementDoodad.ESADtimerAction.TIME_LESS_THAN_DURATION;
			});
			SceneEvent(counter.gameObject, "Increment Int");
			// Traced: 0 is below 3, so shotsFired becomes 2. The second call passes at 2 and makes
			// 4, and the third is refused at 4, leaving 4.
			Assert.Equal(2, Stat(1, "shotsFired"));
			SceneEvent(counter.gameObject, "Increment Int");
			SceneEvent(counter.gameObject, "Increment Int");
			Assert.Equal(4, Stat(1, "shotsFired"));

			EngineHost.Wait(2f);
			SceneEvent(timed.gameObject, "Increment Int");
			// Before Start Timer, an increment is refused even after 2 s.
			Assert.Equal(0, Stat(0, "canMachineClicks"));
			SceneEvent(timed.gameObject, "Start Timer");
			EngineHost.Wait(1f);
			SceneEvent(timed.gameObject, "Increment Int");
			// One second into the timer, the increment of 5 applies; at 2.1 s it is refused and
			// the stat stays 5.
			Assert.Equal(5, Stat(0, "canMachineClicks"));
			EngineHost.Wait(1.1f);
			SceneEvent(timed.gameObject, "Increment Int");
			Assert.Equal(5, Stat(0, "canMachineClicks"));
		}
	}
}
