/*
 * Runs scene changes as a tree-item event receiver. A changeScene event records the target and
 * locks the manager; the transition-midway event tears down the old scene and then either asks the
 * asset-bundle parser to load a level bundle or loads the level directly. sceneLoaded then
 * rebuilds per-scene state. Each parsable object in a loaded scene gets a GameItem component and a
 * reference under the "objects" child, and player lookups, scene-event broadcasts and teleports
 * all go through those references. The manager also owns the GameStatsFacade child and resets and
 * starts it on every scene load.
 */
using UnityEngine;
using System;

/**
 * Game Scene Manager.
 * 
 * Responsible for managing transitions between scenes in a game.
 **/
public class GameSceneManager : TreeItem
{
    /// <summary>
    /// Holds whether the scene now running is a game scene. loadSceneB copies nextSceneIsGame into
    /// it only after dispatching the exit events, so those events still see the old scene's value.
    /// </summary>
    private bool currentSceneIsGame = false;

    // Keep place of skeleton changing
    private TreeItem currentSkeletonNumberTreeItem;

    /**
         * Game Stats Facade
         **/
    private GameStatsFacade _gameStatsFacade;
    /// <summary>
    /// The instance is the "gameStatsFacade" child, cached by init; it stays null until init has
    /// run.
    /// </summary>
    public GameStatsFacade gameStatsFacade
    {
        get
        {
            return _gameStatsFacade;
        }
    }

    /**
         * Game Items
         **/
    public TreeItem gameItems { get { return getItem("objects", CreationMode.CreateIfNotExist); } }

    /**
         * Current scene 
         **/
    public string currentSceneId { get { return Application.loadedLevelName; } }

    // Yuck but need to know this at times
    public bool CurrentSceneIsGame
    {
        get
        {
            return currentSceneIsGame;
        }
    }

    /// <summary>
    /// The pending transition target. loadSceneA writes these fields, and loadSceneB and
    /// loadScenePostAssetBundleLoad read them later, so they must stay untouched between the two
    /// transition events.
    /// </summary>
    private string sceneId;

    private bool nextSceneIsGame = false;
    /// <summary>
    /// A negative value means no level bundle. receiveEvent passes -1 when the event has no
    /// "levelAssetbundle" child, and loadSceneB then loads the level directly.
    /// </summary>
    private int levelAssetbundle;
    /// <summary>
    /// Set only by loadScenePostAssetBundleLoad and cleared on a direct load. sceneLoaded uses it
    /// to decide whether to pull lightmaps, audio and the main asset from a bundle.
    /// </summary>
    private AssetBundle currentLevelAssetBundle = null;
    /// <summary>
    /// True from loadSceneA until loadSceneB runs. While it is set, changeScene and quit events are
    /// ignored, so a second transition cannot overwrite the pending target.
    /// </summary>
    private bool isLocked = false;

    /// <summary>
    /// Lets directFlow select a hero only on the first level jump it handles; after that, the hero
    /// the player chose is left alone.
    /// </summary>
    private bool directFlowOnLaunch = true;

    private bool placePlayerEnabled = true;
    public bool PlayerPlacementEnabled
    {
        get
        {
            return placePlayerEnabled;
        }
        set
        {
            placePlayerEnabled = value;
        }
    }

    /// <summary>
    /// Built from the persistent "currentSkeleton" value, which is looked up once and then cached.
    /// For example, a stored value of "05" gives "PlayerSkeleton_05"; if the item can't be found,
    /// the name falls back to "PlayerSkeleton_03".
    /// </summary>
    public string PlayerSkeletonName
    {
        get
        {
            if (currentSkeletonNumberTreeItem == null)
            {
                currentSkeletonNumberTreeItem = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentSkeleton");
            }
            return "PlayerSkeleton_" + (currentSkeletonNumberTreeItem == null ? "03" : currentSkeletonNumberTreeItem.Value.String);
        }
    }


    /**
             * Initialize Game Scene Manager
             **/
    public override void init()
    {
        // gameItems creates "objects" if it is missing, so this removal is given an item either
        // way, and the fresh child added next starts empty.
        removeItem(gameItems);
        addItem(createTreeItem("objects"));
        // The cast requires a "gameStatsFacade" child of type GameStatsFacade, and init on it must
        // run before any stats access.
        _gameStatsFacade = (GameStatsFacade)getItem("gameStatsFacade");
        _gameStatsFacade.init();
    }

