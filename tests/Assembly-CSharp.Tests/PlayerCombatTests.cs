using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The player, its weapons, the cameras and the combat triggers, on a level built as its scene holds them.
	public class PlayerCombatTests
	{
		static readonly string[] Clips = {
			"idle", "idle_look_around", "walk", "run", "walk_backwards", "strafe_left", "strafe_right", "jump_vertical", "jump_horizontal",
			"death", "fight_idle", "melee_attack", "swim_idle", "swim_slow", "swim_fast", "swim_death", "hit_reaction", "raise_the_roof_dance" };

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
			player.tag = "Parsable";
			player.layer = LayerMask.NameToLayer("Player");
			Transform spine = Child(Child(player.transform, "root", new Vector3(0, 1, 0)), "middleSpine", new Vector3(0, 0.5f, 0));
			Transform hand = Child(Child(Child(Child(spine, "rightArm"), "rightElbow"), "rightWrist"), "rightHand", new Vector3(0.4f, 0, 0.3f));
			Child(player.transform, "aim", new Vector3(0, 1.5f, 3));
			Child(player.transform, "follower").gameObject.AddComponent<PathFollower>();
			for (int i = 1; i <= 17; i++) Child(i == 9 ? hand : spine, "CON_" + i.ToString("00"));
			Animation animation = player.AddComponent<Animation>();
			foreach (string clip in Clips) animation.AddClip(new AnimationClip { name = clip }, clip);
			player.AddComponent<ThirdPersonController>();
			player.AddComponent<ThirdPersonPlayerAttack>();
			player.AddComponent<Targetable>();

			GameObject mainCamera = new GameObject("Main Camera");
			mainCamera.transform.position = new Vector3(0, 2, -5);
			mainCamera.AddComponent<Camera>();
			mainCamera.AddComponent<SpringFollowCamera>().target = player.transform;
			new GameObject("CameraManager").tag = "Parsable";
			if (more != null) more(Application.loadedLevelName);
		}

		// Boots the game and loads a level whose scene the host builds; GameSceneManager parses and registers it.
		static ThirdPersonController LoadLevel(Action<string> more = null)
		{
			TestGame.Boot();
			Action<string> build = level => BuildScene(more);
			EngineHost.LevelLoading += build;
			try
			{
				Application.LoadLevel("Level1_1");
				TestGame.FramesUntil(() => Application.loadedLevelName == "Level1_1");
			}
			finally { EngineHost.LevelLoading -= build; }
			EngineHost.Frames(2);
			ThirdPersonController player = FacadeManager.gameSceneFacade.findPlayer();
			Assert.True(player != null, string.Join("\n", TestGame.Log.Skip(TestGame.Log.FindIndex(l => l.Contains("starting game")))));
			return player;
		}

		static float Stat(string key)
		{
			return float.Parse(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getStatValue(key), System.Globalization.CultureInfo.InvariantCulture);
		}


		// A dummy the scene stands at a place: a body (character controller bounds) on the enemy layer.
		static GameObject Body(string name, Vector3 position)
		{
			GameObject body = new GameObject(name);
			body.layer = LayerMask.NameToLayer("Enemy");
			body.transform.position = position;
			CharacterController shape = body.AddComponent<CharacterController>();
			shape.height = 1f;
			shape.radius = 0.4f;
			return body;
		}

		static TreeItem Event(params string[] pairs)
		{
			TreeItem item = FacadeManager.Instance.getItem("events").addItem(TreeItem.createTreeItem("hostEvent"));
			for (int i = 0; i < pairs.Length; i += 2)
				item.getItem(pairs[i], TreeItem.CreationMode.Create).Value.String = pairs[i + 1];
			return item;
		}

		static ThirdPersonPlayerAttack Attack(ThirdPersonController player) { return player.GetComponent<ThirdPersonPlayerAttack>(); }

		static GameItem_CameraManager CameraManager
		{
			get { return FacadeManager.gameSceneFacade.getGameItemReference("CameraManager").Value.GameItem as GameItem_CameraManager; }
		}


		static void Hold(KeyCode key, int frames)
		{
			EngineHost.PressKey(key);
			EngineHost.Frames(frames);
			EngineHost.ReleaseKey(key);
			EngineHost.Frame();
		}

		[Fact]
		public void ArrowKeysWalkThePlayerAwayFromTheCamera()
		{
			ThirdPersonController player = LoadLevel();
			Vector3 start = player.transform.position;
			Hold(KeyCode.UpArrow, 30);
			Assert.True(player.transform.position.z - start.z > 1f, "moved " + (player.transform.position - start));
			Assert.True(Stat("metersWalked") > 1f);
			Assert.DoesNotContain(TestGame.Log, line => line.StartsWith("Exception"));
		}

		[Fact]
		public void HeroItemEventsBuildWeaponsOnTheConnectors()
		{
			ThirdPersonController player = LoadLevel();
			GameItem_PlayerSkeleton skeleton = player.GetComponent<GameItem_PlayerSkeleton>();
			Assert.Equal("gun01", skeleton.longRangedHeroItem.name);
			Assert.Equal("sword01", skeleton.shortRangedHeroItem.name);
			TreeItem change = FacadeManager.Instance.getItem("events.HeroManager.heroItemChange03");
			change.getItem("connectorName").Value.String = "CON_09";
			change.getItem("heroItemLookUp").Value.String = "gun02";
			change.getItem("avatar").Value.String = "Rocka";
			FacadeManager.Instance.publicDispatchEvent(change);
			EngineHost.Frame();
			Assert.Equal("gun02", skeleton.longRangedHeroItem.name);
			Assert.Equal(1, skeleton.Armour.GetConnector("CON_09").transform.childCount);
			Assert.Equal("gun02", FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.avatarDataFacade.Rocka.CON_09.heroItemId").Value.String);
		}

		[Fact]
		public void ScriptedEventsMoveAnimateAndKnockThePlayerBack()
		{
			ThirdPersonController player = LoadLevel(level => { GameObject pad = new GameObject("Locator_Pad"); pad.tag = "Parsable"; pad.transform.position = new Vector3(4, 0, 3); });
			TreeItem move = Event("target", "facades.gameSceneFacade", "event", "PLAYER_movePlayer", "moveTime", "1", "moveComplete", "false");
			move.getItem("targetReference", TreeItem.CreationMode.Create).Value.GameItem = GameObject.Find("Locator_Pad").GetComponent<GameItem>();
			FacadeManager.Instance.publicDispatchEvent(move);
			EngineHost.Wait(1.2f);
			Assert.True(move.getItem("moveComplete").Value.Bool);
			Assert.True(Vector3.Distance(new Vector3(4, 0, 3), new Vector3(player.transform.position.x, 0, player.transform.position.z)) < 0.1f);

			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade", "event", "PLAYER_playAnim", "animId", "raise_the_roof_dance"));
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("raise_the_roof_dance"));
			Assert.False(player.isEnabled);
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade", "event", "PLAYER_abortScriptedAnim"));
			Assert.False(player.animation.IsPlaying("raise_the_roof_dance"));
			Assert.True(player.isEnabled);

			Vector3 before = player.transform.position;
			TreeItem knockback = FacadeManager.Instance.getItem("events.CommonGame.knockbackPlayer");
			knockback.getItem("direction").Value.Vector3 = new Vector3(0, 0, -1);
			FacadeManager.Instance.publicDispatchEvent(knockback);
			EngineHost.Frames(10);
			Assert.True(player.transform.position.z < before.z - 1f);
		}

		[Fact]
		public void ActionAreasMakeThePlayerJumpGapsAndClimb()
		{
			ThirdPersonController player = LoadLevel();
			player.gameObject.SendMessage("PlayerGapJump", new Vector3(0, 0, 6));
			Assert.True(player.IsJumping());
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("jump_horizontal"));
			EngineHost.Wait(1f);
			Assert.False(player.IsJumping());
			Assert.True(player.transform.position.z > 1f);

			float ground = player.transform.position.y;
			player.gameObject.SendMessage("PlayerVerticalJump", player.transform.position + new Vector3(0, 3, 0));
			EngineHost.Wait(1f);
			Assert.True(player.transform.position.y > ground + 2.5f, "rose to " + player.transform.position.y);
		}

		[Fact]
		public void ZeroHealthKillsThePlayerWhoRespawnsAtTheCheckpoint()
		{
			ThirdPersonController player = LoadLevel(level => new GameObject("Start").transform.position = new Vector3(10, 0, 10));
			float full = FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat;
			player.GetComponent<Targetable>().Shootable.HitByProjectile(new ProjectileInfo { damage = 200 });
			Assert.True(player.IsDead());
			Assert.Equal(0f, FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat);
			Hold(KeyCode.UpArrow, 10);
			Assert.Equal(0f, player.transform.position.z, 2);
			EngineHost.Frames(5);
			Assert.True(player.animation.IsPlaying("death"));
			EngineHost.Wait(2.5f);
			Assert.False(player.IsDead());
			Assert.Equal(full, FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat);
			Assert.Equal(new Vector3(10, 0, 10), player.transform.position);
		}

		[Fact]
		public void ControllerManagerDisablesAndEnablesThePlayer()
		{
			ThirdPersonController player = LoadLevel();
			ControllerManager.DisableAll();
			Hold(KeyCode.UpArrow, 10);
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
			first.Next = last;
			last.Prev = first;
			player.transform.Find("follower").GetComponent<PathFollower>().Follow(first, false);
			Assert.True(player.followMode);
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
			EngineHost.Wait(0.3f);
			Assert.Equal(near.GetComponent<Targetable>(), Attack(player).CurrentTarget);
			near.GetComponent<Targetable>().isActiveTarget = false;
			EngineHost.Wait(0.3f);
			Assert.Equal(far.GetComponent<Targetable>(), Attack(player).CurrentTarget);
			Assert.Equal(PlayerSightline.TargetCanSeePlayer | PlayerSightline.PlayerCanSeeTarget, far.GetComponent<Targetable>().GetPlayerSightline(player.gameObject));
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
			float shots = Stat("shotsFired");
			Hold(KeyCode.LeftControl, 1);
			Assert.Equal(shots + 1, Stat("shotsFired"));
			Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Projectile)));
			Hold(KeyCode.LeftControl, 1);
			Assert.Equal(shots + 1, Stat("shotsFired"));
			EngineHost.Wait(0.5f);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType(typeof(Projectile)));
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
			Assert.Equal(1000f, trigger.targetHealth);
			EngineHost.Wait(4f);
			Assert.Equal(1000f - 6 * player.GetComponent<GameItem_PlayerSkeleton>().shortRangedHeroItem.stats.Damage, trigger.targetHealth);
			Assert.False(player.animation.IsPlaying("melee_attack"));
		}

		[Fact]
		public void LasersExplosionsAndShotsHurtThePlayer()
		{
			ThirdPersonController player = LoadLevel();
			float full = FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat;
			player.gameObject.SendMessage("OnLaserDamage", 5f);
			Assert.Equal(full - 3.65f, FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat, 3);
			player.gameObject.SendMessage("OnExplosionDamage", 5f);
			Assert.Equal(full - 7.3f, FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat, 3);
			Attack(player).HitByProjectile(new ProjectileInfo { damage = 5 });
			Assert.Equal(full - 10.95f, FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat, 3);
			EngineHost.Frame();
			Assert.True(player.animation.IsPlaying("hit_reaction"));
		}

		[Fact]
		public void AnimationFollowsIdleWalkAndRun()
		{
			ThirdPersonController player = LoadLevel();
			Assert.True(player.animation.IsPlaying("idle"));
			EngineHost.PressKey(KeyCode.UpArrow);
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
			ThirdPersonController player = LoadLevel(level => new GameObject("Tower Camera").AddComponent<Camera>());
			CameraManager.RefreshCameraList();
			Assert.Equal("Main Camera", CameraManager.GetSelectedCamera().name);
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade.gameSceneManager.objects.CameraManager", "event", "select", "camera", "Tower Camera"));
			Assert.True(CameraManager.GetCamera("Tower Camera").enabled);
			Assert.False(CameraManager.GetCamera("Main Camera").enabled);
			FacadeManager.Instance.publicDispatchEvent(Event("target", "facades.gameSceneFacade.gameSceneManager.objects.CameraManager", "event", "transition to pos", "camera", "Tower Camera", "position", "0,10,0", "time", "1", "select", "Main Camera"));
			EngineHost.Wait(1.2f);
			Assert.Equal(new Vector3(0, 10, 0), CameraManager.GetCamera("Tower Camera").transform.position);
			Assert.Equal("Main Camera", CameraManager.GetSelectedCamera().name);

			Projectile shot = player.GetComponent<GameItem_PlayerSkeleton>().longRangedHeroItem.projectile;
			shot.Init(new Vector3(0, 1, 0), 5);
			shot.rigidbody.velocity = new Vector3(0, 0, 10);
			CameraManager.TriggerKillCam(shot);
			Assert.Equal("Kill Camera", CameraManager.GetSelectedCamera().name);
			Assert.Equal(0.25f, Time.timeScale);
			Assert.False(player.isEnabled);
			EngineHost.Wait(3f);
			Assert.Null(shot ? shot : null);
			Assert.Equal("Main Camera", CameraManager.GetSelectedCamera().name);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(player.isEnabled);
		}

		[Fact]
		public void FollowCameraTrailsTheRunningPlayer()
		{
			ThirdPersonController player = LoadLevel();
			Transform camera = player.followCamera.transform;
			Hold(KeyCode.UpArrow, 60);
			Assert.True(camera.position.z > 2f, "camera at " + camera.position);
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
			Assert.True(player.IsDead());
			EngineHost.Frame();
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
				explosion.startDamage = explosion.endDamage = 5;
				explosion.dpsRate = 0.5f;
				explosion.explosionTime = 1;
			});
			float before = FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat;
			EngineHost.Wait(0.9f);
			Assert.InRange(FacadeManager.gameSceneFacade.gameStatsFacade.HealthFloat, before - 4f, before - 3.5f);
			EngineHost.Wait(0.3f);
			Assert.True(explosion == null);
		}
	}
}
