/*
 * Runs the game's player, camera and combat code end to end inside a test host. Each test boots
 * the game and loads "Level1_1" while a LevelLoading handler builds the player skeleton, the main
 * camera and any extra objects the test passes in; the game's scene facade then finds the player.
 * Tests act through keys held for a number of frames, SendMessage calls, dispatched event tree
 * items or direct component calls. They advance simulated time with EngineHost frames and waits,
 * then assert on positions, health, mission stats, animations and trigger state. Every helper that
 * reads FacadeManager (Health, Stat, Event, CameraManager) needs LoadLevel to have run first.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The player, its weapons, the cameras and the combat triggers, on a level built as its scene holds them.
	public class PlayerCombatTests
	{
		/// <summary>
		/// Each name becomes an empty clip registered under that same name, and the tests call
		/// IsPlaying with several of these strings, so each one checked must appear here.
		/// </summary>
		static readonly string[] Clips = {
			"idle", "idle_look_around", "walk", "run", "walk_backwards", "strafe_left", "strafe_right", "jump_vertical", "jump_horizontal",
			"death", "fight_idle", "melee_attack", "swim_idle", "swim_slow", "swim_fast", "swim_death", "hit_reaction", "raise_the_roof_dance" };

		/// <summary>
		/// The offset is set after parenting, so it is local to the parent. For example, root at
		/// (0,1,0) and middleSpine at local (0,0.5,0) put the spine at world (0,1.5,0) while the
		/// player stands at the origin.
		/// </summary>
		static Transform Child(Transform parent, string name, Vector3 local = default(Vector3))
		{
			Transform child = new GameObject(name).transform;
			child.parent = parent;
			child.localPosition = local;
			return child;
		}

		// The scene's objects: the player skeleton with its bones, connectors and components, the camera manager and the main camera.
		static void BuildScene(Action<string> more)
		{
			GameObject player = new GameObject("PlayerSkeleton_03");
			// The CameraManager object and the test locators carry this same tag. Locators later
			// have a GameItem component that the test never adds.
			player.tag = "Parsable";
			player.layer = LayerMask.NameToLayer("Player");
			Transform spine = Child(Child(player.transform, "root", new Vector3(0, 1, 0)), "middleSpine", new Vector3(0, 0.5f, 0));
			// rightArm, rightElbow and rightWrist sit at local zero, so rightHand ends up at spine
			// plus (0.4,0,0.3), which is world (0.4,1.5,0.3).
			Transform hand = Child(Child(Child(Child(spine, "rightArm"), "rightElbow"), "rightWrist"), "rightHand", new Vector3(0.4f, 0, 0.3f));
			Child(player.transform, "aim", new Vector3(0, 1.5f, 3));
			// The path-follower test finds this component again by the child name "follower".
			Child(player.transform, "follower").gameObject.AddComponent<PathFollower>();
			// Makes CON_01 through CON_17 with two-digit names. Only CON_09 hangs under the right
			// hand; the others hang under the spine. Tests later count children on CON_09, CON_14
			// and CON_15.
			for (int i = 1; i <= 17; i++) Child(i == 9 ? hand : spine, "CON_" + i.ToString("00"));
			Animation animation = player.AddComponent<Animation>();
			foreach (string clip in Clips) animation.AddClip(new AnimationClip { name = clip }, clip);
			player.AddComponent<ThirdPersonController>();
			player.AddComponent<ThirdPersonPlayerAttack>();
			player.AddComponent<Targetable>();

			GameObject mainCamera = new GameObject("Main Camera");
			// The camera starts 5 units behind the player on z. The follow-camera test relies on
			// this start when it requires z > 2 after running.
			mainCamera.transform.position = new Vector3(0, 2, -5);
			mainCamera.AddComponent<Camera>();
			mainCamera.AddComponent<SpringFollowCamera>().target = player.transform;
			// No component is added here. The CameraManager property below reads a
			// GameItem_CameraManager back through the scene facade's reference named
			// "CameraManager".
			new GameObject("CameraManager").tag = "Parsable";
			// Runs after the base scene is built, so objects a test adds stand beside the player
			// in the same load. Tests store them in captured locals.
			if (more != null) more(Application.loadedLevelName);
		}

		// Boots the game and loads a level whose scene the host builds; GameSceneManager parses and registers it.
		static ThirdPersonController LoadLevel(Action<string> more = null)
		{
			TestGame.Boot();
			// Wraps BuildScene so the handler can be removed again by reference in the finally
			// block.
			Action<string> build = level => BuildScene(more);
			EngineHost.LevelLoading += build;
			try
			{
				Application.LoadLevel("Level1_1");
				// Pumps frames until the host reports the new level name, so the scene handler has
				// run before the player is looked up.
				TestGame.FramesUntil(() => Application.loadedLevelName == "Level1_1");
			}
			finally { EngineHost.LevelLoading -= build; }
			EngineHost.Frames(2);
			ThirdPersonController player = FacadeManager.gameSceneFacade.findPlayer();
			// On failure, the message is the log from the first line containing "starting game"
			// onward. If no line matches, FindIndex gives -1, Skip(-1) skips nothing, and the
			// whole log is shown.
			Assert.True(player != null, string.Join("\n", TestGame.Log.Skip(TestGame.Log.FindIndex(l => l.Contains("starting game")))));
			return player;
		}

		static float Health { get { return FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat; } }

		static float Stat(string key)
		{
			// Mission stats are stored as strings. InvariantCulture makes a value like "1.5" parse
			// the same on any machine locale.
			return float.Parse(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getStatValue(key), System.Globalization.CultureInfo.InvariantCulture);
		}


		// A dummy the scene stands at a place: a body (character controller bounds) on the enemy layer.
		static GameObject Body(string name, Vector3 position)
		{
			GameObject body = new GameObject(name);
			body.layer = LayerMask.NameToLayer("Enemy");
			body.transform.position = position;
			// A CharacterController with height 1 and radius 0.4 gives the dummy bounds. Bodies
			// placed at y=1 are centred at the player's spine height range.
			CharacterController shape = body.AddComponent<CharacterController>();
			shape.height = 1f;
			shape.radius = 0.4f;
			return body;
		}

		static TreeItem Event(params string[] pairs)
		{
			// Each call adds a new "hostEvent" item under the events tree. The caller still has to
			// dispatch it.
			TreeItem item = FacadeManager.Instance.getItem("events").addItem(TreeItem.createTreeItem("hostEvent"));
			// Arguments are read as key, value pairs. For example, Event("event", "select",
			// "mission", "3") creates child "event"="select" and child "mission"="3". An odd count
			// reads past the array end.
			for (int i = 0; i < pairs.Length; i += 2)
				item.getItem(pairs[i], TreeItem.CreationMode.Create).Value.String = pairs[i + 1];
			return item;
		}

		static ThirdPersonPlayerAttack Attack(ThirdPersonController player) { return player.GetComponent<ThirdPersonPlayerAttack>(); }

		static GameItem_CameraManager CameraManager
		{
			// The "as" cast yields null if the referenced game item is not a camera manager.
			get { return FacadeManager.gameSceneFacade.getGameItemReference("CameraManager").Value.GameItem as GameItem_CameraManager; }
		}


		static void Hold(KeyCode key, int frames)
		{
			EngineHost.PressKey(key);
			EngineHost.Frames(frames);
			EngineHost.ReleaseKey(key);
			// One extra frame after release lets the release be processed before the caller
			// asserts. Hold(UpArrow, 30) therefore spans 31 frames, 30 of them with the key down.
			EngineHost.Frame();
		}

		[Fact]
		public void ArrowKeysWalkThePlayerAwayFromTheCamera()
		{
			ThirdPersonController player = LoadLevel();
			Vector3 start = player.transform.position;
			Hold(KeyCode.UpArrow, 30);
			// 30 frames of forward input must carry the player more than a unit along +z, away
			// from the camera behind it.
			Assert.True(player.transform.position.z - start.z > 1f, "moved " + (player.transform.position - start));
			Assert.True(Stat("metersWalked") > 1f);
			// Any log line starting with "Exception" fails the test even when the movement checks
			// pass.
			Assert.DoesNotContain(TestGame.Log, line => line.StartsWith("Exception"));
		}

		[Fact]
		public void HeroItemEventsBuildWeaponsOnTheConnectors()
		{
			ThirdPersonController player = LoadLevel();
			GameItem_PlayerSkeleton skeleton = player.GetComponent<GameItem_PlayerSkeleton>();
			// These are the hero items the loaded level gives the skeleton before any change
			// event.
			Assert.Equal("gun01", skeleton.longRangedHeroItem.name);
			Assert.Equal("sword01", skeleton.shortRangedHeroItem.name);
			// This reuses an existing event item from the tree and overwrites its fields, rather
			// than building one with Event().
			TreeItem change = FacadeManager.Instance.getItem("events.HeroManager.heroItemChange03");
			change.getItem("connectorName").Value.String = "CON_09";
			change.getItem("heroItemLookUp").Value.String = "gun02";
			change.getItem("avatar").Value.String = "Rocka";
			FacadeManager.Instance.publicDispatchEvent(change);
			EngineHost.Frame();
			Assert.Equal("gun02", skeleton.longRangedHeroItem.name);
			// CON_09 is the connector under the right hand. Exactly one child means the new gun
			// was built there once.
			Assert.Equal(1, skeleton.Armour.GetConnector("CON_09").transform.childCount);
			// The change is also written to the persistent avatar data, under the avatar name and
			// connector path used in the event.
			Assert.Equal("gun02", FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.avatarDataFacade.Rocka.CON_09.heroItemId").Value.String);
		}

		[Fact]
		public void ScriptedEventsMoveAnimateAndKnockThePlayerBack()
		{
			ThirdPersonController player = LoadLevel(level => { GameObject pad = new GameObject("Locator_Pad"); pad.tag = "Parsable"; pad.transform.position = new Vector3(4, 0, 3); });
			TreeItem move = Event("target", "facades.gameSceneFacade", "event", "PLAYER_movePlayer", "moveTime", "1", "moveComplete", "false");
			// The move target is passed as a GameItem reference, not a string. The pad gets its
			// GameItem because it is tagged for parsing.
			move.getItem("targetReference", TreeItem.CreationMode.Create).Value.GameItem = GameObject.Find("Locator_Pad").GetComponent<GameItem>();
			FacadeManager.Instance.publicDispatchEvent(move);
			// With moveTime 1, a 1.2 s wait leaves a margin. The event item's own moveComplete
			// field is expected to be flipped to true.
			EngineHost.Wait(1.2f);
			Assert.True(move.getItem("moveComplete").Value.Bool);
			// Only the horizontal distance is compared, because both points are flattened to y=0.
			Assert.True(Vector3.Distance(new Vector3(4, 0, 3), new Vector3(player.transform.position.x, 0, player.transform.position.z)) < 0.1f);

			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade", "event", "PLAYER_playAnim", "animId", "raise_the_roof_dance"));
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("raise_the_roof_dance"));
			// A scripted animation takes control away from the player.
			Assert.False(player.isEnabled);
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade", "event", "PLAYER_abortScriptedAnim"));
			// No frame passes after the abort, so stopping the animation and re-enabling the
			// player must happen during dispatch itself.
			Assert.False(player.animation.IsPlaying("raise_the_roof_dance"));
			Assert.True(player.isEnabled);

			Vector3 before = player.transform.position;
			TreeItem knockback = FacadeManager.Instance.getItem("events.CommonGame.knockbackPlayer");
			knockback.getItem("direction").Value.Vector3 = new Vector3(0, 0, -1);
			FacadeManager.Instance.publicDispatchEvent(knockback);
			EngineHost.Frames(10);
			// A unit direction of (0,0,-1) must push the player more than a unit backwards within
			// 10 frames.
			Assert.True(player.transform.position.z < before.z - 1f);
		}

		[Fact]
		public void ActionAreasMakeThePlayerJumpGapsAndClimb()
		{
			ThirdPersonController player = LoadLevel();
			player.gameObject.SendMessage("PlayerGapJump", new Vector3(0, 0, 6));
			// The jump state is set during the SendMessage call, but the animation is only
			// expected one frame later.
			Assert.True(player.IsJumping());
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("jump_horizontal"));
			EngineHost.Wait(1f);
			Assert.False(player.IsJumping());
			Assert.True(player.transform.position.z > 1f);
			// After the 1 s wait, the landing must be back at ground height to three decimals.
			Assert.Equal(0f, player.transform.position.y, 3);

			float ground = player.transform.position.y, top = ground;
			player.gameObject.SendMessage("PlayerVerticalJump", player.transform.position + new Vector3(0, 3, 0));
			// Samples the height every frame and keeps the maximum, because only the peak and the
			// final rest height are checked.
			for (int i = 0; i < 60; i++) { EngineHost.Frame(); top = Mathf.Max(top, player.transform.position.y); }
			Assert.True(top > ground + 2.5f, "rose to " + top);
			Assert.Equal(ground, player.transform.position.y, 3);
		}

		[Fact]
		public void ZeroHealthKillsThePlayerWhoRespawnsAtTheCheckpoint()
		{
			// The respawn check expects this object's exact position, (10,0,10).
			ThirdPersonController player = LoadLevel(level => new GameObject("Start").transform.position = new Vector3(10, 0, 10));
			float full = Health;
			// A 200 damage hit through the Shootable path must leave health at exactly 0, not
			// below it.
			player.GetComponent<Targetable>().Shootable.HitByProjectile(new ProjectileInfo { damage = 200 });
			Assert.True(player.IsDead());
			Assert.Equal(0f, Health);
			TreeItem knockback = FacadeManager.Instance.getItem("events.CommonGame.knockbackPlayer");
			knockback.getItem("direction").Value.Vector3 = new Vector3(0, 0, -5);
			FacadeManager.Instance.publicDispatchEvent(knockback);
			Hold(KeyCode.UpArrow, 10);
			// Neither the knockback nor 10 frames of forward input may move a dead player; z stays
			// at 0 to two decimals.
			Assert.Equal(0f, player.transform.position.z, 2);
			EngineHost.Frames(5);
			Assert.True(player.animation.IsPlaying("death"));
			EngineHost.Wait(2.5f);
			// About 2.5 s after death, the player is alive again, at full health and at the Start
			// position.
			Assert.False(player.IsDead());
			Assert.Equal(full, Health);
			Assert.Equal(new Vector3(10, 0, 10), player.transform.position);
		}

		[Fact]
		public void ControllerManagerDisablesAndEnablesThePlayer()
		{
			ThirdPersonController player = LoadLevel();
			ControllerManager.DisableAll();
			Hold(KeyCode.UpArrow, 10);
			// With all controllers disabled, input moves nothing, and the player also stops being
			// an active target.
			Assert.Equal(0f, player.transform.position.z, 2);
			Assert.False(player.GetComponent<Targetable>().isActiveTarget);
			ControllerManager.EnableAll();
			Hold(KeyCode.UpArrow, 10);
			Assert.True(player.transform.position.z > 0.2f);
			Assert.True(player.GetComponent<Targetable>().isActiveTarget);
		}

		[Fact]
		public void PathFollowerCarriesThePlayerAlongItsNodesToTheEnd()
		{
			GameItem_PathNode first = null, last = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				first = new GameObject("Node_A").AddComponent<GameItem_PathNode>();
				first.transform.position = new Vector3(0, 0, 2);
				last = new GameObject("Node_B").AddComponent<GameItem_PathNode>();
				last.transform.position = new Vector3(0, 0, 6);
			});
			// The nodes are linked after LoadLevel returns, that is, after the scene has been
			// parsed.
			first.Next = last;
			last.Prev = first;
			player.transform.Find("follower").GetComponent<PathFollower>().Follow(first, false);
			Assert.True(player.followMode);
			// Forward input is held while in follow mode. Passing z 5 means the player reached
			// near node B at z 6, and follow mode must end there.
			Hold(KeyCode.UpArrow, 60);
			Assert.True(player.transform.position.z > 5f, "at " + player.transform.position);
			Assert.False(player.followMode);
		}

		[Fact]
		public void NearestActiveTargetInRangeIsAcquiredAndLost()
		{
			GameObject near = null, far = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				near = Body("Near", new Vector3(0, 1, 2.5f));
				near.AddComponent<Targetable>();
				far = Body("Far", new Vector3(0.5f, 1, 3));
				far.AddComponent<Targetable>();
			});
			// Target acquisition is given 0.3 s. Near is 2.5 units away; Far, at (0.5,1,3), is
			// about 3.04 units away, so Near wins.
			EngineHost.Wait(0.3f);
			Assert.Equal(near.GetComponent<Targetable>(), Attack(player).CurrentTarget);
			// Clearing isActiveTarget makes the nearer dummy ineligible, and the next nearest is
			// picked on the following scan.
			near.GetComponent<Targetable>().isActiveTarget = false;
			EngineHost.Wait(0.3f);
			Assert.Equal(far.GetComponent<Targetable>(), Attack(player).CurrentTarget);
			Assert.Equal(PlayerSightline.TargetCanSeePlayer | PlayerSightline.PlayerCanSeeTarget, far.GetComponent<Targetable>().GetPlayerSightline(player.gameObject));
			// At z 40 the dummy is out of range, so no target remains.
			far.transform.position = new Vector3(0, 1, 40);
			EngineHost.Wait(0.3f);
			Assert.Null(Attack(player).CurrentTarget);
		}

		[Fact]
		public void FiringShootsAProjectileThatTakesHealthOffTheTarget()
		{
			ProjectileTrigger trigger = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				trigger = Body("Crate", new Vector3(0, 1, 3)).AddComponent<ProjectileTrigger>();
				trigger.targetHealth = 100;
				trigger.timesCanBeTriggered = 1;
			});
			EngineHost.Wait(0.3f);
			Assert.NotNull(Attack(player).CurrentTarget);
			// Reads the stat before firing, so the checks below compare against it rather than
			// against a fixed number.
			float shots = Stat("shotsFired");
			GameObject muzzle = player.GetComponent<GameItem_PlayerSkeleton>().longRangedMuzzleFlash;
			Assert.Equal("MuzzleEnd", muzzle.name);
			EngineHost.PressKey(KeyCode.LeftControl);
			EngineHost.Frame();
			// The muzzle flash is active on the frame the fire key goes down, and off again two
			// frames after release.
			Assert.True(muzzle.active);
			EngineHost.ReleaseKey(KeyCode.LeftControl);
			EngineHost.Frames(2);
			Assert.False(muzzle.active);
			Assert.Equal(shots + 1, Stat("shotsFired"));
			// Exactly one projectile exists after one shot.
			Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Projectile)));
			Hold(KeyCode.LeftControl, 1);
			// A second one-frame press straight after the first adds no shot.
			Assert.Equal(shots + 1, Stat("shotsFired"));
			EngineHost.Wait(0.5f);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(Projectile)));
			// After 0.5 s the projectile is gone, and the crate has lost exactly one gun hit of
			// damage; for example, a Damage of 10 would leave 90.
			Assert.Equal(100 - player.GetComponent<GameItem_PlayerSkeleton>().longRangedHeroItem.stats.Damage, trigger.targetHealth);
		}

		[Fact]
		public void MeleeStrikesTheHittableTargetAtTheHitTime()
		{
			MeleeTrigger trigger = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				trigger = Body("Vine", new Vector3(0, 1, 2)).AddComponent<MeleeTrigger>();
				trigger.targetHealth = 1000;
				trigger.timesCanBeTriggered = 1;
			});
			EngineHost.Wait(0.3f);
			Hold(KeyCode.LeftControl, 1);
			Assert.True(player.animation.IsPlaying("melee_attack"));
			// Health is unchanged right after the press, so melee damage is applied later in the
			// attack, not when the key goes down.
			Assert.Equal(1000f, trigger.targetHealth);
			EngineHost.Wait(4f);
			// Four seconds later, health has dropped by six times the sword's damage, and the
			// attack animation has ended.
			Assert.Equal(1000f - 6 * player.GetComponent<GameItem_PlayerSkeleton>().shortRangedHeroItem.stats.Damage, trigger.targetHealth);
			Assert.False(player.animation.IsPlaying("melee_attack"));
		}

		[Fact]
		public void LasersExplosionsAndShotsHurtThePlayer()
		{
			ThirdPersonController player = LoadLevel();
			float full = Health;
			player.gameObject.SendMessage("OnLaserDamage", 5f);
			// Each 5-point source lowers health by the same 3.65, so the totals after laser,
			// explosion and projectile are 3.65, 7.3 and 10.95.
			Assert.Equal(full - 3.65f, Health, 3);
			player.gameObject.SendMessage("OnExplosionDamage", 5f);
			Assert.Equal(full - 7.3f, Health, 3);
			Attack(player).HitByProjectile(new ProjectileInfo { damage = 5 });
			Assert.Equal(full - 10.95f, Health, 3);
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("hit_reaction"));
			// The hit sound plays on the object that holds the gun's muzzle flash. It is a looping
			// clip that has stopped one frame later.
			AudioSource sound = player.GetComponent<GameItem_PlayerSkeleton>().longRangedMuzzleFlash.transform.parent.audio;
			Assert.True(sound.isPlaying && sound.loop);
			Assert.Equal("electricity_shocking_loop_08", sound.clip.name);
			EngineHost.Frame();
			Assert.False(sound.isPlaying);
		}

		[Fact]
		public void AnimationFollowsIdleWalkAndRun()
		{
			ThirdPersonController player = LoadLevel();
			Assert.True(player.animation.IsPlaying("idle"));
			EngineHost.PressKey(KeyCode.UpArrow);
			// With the key held, walk is expected after 1 s and run after a further 4 s. Idle
			// returns 1 s after release.
			EngineHost.Wait(1f);
			Assert.True(player.animation.IsPlaying("walk"));
			EngineHost.Wait(4f);
			Assert.True(player.animation.IsPlaying("run"));
			EngineHost.ReleaseKey(KeyCode.UpArrow);
			EngineHost.Wait(1f);
			Assert.True(player.animation.IsPlaying("idle"));
		}

		[Fact]
		public void CameraManagerSelectsCamerasAndRunsTheKillCamera()
		{
			// The extra camera is not tagged for parsing. RefreshCameraList is called so the
			// manager's list includes it.
			ThirdPersonController player = LoadLevel(level => new GameObject("Tower Camera").AddComponent<Camera>());
			CameraManager.RefreshCameraList();
			Assert.Equal("Main Camera", CameraManager.GetSelectedCamera().name);
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade.gameSceneManager.objects.CameraManager", "event", "select", "camera", "Tower Camera"));
			Assert.True(CameraManager.GetCamera("Tower Camera").enabled);
			Assert.False(CameraManager.GetCamera("Main Camera").enabled);
			// The position travels as the text "0,10,0". The trailing "select" names the camera
			// chosen once the 1 s move ends.
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade.gameSceneManager.objects.CameraManager", "event", "transition to pos", "camera", "Tower Camera", "position", "0,10,0", "time", "1", "select", "Main Camera"));
			EngineHost.Wait(1.2f);
			Assert.Equal(new Vector3(0, 10, 0), CameraManager.GetCamera("Tower Camera").transform.position);
			Assert.Equal("Main Camera", CameraManager.GetSelectedCamera().name);

			Projectile shot = player.GetComponent<GameItem_PlayerSkeleton>().longRangedHeroItem.projectile;
			shot.Init(new Vector3(0, 1, 0), 5);
			shot.rigidbody.velocity = new Vector3(0, 0, 10);
			// The kill camera takes over, slows time to a quarter and disables the player until it
			// finishes.
			CameraManager.TriggerKillCam(shot);
			Assert.Equal("Kill Camera", CameraManager.GetSelectedCamera().name);
			Assert.Equal(0.25f, Time.timeScale);
			Assert.False(player.isEnabled);
			EngineHost.Wait(3f);
			// Unity's bool operator turns a destroyed projectile into a real null, which
			// Assert.Null, a plain reference check, would not see on its own.
			Assert.Null(shot ? shot : null);
			Assert.Equal("Main Camera", CameraManager.GetSelectedCamera().name);
			Assert.Equal(1f, Time.timeScale);
			// After the kill camera ends, time scale, camera selection and player control are all
			// restored.
			Assert.True(player.isEnabled);
		}

		[Fact]
		public void FollowCameraTrailsTheRunningPlayer()
		{
			ThirdPersonController player = LoadLevel();
			Transform camera = player.followCamera.transform;
			Hold(KeyCode.UpArrow, 60);
			Assert.True(camera.position.z > 2f, "camera at " + camera.position);
			// Starting at z -5, the camera must have moved forward past z 2 while still staying
			// behind the player.
			Assert.True(camera.position.z < player.transform.position.z);
		}

		[Fact]
		public void HitAreaEventTriggerSendsItsEventsAndGoesOnceUsedUp()
		{
			HitAreaEventTrigger trigger = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				trigger = new GameObject("Pit").AddComponent<HitAreaEventTrigger>();
				trigger.eventsToSend = new[] { "CommonGame.playerDeath" };
				trigger.timesCanBeTriggered = 1;
			});
			trigger.gameObject.SendMessage("OnTriggerEnter", player.collider);
			// The player event is sent during OnTriggerEnter itself, so death is visible before
			// any frame passes.
			Assert.True(player.IsDead());
			EngineHost.Frame();
			// The comparison uses Unity's == overload, which reports a destroyed object as null
			// after the frame in which it was used up.
			Assert.True(trigger == null);
		}

		[Fact]
		public void ExplosionDamagesThePlayerInItsSphereThenGoes()
		{
			ExplosionDamage explosion = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				explosion = new GameObject("Blast").AddComponent<ExplosionDamage>();
				explosion.transform.position = new Vector3(0, 0, 1);
				// Start and end damage are equal, so damage does not change over the one-second
				// explosion.
				explosion.startDamage = explosion.endDamage = 5;
				explosion.dpsRate = 0.5f;
				explosion.explosionTime = 1;
			});
			float before = Health;
			EngineHost.Wait(0.9f);
			// About 0.9 s inside the sphere, at 1 unit from the player, costs between 3.5 and 4
			// health.
			Assert.InRange(Health, before - 4f, before - 3.5f);
			EngineHost.Wait(0.3f);
			// Past explosionTime, the explosion object has removed itself.
			Assert.True(explosion == null);
		}

		// SplitFace's grenade: a prefab asset with its light and body, instantiated and fired as the boss does.
		static GameItem_Grenade Grenade(Vector3 at, float fuseTime, bool playerProjectile)
		{
			GameObject prefab = EngineHost.Prefab("grenade");
			prefab.AddComponent<Light>();
			// Gravity is off on the body; the grenade's own code is expected to move it along its
			// arc.
			prefab.AddComponent<Rigidbody>().useGravity = false;
			prefab.AddComponent<GameItem_Grenade>().explosionPrefab = EngineHost.Prefab("smallExplosion");
			GameItem_Grenade grenade = ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<GameItem_Grenade>();
			grenade.transform.position = at;
			// Set before init, so the instance starts out on the enemy projectile layer.
			grenade.gameObject.layer = FacadeManager.ENEMY_PROJECTILE_LAYER;
			grenade.init(5f, 10f, fuseTime, playerProjectile);
			return grenade;
		}

		/// <summary>
		/// Fakes a collision by sending OnCollisionEnter with a new "Ground" object. The layer
		/// defaults to 0, and the grenade tests pass the Enemy layer to check that case.
		/// </summary>
		static void Land(Component thing, int layer = 0) { thing.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = new GameObject("Ground") { layer = layer } }); }

		[Fact]
		public void GrenadeArcsFusesOnLandingThenBlastsThePlayerBack()
		{
			ThirdPersonController player = LoadLevel();
			float full = Health;
			GameItem_Grenade grenade = Grenade(new Vector3(0, 1, 8), 1f, false);
			// The grenade starts at z 8 and travels toward the player along -z.
			grenade.Fire(new Vector3(0, 0, -1), 6f, 3f);
			EngineHost.Wait(0.55f);
			// After about half the flight, the grenade has risen from y 1 to about 3.5–4.1.
			Assert.InRange(grenade.transform.position.y, 3.5f, 4.1f);
			EngineHost.Wait(0.55f);
			// After about 1.1 s it has come down near the player, at z 1.5–2.4.
			Assert.InRange(grenade.transform.position.z, 1.5f, 2.4f);
			Land(grenade);
			bool blinked = false;
			// The "grenade &&" check uses Unity's bool operator, so frames after destruction do
			// not count as a blink. The light must go off at least once before it blows up.
			for (int i = 0; i < 32; i++) { EngineHost.Frame(); blinked |= grenade && !grenade.light.enabled; }
			Assert.True(blinked);
			Assert.True(grenade == null);
			Assert.NotNull(GameObject.Find("smallExplosion(Clone)"));
			// The blast costs the same 7.3 as the hurt test's laser plus explosion hits; within 10
			// frames the player is also thrown behind z -1.
			Assert.Equal(full - 7.3f, Health, 3);
			EngineHost.Frames(10);
			Assert.True(player.transform.position.z < -1f, "at " + player.transform.position);
		}

		[Fact]
		public void GrenadeFusesOnlyOnTheGroundAndHurtsOnlyThePlayerInReach()
		{
			ThirdPersonController player = LoadLevel();
			float full = Health;
			// All three have no fuse time. One lands on an enemy, one lands 6 units away, and one
			// is the player's own grenade.
			GameItem_Grenade onEnemy = Grenade(new Vector3(0, 1, 3), 0f, false), far = Grenade(new Vector3(0, 1, 6), 0f, false), own = Grenade(new Vector3(0, 1, 2), 0f, true);
			onEnemy.Fire(new Vector3(0, 0, 1), 6f, 3f);
			Land(onEnemy, LayerMask.NameToLayer("Enemy"));
			Land(far);
			Land(own);
			EngineHost.Frame();
			// The far and own grenades are gone one frame after landing, yet health and position
			// stay unchanged, so neither reached or hurt the player.
			Assert.True(far == null && own == null);
			// Landing on the Enemy layer does not set it off; the fired grenade is still in flight
			// above y 1.
			Assert.True(onEnemy != null && onEnemy.transform.position.y > 1f);
			Assert.Equal(full, Health);
			Assert.Equal(0f, player.transform.position.z, 2);
		}

		// a ProjectileTrigger the scene stands at a place
		static ProjectileTrigger Switch(string name, float z, bool enabled, float health, int times, TriggerDeactivation deactivation)
		{
			ProjectileTrigger trigger = Body(name, new Vector3(0, 1, z)).AddComponent<ProjectileTrigger>();
			trigger.isEnabled = enabled;
			trigger.targetHealth = health;
			trigger.timesCanBeTriggered = times;
			trigger.deactivationType = deactivation;
			return trigger;
		}

		static SceneEventTarget Send(string eventToSend, params Component[] receivers)
		{
			// ToArray evaluates the receivers when called, so the target array is fixed even if
			// the Select source changes later.
			return new SceneEventTarget { eventToSend = eventToSend, receivers = receivers.Select(r => r.gameObject).ToArray() };
		}

		static void Shoot(Component target, float damage) { target.GetComponent<Targetable>().Shootable.HitByProjectile(new ProjectileInfo { damage = damage }); }

		/// <summary>
		/// Sends a scene event straight to one receiver, with a null first argument.
		/// </summary>
		static void SceneEvent(Component receiver, string type) { FacadeManager.gameSceneFacade.triggerGameSceneEvent(null, type, new[] { receiver.gameObject }); }

		[Fact]
		public void HitAreaTriggerSendsItsSceneEventToItsTargetsUntilUsedUp()
		{
			HitAreaTrigger trigger = null;
			ProjectileTrigger lamp = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				lamp = Switch("Lamp", 20, false, 1, 1, TriggerDeactivation.Destroy);
				trigger = new GameObject("Gate").AddComponent<HitAreaTrigger>();
				trigger.eventToSend = "Activate";
				trigger.targets = new[] { lamp.gameObject };
				trigger.timesCanBeTriggered = 2;
			});
			SceneEvent(trigger, "Dectivate");
			// The trigger was sent "Dectivate" first, so entering it now passes nothing on and the
			// lamp stays disabled.
			trigger.gameObject.SendMessage("OnTriggerEnter", player.collider);
			Assert.False(lamp.isEnabled);
			SceneEvent(trigger, "Activate");
			trigger.gameObject.SendMessage("OnTriggerEnter", player.collider);
			Assert.True(lamp.GetComponent<Targetable>().isActiveTarget);
			EngineHost.Frame();
			// One of the two allowed uses is spent and the trigger still exists. The next entry
			// uses it up and it is gone a frame later.
			Assert.True(trigger != null);
			trigger.gameObject.SendMessage("OnTriggerEnter", player.collider);
			EngineHost.Frame();
			Assert.True(trigger == null);
		}

		[Fact]
		public void HitAreaTriggerExSendsEnterExitAndDeathEvents()
		{
			HitAreaTriggerEx trigger = null;
			ProjectileTrigger lamp = null, door = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				lamp = Switch("Lamp", 20, false, 1, 1, TriggerDeactivation.Destroy);
				door = Switch("Door", 25, false, 1, 1, TriggerDeactivation.Destroy);
				trigger = new GameObject("Zone").AddComponent<HitAreaTriggerEx>();
				trigger.targetList.Add(Send("Activate", lamp));
				trigger.onExitTargetList.Add(Send("Dectivate", lamp));
				trigger.onDeathTargetList.Add(Send("Activate", door));
				trigger.destroyOn = HitAreaTriggerEx.DestroyEvent.OnExit;
				trigger.timesCanBeTriggered = 1;
			});
			trigger.gameObject.SendMessage("OnTriggerEnter", player.collider);
			// The enter list is sent during OnTriggerEnter, so the lamp is already enabled.
			Assert.True(lamp.isEnabled);
			EngineHost.Frame();
			Assert.True(trigger != null);
			trigger.gameObject.SendMessage("OnTriggerExit", player.collider);
			Assert.False(lamp.GetComponent<Targetable>().isActiveTarget);
			// Right after exit, the exit list has run but the death list has not; the door only
			// enables after the next frame.
			Assert.False(door.isEnabled);
			EngineHost.Frame();
			Assert.True(door.isEnabled);
			// With destroyOn set to OnExit and one use, the trigger removes itself once the player
			// leaves.
			Assert.True(trigger == null);
		}

		[Fact]
		public void ProjectileTriggerSendsItsEventsThenIsDestroyedOrDisabled()
		{
			ProjectileTrigger crate = null, lamp = null, grate = null;
			LoadLevel(level =>
			{
				lamp = Switch("Lamp", 20, false, 5, 2, TriggerDeactivation.Disable);
				grate = Switch("Grate", 25, true, 5, 1, TriggerDeactivation.Destroy);
				crate = Switch("Crate", 30, true, 10, 1, TriggerDeactivation.Destroy);
				crate.targetList.Add(Send("Activate", lamp));
				crate.onDeathTargetList.Add(Send("Dectivate", grate));
			});
			// Shots at a disabled trigger change nothing; the lamp's health stays 5.
			Shoot(lamp, 6);
			Assert.Equal(5f, lamp.targetHealth);
			Shoot(crate, 5);
			Assert.Equal(5f, crate.targetHealth);
			// A 5 damage shot takes the crate from 10 to 5, but the target list is only sent once
			// health is used up.
			Assert.False(lamp.isEnabled);
			Shoot(crate, 6);
			// Six more damage takes the crate from 5 to -1. In the same call, the lamp is
			// activated and the grate deactivated.
			Assert.True(lamp.GetComponent<Targetable>().isActiveTarget);
			Assert.False(grate.GetComponent<Targetable>().isActiveTarget);
			EngineHost.Frame();
			Assert.True(crate == null);
			Shoot(lamp, 6);
			Assert.True(lamp.isEnabled);
			// The enabled lamp takes a 6 damage hit, and its health is back at 5 afterwards.
			Assert.Equal(5f, lamp.targetHealth);
			Shoot(lamp, 6);
			Assert.False(lamp.GetComponent<Targetable>().isActiveTarget);
			Assert.Equal(5f, lamp.targetHealth);
			// After its second use, the Disable type turns the lamp off instead of destroying it,
			// while the configured count stays 2.
			Assert.Equal(2, lamp.timesCanBeTriggered);
		}

		[Fact]
		public void ProjectilePickerActivatesOneTriggerAndAimsTheTargetCamera()
		{
			ProjectilePicker picker = null;
			PlayerTargetCamera aim = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				aim = new GameObject("Boss Target Camera").AddComponent<PlayerTargetCamera>();
				aim.targetCamera = new GameObject("Aim Camera").AddComponent<Camera>();
				picker = new GameObject("Shoot Points").AddComponent<ProjectilePicker>();
				picker.playerTargetCamera = aim;
				Switch("Left", 10, false, 1, 1, TriggerDeactivation.Disable).transform.parent = picker.transform;
				Switch("Right", 10, false, 1, 1, TriggerDeactivation.Disable).transform.parent = picker.transform;
				// Only Right is moved, to (10,1,10). Left keeps the z 10 position Switch gave it.
				picker.transform.Find("Right").position = new Vector3(10, 1, 10);
			});
			SceneEvent(picker, "init");
			Assert.Equal("Right", picker.CurrentTransform.name);
			// The init event makes the picked trigger the only active target.
			Assert.True(picker.CurrentTargetable.isActiveTarget);
			Assert.False(picker.transform.Find("Left").GetComponent<Targetable>().isActiveTarget);
			EngineHost.Frame();
			Vector3 look = aim.targetCamera.transform.forward;
			// One frame later, the aim camera looks toward Right, so both its x and z facing
			// exceed 0.5.
			Assert.True(look.x > 0.5f && look.z > 0.5f, "looks " + look);
			picker.PickByName("Left");
			Assert.Equal(aim.target, picker.CurrentTransform);
			SceneEvent(picker, "deactivate");
			Assert.False(picker.CurrentTargetable.isActiveTarget);
		}

		[Fact]
		public void TransitionCameraTakesTheFollowCameraToItsViewAndBack()
		{
			TransitionCamera console = null;
			ThirdPersonController player = LoadLevel(level =>
			{
				Camera view = new GameObject("Console View").AddComponent<Camera>();
				view.transform.position = new Vector3(5, 3, 5);
				view.fieldOfView = 30;
				console = new GameObject("Console").AddComponent<TransitionCamera>();
				console.ICameraScriptComponent = "SpringFollowCamera";
				console.matchCamera = view;
			});
			Camera camera = player.followCamera.camera;
			// Back is called before any Go. The test only requires that this does not stop the Go
			// that follows.
			console.Back();
			console.Go();
			EngineHost.Wait(1.2f);
			Assert.False(console.IsTransitioning);
			Assert.Equal(new Vector3(5, 3, 5), camera.transform.position);
			// When the transition ends, the follow camera matches the view camera's position and
			// its field of view, 30.
			Assert.Equal(30f, camera.fieldOfView);
			console.Back();
			EngineHost.Wait(0.7f);
			// Within 0.7 s of Back, the field of view returns to 60.
			Assert.Equal(60f, camera.fieldOfView);
			Hold(KeyCode.UpArrow, 30);
			// Afterwards the camera follows the player again instead of staying at the console
			// view's x of 5.
			Assert.True(camera.transform.position.x < 4f, "camera at " + camera.transform.position);
		}

		[Fact]
		public void UnderwaterMissionMakesThePlayerSwimUnderLighterGravity()
		{
			ThirdPersonController player = LoadLevel(level => { GameObject pad = new GameObject("Locator_Dock"); pad.tag = "Parsable"; pad.transform.position = new Vector3(0, 0, 5); });
			// Mission "3" is selected through the mission data facade before the teleport.
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.dataFacade.persistantDataFacade.missionDataFacade", "event", "select", "mission", "3"));
			TreeItem teleport = Event("target", "facades.gameSceneFacade", "event", "teleportPlayer");
			teleport.getItem("locator", TreeItem.CreationMode.Create).Value.GameItem = GameObject.Find("Locator_Dock").GetComponent<GameItem>();
			FacadeManager.Instance.publicDispatchEvent(teleport);
			EngineHost.Frames(3);
			// The teleport puts the player at the dock's z of 5 within three frames, already
			// playing swim_idle.
			Assert.Equal(5f, player.transform.position.z, 2);
			Assert.True(player.animation.IsPlaying("swim_idle"));
			GameItem_PlayerSkeletonArmour armour = player.GetComponent<GameItem_PlayerSkeleton>().Armour;
			// CON_14 and CON_15 each hold one built item after the mission change.
			Assert.Equal(1, armour.GetConnector("CON_14").transform.childCount);
			Assert.Equal(1, armour.GetConnector("CON_15").transform.childCount);
			float floor = player.transform.position.y;
			player.gameObject.SendMessage("PlayerVerticalJump", player.transform.position + new Vector3(0, 3, 0));
			EngineHost.Wait(0.5f);
			// Half a second into the jump, the player is 1.5–2.8 above the floor.
			Assert.InRange(player.transform.position.y, floor + 1.5f, floor + 2.8f);
			EngineHost.Wait(0.8f);
			// After 1.3 s the player is above floor+3.2, past the jump target, while the land jump
			// had already settled back to the ground.
			Assert.True(player.transform.position.y > floor + 3.2f, "rose to " + player.transform.position.y);
		}
	}
}
