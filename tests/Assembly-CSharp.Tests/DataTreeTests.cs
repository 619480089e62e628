/*
 * Exercises the game's data tree end to end: XML strings go through an XMLData item into the tree
 * under FacadeManager.Instance, and each test then reads items by dotted path, dispatches events,
 * saves to PlayerPrefs or steps frames through EngineHost. The constructor resets the engine host,
 * drops the FacadeManager singleton and points PlayerPrefs at a fresh temp file, so trees and
 * saves stay apart between tests. Tests that boot the game swap in the tree TestGame.Boot builds
 * and fetch its XMLData again, because Load writes into whatever xml holds.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	public class DataTreeTests : IDisposable
	{
		/// <summary>
		/// Key under which saves are stored in PlayerPrefs, and also the root element name of the
		/// saved XML, as the expected strings show.
		/// </summary>
		const string Save = "HERO_FACTORY_BREAKOUT";
		/// <summary>
		/// The save attributes here drive SaveRulesForceHaltAndSkip: hero (F) is written although
		/// unchanged, score (H) is left out although changed, and stats (S) is written without its
		/// own value or attributes while its changed child level still is.
		/// </summary>
		const string Player = "<player><hero value=\"Stormer\" save=\"F\"/><score value=\"1\" save=\"H\"/><stats save=\"S\" hp=\"10\"><level value=\"1\"/></stats><coins value=\"5\"/></player>";
		/// <summary>
		/// The GUID in the name gives each test instance its own PlayerPrefs file, which Dispose
		/// deletes.
		/// </summary>
		readonly string prefs = Path.Combine(Path.GetTempPath(), "treetests-" + Guid.NewGuid() + ".prefs");
		/// <summary>
		/// Reassigned by Fresh and Boot, since each of them makes a new tree with its own XMLData.
		/// </summary>
		XMLData xml;

		public DataTreeTests() { Fresh(); EngineHost.PlayerPrefsFile = prefs; }
		public void Dispose() { File.Delete(prefs); }

		/// <summary>
		/// Builds an empty tree: the host is reset and the singleton nulled so the following
		/// Instance call does not return the old root. Volume goes back to 1 because
		/// RootUpdateRunsUpdateNodesEveryFrame expects a fade from full. WholeTreeSaveLoadsBack
		/// calls this mid-test to act as a restart.
		/// </summary>
		void Fresh()
		{
			EngineHost.Reset();
			FacadeManager._instance = null;
			AudioListener.volume = 1f;
			xml = (XMLData)FacadeManager.Instance.getItem("facades.dataFacade.dataServicesFacade.XMLData", TreeItem.CreationMode.Create, false, "XMLData");
		}

		/// <summary>
		/// Documents load in order, so a later one can use values and paths that earlier ones made,
		/// as the substitution and overlay cases rely on.
		/// </summary>
		void Load(params string[] docs) { foreach (string doc in docs) xml.addXMLFromString(doc); }
		static TreeItem At(string path) { return FacadeManager.Instance.getItem(path); }
		static void Dispatch(string evt) { FacadeManager.Instance.publicDispatchEvent(evt); }
		// boots the game: once started, KickStart.Update runs the root update every frame; the test's data goes into the booted tree
		void Boot() { TestGame.Boot(); xml = (XMLData)At("facades.dataFacade.dataServicesFacade.XMLData"); }

		[Fact]
		public void XmlBuildsTreeWithFacadesAttributesSubstitutionAndOverlays()
		{
			// The second document's [config.fileLocation.root] resolves because config is already
			// loaded; type picks the item's class, and plain attributes become child items flagged
			// isAttribute.
			Load("<config><version value=\"1.5\"/><fileLocation><root value=\"http://host/data\"/></fileLocation></config>",
				"<prototypes><cutScenes type=\"CutSceneFacade\"/><hero name=\"Stormer\" level=\"3\"><skin value=\"[config.fileLocation.root]/stormer.png\"/></hero></prototypes>");
			Assert.Equal(1.5f, At("config.version").Value.Float);
			Assert.IsType<CutSceneFacade>(At("prototypes.cutScenes"));
			Assert.True(At("prototypes.hero.name").isAttribute);
			Assert.Equal("Stormer", At("prototypes.hero.name").Value.String);
			Assert.Equal("http://host/data/stormer.png", At("prototypes.hero.skin").Value.String);

			// Override replaces hero's level and adds armour, add puts in villain, and merge adds
			// weapon; the name from the first load must survive all three.
			Load("<save><overlay overlayType=\"override\" path=\"prototypes\"/><prototypes><hero level=\"4\"><armour value=\"gold\"/></hero></prototypes></save>",
				"<more><overlay overlayType=\"add\" path=\"prototypes\"/><villain value=\"Thornraxx\"/></more>",
				"<more><overlay overlayType=\"merge\" path=\"prototypes\"/><hero><weapon value=\"blaster\"/></hero></more>");
			Assert.Equal(4, At("prototypes.hero.level").Value.Int);
			Assert.Equal("gold", At("prototypes.hero.armour").Value.String);
			Assert.Equal("Thornraxx", At("prototypes.villain").Value.String);
			Assert.Equal("blaster", At("prototypes.hero.weapon").Value.String);
			Assert.Equal("Stormer", At("prototypes.hero.name").Value.String);
			// The overlays have to combine into the existing hero rather than append a second one.
			Assert.Single(At("prototypes").items, i => i.getId() == "hero");
		}

		[Fact]
		public void SavingWritesOnlyChangedItemsToPlayerPrefs()
		{
			Load("<player><hero value=\"Stormer\"/><level value=\"1\"/><stats hp=\"10\" speed=\"3\"/></player>");
			At("player.level").Value.Int = 2;
			At("player.stats.hp").Value.Int = 12;
			// Only level and stats.hp differ from their loaded values, so the expected XML holds
			// just those two; the root appears as unnamedTreeItem with its type.
			xml.saveTreeItemAsXML(FacadeManager.Instance, XmlOverlayType.Override, Save, "facades");
			Assert.Equal("<HERO_FACTORY_BREAKOUT><overlay overlayType=\"override\" path=\"\" /><unnamedTreeItem type=\"FacadeManager\"><player><level value=\"2\" />"
				+ "<stats hp=\"12\" /></player></unnamedTreeItem></HERO_FACTORY_BREAKOUT>", PlayerPrefs.GetString(Save));
			// The save must also reach the backing prefs file, not only the value
			// PlayerPrefs.GetString returns.
			Assert.Contains("<level value=\"2\" />", File.ReadAllText(prefs));
		}

		[Fact]
		public void EventsReachTreeItemsByMethodAndReceiveEvent()
		{
			Load("<hud><flag value=\"false\"/><count value=\"1\"/><speed value=\"0\"/><title value=\"none\"/></hud>",
				"<facades><services type=\"DataServicesFacade\"/></facades>",
				"<events><Hud><apply target=\"hud.flag\" event=\"setBool\" value=\"true\"/><apply target=\"hud.count\" event=\"setInt\" value=\"7\"/>"
				+ "<apply target=\"hud.speed\" event=\"setFloat\" value=\"2.5\"/><apply target=\"hud.title\" event=\"setString\" value=\"Stormer\"/>"
				+ "<store target=\"facades.services\" method=\"addData\"/></Hud></events>");
			Dispatch("Hud.apply");
			Dispatch("Hud.store");
			Assert.True(At("hud.flag").Value.Bool);
			Assert.Equal(7, At("hud.count").Value.Int);
			Assert.Equal(2.5f, At("hud.speed").Value.Float);
			Assert.Equal("Stormer", At("hud.title").Value.String);
			// store uses method instead of event, so addData is called on the services facade; the
			// same event item must then sit under facades.services.
			Assert.Same(At("events.Hud.store"), At("facades.services.store"));
		}

		[Fact]
		public void RootUpdateRunsUpdateNodesEveryFrame()
		{
			Boot();
			FacadeManager.audioFacade.isMute = true;
			EngineHost.Frames(1);
			// One frame while muted brings volume from 1 to 0.95, a fall of 0.05 per frame, so 25
			// more frames must end at exactly 0.
			Assert.Equal(0.95f, AudioListener.volume, 3);
			EngineHost.Frames(25);
			Assert.Equal(0f, AudioListener.volume);
		}

		/// <summary>
		/// {0} takes scene options before the sequence and {1} an onSkip block after it; the clip
		/// times 0.5 and 2 and the wait's 1 set the timings that the cut-scene tests check.
		/// </summary>
		const string Scenes = "<facades><cutScenes type=\"CutSceneFacade\" update=\"update\"><intro type=\"CutScene\">{0}<sequence>"
			+ "<first type=\"SetValue\" time=\"0.5\" path=\"door.state\" newValue=\"open\"/>"
			+ "<hold type=\"Wait\" time=\"1\" condition=\"door.go\" waitIfTrue=\"false\"/>"
			+ "<last type=\"SetValue\" time=\"2\" path=\"door.state\" newValue=\"closed\"/></sequence>{1}</intro></cutScenes></facades>";

		void LoadCutScene(string options, string onSkip)
		{
			Boot();
			Load("<door><state value=\"shut\"/><go value=\"false\"/></door>", string.Format(Scenes, options, onSkip),
				"<events><Cut><play target=\"facades.cutScenes\" event=\"play\" scene=\"intro\"/><go target=\"door.go\" event=\"setBool\" value=\"true\"/></Cut></events>");
			At("facades.cutScenes").init();
			Dispatch("Cut.play");
		}

		[Fact]
		public void CutScenePlaysClipsOverTimeAndWaitsForItsCondition()
		{
			LoadCutScene("<canExit value=\"true\"/>", "");
			// Shut at 0.45 s and open at 0.55 s brackets the first clip's 0.5.
			EngineHost.Wait(0.45f);
			Assert.Equal("shut", At("door.state").Value.String);
			EngineHost.Wait(0.1f);
			Assert.Equal("open", At("door.state").Value.String);
			EngineHost.Wait(2f);
			Assert.True(At("facades.cutScenes.intro.isPlaying").Value.Bool);
			// Until go is true the wait holds the scene, so it still plays after 2.55 s; the last
			// clip then lands about one second later, between 0.85 and 1.05 s.
			Dispatch("Cut.go");
			EngineHost.Wait(0.85f);
			Assert.Equal("open", At("door.state").Value.String);
			EngineHost.Wait(0.2f);
			Assert.Equal("closed", At("door.state").Value.String);
			Assert.False(At("facades.cutScenes.intro.isPlaying").Value.Bool);
		}

		[Fact]
		public void EscapeSkipsACutSceneThatPlaysOnlyOnce()
		{
			LoadCutScene("<canSkip value=\"true\"/><playOnce value=\"true\"/>", "<onSkip><end type=\"SetValue\" time=\"0\" path=\"door.state\" newValue=\"skipped\"/></onSkip>");
			EngineHost.Wait(0.6f);
			// Press and release each take a frame; onSkip's end clip sets skipped, and playOnce
			// keeps the second play from running the sequence again.
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			EngineHost.ReleaseKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.Equal("skipped", At("door.state").Value.String);
			Dispatch("Cut.go");
			Dispatch("Cut.play");
			EngineHost.Wait(3f);
			Assert.Equal("skipped", At("door.state").Value.String);
			Assert.False(At("facades.cutScenes.intro.isPlaying").Value.Bool);
		}

		[Fact]
		public void ValueTextRules()
		{
			// Substitution only sees items from an earlier document, so later stays literal while
			// more.skin resolves; an unknown path is left as written, and a :GameItem suffix is
			// moved into SpecifiedType.
			Load("<config><base value=\"file:///data\"/><boss value=\"Thornraxx:GameItem\"/><later value=\"[config.base]/a.png\"/></config>",
				"<more><skin value=\"[config.base]/b.png\"/><none value=\"[config.none]/c.png\"/></more>");
			Assert.Equal("file:///data", At("config.base").Value.String);
			Assert.Equal("Thornraxx", At("config.boss").Value.String);
			Assert.Equal(typeof(GameItem), At("config.boss").Value.SpecifiedType);
			Assert.Equal("[config.base]/a.png", At("config.later").Value.String);
			Assert.Equal("file:///data/b.png", At("more.skin").Value.String);
			Assert.Equal("[config.none]/c.png", At("more.none").Value.String);
		}

		[Fact]
		public void SaveRulesForceHaltAndSkip()
		{
			Load(Player);
			At("player.score").Value.Int = 9;
			At("player.stats").Value.String = "changed";
			At("player.stats.hp").Value.Int = 11;
			At("player.stats.level").Value.Int = 2;
			Assert.Equal("<HERO_FACTORY_BREAKOUT><overlay overlayType=\"override\" path=\"player\" /><player><stats><level value=\"2\" /></stats>"
				+ "<hero value=\"Stormer\" save=\"F\" /></player></HERO_FACTORY_BREAKOUT>", FacadeManager.Instance.stringFromXML(At("player").createSaveXML(Save)));
		}

		[Fact]
		public void WholeTreeSaveLoadsBack()
		{
			// The saved string loads as a second document after the original, and its override
			// brings coins back as 40 over the default 5.
			Load(Player);
			At("player.coins").Value.Int = 40;
			xml.saveTreeItemAsXML(FacadeManager.Instance, XmlOverlayType.Override, Save, "facades");
			string saved = PlayerPrefs.GetString(Save);
			Fresh();
			Load(Player, saved);
			Assert.Equal(40, At("player.coins").Value.Int);
		}

		[Fact]
		public void EventNamedLikeTheStartOfItsGroupIsDelivered()
		{
			// The event Hero sits in group HeroFactory, whose name starts with Hero; dispatch must
			// still deliver it.
			Load("<hud><flag value=\"false\"/></hud>", "<events><HeroFactory><Hero target=\"hud.flag\" event=\"setBool\" value=\"true\"/></HeroFactory></events>");
			Dispatch("HeroFactory.Hero");
			Assert.True(At("hud.flag").Value.Bool);
		}
	}
}
