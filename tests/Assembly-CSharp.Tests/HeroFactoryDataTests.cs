/*
 * Tests the player-progress facades after a boot from the game's shipped data. It covers missions,
 * per-mission statistics and the achievements they unlock, avatar stats and palette, hero items
 * and their states, hero points, research slots, in-game stats, code validation, saving and
 * pickups. Each test boots first, either directly or through WithService, which starts a local
 * state service and boots against its port so that saves and code checks reach it. The static
 * properties walk from FacadeManager on every access, so they follow whichever boot ran last.
 * Dispatch sends events the way the data declares them: it writes an attribute set under a fresh
 * tree path, then dispatches that path.
 */
using System;
using System.Net.Http;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The player's progress held by the data facades, booted from the shipped XML data.
	public class HeroFactoryDataTests
	{
		/// <summary>
		/// Tree path of the player data facade, used as the prefix for event targets and for the
		/// stat, achievement and palette items read back through At.
		/// </summary>
		const string Pdf = "facades.dataFacade.persistantDataFacade.playerDataFacade";
		/// <summary>
		/// Counter behind Dispatch's event names. It is never reset, so every event added during a
		/// run gets a name of its own.
		/// </summary>
		static int eventCount;

		/// <summary>
		/// Each accessor reads through FacadeManager on every call rather than caching, so a value
		/// read after a new boot comes from that boot's facades.
		/// </summary>
		static PlayerDataFacade Player { get { return FacadeManager.dataFacade.persistantDataFacade.playerDataFacade; } }
		static MissionStatisticsFacade Stats { get { return Player.missionStats; } }
		static HeroItemFacade Items { get { return FacadeManager.dataFacade.heroItemFacade; } }
		static HeroPointsFacade Points { get { return FacadeManager.dataFacade.heroPointsFacade; } }
		/// <summary>
		/// Looks a tree item up by its full dotted path from the root, such as
		/// events.Global.achievementUnlocked.achievementId.
		/// </summary>
		static TreeItem At(string path) { return FacadeManager.Instance.getItem(path); }

		// an event as the data declares one, dispatched through the tree
		static void Dispatch(string attributes)
		{
			// The first call builds HeroFactoryDataTests.e1 and the next builds e2, so a second
			// event in the same test never reuses an item that an earlier one created.
			string path = "HeroFactoryDataTests.e" + (++eventCount);
			TestGame.AddEvent(path, attributes);
			// The dispatch comes after the item is added, so the attributes are in place when the
			// tree reads them.
			FacadeManager.Instance.publicDispatchEvent(path);
		}

		static void WithService(Action<StateServiceServer, int> test)
		{
			// The boot runs inside the service callback, after the service is listening on its
			// port, so the game's saves and code checks go to it. The test body then runs against
			// that booted game.
			TestGame.WithStateService("Player1", (service, port) => { TestGame.Boot(port); test(service, port); });
		}

		static string LastSave(int port)
		{
			// Fetches the last save the local service received, as text. .Result blocks until the
			// reply arrives, and tests poll this inside FramesUntil until the expected XML shows
			// up.
			using (HttpClient client = new HttpClient()) return client.GetStringAsync("http://127.0.0.1:" + port + "/lastsave").Result;
		}

		[Fact]
		public void MissionDataSelectsCurrentNextAndPreviousMissions()
		{
			TestGame.Boot();
			MissionDataFacade missions = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade;
			Assert.Equal(5, missions.Count);
			Assert.Equal("Rocka", missions.Current.hero);
			Assert.Equal("Level1_1", missions.Current.location.scene);
			Assert.NotNull(missions.Current.location.textureSmall);
			// From Rocka, one Next gives Furno. Two Prev steps from there pass Rocka and reach
			// Breez.
			missions.Next();
			Assert.Equal("Furno", missions.Current.hero);
			missions.Prev();
			missions.Prev();
			Assert.Equal("Breez", missions.Current.hero);
			Assert.True(missions[3].location.underwater);

			// Before any select event, the active mission has no scene.
			Assert.Null(missions.GetActiveMission().location.scene);
			Dispatch("target=\"facades.dataFacade.persistantDataFacade.missionDataFacade\" event=\"select\" mission=\"2\"");
			Assert.Equal("Level3_1", missions.GetActiveMission().location.scene);
			// Mission 9 lies past the five missions. The select is turned down, ActivateMission
			// stays false, and the earlier choice of 2 is kept.
			Dispatch("target=\"facades.dataFacade.persistantDataFacade.missionDataFacade\" event=\"select\" mission=\"9\"");
			Assert.False(missions.ActivateMission);
			Assert.Equal(2, missions.currentMission);
		}

		[Fact]
		public void MissionStatisticsSetIncrementKeepTheBestAndResetTransients()
		{
			TestGame.Boot();
			// Calls without a mission number act on the same stat that mission 1 reads, as the
			// equal shotsFired reads show. The trailing 2 targets mission 2, where metersWalked
			// becomes 12.5 + 1.5 = 14 and shotsFired stays 0.
			Stats.setString("metersWalked", "12.5", 2);
			Stats.incrementInt("shotsFired", 3);
			Stats.incrementInt("shotsFired", 2);
			Stats.incrementFloat("metersWalked", 1.5f, 2);
			Assert.Equal("5", Stats.getStatValue("shotsFired"));
			Assert.Equal("5", Stats.getStatValue(1, "shotsFired"));
			Assert.Equal("0", Stats.getStatValue(2, "shotsFired"));
			Assert.Equal(14f, float.Parse(Stats.getStatValue(2, "metersWalked")));

			// With true, the higher value wins, so 300 stays when 200 is offered.
			Stats.setIntIfBetter("totalScoreTransient", true, 300);
			Stats.setIntIfBetter("totalScoreTransient", true, 200);
			Assert.Equal("300", Stats.getStatValue("totalScoreTransient"));
			// With false, the lower value wins, so -1 replaces mission 0's stored value.
			Stats.setIntIfBetter("completedMission01", false, -1, 0);
			Assert.Equal("-1", Stats.getStatValue(0, "completedMission01"));
			Stats.setFloatIfBetter("spidersKilled", false, 40f);	// an unset time is always bettered
			// A lower time is better: 55 leaves 40 in place, and 30 replaces it.
			Stats.setFloatIfBetter("spidersKilled", false, 55f);
			Stats.setFloatIfBetter("spidersKilled", false, 30f);
			Assert.Equal(30f, float.Parse(Stats.getStatValue("spidersKilled")));
			// Incrementing a stat the data doesn't declare does not create it, and reading it
			// gives an empty string.
			Stats.incrementInt("noSuchStat", 1);
			Assert.Equal(string.Empty, Stats.getStatValue("noSuchStat"));

			Stats.incrementInt("enemyProjectileHitsTransient", 4, 0);
			// resetTransientStats zeroes the ...Transient stats, in both the default mission and
			// mission 0. It leaves shotsFired at 5, which is held in the tree under
			// missionStats.Mission01.
			Dispatch("target=\"" + Pdf + ".missionStats\" method=\"resetTransientStats\"");
			Assert.Equal("0", Stats.getStatValue("totalScoreTransient"));
			Assert.Equal("0", Stats.getStatValue(0, "enemyProjectileHitsTransient"));
			Assert.Equal("5", Stats.getStatValue("shotsFired"));
			Assert.Equal("5", At(Pdf + ".missionStats.Mission01.shotsFired").Value.String);
		}

		[Fact]
		public void StatisticRulesUnlockAchievementsAndDispatchTheirEvent()
		{
			TestGame.Boot();
			AchievementsFacade achievements = Player.missionAchievements;
			// One kill on the default mission unlocks firstKill for mission 1 only. The unlock
			// writes the id and mission number into the global achievementUnlocked event and sets
			// the flag in the tree.
			Stats.incrementInt("totalKills", 1);
			Assert.True(achievements.getEntries(1)["firstKill"].isAchieved);
			Assert.False(achievements.getEntries(2)["firstKill"].isAchieved);
			Assert.Equal("firstKill", At("events.Global.achievementUnlocked.achievementId").Value.String);
			Assert.Equal("1", At("events.Global.achievementUnlocked.missionNumber").Value.String);
			Assert.True(At(Pdf + ".missionAchievements.Mission01.firstKill").Value.Bool);
		}

		[Fact]
		public void AchievementRulesCombineStatisticsAndHoldTheirThresholds()
		{
			TestGame.Boot();
			AchievementsFacade achievements = Player.missionAchievements;
			// allSecrets needs all three secret items in mission 3. With items 1 and 3 set it is
			// still locked, and item 2 completes it.
			Stats.setIntIfBetter("secretItemCollected1", true, 1, 3);
			Stats.setIntIfBetter("secretItemCollected3", true, 1, 3);
			Assert.False(achievements.getEntries(3)["allSecrets"].isAchieved);
			Stats.setIntIfBetter("secretItemCollected2", true, 1, 3);
			Assert.True(achievements.getEntries(3)["allSecrets"].isAchieved);
			Assert.Equal("3", At("events.Global.achievementUnlocked.missionNumber").Value.String);

			// Four increments of codesEntered are not enough, and the fifth unlocks codeBreaker.
			for (int i = 0; i < 4; i++) Stats.incrementInt("codesEntered", 1);
			Assert.False(achievements.getEntries(1)["codeBreaker"].isAchieved);
			Stats.incrementInt("codesEntered", 1);
			Assert.True(achievements.getEntries(1)["codeBreaker"].isAchieved);
			Stats.setString("codesEntered", "0", 1);
			Assert.True(achievements.getEntries(1)["codeBreaker"].isAchieved);	// once unlocked, kept

			// Completing missions 1 and 2 in mission 0's stats does not finish gameCompleted.
			Stats.setIntIfBetter("completedMission01", true, 1, 0);
			Stats.setIntIfBetter("completedMission02", true, 1, 0);
			Assert.False(achievements.getEntries(0)["gameCompleted"].isAchieved);
			Assert.True(achievements.getEntries(0)["maxedOutHero"].isHidden);
		}

		[Fact]
		public void AvatarStatsComeFromItsHeroItemsAndThePaletteRecolours()
		{
			TestGame.Boot();
			Avatar rocka = Player.CurrentAvatar;
			// CurrentAvatar is the same object that the player facade indexes by hero name.
			Assert.Same(Player["Rocka"], rocka);
			// RefreshStats recomputes the avatar's values from its hero items, and the asserts
			// below read them after it.
			rocka.RefreshStats();
			Assert.Equal(20, rocka.Armour);		// helmet 20, chest 40, two feet 10: averaged
			Assert.Equal(1f, rocka.Repair);
			Assert.Equal(10, rocka.LongDamage);
			Assert.Equal(10, rocka.Range);
			Assert.Equal(10, rocka.ShortDamage);
			Assert.Equal(5, rocka.Attack);
			Assert.Equal(1f, rocka.AverageItemLevel);

			// lookUp.helmet01 holds the path of the helmet's prefab. The prefab gets a
			// three-vertex mesh so that the generated helmet has vertex colours to check.
			GameObject prefab = At(At("lookUp.helmet01").Value.String).Value.GameObject;
			prefab.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[3] };
			// Before any palette change, the first vertex carries 242,243,242.
			GameObject helmet = Items["helmet01"].component.generateHeroItem();
			Assert.Equal(new Color(242 / 255f, 243 / 255f, 242 / 255f, 1f), helmet.GetComponent<MeshFilter>().mesh.colors[0]);
			// Once the helmet is connected at CON_03, setting palette slot 0 stores "196,40,27" as
			// text in the tree and recolours the helmet's third vertex.
			rocka.setConnectedHeroItem("CON_03", helmet);
			rocka.Palette.setColor(0, "196,40,27");
			Assert.Equal("196,40,27", At(Pdf + ".avatarDataFacade.Rocka.playerCustomPalette.color0").Value.String);
			Assert.Equal(new Color(196 / 255f, 40 / 255f, 27 / 255f, 1f), helmet.GetComponent<MeshFilter>().mesh.colors[2]);
			Assert.Equal(Color.black, rocka.Palette.getColor(12));
			Assert.NotNull(rocka.HeroFaceGUISkin);
		}

		[Fact]
		public void HeroItemsAreBuiltFromTheirPrefabs()
		{
			TestGame.Boot();
			// generateHeroItem returns a new object on the player layer rather than the prototype
			// asset itself.
			GameObject gun = Items["gun01"].component.generateHeroItem();
			Assert.NotNull(gun);
			Assert.Equal(FacadeManager.PLAYER_LAYER, gun.layer);
			Assert.NotSame(At("prototypes.additionalAssets.gun01").Value.GameObject, gun);
			Assert.True(Items["gun01"].isGunItem);
			Assert.True(Items["sword01"].isMeleeItem);
			Assert.True(Items["foot01"].isArmourItem);
			Assert.Equal(9, Items["gun01"].numRnDLevels);
			Assert.Equal(2f, Items["gun01"].rndTime[1]);
			Assert.Equal(2, Items["foot01"].validNodes.Length);

			// The prototype's string names its lookUp entry. "noItem" yields no object. A name
			// with no lookUp item also yields none and logs the error checked below.
			At("prototypes.heroItems.gun02").Value.String = "noItem";
			Assert.Null(Items["gun02"].component.generateHeroItem());
			At("prototypes.heroItems.gun02").Value.String = "missingPrefab";
			Assert.Null(Items["gun02"].component.generateHeroItem());
			Assert.Contains("Error: Cannot create hero item. LookUp tree item does not exist: lookUp.missingPrefab", TestGame.Log);
		}

		[Fact]
		public void HeroItemStatesHoldLevelsFriendAndBlueprintLocks()
		{
			TestGame.Boot();
			HeroItem sword02 = Items["sword02"], gun02 = Items["gun02"], gun01 = Items["gun01"];
			// Levels are held per hero. Index 0 is Rocka, for whom sword02 is level 0 and
			// friend-locked, while index 1, Furno, already has level 1.
			Assert.Equal(1, gun01.state.level);
			Assert.True(sword02.state.friendLocked);
			Assert.Equal(0, sword02.state.level);
			Assert.Equal(1, sword02.state.getLevelFor(1));	// Furno's own
			Assert.True(gun02.isBlueprintItem);
			Assert.True(gun02.state.blueprintLocked);
			// getValidHeroItems leaves out gun02 while its blueprint lock holds.
			Assert.DoesNotContain(gun02, Items.getValidHeroItems("Rocka", 9));
			Assert.Contains(gun01, Items.getValidHeroItems("Rocka", 9));

			// Setting Rocka's level by name clears friendLocked. Setting index 0 to 1 clears the
			// blueprint lock, which lets gun02 into the valid list.
			sword02.state.setLevel("Rocka", 1);
			Assert.False(sword02.state.friendLocked);
			gun02.state.setLevel(0, 1);
			Assert.False(gun02.state.blueprintLocked);
			Assert.Contains(gun02, Items.getValidHeroItems("Rocka", 9));

			gun01.state.levelUp(0);
			Assert.Equal(2, gun01.state.level);
			Assert.Equal(12, gun01.stats.Damage);	// 10..30 over 9 levels
			// LongDamage follows the gun's new Damage only after RefreshStats.
			Player.CurrentAvatar.RefreshStats();
			Assert.Equal(12, Player.CurrentAvatar.LongDamage);
			// Level 10 lies past gun01's nine levels. The call logs a warning and leaves level 2
			// both on the state and in the tree.
			gun01.state.setLevel(0, 10);
			Assert.Equal(2, gun01.state.level);
			Assert.Contains(TestGame.Log, l => l == "Warning: Cannot set level 'gun01' -- new level higher than max");
			Assert.Equal(2, At("prototypes.heroItems.gun01.state.Rocka.level").Value.Int);
		}

		[Fact]
		public void HeroPointsAreAddedWithTheMultiplierSpentAndSaved()
		{
			TestGame.Boot();
			// Trace: 100 is added, 150 is refused with only 100 held, and spending 30 leaves 70.
			// The event adds 25 for 95, and gameplay's 10 arrives unchanged for 105.
			Points.addHeroPoints(100);
			Assert.False(Points.spendHeroPoints(150));
			Assert.True(Points.spendHeroPoints(30));
			Dispatch("target=\"facades.dataFacade.heroPointsFacade\" event=\"incrementHeroPoints\" points=\"25\"");
			Assert.Equal(95, Points.currentHeroPoints);
			Points.addHeroPointsEarnedThroughGamePlay(10);
			Assert.Equal(105, Points.currentHeroPoints);
			// The save XML carries the total as the heropoints attribute.
			Assert.Contains("<heroPointsFacade heropoints=\"105\" />", FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT").OuterXml);

			// With the multiplier at 2 and the gameplay flag on, init reloads 40 from the tree
			// item. Then 10 earned through gameplay adds 20, for 60. The flag for code points
			// stays off.
			At("config.gamePoints.gamePointsMultiplier").Value.Float = 2f;
			At("config.gamePoints.doApplyMultiplierToGamePointsEarnedThroughGameplay").Value.Bool = true;
			At("facades.dataFacade.heroPointsFacade.heropoints").Value.Int = 40;	// as a loaded save holds them
			Points.init();
			Assert.Equal(40, Points.currentHeroPoints);
			Points.addHeroPointsEarnedThroughGamePlay(10);
			Assert.Equal(60, Points.currentHeroPoints);
			Assert.False(Points.doMultiplyValidCodeHeroPoints);
		}

		[Fact]
		public void ResearchRunsOverTimeCompletesNotifiesAndSaves()
		{
			WithService((service, port) =>
			{
				ResearchAndDevelopmentFacade rnd = FacadeManager.dataFacade.rndFacade;
				TestGame.FramesUntil(() => service.LastSave != null);	// the boot's scene-load save first: two saves in flight may arrive in either order
				Assert.True(rnd.startResearch(0, "gun01"));
				Assert.True(rnd.slotIsResearching(0));
				Assert.InRange(rnd.getSlotResearchSecondsRemaining(0), 115f, 120f);	// level 1 to 2: two minutes
				TestGame.FramesUntil(() => LastSave(port).Contains("heroItemId=\"gun01\""));

				// two minutes later, as if the game had been left running
				At("facades.dataFacade.researchAndDevelopmentFacade.slot0.timestamp").Value.DateTime = DateTime.Now.AddMinutes(-2);
				// With slot 0's timestamp set two minutes back, the research is due. The wait of
				// just over a second lets the facade finish it, raise gun01 to level 2, fill
				// notifyResearchComplete and save again.
				EngineHost.Wait(1.1f);
				Assert.False(rnd.slotIsResearching(0));
				Assert.Equal(2, Items["gun01"].state.level);
				Assert.Equal("gun01", At("events.RD.notifyResearchComplete.heroItemId").Value.String);
				TestGame.FramesUntil(() => LastSave(port).Contains("<gun01 type=\"HeroItemComponent\"><state type=\"HeroItemState\"><Rocka><level value=\"2\" />"));
			});
		}

		[Fact]
		public void ResearchRefusesBusySlotsRepeatsUnknownAndMaxedItemsAndCanBeFinishedAtOnce()
		{
			TestGame.Boot();
			ResearchAndDevelopmentFacade rnd = FacadeManager.dataFacade.rndFacade;
			Assert.True(rnd.startResearch(1, "helmet01"));
			// Slot 1 is busy now, so chest01 is refused there. helmet01 can't start in a second
			// slot, and an unknown id and slot 3 are refused as well.
			Assert.False(rnd.startResearch(1, "chest01"));
			Assert.False(rnd.startResearch(2, "helmet01"));
			Assert.False(rnd.startResearch(2, "noSuchItem"));
			Assert.False(rnd.startResearch(3, "chest01"));
			// Once chest01 is set to level 9, it can no longer be researched.
			Items["chest01"].state.setLevel(0, 9);
			Assert.False(rnd.startResearch(2, "chest01"));
			Assert.Equal(1, rnd.getResearchSlot(Items["helmet01"]));

			// completeCurrentResearch zeroes the time left. The level rises only after the next
			// second of frames, and a second call on the now idle slot fails.
			Assert.True(rnd.completeCurrentResearch(1));
			Assert.Equal(0f, rnd.getSlotResearchSecondsRemaining(1));
			EngineHost.Wait(1.1f);
			Assert.Equal(2, Items["helmet01"].state.level);
			Assert.False(rnd.completeCurrentResearch(1));
		}

		[Fact]
		public void GameStatsResetOnLevelLoadTurnScoreIntoHeroPointsAndCountKills()
		{
			TestGame.Boot();
			GameStatsFacade game = FacadeManager.gameSceneFacade.gameStatsFacade;
			Assert.Equal(20, game.Health);	// Rocka's armour
			// Hero points follow the running score. A score of 1500 gives 1, 1900 still gives 1,
			// and 2100 gives 2, which fits one point per 1000 reached.
			game.addScore(1500);
			Assert.Equal(1, Points.currentHeroPoints);
			game.addScore(400);
			Assert.Equal(1, Points.currentHeroPoints);
			game.addScore(200);
			Assert.Equal(2, Points.currentHeroPoints);
			Assert.Equal(2100, game.Score);

			// Each kill counts in the game's Kills, in the default mission's totalKills and in
			// mission 0's gameKills.
			game.logKill(false);
			game.logKill(false);
			Assert.Equal(2, game.Kills);
			Assert.Equal("2", Stats.getStatValue("totalKills"));
			Assert.Equal("2", Stats.getStatValue(0, "gameKills"));

			game.removeHealth(5);
			Assert.Equal(15, game.Health);
			// Loading HeroFactory and letting two frames run restores health to the armour value
			// and clears the score.
			Application.LoadLevel("HeroFactory");
			EngineHost.Frames(2);
			Assert.Equal(20, game.Health);
			Assert.Equal(0, game.Score);
		}

		[Fact]
		public void RefusedCodeTakesTheFailPathThroughTheStateService()
		{
			WithService((service, port) =>
			{
				bool valid = false, refused = false;
				// The service refuses the code, so only the fail callback runs, and validation
				// result 0 is logged.
				LegoAPI.Instance.ValidateCode("ABCD-1234", () => valid = true, () => refused = true);
				TestGame.FramesUntil(() => valid || refused);
				Assert.True(refused);
				Assert.False(valid);
				Assert.Contains("Log: Code validation result: 0", TestGame.Log);
			});
		}

		[Fact]
		public void CodeWithoutAReachableServiceIsRefusedAndSavesFailQuietly()
		{
			TestGame.Boot();
			bool valid = false, refused = false;
			// Booted with no service port, validation ends in the refusal callback and the save
			// logs a warning instead of throwing. FramesUntil waits for both.
			LegoAPI.Instance.ValidateCode("ABCD-1234", () => valid = true, () => refused = true);
			LegoAPI.Instance.SaveGame(FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), null, null);
			TestGame.FramesUntil(() => refused && TestGame.Log.Exists(l => l.StartsWith("Warning: Game save failed")));
			Assert.False(valid);
		}

		[Fact]
		public void GameSaveReachesTheStateService()
		{
			WithService((service, port) =>
			{
				Points.addHeroPoints(120);
				Stats.incrementInt("shotsFired", 7);
				// The saveResearchAndDevelopmentSlots event starts a save. The test polls the
				// service until the hero points arrive, then checks the stat in that same save.
				Dispatch("target=\"facades.dataFacade.researchAndDevelopmentFacade\" event=\"saveResearchAndDevelopmentSlots\"");
				TestGame.FramesUntil(() => LastSave(port).Contains("heropoints=\"120\""));
				Assert.Contains("<shotsFired value=\"7\" />", LastSave(port));
			});
		}
	
		[Fact]
		public void PickupsAreSpawnedPlacedOrDroppedAtRandom()
		{
			TestGame.Boot();
			PickupsFacade pickups = FacadeManager.dataFacade.pickupsFacade;
			// spawnPickup places the named pickup at the given point with one child. An unknown
			// name returns null.
			GameObject health = pickups.spawnPickup("health", new Vector3(1, 2, 3));
			Assert.Equal(new Vector3(1, 2, 3), health.transform.position);
			Assert.Equal(1, health.transform.childCount);
			Assert.Null(pickups.spawnPickup("noSuchPickup", Vector3.zero));

			// Three random SCORE pickups plus the health one make four objects. Each random one is
			// a smallScore or dropScore, thrown upward at 4 or more.
			pickups.spawnRandomPickups(3, Vector3.zero, PickupType.SCORE);
			GameItem_Pickup[] spawned = (GameItem_Pickup[])UnityEngine.Object.FindObjectsOfType(typeof(GameItem_Pickup));
			Assert.Equal(4, spawned.Length);
			foreach (GameItem_Pickup pickup in spawned)
				if (pickup.gameObject != health)
				{
					Assert.Contains(pickup.name, new[] { "smallScore", "dropScore" });
					Assert.True(pickup.rigidbody.velocity.y >= 4f);
				}
			EngineHost.Frames(5);
			Assert.Equal(new Vector3(1, 2, 3), health.transform.position);	// a placed pickup stays still
		}
	}
}
