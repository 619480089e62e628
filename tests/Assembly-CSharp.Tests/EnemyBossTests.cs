/*
 * Drives henchmen, spiders, sentries, Quadals and bosses inside a booted game. Objects become
 * enemies in one of two ways: either they carry the Parsable tag so the scene manager takes them
 * up, or a PrefabReference subclass instantiates a prefab once activated. Tests then step or wait
 * frames, call HitByProjectile or hand data events built by Send straight to tree items, and check
 * positions, modes, projectile counts, kill stats and pickups. Private fields such as state and
 * attackLocator are read through reflection.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The host's part for the enemies and bosses: builds the level's objects as the scene would, loads the level
	// so that GameSceneManager parses them, steps frames and sends the hits Unity's physics would.
	public class EnemyBossTests
	{
		/// <summary>
		/// Each name gets an empty clip, enough for name lookups; the tests check states and
		/// positions, not animation content.
		/// </summary>
		static readonly string[] Clips = { "idle", "walk", "run", "walk_backwards", "strafe_left", "strafe_right", "jump_vertical", "jump_horizontal",
			"death", "death_03", "fight_idle", "hit_reaction", "cowering", "raise_the_roof_dance", "throw_cuffs_03", "idle_look_around",
			"melee_attack", "spider_idle", "spider_skitter", "spider_leap", "spider_look_around", "spider_death" };

		/// <summary>
		/// Set by LoadLevel through findPlayer; the distance, ring and bite checks measure against
		/// it.
		/// </summary>
		ThirdPersonController player;

		// A scene object (or, given EngineHost.Prefab, a prefab asset) with the children (paths "a/b") and an Animation holding the clips the scripts name.
		static GameObject Build(GameObject go, Vector3 position, params string[] children)
		{
			go.transform.position = position;
			foreach (string path in children)
			{
				Transform parent = go.transform;
				// Each segment reuses an existing child of that name, so "root/pelvis/CON_13"
				// after "root/middleSpine/CON_01" adds only pelvis and CON_13 under the root
				// already made.
				foreach (string part in path.Split('/'))
				{
					Transform child = parent.Find(part);
					if (child == null)
					{
						child = new GameObject(part).transform;
						child.parent = parent;
						// Every bone starts at its parent's origin unless a caller moves it, as
						// BuildPlayer does for root.
						child.localPosition = Vector3.zero;
					}
					parent = child;
				}
			}
			Animation animation = go.AddComponent<Animation>();
			foreach (string clip in Clips) animation.AddClip(new AnimationClip(), clip);
			return go;
		}

		static GameObject Parsable(GameObject go) { go.tag = "Parsable"; return go; }

		/// <summary>
		/// Needs a child named follower; without one Find returns null and reading gameObject
		/// throws.
		/// </summary>
		static void Follower(GameObject go) { go.transform.Find("follower").gameObject.AddComponent<PathFollower>(); }

		// The level's player and cameras, as every level holds them.
		static void BuildPlayer()
		{
			GameObject p = Parsable(Build(new GameObject("PlayerSkeleton_03"), Vector3.zero, "root/middleSpine/rightArm/rightElbow/rightWrist/rightHand", "aim", "follower"));
			p.layer = LayerMask.NameToLayer("Player");
			// Lifts root one unit above the object's origin.
			p.transform.Find("root").localPosition = Vector3.up;
			// Seventeen connectors; the "00" format pads the number, so 1 becomes CON_01.
			for (int i = 1; i <= 17; i++) Build(new GameObject("CON_" + i.ToString("00")), Vector3.zero).transform.parent = p.transform.Find("root/middleSpine");
			Follower(p);
			p.AddComponent<ThirdPersonController>();
			p.AddComponent<ThirdPersonPlayerAttack>();
			p.AddComponent<Targetable>();
			GameObject camera = new GameObject("Main Camera");
			camera.transform.position = new Vector3(0f, 2f, -5f);
			camera.AddComponent<Camera>();
			camera.AddComponent<SpringFollowCamera>().target = p.transform;
			Parsable(new GameObject("CameraManager"));
		}

		// A henchman's skeleton (scene object or prefab): bones, connectors and a path follower.
		static GameObject Henchman(GameObject go, Vector3 position)
		{
			Build(go, position, "root/middleSpine/CON_01", "root/middleSpine/CON_09", "root/pelvis/CON_13", "root/pelvis/CON_16", "follower");
			Follower(go);
			return go;
		}

		static GameObject HenchmanPrefab()
		{
			// The enemy component sits on the prefab so that each instance carries it, which the
			// tests fetch from LastInstance.
			GameObject prefab = Henchman(EngineHost.Prefab("Henchman"), Vector3.zero);
			prefab.AddComponent<GameItem_Enemy>();
			return prefab;
		}

		// A reference placed in the scene with its fields set as the scene saved them; it creates its instance on Awake.
		static T Reference<T>(string name, GameObject prefab, Vector3 position, Action<T> set = null) where T : PrefabReference
		{
			GameObject go = new GameObject(name);
			// Unity runs Awake when a component is added to an active object, so the object stays
			// inactive until prefab and the caller's fields are set.
			go.active = false;
			go.transform.position = position;
			T reference = go.AddComponent<T>();
			reference.prefab = prefab;
			if (set != null) set(reference);
			go.active = true;
			return reference;
		}

		// Boots, then loads the level through the game's own events while the host builds its objects.
		void LoadLevel(string level, Action build)
		{
			TestGame.Boot();
			// Builds only when the requested level loads, so any other load raised meanwhile adds
			// nothing.
			Action<string> handler = name => { if (name == level) { BuildPlayer(); build(); } };
			EngineHost.LevelLoading += handler;
			try
			{
				Send("facades.gameSceneFacade", "changeScene", "scene", level, "game", "true");
				Send("facades.gameSceneFacade", "sceneTransitionMidway");
				// Waits until both the facade and the engine report the level, then one more frame
				// runs before the tests look.
				TestGame.FramesUntil(() => FacadeManager.gameSceneFacade.currentSceneId == level && Application.loadedLevelName == level);
				EngineHost.Frame();
			}
			finally { EngineHost.LevelLoading -= handler; }
			player = FacadeManager.gameSceneFacade.findPlayer();
		}

		/// <summary>
		/// Builds an event item with target, event and name/value pairs from args, which must come
		/// in pairs or args[i + 1] runs past the end. Send(t, "move", "moveTime", "2") adds a child
		/// moveTime holding "2". The item goes to the target's receiveEvent directly, without a
		/// dispatch.
		/// </summary>
		static void Send(string target, string evt, params string[] args)
		{
			TreeItem item = TreeItem.createTreeItem("hostEvent");
			item.addItem(TreeItem.createTreeItem("target")).Value.String = target;
			item.addItem(TreeItem.createTreeItem("event")).Value.String = evt;
			for (int i = 0; i < args.Length; i += 2) item.addItem(TreeItem.createTreeItem(args[i])).Value.String = args[i + 1];
			FacadeManager.Instance.getItem(target).receiveEvent(item);
		}

		/// <summary>
		/// Stats come back as text; int.Parse throws if the text is not an integer.
		/// </summary>
		static int Stat(string name) { return int.Parse(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getStatValue(name)); }

		static ProjectileInfo Shot(float damage) { ProjectileInfo info = new ProjectileInfo(); info.damage = damage; return info; }

		/// <summary>
		/// Counts loaded objects of type T; used to spot spawned projectiles and pickups.
		/// </summary>
		static int Count<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType(typeof(T)).Length; }

		/// <summary>
		/// Path prefix for parsed objects; the object's name is appended, as in Objects +
		/// "Quadal_01".
		/// </summary>
		const string Objects = "facades.gameSceneFacade.gameSceneManager.objects.";

		static int Kills { get { return FacadeManager.gameSceneFacade.gameStatsFacade.Kills; } }

		/// <summary>
		/// Drops height so distances are compared on the ground plane.
		/// </summary>
		static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

		[Fact]
		public void HenchmanSpawnedByReferenceChasesFiresDiesAndCountsTheKill()
		{
			GameItem_Enemy enemy = null;
			LoadLevel("Level1_1", () => enemy = Reference<EnemyReference>("EnemyRef_01", HenchmanPrefab(), new Vector3(0f, 0f, 15f)).LastInstance.GetComponent<GameItem_Enemy>());
			float startDistance = Vector3.Distance(enemy.transform.position, player.transform.position);
			// Closing by more than a unit from 15 units off shows the chase; a projectile
			// appearing shows it fires.
			TestGame.FramesUntil(() => Vector3.Distance(enemy.transform.position, player.transform.position) < startDistance - 1f);
			Assert.True(enemy.canSeeTarget);
			TestGame.FramesUntil(() => Count<Projectile>() > 0);

			int kills = Kills;
			enemy.HitByProjectile(Shot(100f));
			TestGame.FramesUntil(() => enemy == null);
			// The kill has to count in the mission stat and the game stats alike, and leave a
			// pickup behind.
			Assert.Equal(1, Stat("enemiesKilledTransient"));
			Assert.Equal(kills + 1, Kills);
			Assert.True(Count<GameItem_Pickup>() > 0);
		}

		[Fact]
		public void SceneEventTurnsAParsedHenchmanFromAttackToFlee()
		{
			GameObject go = null;
			LoadLevel("Level1_1", () => { go = Parsable(Henchman(new GameObject("Enemy_01"), new Vector3(0f, 0f, 8f))); });
			GameItem_Enemy enemy = go.GetComponent<GameItem_Enemy>();
			// Waits until the henchman is moving before the event, so the flee is measured from an
			// approach.
			TestGame.FramesUntil(() => enemy.moveSpeed > 1f);
			float distance = enemy.sqrDistanceToTarget;

			FacadeManager.gameSceneFacade.triggerGameSceneEvent(null, "Flee", new GameObject[] { go });
			EngineHost.Wait(2f);
			Assert.Equal(AIMode.Flee, enemy.mode);
			Assert.True(enemy.sqrDistanceToTarget > distance);

			// a dead henchman stays dead whatever mode a later scene event gives it
			enemy.HitByProjectile(Shot(100f));
			// Once dead, a later Attack event must not stop its removal.
			TestGame.FramesUntil(() => enemyState.GetValue(enemy).ToString() == "Dead");
			FacadeManager.gameSceneFacade.triggerGameSceneEvent(null, "Attack", new GameObject[] { go });
			TestGame.FramesUntil(() => enemy == null);
		}

		/// <summary>
		/// The enum type of state need not be visible here, since it is compared by its ToString
		/// name.
		/// </summary>
		static FieldInfo enemyState = typeof(GameItem_Enemy).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance);

		// A path of three nodes along x; the henchman walks it to its end, then the wrap mode decides where it goes next
		// (None leaves the path: the henchman goes Idle, which takes it up again from its first node).
		[Theory]
		[InlineData(AIWrapMode.None, "Start Node,PathNode_1,PathNode_2,PathNode_3,Idle,Start Node,PathNode_1")]
		[InlineData(AIWrapMode.Loop, "Start Node,PathNode_1,PathNode_2,PathNode_3,Start Node,PathNode_1,PathNode_2")]
		[InlineData(AIWrapMode.PingPong, "Start Node,PathNode_1,PathNode_2,PathNode_3,Start Node,PathNode_3,PathNode_2")]
		public void PatrolFollowsThePathAndWrapsByItsMode(AIWrapMode wrap, string nodes)
		{
			GameItem_Enemy enemy = null;
			LoadLevel("Level1_1", () =>
			{
				GameItem_Path path = new GameObject("Path_01").AddComponent<GameItem_Path>();
				for (int i = 1; i <= 3; i++)
				{
					GameItem_PathNode node = new GameObject("PathNode_" + i).AddComponent<GameItem_PathNode>();
					// Nodes at x = -3, 0 and 3 (i * 3 - 6) with z at 12; the henchman starts left
					// of the first node, at x -5.
					node.transform.position = new Vector3(i * 3f - 6f, 0f, 12f);
					path.nodes.Add(node);
				}
				enemy = Reference<EnemyReference>("EnemyRef_01", HenchmanPrefab(), new Vector3(-5f, 0f, 12f), r => { r.mode = AIMode.None; r.patrolPath = path; r.pathWrapMode = wrap; })
					.LastInstance.GetComponent<GameItem_Enemy>();
			});
			PathFollower follower = enemy.transform.Find("follower").GetComponent<PathFollower>();
			System.Collections.Generic.List<string> visited = new System.Collections.Generic.List<string>();
			TestGame.FramesUntil(() =>
			{
				// Records Idle while the private state is Idle, else the follower's current node
				// name; only changes are kept, so the loop ends after seven distinct steps.
				string node = follower.Node == null ? null : enemyState.GetValue(enemy).ToString() == "Idle" ? "Idle" : follower.Node.Name;
				if (node != null && (visited.Count == 0 || visited[visited.Count - 1] != node)) visited.Add(node);
				return visited.Count >= 7;
			});
			Assert.Equal(nodes, string.Join(",", visited));
			// Backwards is expected only for PingPong, which at the seventh step is walking back
			// towards the first node.
			Assert.Equal(wrap == AIWrapMode.PingPong, follower.Backwards);
			Assert.True(enemy.moveSpeed > 0.5f);
		}

		/// <summary>
		/// The slot each NPC has been given, read by reflection; null means it has none.
		/// </summary>
		static FieldInfo attackLocator = typeof(NPCController).GetField("attackLocator", BindingFlags.NonPublic | BindingFlags.Instance);

		// Three visible henchmen: the crowd controller hands ring slots round the player to the nearest ones, the last one too,
		// who then make for their slot instead of the player.
		[Fact]
		public void CrowdGivesVisibleHenchmenRingSlotsRoundThePlayer()
		{
			GameItem_Enemy[] enemies = new GameItem_Enemy[3];
			LoadLevel("Level1_1", () => { for (int i = 0; i < 3; i++) Parsable(Henchman(new GameObject("Enemy_0" + i), new Vector3(i * 4f - 4f, 0f, 13f))); });
			for (int i = 0; i < 3; i++) enemies[i] = GameObject.Find("Enemy_0" + i).GetComponent<GameItem_Enemy>();
			Transform ring = player.transform.Find("EProot");
			EngineHost.Wait(1.1f);
			Transform[] slots = Array.ConvertAll(enemies, e => (Transform)attackLocator.GetValue(e));
			// After 1.1 s all three henchmen must hold a slot.
			Assert.Equal(3, Array.FindAll(slots, t => t != null).Length);
			Vector3[] positions = Array.ConvertAll(enemies, e => e.transform.position);
			EngineHost.Frame();
			for (int i = 0; i < 3; i++)
			{
				Vector3 aim = slots[i] == null ? player.transform.position : slots[i].position;
				// Positions are sampled one frame before sqrDistanceToTarget is read, so each
				// distance must match, within 0.2, the flat gap from the old position to its slot,
				// or to the player if it has none.
				Assert.InRange(Mathf.Sqrt(enemies[i].sqrDistanceToTarget), Vector3.Distance(Flat(aim), Flat(positions[i])) - 0.2f, Vector3.Distance(Flat(aim), Flat(positions[i])) + 0.2f);
				if (slots[i] != null) Assert.Same(ring, slots[i].parent);
			}
			// The first and last slots differ, so not every henchman is sent to one slot.
			Assert.NotSame(Array.Find(slots, t => t != null), Array.FindLast(slots, t => t != null));
		}

		// Every way a henchman dies (detonated, spun and shed, exploded) counts the kill once.
		[Fact]
		public void EachDeathOfAHenchmanCountsTheKillOnce()
		{
			LoadLevel("Level1_1", () => { for (int i = 0; i < 3; i++) Parsable(Henchman(new GameObject("Enemy_0" + i), new Vector3(i * 4f - 4f, 0f, 40f))); });
			int kills = Kills;
			float[] draws = { 0.2f, 0.5f, 0.9f };
			for (int i = 0; i < 3; i++)
			{
				GameItem_Enemy enemy = GameObject.Find("Enemy_0" + i).GetComponent<GameItem_Enemy>();
				int seed = 0;
				// Searches for a seed whose first Random.value lies within 0.1 of the wanted draw,
				// then reseeds, so the hit sees a value near 0.2, 0.5 or 0.9 in turn, one for each
				// kind of death named above.
				while (true) { UnityEngine.Random.seed = seed; if (Mathf.Abs(UnityEngine.Random.value - draws[i]) < 0.1f) break; seed++; }
				UnityEngine.Random.seed = seed;
				enemy.HitByProjectile(Shot(100f));
				TestGame.FramesUntil(() => enemy == null);
				// Counts are cumulative: the third death must leave kills three above the start.
				Assert.Equal(kills + i + 1, Kills);
				Assert.Equal(i + 1, Stat("enemiesKilledTransient"));
			}
		}

		// A spider spawned by its reference chases, leaps, bites the player through its jaw trigger, and dies to any shot.
		[Fact]
		public void SpiderChasesLeapsBitesAndDies()
		{
			GameItem_Spider spider = null;
			LoadLevel("Level1_1", () =>
			{
				GameObject prefab = Build(EngineHost.Prefab("Spider"), Vector3.zero, "root", "follower", "Jaws");
				Follower(prefab);
				prefab.AddComponent<GameItem_Spider>();
				prefab.transform.Find("Jaws").gameObject.AddComponent<ChildTrigger>();
				spider = Reference<SpiderReference>("SpiderRef_01", prefab, new Vector3(0f, 0f, 12f)).LastInstance.GetComponent<GameItem_Spider>();
			});
			TestGame.FramesUntil(() => spider.state == GameItem_Spider.State.Attack);
			// Attack must begin within 4 units of the player on the ground plane, and the next
			// frame must find the spider off the ground.
			Assert.True(Flat(spider.transform.position).magnitude < 4f);
			float health = FacadeManager.gameSceneFacade.gameStatsFacade.Health;
			EngineHost.Frame();
			Assert.True(spider.transform.position.y > 0f);
			// Sending OnTriggerEnter to the jaws stands in for the physics contact, so health must
			// drop at once.
			spider.transform.Find("Jaws").gameObject.SendMessage("OnTriggerEnter", player.GetComponent<CharacterController>());
			Assert.True(FacadeManager.gameSceneFacade.gameStatsFacade.Health < health);
			TestGame.FramesUntil(() => spider.state != GameItem_Spider.State.Attack);
			// Stops either when the leap lands or when the next attack starts; only a landing at y
			// 0 passes.
			TestGame.FramesUntil(() => spider.transform.position.y == 0f || spider.state == GameItem_Spider.State.Attack);
			Assert.True(spider.transform.position.y == 0f, "the leap ended at " + spider.transform.position.y);

			int kills = Kills;
			// 0.1 damage is enough to kill a spider.
			spider.HitByProjectile(Shot(0.1f));
			TestGame.FramesUntil(() => spider.state == GameItem_Spider.State.Dead);
			EngineHost.Frame();
			Assert.Equal(1, Stat("spidersKilled"));
			Assert.Equal(kills + 1, Kills);
			Assert.True(Count<GameItem_Pickup>() > 0);
		}

		// A sentry holds fire while the player is out of range, fires once he is in range, and is destroyed by enough damage.
		[Fact]
		public void SentryFiresInRangeAndIsDestroyed()
		{
			GameItem_Sentry sentry = null;
			LoadLevel("Level1_1", () =>
			{
				GameObject go = Build(new GameObject("Turret_01"), new Vector3(0f, 0f, 20f), "muzzle");
				go.AddComponent<AudioSource>();
				go.AddComponent<Targetable>();
				sentry = go.AddComponent<GameItem_Sentry>();
				sentry.attackProjectile = "gun01";
				sentry.gunSounds = new AudioClip[] { new AudioClip() };
				sentry.destroyedPrefab = EngineHost.Prefab("SentryWreck");
				sentry.dropsHealth = true;
			});
			// At z 20 the sentry stays silent for 2 s; moved to z 8 it must fire.
			EngineHost.Wait(2f);
			Assert.Equal(0, Count<Projectile>());
			sentry.transform.position = new Vector3(0f, 0f, 8f);
			TestGame.FramesUntil(() => Count<Projectile>() > 0);

			int kills = Kills;
			// The first 6-damage hit leaves it standing and the second destroys it within two
			// frames, so the damage it takes lies above 6 and at most 12.
			sentry.HitByProjectile(Shot(6f));
			EngineHost.Frame();
			Assert.True(sentry != null);
			sentry.HitByProjectile(Shot(6f));
			EngineHost.Frames(2);
			Assert.True(sentry == null);
			Assert.Equal(kills + 1, Kills);
			// Instantiated objects get a (Clone) suffix, which is how the wreck is found.
			Assert.NotNull(GameObject.Find("SentryWreck(Clone)"));
			Assert.True(Count<GameItem_Pickup>() > 0);
		}

		// Data events move a parsed Quadal to a scene reference (or stop it), teleport it and play an animation; its root bobs meanwhile.
		[Fact]
		public void QuadalMovesTeleportsAndPlaysAnimationsByEvent()
		{
			Transform pad1 = null, pad2 = null;
			LoadLevel("Level1_1", () =>
			{
				Parsable(Build(new GameObject("Quadal_01"), new Vector3(0f, 3f, 10f), "root"));
				pad1 = Parsable(new GameObject("QuadalPad_01")).transform;
				pad1.position = new Vector3(6f, 3f, 10f);
				pad1.rotation = Quaternion.Euler(0f, 90f, 0f);
				pad2 = Parsable(new GameObject("QuadalPad_02")).transform;
				pad2.position = new Vector3(-5f, 2f, 4f);
			});
			Transform quadal = GameObject.Find("Quadal_01").transform;
			float bob = quadal.Find("root").localPosition.y;
			EngineHost.Frames(5);
			// Five frames are enough for the bobbing root to leave its starting height.
			Assert.NotEqual(bob, quadal.Find("root").localPosition.y);

			Send(Objects + "Quadal_01", "move", "targetReference", "QuadalPad_01:GameItem", "moveTime", "2", "doRotate", "true");
			EngineHost.Wait(1f);
			// A 2 s move towards pad1 at x 6; after 1 s x must lie between 2 and 4, about halfway.
			Assert.InRange(quadal.position.x, 2f, 4f);
			Send(Objects + "Quadal_01", "abortScriptMovement");
			Vector3 stopped = quadal.position;
			EngineHost.Wait(0.5f);
			Assert.Equal(stopped, quadal.position);

			// A second 1 s move from where it stopped must arrive within 0.01 and, with doRotate,
			// match pad1's 90-degree yaw.
			Send(Objects + "Quadal_01", "move", "targetReference", "QuadalPad_01:GameItem", "moveTime", "1", "doRotate", "true");
			EngineHost.Wait(1.2f);
			Assert.True(Vector3.Distance(pad1.position, quadal.position) < 0.01f);
			Assert.True(Quaternion.Angle(pad1.rotation, quadal.rotation) < 1f);

			Send(Objects + "Quadal_01", "teleport", "targetReference", "QuadalPad_02:GameItem");
			// A teleport takes effect without a frame.
			Assert.Equal(pad2.position, quadal.position);
			Send(Objects + "Quadal_01", "move", "targetReference", "Nowhere_01:GameItem", "moveTime", "1");
			EngineHost.Wait(1.2f);
			// A target reference that names no object leaves the Quadal where it is.
			Assert.Equal(pad2.position, quadal.position);

			Send(Objects + "Quadal_01", "playAnim", "animId", "fight_idle");
			EngineHost.Frame();
			Assert.True(quadal.animation.IsPlaying("fight_idle"));
		}

		// A parsed summoner builds its boss from the boss prototypes when "SummonBoss" arrives, once only,
		// and hands every other event on to the boss.
		[Fact]
		public void BossSummonerBuildsTheBossByTypeAndForwardsEvents()
		{
			LoadLevel("Level1_1", () =>
			{
				GameObject skeleton = Henchman(EngineHost.Prefab("VillainSkeleton"), Vector3.zero);
				Build(skeleton, Vector3.zero, "root/middleSpine/CON_02", "root/middleSpine/CON_03", "root/middleSpine/CON_06");
				// Registers the skeleton under the path the boss prototypes use, with the extra
				// connectors CON_02, 03 and 06.
				FacadeManager.Instance.getItem("prototypes.additionalAssets.VillainSkeleton").Value.GameObject = skeleton;
				GameObject summoner = Parsable(new GameObject("BossSummoner_01"));
				summoner.transform.position = new Vector3(3f, 0f, 30f);
				summoner.AddComponent<GameItem_BossSummoner>().bossType = EBossType.TOXIC_REAPER;
			});
			Assert.Equal(0, Count<GameItem_ToxicReaper>());
			Send(Objects + "BossSummoner_01", "SummonBoss");
			Send(Objects + "BossSummoner_01", "SummonBoss");
			// Two SummonBoss events must still leave exactly one reaper.
			GameItem_ToxicReaper boss = Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(GameItem_ToxicReaper)) as GameItem_ToxicReaper[]);
			Assert.Equal(new Vector3(3f, 0f, 30f), boss.transform.position);
			Assert.NotNull(boss.GetComponent<BossArmour>());
			// The boss carries armour and is an active target, but has no henchman component.
			Assert.Null(boss.GetComponent<GameItem_Enemy>());
			Assert.True(boss.GetComponent<Targetable>().isActiveTarget);

			// Furniture is not a summoner event, so it goes on to the boss and sets its mode.
			Send(Objects + "BossSummoner_01", "Furniture");
			Assert.Equal(AIMode.Furniture, boss.mode);
		}
	}
}