    public ThirdPersonController findPlayer()
    {
        if (gameItems == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Game Scene Not Initialised");
            }
            return null;
        }

        // Find the player - this probably isn't necessary anymore, because Start will be called again anyway
        TreeItem player = gameItems.getItem(PlayerSkeletonName);

        // Hmm Unity can't see any gameobject with the name defined in currentSkeletonNumberTreeItem. It was either reverted to PlayerSkeleton_03 or renamed.
        if (player == null)
        {
            // Fallback for when the player isn't registered yet, for example after "objects" has
            // been cleared. The player is found by name in the scene and parsed with the
            // "PlayerSkeleton" prefix, so it gets a GameItem_PlayerSkeleton component and a
            // reference, and the lookup is then repeated.
            GameObject goForTreeItem = GameObject.Find(PlayerSkeletonName);
            if (goForTreeItem != null)
            {
                parseObject(goForTreeItem, "PlayerSkeleton");
                player = gameItems.getItem(PlayerSkeletonName);
            }
        }

        if (player == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Could not find " + PlayerSkeletonName);
            }
            return null;
        }

        // The controller comes from the GameObject behind the registered reference, not from the
        // object GameObject.Find returned.
        return player.Value.GameItem.gameObject.GetComponent<ThirdPersonController>();
    }


    /**
         * Load scene A has been called.
         * 
         * - This method demands that laded should Application.LoadLevelAdditive (Should do this stuff, but;
         *      - it's not finished
         *      - and causes more headaches than it's worth at the moment.)
         **/
    void loadSceneA(string sceneId, bool nextSceneIsGame, int levelAssetbundle)
    {
        // First half of a transition. It only records the target and locks; the actual teardown
        // waits for the "sceneTransitionMidway" event that reaches loadSceneB.
        this.sceneId = sceneId;
        this.nextSceneIsGame = nextSceneIsGame;
        this.levelAssetbundle = levelAssetbundle;

        this.isLocked = true;

        if (Debug.isDebugBuild)
        {
            Debug.Log("GAME SCENE MANAGER: Load scene A called. Loading scene [" + sceneId + "]");
        }

        // Receivers of this event are expected to run the transition and later send
        // "sceneTransitionMidway".
        dispatchEvent("Global.startTransition");
    }

    void loadSceneB()
    {
        isLocked = false;

        if (Debug.isDebugBuild)
        {
            Debug.Log("GAME SCENE MANAGER: Load scene B called. Loading scene [" + sceneId + "]");
        }

        // Exit events fire before the player and "objects" are torn down, so listeners can still
        // reach registered items.
        dispatchEvent("Global.scene_exited");
        if (currentSceneIsGame)
        {
            dispatchEvent("CommonGame.scene_exited");
        }

        // Find the player - this probably isn't necessary anymore, because Start will be called again anyway
        ThirdPersonController player = findPlayer();
        if (player != null)
        {
            // Going into a game scene, every PersistObject holder except "Main Camera" and the
            // player is destroyed, so only those two survive the level load. Going elsewhere, only
            // the "Temp Persist" object is removed.
            if (nextSceneIsGame)
            {
                // Destroy everything else that might persist.
                UnityEngine.Object[] results = GameObject.FindObjectsOfType(typeof(PersistObject));
                foreach (UnityEngine.Object result in results)
                {
                    if (result == null)
                    {
                        continue;
                    }
                    GameObject go = ((PersistObject)result).gameObject;
                    if (go.name == "Main Camera")
                    {
                        continue;
                    }
                    if (go == player.gameObject)
                    {
                        continue;
                    }
                    GameObject.DestroyImmediate(go);
                }

                // Add more permanence to the player
                player.gameObject.AddComponent(typeof(PersistObject));
                // Unparenting matters because a child object is unloaded along with its parent,
                // whatever it has on itself.
                player.transform.parent = null;
            }
            else
            {
                // Remove the temp parent - Instead of this there should probably be an event that a scene sends to say might not be around for long
                GameObject tempPersist = GameObject.Find("Temp Persist");
                GameObject.DestroyImmediate(tempPersist);
            }

            #region PLAYER SKELETON REVERT CODE

            // Renames a non-default skeleton back to "PlayerSkeleton_03". The ids of the two
            // references are swapped so the default id points at the active player, and the stored
            // skeleton number is reset to "03" so later PlayerSkeletonName lookups resolve to the
            // default name. Start re-runs the controller setup on the renamed object.
            if (player.name != "PlayerSkeleton_03")
            {
                GameItemReference needUpdating = (GameItemReference)gameItems.getItem("PlayerSkeleton_03");
                GameItemReference needToRefer = (GameItemReference)gameItems.getItem(PlayerSkeletonName);

                needUpdating.id = needToRefer.getId();

                needToRefer.Value.GameItem.gameObject.name = player.name;
                needToRefer.id = "PlayerSkeleton_03";

                player.name = "PlayerSkeleton_03";

                // The Persist object will be taken over by the new one, so put it back on
                if (player.gameObject.GetComponent(typeof(PersistObject)) == null)
                {
                    player.gameObject.AddComponent(typeof(PersistObject));
                }

                // Clear the parent now that we've put it back
                player.transform.parent = null;

                currentSkeletonNumberTreeItem.Value.String = "03";
                player.Start();
            }
            #endregion
        }

        FacadeManager.audioFacade.StopAll();

        // Clear the game items
        removeItem(getItem("objects"));

        // After "objects" is removed, the gameItems property recreates it empty on demand, so
        // findPlayer calls before sceneLoaded fall back to searching the scene by name.
        currentSceneIsGame = nextSceneIsGame;

        // Load the assetbundle
        if (Debug.isDebugBuild)
        {
            Debug.Log("GAME SCENE MANAGER: Loading asset bundle [" + levelAssetbundle + "]");
        }

        // With a non-negative index, loading continues asynchronously through the asset-bundle
        // parser, and loadScenePostAssetBundleLoad finishes the job; with a negative index, the
        // level loads right here.
        if (levelAssetbundle >= 0)
        {
            AssetBundleParserFacade assetBundleParserFacade = FacadeManager.dataFacade.getItem("itemProviderFacade.parserFacade.assetBundleParserFacade") as AssetBundleParserFacade;
            assetBundleParserFacade.loadLevelBundle(levelAssetbundle);
        }
        else
        {
            // Clearing the bundle stops sceneLoaded from reusing the previous level's bundle.
            currentLevelAssetBundle = null;
            if (player != null)
            {
                player.gameObject.transform.parent = null;

                GameItem_PlayerSkeleton ps = player.gameObject.GetComponent<GameItem_PlayerSkeleton>();
                string heroName = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentHero;
                if ((ps != null) && (!string.IsNullOrEmpty(heroName)))
                {
                    ps.changeHero(heroName);
                }
            }
            // Before the load, the player is unparented and switched to the persisted current
            // hero; the hero change is skipped when the object has no GameItem_PlayerSkeleton or
            // no hero is stored.
            Application.LoadLevel(sceneId);
        }
    }

    /// <summary>
    /// Continuation of loadSceneB for bundle-backed levels. It stores the bundle for sceneLoaded,
    /// repeats the player unparent and hero change, and loads the level named by the sceneId saved
    /// in loadSceneA.
    /// </summary>
    public void loadScenePostAssetBundleLoad(AssetBundle assetBundle)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("GAME SCENE MANAGER: Loading scene. Asset bundle loaded.");
        }
        currentLevelAssetBundle = assetBundle;
        ThirdPersonController player = findPlayer();
        if (player != null)
        {
            player.gameObject.transform.parent = null;

            GameItem_PlayerSkeleton ps = player.gameObject.GetComponent<GameItem_PlayerSkeleton>();
            string heroName = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentHero;

            if ((ps != null) && (!string.IsNullOrEmpty(heroName)))
            {
                ps.changeHero(heroName);
            }
        }
        Application.LoadLevel(sceneId);
    }

    /// <summary>
    /// Runs after a level has loaded. For a bundle-backed level, it instantiates the bundle's main
    /// asset, swaps in high-resolution lightmaps and registers the bundle's audio. It then saves
    /// progress when the loaded level index is above 0, rebuilds "objects", resets stats and parses
    /// the scene, and fires the Global, CommonGame (game scenes only) and per-scene loaded events
    /// in that order.
    /// </summary>
    public void sceneLoaded()
    {
        if (currentLevelAssetBundle != null)
        {
            UnityEngine.Object.Instantiate(currentLevelAssetBundle.mainAsset);

            // A new array is built and assigned to LightmapSettings.lightmaps as a whole, so the
            // replacement maps take effect. Its length matches the lightmaps already in place.
            LightmapData[] lightmapData = new LightmapData[LightmapSettings.lightmaps.Length];
            int i = 0;
            foreach (LightmapData data in LightmapSettings.lightmaps)
            {
                // For example, a far map named "LightmapFar-0" is looked up in the bundle as
                // "LightmapFar-0-hi"; if that name is missing, the existing far map is kept and a
                // warning is logged. Near maps are set to null in both cases.
                string lightmapFarHiName = data.lightmapFar.name + "-hi";
                lightmapData[i] = new LightmapData();

                if (currentLevelAssetBundle.Contains(lightmapFarHiName)) // Use the High resolution lightmap if it exists
                {
                    Texture2D lightmap = (Texture2D)currentLevelAssetBundle.Load(lightmapFarHiName, typeof(Texture2D));

                    lightmapData[i].lightmapNear = null;
                    lightmapData[i].lightmapFar = lightmap;
                }
                else
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogWarning("Level AssetBundle did not contain lightmap " + lightmapFarHiName);
                    }
                    lightmapData[i].lightmapNear = null;
                    lightmapData[i].lightmapFar = data.lightmapFar;
                }

                i++;
            }
            LightmapSettings.lightmaps = lightmapData;

            // Every AudioClip in the bundle goes to the audio facade, which loadSceneB emptied
            // with StopAll during teardown.
            UnityEngine.Object[] result = currentLevelAssetBundle.LoadAll(typeof(AudioClip));
            foreach (UnityEngine.Object audioClip in result)
            {
                FacadeManager.audioFacade.addClip((AudioClip)audioClip);
            }
        }

        // HISTORY WIPE: Record that this mission is being played.
        if (Application.loadedLevel > 0)
        {
            // NOTE: The problem is that the loadedLevel is stored as the level in view. Not the level played, so the null parameters appear to be required.
            LegoAPI.Instance.SaveGame(FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), null, null);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("GAME SCENE MANAGER: SCENE LOADED [" + Application.loadedLevel + "]");
        }
        // "objects" must exist again before reset, because reset's findPlayer call registers the
        // player under it.
        addItem(createTreeItem("objects"));

        // Stats are reset before parseLevel. parseLevel clears "objects" first, so the player
        // reference that reset's findPlayer created there is rebuilt from the "Parsable" tag.
        gameStatsFacade.reset();
        parseLevel();

        // startLevel runs only for game scenes and after parsing, so its own findPlayer sees the
        // registered player.
        dispatchEvent("Global.scene_loaded");
        if (currentSceneIsGame)
        {
            gameStatsFacade.startLevel();
            dispatchEvent("CommonGame.scene_loaded");
        }

        // A per-scene event named after the loaded level, for example "Level1_1.scene_loaded".
        dispatchEvent(currentSceneId + ".scene_loaded");
        // Placement is re-enabled on every load, even if it was switched off in the previous
        // scene.
        placePlayerEnabled = true;
    }

    /**
         * Parse Level
         **/
    private void parseLevel()
    {
        // Every registered reference is dropped first, so the scene's tagged objects are the only
        // entries after a parse.
        gameItems.clearAllItems();

        GameObject[] objectArray = GameObject.FindGameObjectsWithTag("Parsable");

        if (Debug.isDebugBuild)
        {
            Debug.Log("========== PARSING " + currentSceneId + " ==========");
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log(objectArray.Length + " parsable GameObjects found");
        }

        foreach (GameObject gameObject in objectArray)
        {
            // The prefix is the name up to the first underscore. For example, "Pickup_Health_02"
            // gives "Pickup" and the component name "GameItem_Pickup"; a name with no underscore
            // is used whole.
            string prefix = gameObject.name.Split('_')[0];
            parseObject(gameObject, prefix);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("==================================");
        }
    }

    /// <summary>
    /// Makes sure the object carries a "GameItem_" + prefix component, then registers a reference
    /// to it. A prefix with no matching script type falls back to the plain GameItem component.
    /// </summary>
    public void parseObject(GameObject gameObject, string prefix)
    {
        // Both the lookup and the add take the component's type name as a string, so the prefix
        // must match a script class name exactly.
        GameItem gameItemScript = (GameItem)gameObject.GetComponent("GameItem_" + prefix);

        if (gameItemScript != null)
        {
        }
        else
        {
            // The string overload of AddComponent returns null when no script class has that name,
            // which is the case the next check catches.
            gameItemScript = (GameItem)gameObject.AddComponent("GameItem_" + prefix);
            if (gameItemScript == null)
            {
                gameItemScript = (GameItem)gameObject.AddComponent(typeof(GameItem));
            }
        }

        // A reference is added even when registration reports failure, and only a warning is
        // logged.
        if (!registerGameItemReference(gameObject, gameItemScript))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("GameItem script \"GameItem_" + prefix + "\" was not found on \"" + gameObject.name + "\" and it does not exist!");
            }
        }
    }

    /// <summary>
    /// Registers an object that has no naming convention. Any existing GameItem, including a
    /// subclass, is reused; otherwise a plain GameItem is added. Null objects are ignored.
    /// </summary>
    public void registerAnyObject(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return;
        }

        Component component = gameObject.GetComponent(typeof(GameItem));
        GameItem gameItemScript;
        if (component == null)
        {
            gameItemScript = (GameItem)gameObject.AddComponent(typeof(GameItem));
        }
        else
        {
            gameItemScript = (GameItem)component;
        }

        registerGameItemReference(gameObject, gameItemScript);
    }

    bool registerGameItemReference(GameObject gameObject, GameItem gameItemScript)
    {
        // The reference is keyed by the GameObject's name, which is how findPlayer and placePlayer
        // find it through PlayerSkeletonName.
        TreeItem refTreeItem = createTreeItem(gameObject.name, "GameItemReference");
        refTreeItem.Value.GameItem = gameItemScript;

        gameItems.addItem(refTreeItem);

        // init receives the reference only after it has been added to "objects", so the item is
        // already reachable by lookup. It returns false only when no GameItem script was supplied.
        if (gameItemScript != null)
        {
            gameItemScript.init(refTreeItem);
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Quitting only has an effect in a game scene, where it asks for a return to the hero hub
    /// through a public event.
    /// </summary>
    void exitSceneRequest()
    {
        if (currentSceneIsGame)
        {
            FacadeManager.Instance.publicDispatchEvent("CommonGame.quitToHeroFactory");
        }
    }

    public override void receiveEvent(TreeItem treeItem)
    {
        // Every event needs an "event" string child. Names starting with "PLAYER_", for example
        // "PLAYER_MoveForward", are forwarded whole to the player's reference item and handled
        // nowhere else.
        string any_event_type = treeItem.getItem("event").Value.String;

        //PLAYER MOVEMENT EVENTS - player_MoveForward etc.
        if ((any_event_type.Length >= 7) && (any_event_type.StartsWith("PLAYER_")))
        {
            TreeItem psItem = gameItems.getItem(PlayerSkeletonName);

            if (psItem != null)
            {
                psItem.receiveEvent(treeItem);
            }
            return;
        }

        switch (any_event_type)
        {
            // "scene" is required. A missing "game" child means a non-game scene, and a missing
            // "levelAssetbundle" child gives -1, a direct load.
            case "changeScene":
                if (isLocked)
                {
                    return;
                }

                TreeItem nextSceneIsGame = treeItem.getItem("game");
                TreeItem levelAssetbundle = treeItem.getItem("levelAssetbundle");

                loadSceneA(treeItem.getItem("scene").Value.String,
                    nextSceneIsGame == null ? false : nextSceneIsGame.Value.Bool,
                    levelAssetbundle == null ? -1 : levelAssetbundle.Value.Int);
                break;

            case "placePlayer":
                placePlayer();
                break;

            case "teleportPlayer":
                teleportPlayer(treeItem.getItem("locator").Value.GameItem.transform);
                break;

            case "placePlayerOnDeath":
                ThirdPersonController player1 = findPlayer();
                player1.KillPlayer(false);
                break;

            case "quit":
                if (isLocked)
                {
                    return;
                }
                exitSceneRequest();
                break;

            // Second half of a transition; it releases the lock that loadSceneA set.
            case "sceneTransitionMidway":
                loadSceneB();
                break;

            case "fullHealth":
                ThirdPersonController player2 = findPlayer();
                gameStatsFacade.resetHealth();
                player2.EnableController();
                break;

            case "enablePlayer":
                ThirdPersonController player3 = findPlayer();
                player3.EnableController();
                break;

            case "disablePlayer":
                ThirdPersonController player4 = findPlayer();
                player4.DisableController();
                break;

            case "pauseAllPickups":
                pauseAllPickups();
                break;

            case "resumeAllPickups":
                resumeAllPickups();
                break;

            // This changes Unity's global time scale, so it affects every Time-based system,
            // including the mission timer and health regeneration in GameStatsFacade.
            case "setTimeScale":
                Time.timeScale = treeItem.getItem("scale").Value.Float;
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Set Time Scale To " + Time.timeScale);
                }
                break;

            // Jumps straight to a level or to the hub. Each level name maps to a hero, an intro
            // event set and a mission index; unknown names and "HeroFactory" go to the hub. For
            // example, "Level3_1" gives mission 2, bundle 2 and scene "Level3_1".
            case "directFlow":
                TreeItem eventTreeItem = null;
                string heroToSelect = string.Empty;
                bool goesToLevel = true;
                int missionNo = 0;

                string jumpToLevel = treeItem.getItem("jumpToLevel").Value.String;
                switch (jumpToLevel)
                {
                    case "HeroFactory":
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_HeroFactory");
                        goesToLevel = false;
                        break;

                    case "Level1_1":
                        heroToSelect = "Rocka";
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_Level");
                        missionNo = 0;
                        break;

                    case "Level2_1":
                        heroToSelect = "Furno";
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_Level");
                        missionNo = 1;
                        break;

                    case "Level3_1":
                        heroToSelect = "Evo";
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_Level");
                        missionNo = 2;
                        break;

                    case "Level4_1":
                        heroToSelect = "Surge";
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_Level");
                        missionNo = 3;
                        break;

                    case "Level5_1":
                        heroToSelect = "Breez";
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_Level");
                        missionNo = 4;
                        break;

                    default:
                        // Default launch HeroFactory
                        eventTreeItem = FacadeManager.Instance.getItem("events.IntroScreen_HeroFactory");
                        goesToLevel = false;
                        break;
                }

                // Select the hero first
                if (directFlowOnLaunch && heroToSelect.Length > 0)
                {
                    // Cleared before dispatching, so the hero is forced only once per run. Writing
                    // the persistent currentHero as well keeps later reads of CurrentHero, such as
                    // the hero change in loadSceneB, in line with the selection.
                    directFlowOnLaunch = false;

                    // Set the hero
                    TreeItem heroChangeItem = FacadeManager.Instance.getItem("events.HeroManager.heroChange03");
                    heroChangeItem.getItem("hero").Value.String = heroToSelect;
                    FacadeManager.Instance.publicDispatchEvent(heroChangeItem);

                    // Set it on persistant, so GPI registers correctly
                    TreeItem prevHero = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentHero");
                    prevHero.Value.String = heroToSelect;
                }

                if (goesToLevel)
                {
                    // The same index serves as both the mission number and the level bundle index.
                    eventTreeItem.getItem("goToLevel_iii.mission").Value.Int = missionNo;
                    eventTreeItem.getItem("goToLevel_iv.levelAssetbundle").Value.Int = missionNo;
                    eventTreeItem.getItem("goToLevel_iv.scene").Value.String = jumpToLevel;

                    // Set this so the player starts from level start, otherwise you start on level1 on a restart, or get an unlock hero prompt
                    FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission = missionNo;

                    // The four steps are dispatched in order. The last one carries the scene and
                    // bundle, which presumably reaches changeScene.
                    FacadeManager.Instance.publicDispatchEvent(eventTreeItem.getItem("goToLevel_i"));
                    FacadeManager.Instance.publicDispatchEvent(eventTreeItem.getItem("goToLevel_ii"));
                    FacadeManager.Instance.publicDispatchEvent(eventTreeItem.getItem("goToLevel_iii"));
                    FacadeManager.Instance.publicDispatchEvent(eventTreeItem.getItem("goToLevel_iv"));
                }
                else
                {
                    FacadeManager.Instance.publicDispatchEvent(eventTreeItem.getItem("goToHeroFactory"));
                }

                // The incoming event's own data is overwritten, so dispatching the same event tree
                // again lands on the hub.
                treeItem.getItem("jumpToLevel").Value.String = "HeroFactory";
                break;
        }
    }

    /// <summary>
    /// Moves the player to the GameObject whose name is the current checkpoint string, after
    /// renaming the player back to the default skeleton. Nothing happens while placement is
    /// disabled, and only an error is logged when no such checkpoint object exists.
    /// </summary>
    private void placePlayer()
    {
        if (!placePlayerEnabled)
        {
            return;
        }

        GameObject spawnPoint = GameObject.Find(gameStatsFacade.Checkpoint);
        if (spawnPoint != null)
        {
            ThirdPersonController player = findPlayer();
            if (player != null)
            {
                // The reference is looked up under the current skeleton name before the rename,
                // then given the default id so later lookups match the new object name.
                GameItemReference refPlayer = (GameItemReference)gameItems.getItem(PlayerSkeletonName);

                refPlayer.id = "PlayerSkeleton_03";
                player.name = "PlayerSkeleton_03";

                // Relies on the cached skeleton item, which the PlayerSkeletonName calls inside
                // findPlayer have already loaded.
                currentSkeletonNumberTreeItem.Value.String = "03";
                player.Start();

                player.Teleport(spawnPoint.transform);
                player.EnableController();
                player.SetSelfAnimating(false);
                player.followCamera.SetEnableControl(true);

                ThirdPersonPlayerAttack pA = player.gameObject.GetComponent(typeof(ThirdPersonPlayerAttack)) as ThirdPersonPlayerAttack;
                pA.enableAiming = true;
            }
        }
        else if (Debug.isDebugBuild)
        {
            Debug.LogError("Unable to find checkpoint [" + gameStatsFacade.Checkpoint + "], cannot teleport player.");
        }
    }

    /// <summary>
    /// Same end state as placePlayer, but at a given transform, with no checkpoint lookup and no
    /// renaming.
    /// </summary>
    private void teleportPlayer(Transform pad)
    {
        ThirdPersonController player = findPlayer();
        if (player == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Could not teleport player; could not find him");
            }
            return;
        }

        player.Teleport(pad);
        player.EnableController();
        player.SetSelfAnimating(false);
        player.followCamera.SetEnableControl(true);

        ThirdPersonPlayerAttack pA = player.gameObject.GetComponent(typeof(ThirdPersonPlayerAttack)) as ThirdPersonPlayerAttack;
        pA.enableAiming = true;
    }

    /// <summary>
    /// Broadcasts an OnSceneEvent to every registered item whose GameItem is the given type or a
    /// subclass of it. Destroyed items and non-reference children are skipped, and objects without
    /// a handler are ignored because of DontRequireReceiver.
    /// </summary>
    public void triggerEvent(GameObject caller, string eventType, Type type)
    {
        foreach (TreeItem treeItem in gameItems.items)
        {
            GameItemReference reference = treeItem as GameItemReference;

            if (reference == null
                || reference.Value.GameItem == null) //Null check protects against an item being destroyed and causing a null reference Exception
            {
                continue;
            }

            GameItem gameItem = reference.Value.GameItem;

            if (gameItem == null)
            {
                continue;
            }

            if (type.IsAssignableFrom(gameItem.GetType()))
            {
                gameItem.gameObject.SendMessage("OnSceneEvent", new GameSceneEvent(caller, eventType), SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Same message, but sent to an explicit list of objects. A null list does nothing and null
    /// entries are skipped.
    /// </summary>
    public void triggerEvent(GameObject caller, string eventType, GameObject[] items)
    {
        if (items == null)
        {
            return;
        }

        foreach (GameObject go in items)
        {
            if (go == null)
            {
                continue;
            }

            go.SendMessage("OnSceneEvent", new GameSceneEvent(caller, eventType), SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// The exact set paused by the last pause call, so resume reaches only those pickups. Pickups
    /// created after the pause are left alone.
    /// </summary>
    private GameItem_Pickup[] currentPausedPickups;

    public void pauseAllPickups()
    {
        // A second pause without a resume replaces the stored set, so pickups from the first call
        // are no longer resumed.
        currentPausedPickups = (GameItem_Pickup[])UnityEngine.Object.FindObjectsOfType(typeof(GameItem_Pickup));
        foreach (GameItem_Pickup item in currentPausedPickups)
        {
            item.PauseTimeout();
        }
    }

    public void resumeAllPickups()
    {
        if (currentPausedPickups == null)
        {
            return;
        }

        foreach (GameItem_Pickup item in currentPausedPickups)
        {
            item.UnpauseTimeout();
        }
        // Clearing the set makes a repeated resume a no-op.
        currentPausedPickups = null;
    }
}
