/*
 * Drives the five boss fights end to end through the game's own code. Fight boots the game, builds
 * the shared art, and hooks EngineHost.LevelLoading so that the test's props and the common level
 * objects are created when the named level loads. It then stores the player in the field Shoot
 * reads and returns the single boss of the requested controller type. The tests advance each fight
 * with published events, Shoot and ShootUntil shots that fly under physics, and frame waits. They
 * finish on the mission statistic turning "1" and the outro screen. Reapa and Info serve the two
 * cuff tests at the end.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The five boss fights, from the start events to the cuffs and OnExitLevel. The host's part builds each level's objects
	// as its scene would (player, cameras, boss summoner, the boss's props), the art the boss looks up (skeleton, cuffs),
	// and delivers the shots Unity's physics would: Projectiles flying at the boss, which find their targets themselves.
	public class BossFightTests
	{
		/// <summary>
		/// Added by BuildLevel to the player skeleton. Each name becomes an empty AnimationClip, so
		/// these entries supply clip names only, with no curves.
		/// </summary>
		static readonly string[] PlayerClips = { "idle", "idle_look_around", "walk", "run", "walk_backwards", "strafe_left", "strafe_right",
			"jump_vertical", "jump_horizontal", "death", "fight_idle", "melee_attack", "hit_reaction", "raise_the_roof_dance", "throw_cuffs_03" };
		/// <summary>
		/// Added to both the villain skeleton and the phantom skeleton in BuildArt, so either boss
		/// art finds every clip name here.
		/// </summary>
		static readonly string[] BossClips = { "idle", "walk", "run", "walk_backwards", "strafe_left", "strafe_right", "death_03",
			"phantom_death", "phantom_idle", "phantom_leaping_smash", "phantom_hit", "phantom_dizzy_idle", "phantom_cuffed", "phantom_charge",
			"phantom_walk_backwards", "jawblade_dazed", "jawblade_cuffed", "jawblade_attack", "jawblade_hit_reaction", "thornraxx_swoop_start",
			"thornraxx_idle", "thornraxx_cuffed", "thornraxx_claw_attack", "thornraxx_sting_attack", "thornraxx_fire", "hit_reaction",
			"reapa_idle", "reapa_dazed", "cuffed", "toxic_reapa_poison_gas", "reapa_taunt", "splitface_walk", "splitface_run", "jump",
			"fight_idle", "dizzy_idle", "splitface_stand", "splitface_charge" };

		/// <summary>
		/// Set by Fight only after the level has loaded. Shoot reads its position, so every test
		/// must call Fight (or Reapa) before shooting.
		/// </summary>
		ThirdPersonController player;

		// The child at "a/b" under the node, made where missing.
		static Transform Child(Transform node, string path)
		{
			// Transform.Find with a bare name only searches direct children, so the path is walked
			// one segment at a time. A missing segment is created, which makes a second call with
			// the same path return the existing transforms instead of making duplicates.
			foreach (string part in path.Split('/'))
			{
				Transform child = node.Find(part);
				// The local position is zeroed after parenting so a new child sits exactly on its
				// parent.
				if (child == null) { child = new GameObject(part).transform; child.parent = node; child.localPosition = Vector3.zero; }
				node = child;
			}
			return node;
		}

		// Finds or makes the scene objects along "a/b/c"; the last one is placed at the position.
		static GameObject At(string path, Vector3 position = default(Vector3))
		{
			// Only the first segment is searched scene-wide with GameObject.Find; the rest are
			// resolved under it by Child. For example, "Boss/Sludge" gives root "Boss" and child
			// "Sludge".
			int slash = path.IndexOf('/');
			string root = slash < 0 ? path : path.Substring(0, slash);
			Transform node = (GameObject.Find(root) ?? new GameObject(root)).transform;
			if (slash >= 0) node = Child(node, path.Substring(slash + 1));
			// The position is set in world space on the last node only. Because it defaults to the
			// origin, calling At on an existing path without a position moves that node back to
			// the origin.
			node.position = position;
			return node.gameObject;
		}

		// Children "a/b" under a prefab or object, and an Animation with the clips.
		static GameObject Art(GameObject go, string[] clips, params string[] paths)
		{
			foreach (string path in paths) Child(go.transform, path);
			if (clips != null)
			{
				// An existing Animation is reused, so calling Art twice on one object puts all the
				// clips on one component.
				Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
				foreach (string clip in clips) animation.AddClip(new AnimationClip(), clip);
			}
			return go;
		}

		/// <summary>
		/// Returns the GameObject held by the item at this path in the FacadeManager tree. BuildArt
		/// changes these objects in place.
		/// </summary>
		static GameObject Asset(string path) { return FacadeManager.Instance.getItem(path).Value.GameObject; }

		static GameItem_Path Path(string path, params Vector3[] points)
		{
			// The path's own object sits at the first point. Node0 to NodeN-1 are then created at
			// each point and added to nodes in order, so at least one point is required.
			GameItem_Path p = At(path, points[0]).AddComponent<GameItem_Path>();
			for (int i = 0; i < points.Length; i++) p.nodes.Add(At(path + "/Node" + i, points[i]).AddComponent<GameItem_PathNode>());
			return p;
		}

		// The art the bosses and the cuffs look up: the villain skeleton's bones, connectors and clips, a gun with its muzzle, the cuffs.
		static void BuildArt()
		{
			// These bone chains are shared by the villain skeleton and the phantom skeleton.
			string[] bones = { "root/middleSpine/rightArm/rightElbow/rightWrist", "root/middleSpine/leftArm/leftElbow/leftWrist", "root/pelvis/midSpine" };
			GameObject skeleton = Art(Asset("prototypes.additionalAssets.VillainSkeleton"), BossClips, bones);
			// "00" formatting gives CON_01 to CON_17.
			for (int i = 1; i <= 17; i++) Art(skeleton, null, "root/middleSpine/CON_" + i.ToString("00"));
			skeleton.AddComponent<CharacterController>();
			skeleton.AddComponent<SphereCollider>(); // the hit volume Jawblade keeps once it drops the controller
			GameObject phantom = Art(Asset("prototypes.bosses.BlackPhantom.skeleton"), BossClips, bones);
			// CON_09 is created here, so the staff chain on the next line hangs under it.
			for (int i = 3; i <= 17; i++) Art(phantom, null, "root/middleSpine/CON_" + i.ToString("00"));
			Art(phantom, null, "root/middleSpine/CON_09/hand_01_PREFAB(Clone)/CON_02/phantomStaff_01_PREFAB(Clone)/CON_01");
			Art(Asset("prototypes.additionalAssets.gun01"), null, "barrel", "MuzzleEnd");
			GameObject cuffs = Art(Asset("prototypes.specialEffects.Cuffs"), null, "Animation Root");
			Art(cuffs.transform.Find("Animation Root").gameObject, new[] { "start_throw", "cuffs_clench" });
			// The cuffs prefab itself gets a Projectile with speed 20.
			cuffs.AddComponent<Projectile>().projectileSpeed = 20f;
			Art(Asset("prototypes.specialEffects.CuffsOnBoss"), new[] { "jawblade_cuffed_loop" });
			Art(Asset("prototypes.attacks.prefabs.muzzleFlares.muzzleFlash01"), null, "Point light", "straight1Muzzle2", "straight2Muzzle2");
			GameObject grenade = Asset("prototypes.attacks.prefabs.projectiles.grenade");
			grenade.AddComponent<Light>();
			grenade.AddComponent<GameItem_Grenade>();
		}

		// The level's player, cameras and boss summoner, as every boss level holds them.
		static void BuildLevel(string boss, EBossType bossType)
		{
			// The player is PlayerSkeleton_03 with a hand chain, aim and follower children, the
			// "Parsable" tag and the Player layer.
			GameObject p = Art(new GameObject("PlayerSkeleton_03"), PlayerClips, "root/middleSpine/rightArm/rightElbow/rightWrist/rightHand", "aim", "follower");
			p.tag = "Parsable";
			p.layer = LayerMask.NameToLayer("Player");
			// Raises the root one unit above the skeleton's origin.
			p.transform.Find("root").localPosition = Vector3.up;
			for (int i = 1; i <= 17; i++) Art(p, null, "root/middleSpine/CON_" + i.ToString("00"));
			p.transform.Find("follower").gameObject.AddComponent<PathFollower>();
			p.AddComponent<ThirdPersonController>();
			p.AddComponent<ThirdPersonPlayerAttack>();
			p.AddComponent<Targetable>();
			// The main camera sits at (0, 2, -5) and spring-follows the player.
			GameObject camera = At("Main Camera", new Vector3(0f, 2f, -5f));
			camera.AddComponent<Camera>();
			camera.AddComponent<SpringFollowCamera>().target = p.transform;
			At("Main Camera/Primary Music Source").AddComponent<AudioSource>();
			// CameraManager is only an empty tagged object.
			new GameObject("CameraManager").tag = "Parsable";
			// The summoner sits 12 units ahead, turned 180° about y so it faces back toward the
			// origin. Its name is "BossSummoner_" plus the boss, which is the same name the
			// SplitFace test addresses its move event to.
			GameObject summoner = At("BossSummoner_" + boss, new Vector3(0f, 0f, 12f));
			summoner.tag = "Parsable";
			summoner.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			GameItem_BossSummoner script = summoner.AddComponent<GameItem_BossSummoner>();
			script.bossType = bossType;
			// With doSpawnOnAwake set, the test expects the boss to exist once the level is up,
			// and Fight's Single relies on that.
			script.doSpawnOnAwake = true;
		}

		// Boots, then loads the level through the game's own scene change while the host builds its objects; returns the boss.
		T Fight<T>(string level, string boss, EBossType bossType, Action props) where T : BossController
		{
			// Boot comes first because Asset, used by BuildArt, reads items from FacadeManager.
			TestGame.Boot();
			BuildArt();
			// The handler ignores any other level's load. It runs props before BuildLevel, so a
			// fight's own objects exist before the common ones.
			Action<string> handler = name => { if (name == level) { props(); BuildLevel(boss, bossType); } };
			EngineHost.LevelLoading += handler;
			try
			{
				// Sends the same two events a scene change sends: changeScene with scene and game
				// arguments, then the transition's midway point.
				Dispatch("facades.gameSceneFacade", "changeScene", "scene", level, "game", "true");
				Dispatch("facades.gameSceneFacade", "sceneTransitionMidway");
				// Waits until both the facade's current scene and Unity's loaded level name report
				// the target level.
				TestGame.FramesUntil(() => FacadeManager.gameSceneFacade.currentSceneId == level && Application.loadedLevelName == level);
				// One more frame after the load.
				EngineHost.Frame();
			}
			finally { EngineHost.LevelLoading -= handler; }
			player = FacadeManager.gameSceneFacade.findPlayer();
			// Single throws if there is no boss of type T, or more than one.
			return (T)UnityEngine.Object.FindObjectsOfType(typeof(T)).Single();
		}

		static void Dispatch(string target, string evt, params string[] args)
		{
			// Builds a hostEvent tree with target and event children, then one child per
			// name/value pair, and hands it to the target item. For example, "scene", "Level1_1",
			// "game", "true" gives scene=Level1_1 and game=true. An odd number of arguments
			// indexes past the end of the array.
			TreeItem item = TreeItem.createTreeItem("hostEvent");
			item.addItem(TreeItem.createTreeItem("target")).Value.String = target;
			item.addItem(TreeItem.createTreeItem("event")).Value.String = evt;
			for (int i = 0; i < args.Length; i += 2) item.addItem(TreeItem.createTreeItem(args[i])).Value.String = args[i + 1];
			FacadeManager.Instance.getItem(target).receiveEvent(item);
		}

		// A shot of the player's as his gun fires it: a Projectile from his body towards the boss, on the player's projectile layer.
		void Shoot(BossController boss, float damage)
		{
			GameObject shot = new GameObject("shot");
			// A shot on the player's projectile layer, with gravity off, that homes on the boss's
			// Targetable.
			shot.layer = FacadeManager.PLAYER_PROJECTILE_LAYER;
			shot.AddComponent<Rigidbody>().useGravity = false;
			Projectile projectile = shot.AddComponent<Projectile>();
			projectile.damage = damage;
			projectile.homingTarget = boss.GetComponent<Targetable>();
			// Starts one unit above the player's feet.
			Vector3 from = player.transform.position + Vector3.up;
			projectile.Init(from, 40f);
			// Aims the shot straight at the boss's body aim point at 30 units per second.
			shot.rigidbody.velocity = (boss.GetComponent<Targetable>().BodyAimPosition - from).normalized * 30f;
			// Waits until the shot's GameObject is destroyed; Unity's == null is true for a
			// destroyed object.
			TestGame.FramesUntil(() => shot == null);
		}

		// Shoots 10-damage shots until the boss is where the fight wants it (a few shots at most).
		void ShootUntil(BossController boss, Func<bool> done)
		{
			// done is checked before each shot, so no shot is fired if the boss is already there.
			// For example, a boss on 30 energy needs three 10-damage shots. A tenth shot fails the
			// assertion and reports the remaining energy.
			for (int shots = 0; !done(); shots++)
			{
				Assert.True(shots < 10, "still " + boss.energy + " energy");
				Shoot(boss, 10f);
			}
		}

		/// <summary>
		/// Reads the stat at index 0 as a string, which the tests compare with "0" and "1".
		/// </summary>
		static string Stat(string name) { return FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getStatValue(0, name); }

		static bool OutroShown { get { return TestGame.Screen<ScreenSuperclass>(EScreenType.MISSION_OUTRO_SCREEN).isVisible; } }

		// The Toxic Reapa's arena: the sludge pool, the blob it throws, its paths round the waterfall and into the temple.
		GameItem_ToxicReaper Reapa()
		{
			// The sludge pool sits 6 units ahead on Level3_1.
			return Fight<GameItem_ToxicReaper>("Level3_1", "ToxicReapa", EBossType.TOXIC_REAPER, () =>
			{
				GameObject sludge = At("Boss/Sludge", new Vector3(0f, 0f, 6f));
				// Scales the collider 4 × 1 × 4. At without a position leaves it at the world
				// origin, not at the pool's z of 6.
				At("Boss/Sludge/SludgeCollider").transform.localScale = new Vector3(4f, 1f, 4f);
				At("Boss/Sludge/Smoke").AddComponent<ParticleEmitter>();
				sludge.AddComponent<GameItem_ToxicSludge>();
				sludge.AddComponent<Targetable>();
				GameObject blob = At("Boss/SludgeBlobRef");
				blob.AddComponent<MeshRenderer>();
				blob.AddComponent<Rigidbody>();
				At("Boss/SludgeBlobRef/Smoke").AddComponent<ParticleEmitter>();
				// Three nodes around the summoner's spot at z = 12, and a two-node flee path from
				// z = 16 to z = 22.
				Path("Boss/BossAreaPath", new Vector3(3f, 0f, 12f), new Vector3(-3f, 0f, 12f), new Vector3(0f, 0f, 15f));
				Path("Boss/Stage 1/Path_ToxicFlee", new Vector3(0f, 0f, 16f), new Vector3(0f, 0f, 22f));
			});
		}

		// A Projectile's info as the hero's gun, or his thrown cuffs (Projectile.InitCuffs), make it.
		static ProjectileInfo Info(float damage, bool cuffs)
		{
			// A throwaway Projectile, used only to read its info.
			Projectile projectile = new GameObject("shot").AddComponent<Projectile>();
			projectile.damage = damage;
			if (cuffs) projectile.InitCuffs(Vector3.forward);
			ProjectileInfo info = projectile.info;
			// Destroyed at once so no stray Projectile remains for the FindObjectsOfType search in
			// the wall test.
			UnityEngine.Object.DestroyImmediate(projectile.gameObject);
			return info;
		}

		[Fact]
		public void BlackPhantomFightsThreeStagesIsCuffedKnocksOutTheHeroAndMission01IsCompleted()
		{
			// Black Phantom on Level1_1: three boss paths, six lasers, a spider reference and the
			// storage vault door.
			GameItem_BlackPhantom boss = Fight<GameItem_BlackPhantom>("Level1_1", "BlackPhantom", EBossType.BLACK_PHANTOM, () =>
			{
				Path("Boss/Boss Path 1", new Vector3(4f, 0f, 12f), new Vector3(6f, 0f, 12f));
				Path("Boss/Boss Path 2", new Vector3(-4f, 0f, 12f), new Vector3(-6f, 0f, 12f));
				Path("Boss/Boss Path 3", new Vector3(0f, 0f, 14f), new Vector3(0f, 0f, 20f));
				// Three lasers per area, spanning x -5 to 5 at z 41, 42 and 43.
				foreach (string area in new[] { "Area One Laser", "Area Two Laser" })
					for (int i = 1; i <= 3; i++)
					{
						string path = "Lasers/" + area + "/Laser" + i;
						GameObject beam = At(path + "/Laser");
						beam.AddComponent<LineRenderer>();
						beam.AddComponent<BoxCollider>();
						GameItem_Laser laser = beam.AddComponent<GameItem_Laser>();
						laser.startPoint = At(path + "/Start", new Vector3(-5f, 0f, 40f + i)).transform;
						laser.endPoint = At(path + "/End", new Vector3(5f, 0f, 40f + i)).transform;
					}
				GameObject spider = Art(EngineHost.Prefab("SpiderPrefab"), new[] { "spider_idle", "spider_skitter", "spider_death" }, "follower");
				spider.transform.Find("follower").gameObject.AddComponent<PathFollower>();
				spider.AddComponent<GameItem_Spider>();
				GameObject reference = At("Boss/Spawned Spider");
				// The reference is inactive while its SpiderReference is added and set. Unity
				// defers Awake on an inactive object, so Awake first sees createOnAwake false and
				// the prefab already assigned.
				reference.active = false;
				SpiderReference spiders = reference.AddComponent<SpiderReference>();
				spiders.createOnAwake = false;
				spiders.prefab = spider;
				spiders.mode = AIMode.Idle;
				reference.active = true;
				At("Player Paths/Checkpoints");
				At("storageVaultDoor/polySurface42").AddComponent<Animation>().clip = new AnimationClip { name = "open" };
			});
			// The boss waits as Furniture until the first stage event.
			Assert.Equal(AIMode.Furniture, boss.mode);

			// The first stage starts with phantomAttack, the next two with phantomNextStage. Each
			// stage is shot until the boss is in Special or CuffReady, and after the first two the
			// boss must return to Idle.
			for (int stage = 0; stage < 3; stage++)
			{
				FacadeManager.Instance.publicDispatchEvent(stage == 0 ? "Level1_1.phantomAttack" : "Level1_1.phantomNextStage");
				EngineHost.Frame();
				ShootUntil(boss, () => boss.state == GameItem_BlackPhantom.State.Special || boss.state == GameItem_BlackPhantom.State.CuffReady);
				if (stage < 2) TestGame.FramesUntil(() => boss.state == GameItem_BlackPhantom.State.Idle);
			}
			// Waits for the half-speed time scale, the same 0.5 the wall test sees while cuffs are
			// in flight.
			TestGame.FramesUntil(() => Time.timeScale == 0.5f);
			TestGame.FramesUntil(() => boss.state == GameItem_BlackPhantom.State.Cuffed);
			// The hero must be dead and the vault door's open animation playing.
			TestGame.FramesUntil(() => player.IsDead() && GameObject.Find("storageVaultDoor/polySurface42").animation.isPlaying);
			// Checks the stat is still "0" before completion, so the next wait shows the fight
			// itself sets it.
			Assert.Equal("0", Stat("completedMission01"));
			TestGame.FramesUntil(() => Stat("completedMission01") == "1");
			Assert.True(OutroShown);
		}

		[Fact]
		public void ThornraxxDescendsRaisesTheBarriersFightsIsCuffedAndMission05IsCompleted()
		{
			GameItem_Thornraxx boss = Fight<GameItem_Thornraxx>("Level5_1", "Thornraxx", EBossType.THORNRAXX, () =>
			{
				// Thornraxx on Level5_1: fly aim, an orbit camera, the boss checkpoint and ten
				// barriers.
				At("Boss/Fly Pivot/Fly Arm/Fly Aim", new Vector3(6f, 4f, 12f));
				GameObject camera = At("Boss/Thornraxx Camera", new Vector3(0f, 6f, 0f));
				camera.AddComponent<Camera>();
				camera.AddComponent<OrbitCamera>();
				At("Player Paths/Checkpoints/Boss Checkpoint", new Vector3(0f, 0f, 2f));
				// Barriers 0 to 9 stand at x -5 to 4, z = 20.
				for (int i = 0; i < 10; i++) At("Boss/Barrier Pivot/Barrier" + i, new Vector3(i - 5f, 0f, 20f));
				// Sets five of Rocka's items to level 3, which the energy check on the next line
				// depends on.
				foreach (string item in new[] { "chest01", "helmet01", "sword01", "gun01", "foot01" })
					FacadeManager.dataFacade.heroItemFacade[item].state.setLevel("Rocka", 3);
			});
			Assert.Equal(30f * 1.2f, boss.energy, 3);	// the hero's items two levels up make the boss a fifth stronger
			TestGame.FramesUntil(() => TestGame.Screen<ScreenSuperclass>(EScreenType.BOSS_SCREEN_THORNRAXX).isVisible);
			TestGame.FramesUntil(() => boss.state == GameItem_Thornraxx.State.FlyAround);
			// The player has been placed on the boss checkpoint, which was built at z = 2.
			Assert.Equal(2f, player.transform.position.z, 3);
			// The last barrier has risen above y = 8 from its starting height of 0.
			Assert.True(GameObject.Find("Boss/Barrier Pivot/Barrier9").transform.position.y > 8f);
			ShootUntil(boss, () => boss.state == GameItem_Thornraxx.State.CuffReady);
			TestGame.FramesUntil(() => boss.state == GameItem_Thornraxx.State.Cuffed);
			TestGame.FramesUntil(() => Stat("completedMission05") == "1");
			Assert.True(OutroShown);
		}

		[Fact]
		public void ToxicReapaFleesIntoTheTempleSludgesIsCuffedAndMission03IsCompleted()
		{
			GameItem_ToxicReaper boss = Reapa();
			Assert.Equal(AIMode.Furniture, boss.mode);
			// Moves the Reapa out of Furniture into its first stage.
			FacadeManager.Instance.publicDispatchEvent("Level3_1.reapaStage1");
			EngineHost.Frame();
			Assert.Equal(GameItem_ToxicReaper.State.Stage1, boss.state);
			Shoot(boss, 10f);
			// Energy stays at the starting 30 the cuff test also sees, so this stage-one hit takes
			// nothing off.
			Assert.Equal(30f, boss.energy);
			TestGame.FramesUntil(() => boss.state == GameItem_ToxicReaper.State.Idle);
			FacadeManager.Instance.publicDispatchEvent("Level3_1.reapaStage2");
			TestGame.FramesUntil(() => boss.state == GameItem_ToxicReaper.State.SludgeAttack);
			player.transform.position = boss.transform.position + new Vector3(0f, 0f, -2f);	// the cuffs are thrown from close by
			ShootUntil(boss, () => boss.state == GameItem_ToxicReaper.State.CuffReady);
			// Waits until the boss leaves CuffReady, then requires that it went to Cuffed.
			TestGame.FramesUntil(() => boss.state != GameItem_ToxicReaper.State.CuffReady);
			Assert.Equal(GameItem_ToxicReaper.State.Cuffed, boss.state);
			TestGame.FramesUntil(() => Stat("completedMission03") == "1");
			Assert.True(OutroShown);
		}

		[Fact]
		public void JawbladeComesOutOfItsHoleIsHitByRocksIsCuffedAndMission02IsCompleted()
		{
			GameItem_JawBlade boss = Fight<GameItem_JawBlade>("Level2_1", "JawBlade", EBossType.JAWBLADE, () =>
			{
				// The door collision exists but is disabled.
				At("Boss/Boss Door Collision").AddComponent<BoxCollider>().enabled = false;
				GameObject targetCamera = At("Player Target Camera", new Vector3(0f, 3f, -4f));
				PlayerTargetCamera rig = targetCamera.AddComponent<PlayerTargetCamera>();
				rig.targetCamera = targetCamera.AddComponent<Camera>();
				for (int i = 1; i <= 3; i++)
				{
					string point = "Boss/Shoot Points/Shoot Point 0" + i;
					// Three shoot points at x = -4, 0 and 4, each with a hole at z = 25 facing
					// back, and a waypoint at z = 10.
					At(point, new Vector3(i * 4f - 8f, 3f, 14f)).AddComponent<ProjectileTrigger>();
					At(point + "/Hole", new Vector3(i * 4f - 8f, 0f, 25f)).transform.rotation = Quaternion.Euler(0f, 180f, 0f);
					At(point + "/Waypoint", new Vector3(i * 4f - 8f, 0f, 10f));
				}
				At("Boss/Shoot Points").AddComponent<ProjectilePicker>().playerTargetCamera = rig;
			});
			// The boss must come out of its hole first.
			TestGame.FramesUntil(() => boss.state == GameItem_JawBlade.State.ExitHole);
			// It cannot be cuffed before any rock has hit.
			Assert.False(FacadeManager.Instance.getItem("facades.cutSceneFacade.JawbladeHit.isCuffable").Value.Bool);
			// Each rock event must send the boss into Hit and out again. At most ten rocks are
			// allowed before it reaches CuffReady.
			for (int rocks = 0; boss.state != GameItem_JawBlade.State.CuffReady; rocks++)
			{
				Assert.True(rocks < 10, "still " + boss.energy + " energy");
				FacadeManager.Instance.publicDispatchEvent("Level2_1.rockHitsJawblade");
				TestGame.FramesUntil(() => boss.state == GameItem_JawBlade.State.Hit);
				TestGame.FramesUntil(() => boss.state != GameItem_JawBlade.State.Hit);
			}
			Assert.True(FacadeManager.Instance.getItem("facades.cutSceneFacade.JawbladeHit.isCuffable").Value.Bool);
			TestGame.FramesUntil(() => boss.state == GameItem_JawBlade.State.Cuffed);
			TestGame.FramesUntil(() => Stat("completedMission02") == "1");
			Assert.True(OutroShown);
		}

		[Fact]
		public void SplitFaceFightsThreePhasesBetweenItsCutScenesIsCuffedAndMission04IsCompleted()
		{
			GameItem_SplitFace boss = Fight<GameItem_SplitFace>("Level4_1", "SplitFace", EBossType.SPLITFACE, () =>
			{
				// SplitFace on Level4_1: an asteroid reference at the summoner's spot, and a mark
				// at (3, 0, 8) as the move target.
				GameObject asteroid = At("AsteroidReference", new Vector3(0f, 0f, 12f));
				asteroid.tag = "Parsable";
				At("SplitFaceMark_01", new Vector3(3f, 0f, 8f)).tag = "Parsable";
			});
			// Five frames with no event; the boss must still be Inactive.
			EngineHost.Frames(5);
			Assert.Equal(GameItem_SplitFace.State.Inactive, boss.state);
			Assert.Equal(WrapMode.Loop, boss.animation["fight_idle"].wrapMode);	// its idle loops
			// Asks the summoner to move the boss to SplitFaceMark_01 over 1 second, then waits for
			// Inactive again and checks it ended within 0.5 of the mark.
			Dispatch("facades.gameSceneFacade.gameSceneManager.objects.BossSummoner_SplitFace", "move", "targetReference", "SplitFaceMark_01:GameItem", "moveTime", "1");
			TestGame.FramesUntil(() => boss.state == GameItem_SplitFace.State.Inactive);
			Assert.True(Vector3.Distance(new Vector3(3f, 0f, 8f), boss.transform.position) < 0.5f, "moved to " + boss.transform.position);
			FacadeManager.Instance.publicDispatchEvent("Level4_1.splitFaceWalk");
			EngineHost.Frame();
			// For each of the first two cut scenes, the isPlaying item is read before shooting and
			// polled afterwards. After each 30-damage shot the test expects the cut scene playing
			// and energy at 30.
			foreach (string cutScene in new[] { "SplitFaceStage2CutScene", "SplitFaceStage3CutScene" })
			{
				TreeItem playing = FacadeManager.Instance.getItem("facades.cutSceneFacade." + cutScene + ".isPlaying");
				Shoot(boss, 30f);
				Assert.True(playing.Value.Bool);
				Assert.Equal(30f, boss.energy);
				TestGame.FramesUntil(() => !playing.Value.Bool);
				// fighting on: walking, or already attacking when its walk ran out as the cut scene ended
				Assert.DoesNotContain(boss.state, new[] { GameItem_SplitFace.State.Inactive, GameItem_SplitFace.State.ScriptMovement, GameItem_SplitFace.State.CuffReady });
			}
			// The third 30-damage shot leaves the boss CuffReady at once.
			Shoot(boss, 30f);
			Assert.Equal(GameItem_SplitFace.State.CuffReady, boss.state);
			TestGame.FramesUntil(() => boss.state == GameItem_SplitFace.State.Cuffed);
			TestGame.FramesUntil(() => Stat("completedMission04") == "1");
			Assert.True(OutroShown);
		}

		[Fact]
		public void CuffsHoldOnlyABossWithoutEnergyAndShotsNeverCuffIt()
		{
			GameItem_ToxicReaper boss = Reapa();
			// Cuffs with zero damage on a full-energy boss neither cuff it nor change its 30
			// energy.
			boss.HitByProjectile(Info(0f, true));
			Assert.NotEqual(GameItem_ToxicReaper.State.Cuffed, boss.state);
			Assert.Equal(30f, boss.energy);
			// 30 damage empties it to CuffReady; a later 10-damage shot must not move it on to
			// Cuffed.
			boss.HitByProjectile(Info(30f, false));
			Assert.Equal(GameItem_ToxicReaper.State.CuffReady, boss.state);
			boss.HitByProjectile(Info(10f, false));
			Assert.Equal(GameItem_ToxicReaper.State.CuffReady, boss.state);
		}

		[Fact]
		public void ADazedBossWhoseCuffsHitAWallRecoversAndTheHeroFightsOn()
		{
			GameItem_ToxicReaper boss = Reapa();
			// One 30-damage shot takes the Reapa to CuffReady, which starts the cuff throw.
			Shoot(boss, 30f);
			Projectile cuffs = null;
			// Polls every Projectile for one whose info marks it as cuffs, and keeps it through
			// the assignment inside the lambda.
			TestGame.FramesUntil(() => (cuffs = UnityEngine.Object.FindObjectsOfType(typeof(Projectile)).Cast<Projectile>().FirstOrDefault(p => p.info.isCuffs)) != null);
			Assert.Equal(0.5f, Time.timeScale);
			Assert.False(player.isEnabled);
			// Delivers the collision physics would, with a wall at z = 6 as the thing hit.
			cuffs.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = At("Wall", new Vector3(0f, 0f, 6f)) });
			TestGame.FramesUntil(() => boss.state != GameItem_ToxicReaper.State.CuffReady);
			Assert.NotEqual(GameItem_ToxicReaper.State.Cuffed, boss.state);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(player.isEnabled);
			// The boss recovers from CuffReady without being cuffed, time and control come back,
			// and the mission stat stays "0".
			Assert.Equal("0", Stat("completedMission03"));
		}
	}
}
