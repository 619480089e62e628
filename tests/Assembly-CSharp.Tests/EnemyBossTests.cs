using System;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The host's part for the enemies and bosses: builds the level's objects as the scene would, loads the level
	// so that GameSceneManager parses them, steps frames and sends the hits Unity's physics would.
	public class EnemyBossTests
	{
		static readonly string[] Clips = { "idle", "walk", "run", "walk_backwards", "strafe_left", "strafe_right", "jump_vertical", "jump_horizontal",
			"death", "death_03", "fight_idle", "hit_reaction", "cowering", "raise_the_roof_dance", "throw_cuffs_03", "idle_look_around",
			"melee_attack", "spider_idle", "spider_skitter", "spider_leap", "spider_look_around", "spider_death" };

		ThirdPersonController player;

		// A GameObject with the children (paths "a/b") and an Animation holding the clips the scripts name.
		static GameObject Build(string name, Vector3 position, params string[] children)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			foreach (string path in children)
			{
				Transform parent = go.transform;
				foreach (string part in path.Split('/'))
				{
					Transform child = parent.Find(part);
					if (child == null)
					{
						child = new GameObject(part).transform;
						child.parent = parent;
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

		static void Follower(GameObject go) { go.transform.Find("follower").gameObject.AddComponent<PathFollower>(); }

		// The level's player and cameras, as every level holds them.
		static void BuildPlayer()
		{
			GameObject p = Parsable(Build("PlayerSkeleton_03", Vector3.zero, "root/middleSpine/rightArm/rightElbow/rightWrist/rightHand", "aim", "follower"));
			p.layer = LayerMask.NameToLayer("Player");
			p.transform.Find("root").localPosition = Vector3.up;
			for (int i = 1; i <= 17; i++) Build("CON_" + i.ToString("00"), Vector3.zero).transform.parent = p.transform.Find("root/middleSpine");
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

		// A henchman's skeleton: bones, connectors and a path follower.
		static GameObject Henchman(string name, Vector3 position)
		{
			GameObject go = Build(name, position, "root/middleSpine/CON_01", "root/middleSpine/CON_09", "root/pelvis/CON_13", "root/pelvis/CON_16", "follower");
			Follower(go);
			return go;
		}

		// Boots, then loads the level through the game's own events while the host builds its objects.
		void LoadLevel(string level, Action build)
		{
			TestGame.Boot();
			Action<string> handler = name => { if (name == level) { BuildPlayer(); build(); } };
			EngineHost.LevelLoading += handler;
			try
			{
				Send("facades.gameSceneFacade", "changeScene", "scene", level, "game", "true");
				Send("facades.gameSceneFacade", "sceneTransitionMidway");
				TestGame.FramesUntil(() => FacadeManager.gameSceneFacade.currentSceneId == level && Application.loadedLevelName == level);
				EngineHost.Frame();
			}
			finally { EngineHost.LevelLoading -= handler; }
			player = FacadeManager.gameSceneFacade.findPlayer();
		}

		static void Send(string target, string evt, params string[] args)
		{
			TreeItem item = TreeItem.createTreeItem("hostEvent");
			item.addItem(TreeItem.createTreeItem("target")).Value.String = target;
			item.addItem(TreeItem.createTreeItem("event")).Value.String = evt;
			for (int i = 0; i < args.Length; i += 2) item.addItem(TreeItem.createTreeItem(args[i])).Value.String = args[i + 1];
			FacadeManager.Instance.getItem(target).receiveEvent(item);
		}

		static int Stat(string name) { return int.Parse(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getStatValue(name)); }

		static ProjectileInfo Shot(float damage) { ProjectileInfo info = new ProjectileInfo(); info.damage = damage; return info; }

		[Fact]
		public void HenchmanSpawnedByReferenceChasesFiresDiesAndCountsTheKill()
		{
			GameItem_Enemy enemy = null;
			LoadLevel("Level1_1", () =>
			{
				GameObject prefab = Henchman("HenchmanPrefab", new Vector3(0f, -500f, 0f));
				prefab.AddComponent<GameItem_Enemy>().mode = AIMode.None;
				GameObject reference = new GameObject("EnemyRef_01");
				reference.active = false;
				reference.transform.position = new Vector3(0f, 0f, 15f);
				reference.AddComponent<EnemyReference>().prefab = prefab;
				reference.active = true;
				enemy = reference.GetComponent<EnemyReference>().LastInstance.GetComponent<GameItem_Enemy>();
			});
			float startDistance = Vector3.Distance(enemy.transform.position, player.transform.position);
			TestGame.FramesUntil(() => Vector3.Distance(enemy.transform.position, player.transform.position) < startDistance - 1f);
			Assert.True(enemy.canSeeTarget);
			TestGame.FramesUntil(() => UnityEngine.Object.FindObjectsOfType(typeof(Projectile)).Length > 0);

			int kills = FacadeManager.gameSceneFacade.gameStatsFacade.Kills;
			enemy.HitByProjectile(Shot(100f));
			TestGame.FramesUntil(() => enemy == null);
			Assert.Equal(1, Stat("enemiesKilledTransient"));
			Assert.Equal(kills + 1, FacadeManager.gameSceneFacade.gameStatsFacade.Kills);
			Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType(typeof(GameItem_Pickup)));
		}

		[Fact]
		public void SceneEventTurnsAParsedHenchmanFromAttackToFlee()
		{
			GameObject go = null;
			LoadLevel("Level1_1", () => { go = Parsable(Henchman("Enemy_01", new Vector3(0f, 0f, 8f))); });
			GameItem_Enemy enemy = go.GetComponent<GameItem_Enemy>();
			TestGame.FramesUntil(() => enemy.moveSpeed > 1f);
			float distance = enemy.sqrDistanceToTarget;

			FacadeManager.gameSceneFacade.triggerGameSceneEvent(null, "Flee", new GameObject[] { go });
			EngineHost.Wait(2f);
			Assert.Equal(AIMode.Flee, enemy.mode);
			Assert.True(enemy.sqrDistanceToTarget > distance);
		}
	}
}
