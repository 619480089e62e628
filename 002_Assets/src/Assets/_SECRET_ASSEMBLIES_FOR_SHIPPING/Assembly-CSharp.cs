/*
 * Plays data-defined cutscenes and builds hero equipment items from a tree of TreeItem nodes. A
 * CutSceneFacade gathers its CutScene children at init, routes "play", "skip", "stop" and "stop
 * all" events to them by id, and ticks each one every frame. A CutScene walks its "sequence"
 * children as Clip objects against a running timer: SetValue writes a string into the tree, and
 * Wait holds the sequence until a condition item flips. HardcodedData publishes file paths under a
 * "config" tree, and HeroItemFacade wraps each HeroItemComponent under "prototypes.heroItems" in a
 * HeroItem, classifies it by type index and tracks the highest stat maxima.
 */
using UnityEngine;
using System.Collections;
using System.IO;


/// <summary>
/// Runs its "sequence" children in order, each firing once the time since Play reaches that clip's
/// ClipTime. Its flags and play state are read from and written to child tree items.
/// </summary>
public class CutScene : TreeItem
{
    /// <summary>
    /// Rewound on every Play, so the same clip list is replayed from its start.
    /// </summary>
    System.Collections.Generic.IEnumerator<TreeItem> sceneEnumerator = null;
    System.Collections.Generic.IEnumerator<TreeItem> exitSceneEnumerator = null;
    System.Collections.Generic.IEnumerator<TreeItem> skipSceneEnumerator = null;
    /// <summary>
    /// Holds the clip waiting for its time. NextEvent also uses it to tell whether at least one
    /// clip ran before it allows a loop.
    /// </summary>
    Clip currentClip = null;
    TreeItem skipItem = null;
    TreeItem exitItem = null;
    TreeItem loopItem = null;
    TreeItem onlyPlayOnceItem = null;
    TreeItem hasPlayedItem = null;
    TreeItem IsPlayingItem = null;
    /// <summary>
    /// Seconds since Play, or -1 while not running. Clip times are measured from Play, not from the
    /// previous clip, because NextEvent never resets this value.
    /// </summary>
    float sceneTimer = -1;
    /// <summary>
    /// Copied from DoLoop at Play time. ExitSequence and SkipSequence clear it so that a running
    /// loop does not restart.
    /// </summary>
    bool canLoop = false;
    /// <summary>
    /// Set when the sequence runs out. From then on update only checks CanExit, and the scene stays
    /// IsPlaying until something exits it.
    /// </summary>
    bool sequenceFinished = false;

    public bool OnlyPlayOnce
    {
        get
        {
            return (onlyPlayOnceItem == null) ? false : onlyPlayOnceItem.Value.Bool;
        }
    }
    /// <summary>
    /// Only meaningful when playOnce is set. In that case init creates hasPlayedItem; otherwise the
    /// getter returns false and the setter does nothing.
    /// </summary>
    public bool HasPlayed
    {
        get
        {
            return OnlyPlayOnce ? hasPlayedItem.Value.Bool : false;
        }
        set
        {
            if (OnlyPlayOnce)
            {
                hasPlayedItem.Value.Bool = value;
            }
        }
    }

    /// <summary>
    /// Kept in a tree item rather than a field, so other tree readers can see it. IsPlayingItem is
    /// null until init runs.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            return IsPlayingItem.Value.Bool;
        }
        set
        {
            IsPlayingItem.Value.Bool = value;
        }
    }
    public bool CanSkip
    {
        get
        {
            return (skipItem == null)?false:skipItem.Value.Bool;
        }
    }

    public bool CanExit
    {
        get
        {
            return (exitItem == null) ? false : exitItem.Value.Bool;
        }
    }

    public bool DoLoop
    {
        get
        {
            return (loopItem == null) ? false : loopItem.Value.Bool;
        }
    }

    /// <summary>
    /// The "sequence" child is required because its items are read at once. onExit and onSkip are
    /// optional, and missing canSkip, canExit, doLoop or playOnce items read as false through the
    /// properties.
    /// </summary>
    public override void init()
    {
        sceneEnumerator = getItem("sequence").items.GetEnumerator();

        TreeItem item = getItem("onExit");
        if (item == null) { exitSceneEnumerator = null; }
        else { exitSceneEnumerator = item.items.GetEnumerator(); }

        item = getItem("onSkip");
        if (item == null) { skipSceneEnumerator = null; }
        else { skipSceneEnumerator = item.items.GetEnumerator(); }

        skipItem = getItem("canSkip");
        exitItem = getItem("canExit");
        loopItem = getItem("doLoop");
        onlyPlayOnceItem = getItem("playOnce");

        if( ( onlyPlayOnceItem != null ) && ( onlyPlayOnceItem.Value.Bool ) )
        {
            hasPlayedItem = getItem("hasPlayed") ?? addItem(TreeItem.createTreeItem("hasPlayed"));
        }


        // Forced to false after lookup, so a stored true value does not leave the scene marked as
        // playing before Play is called.
        IsPlayingItem = getItem("isPlaying") ?? addItem(TreeItem.createTreeItem("isPlaying"));
        IsPlaying = false;

        base.init();
    }

    /// <summary>
    /// A played play-once scene is refused unless canLoop is still true. This lets NextEvent
    /// restart a looping play-once scene: with playOnce and doLoop both set, the first Play sets
    /// HasPlayed and canLoop, and the replay at the end passes the check.
    /// </summary>
    public void Play()
    {
        if ((OnlyPlayOnce && HasPlayed) || (sceneEnumerator == null))
        {
            if (canLoop == false)
            {
                return;
            }
        }

        if (OnlyPlayOnce)
        {
            HasPlayed = true;
        }


        IsPlaying = true;
        canLoop = DoLoop;
        sceneEnumerator.Reset();
        sceneTimer = 0;
        sequenceFinished = false;
        // Cleared so that NextEvent on an empty sequence sees null and does not call Play again,
        // which would otherwise recurse with no clip ever run.
        currentClip = null;
        NextEvent();
    }

    /// <summary>
    /// Called once per frame by CutSceneFacade.update.
    /// </summary>
    public void update()
    {
        if (!IsPlaying)
        {
            return;
        }

        if (sequenceFinished)
        {
            if (CanExit)
            {
                ExitSequence();
            }
            return;
        }


        // Saved so that a clip which refuses to activate can roll the timer back.
        float previousTimer = sceneTimer;
        sceneTimer += Time.deltaTime;
        // Fires every clip whose time has passed during this frame. For example, when the timer
        // goes from 0.9 to 1.2 with clips at 1.0 and 1.1, both fire in one call. Each sequence
        // child must be a Clip, because ClipTime is read from currentClip.
        while(sceneTimer >= currentClip.ClipTime)
        {
            if (currentClip.activateClip())
            {
                NextEvent();
            }
            else
            {
                // A clip returning false, such as a Wait whose condition is unmet, rewinds the
                // timer to the previous frame's value, so the clip is retried next frame and time
                // does not pass it. Clips already fired this frame stay fired.
                sceneTimer = previousTimer;
                break;
            }
        }

    }

    /// <summary>
    /// Advances to the next clip, or handles the end of the sequence: it either replays, when
    /// looping and at least one clip existed, or exits, when canExit is set.
    /// </summary>
    private void NextEvent()
    {
        if( sceneEnumerator.MoveNext() )
        {
            currentClip = sceneEnumerator.Current as Clip;
        }
        else
        {
            sequenceFinished = true;
            // Setting -1 marks the scene as not running, and it also ends update's while loop for
            // clips timed at zero or later.
            sceneTimer = -1;

            if( canLoop && currentClip != null )
            {
                Play();
            }
            else
            {
                if (CanExit)
                {
                    ExitSequence();
                }
            }
        }
    }

    /// <summary>
    /// Stops the scene and fires every onExit clip immediately, ignoring their times and return
    /// values. It then rewinds the exit list so the next exit runs the whole list again. Clearing
    /// canLoop stops a looping scene from restarting.
    /// </summary>
    public void ExitSequence()
    {
        canLoop = false;
        sceneEnumerator.Reset();
        sceneTimer = -1;
        sequenceFinished = false;
        IsPlaying = false;
        if (exitSceneEnumerator != null)
        {
            while(exitSceneEnumerator.MoveNext())
            {
                currentClip = exitSceneEnumerator.Current as Clip;
                currentClip.activateClip();
            }
            exitSceneEnumerator.Reset();
        }
    }

    /// <summary>
    /// Fires every onSkip clip immediately and marks the scene as not playing. Sequence clips not
    /// yet reached are never run. The enumerator and timer are left as they are, and the next Play
    /// resets them.
    /// </summary>
    public void SkipSequence()
    {
        canLoop = false;
        if (skipSceneEnumerator != null)
        {
            while(skipSceneEnumerator.MoveNext())
            {
                currentClip = skipSceneEnumerator.Current as Clip;
                currentClip.activateClip();
            }
            skipSceneEnumerator.Reset();
        }
        IsPlaying = false;
    }

}

/// <summary>
/// Owns the cutscenes listed as its children and fans frame updates and named events out to them.
/// </summary>
public class CutSceneFacade : TreeItem
{
    System.Collections.Generic.List<CutScene> scenes;

    public CutSceneFacade()
    {
    }

	/// <summary>
	/// Only children that are CutScene instances are kept. Null or other-typed children are
	/// skipped, with an error logged only in debug builds.
	/// </summary>
	public override void init ()
	{
		base.init ();
        scenes = new System.Collections.Generic.List<CutScene>();
        foreach (TreeItem item in items)
        {
            if (item == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("NULL cutscene!");
                }
                continue;
            }
            if (item as CutScene == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError(item.getId() + " cannot be cast to CutScene!");
                }
                continue;
            }
            scenes.Add(item as CutScene);
        }
	}

    /// <summary>
    /// The Escape key-up is checked per scene, so one press skips every playing scene with canSkip.
    /// A skipped scene's update then returns at once because IsPlaying is now false.
    /// </summary>
    public void update()
    {
        foreach (CutScene scene in scenes)
        {
            if (Input.GetKeyUp(KeyCode.Escape) && scene.IsPlaying && scene.CanSkip)
            {
                scene.SkipSequence();
            }
            scene.update();
        }
    }

	/// <summary>
	/// The event item needs an "event" child, and every case except "stop all" also needs a "scene"
	/// child holding the scene id. Unknown event names are ignored.
	/// </summary>
	public override void receiveEvent (TreeItem treeItem)
	{
        string eventName = treeItem.getItem("event").Value.String;

        switch(eventName)
        {
            case "play":
                {
                    Play(treeItem.getItem("scene").Value.String);
                    break;
                }
            case "skip":
                {
                    SkipSequence(treeItem.getItem("scene").Value.String);
                    break;
                }
            case "stop":
                {
                    ExitSequence(treeItem.getItem("scene").Value.String);
                    break;
                }
            case "stop all":
                {
                    ExitAllSequences();
                    break;
                }
        }
	}

    /// <summary>
    /// Plays every registered scene whose id matches. Other scenes are not stopped, so several
    /// cutscenes can run at once.
    /// </summary>
    public void Play(string sceneName)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("PLAYING CUTSCENE: "+sceneName);
        }
        foreach (CutScene scene in scenes)
        {
            if (scene.getId() == sceneName)
            {
                scene.Play();
            }
        }
    }

    /// <summary>
    /// Matches by reference, so a CutScene that is not among this facade's children is not played.
    /// </summary>
    public void Play(CutScene scene)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("PLAYING CUTSCENE: "+scene.getId());
        }
        foreach (CutScene currentScene in scenes)
        {
            if (currentScene == scene)
            {
                currentScene.Play();
            }
        }
    }

    /// <summary>
    /// Only playing scenes with a matching id are affected, so skipping an idle scene does nothing.
    /// </summary>
    public void SkipSequence(string sceneName)
    {
        foreach (CutScene scene in scenes)
        {
            if (scene.IsPlaying && scene.getId() == sceneName)
            {
                scene.SkipSequence();
            }
        }
    }

    /// <summary>
    /// Like SkipSequence, this acts only on scenes that are playing; an idle scene's onExit clips
    /// are not run.
    /// </summary>
    public void ExitSequence(string sceneName)
    {
        foreach (CutScene scene in scenes)
        {
            if (scene.IsPlaying && scene.getId() == sceneName)
            {
                scene.ExitSequence();
            }
        }
    }

    public void ExitAllSequences()
    {
        foreach( CutScene scene in scenes )
        {
            if(scene.IsPlaying)
            {
                scene.ExitSequence();
            }
        }
    }
}
/// <summary>
/// A clip that writes a fixed string into the item at a tree path when its time comes.
/// </summary>
public class SetValue : Clip
{
    private string path;
    private string newValue;
    public override void init()
    {
        clipTimeItem = getItem("time");

        path = getItem("path").Value.String;
        newValue = getItem("newValue").Value.String;
    }

    /// <summary>
    /// Always returns true, so it never holds the sequence. When the path is not found it only
    /// logs, in debug builds.
    /// </summary>
    public override bool activateClip ()
    {
        TreeItem item = FacadeManager.Instance.getItem(path);
        if(item == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("No treeitem found at path [" + path + "], SetValue cannot set value.");
            }
            return true;
        }

        if(Debug.isDebugBuild)
        {
            Debug.Log("SetValue set the value at [" + path + "] to [" + newValue + "]");
        }

        // The value is assigned through the String setter, leaving any conversion to the item's
        // value type.
        item.Value.String = newValue;
        return true;
    }

}
/// <summary>
/// A clip that blocks its cutscene until a boolean tree item reaches the wanted state.
/// </summary>
public class Wait : Clip
{
    TreeItem conditionItem;
    TreeItem waitIfTrue;

    public override void init()
    {
        clipTimeItem = getItem("time");
        // The "condition" child holds a path, which is resolved once here. An item created at that
        // path later is not picked up.
        conditionItem = FacadeManager.Instance.getItem(getItem("condition").Value.String);
        waitIfTrue = getItem("waitIfTrue");
    }

	/// <summary>
	/// With waitIfTrue set, the clip passes when the condition is false. For example, waitIfTrue
	/// true and condition true give false, so the cutscene rewinds its timer and retries next
	/// frame. A "waitIfTrue" child is required.
	/// </summary>
	public override bool activateClip ()
	{
        if(conditionItem == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("NULL condition item for wait item, ignoring");
            }

            // A missing condition lets the sequence continue instead of blocking it forever.
            return true;
        }

        bool result;

        if(waitIfTrue.Value.Bool)
        {
            result = !conditionItem.Value.Bool;
        }
        else
        {
            result = conditionItem.Value.Bool;
        }

        if (result)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(getId() + " wait finished at " + clipTimeItem.Value.Float + " waitIfTrue was " + waitIfTrue.Value.Bool);
            }
        }

        return result;
	}
}
/// <summary>
/// Builds a "config" tree of file-location strings from fixed key=value pairs and adds it to
/// FacadeManager.
/// </summary>
public class HardcodedData : TreeItem
{
    private string[] hardcodedData;
    private static string prependFilePath = Application.isEditor ? "file:///" : string.Empty;
    private static string fullDataPath = prependFilePath + Application.dataPath;
    private static string appDataPath = Application.dataPath;

    public override void init ()
    {
        // rootPath turns "%20" into spaces, while config_BOOT keeps the raw, prefixed path.
        hardcodedData = new[]
        {
            "fileLocation.rootPath="+fullDataPath.Replace("%20", " "),
            "fileLocation.appPath="+appDataPath,
            "fileLocation.config_BOOT="+fullDataPath+"/gameEngine/data/config.xml",
        };
        addTreeFromKeyValueArrayToDataLibrary(hardcodedData, "config");
    }
    /// <summary>
    /// The text before the first '=' is passed to getItem in Create mode, and split[1] becomes the
    /// string value. For "a=b=c" the value is "b", and an entry with no '=' makes split[1] throw.
    /// </summary>
    void addTreeFromKeyValueArrayToDataLibrary(string[] keyValueArray, string treeId)
    {

        TreeItem newXMLTree = TreeItem.createTreeItem(treeId);
        newXMLTree.saveRule = 'H';          
        foreach( string s in keyValueArray )
        {
            string[] split = s.Split( '=' );
            newXMLTree.getItem(split[0], TreeItem.CreationMode.Create).Value.String = split[1];
        }

        // Added under treeId, so the keys above are reached as "config.fileLocation...".
        FacadeManager.Instance.addItem(newXMLTree);
    }
}
/// <summary>
/// Runtime wrapper around one HeroItemComponent. It resolves localised name, state, type flags,
/// stats, location, R&amp;D costs, allowed nodes and users from the component's children, with
/// defaults from dataFacade.
/// </summary>
public class HeroItem
{
	// different states the item can be in
    public HeroItemState state;
    public HeroItemComponent component;
    public string name;
    public string localisedName;

    /// <summary>
    /// Parses one "N(ROT,ROT,...)" entry. The listed rotations are excluded, and the rest go into
    /// validRotations. For example, "3(LEFT_UP,RIGHT_DOWN)" gives nodeNum 3 and MIDDLE_UP,
    /// MIDDLE_DOWN, LEFT_DOWN and RIGHT_UP.
    /// </summary>
    public class ValidNode
    {
        public int nodeNum;
        /// <summary>
        /// Parallel by index with INVALID_ROTATION_IDENTIFIERS and allValidRotations, so all three
        /// must keep the same order.
        /// </summary>
        private static EValidRotations[] ALL_VALID_ROTATION_ENUMS =
        {
            EValidRotations.MIDDLE_UP,
            EValidRotations.MIDDLE_DOWN,
            EValidRotations.LEFT_UP,
            EValidRotations.LEFT_DOWN,
            EValidRotations.RIGHT_UP,
            EValidRotations.RIGHT_DOWN,
        };
        private static string[] INVALID_ROTATION_IDENTIFIERS =
        {
            "MIDDLE_UP",
            "MIDDLE_DOWN",
            "LEFT_UP",
            "LEFT_DOWN",
            "RIGHT_UP",
            "RIGHT_DOWN",
        };
        public enum EValidRotations
        {
            MIDDLE_UP,
            MIDDLE_DOWN,
            LEFT_UP,
            LEFT_DOWN,
            RIGHT_UP,
            RIGHT_DOWN,
        }
        /// <summary>
        /// Euler angles for each EValidRotations value, at the same index as the enum.
        /// </summary>
        public Vector3[] allValidRotations = 
        {
            new Vector3(0, 0, 0),   //MIDDLE_UP
            new Vector3(0, 0, 180), //MIDDLE_DOWN
            new Vector3(0, 90, 0),  //LEFT_UP
            new Vector3(0, 90, 180),//LEFT_DOWN
            new Vector3(0, -90, 0), //RIGHT_UP
            new Vector3(0, -90, 180)//RIGHT_DOWN
        };

        public System.Collections.Generic.List<EValidRotations> validRotations = new System.Collections.Generic.List<EValidRotations>();

        public void init(string data)
        {
            // An entry without '(' gives an index of -1, and Substring then throws.
            int parenIndex = data.IndexOf('(');
            nodeNum = int.Parse(data.Substring(0,parenIndex));

            // Assumes the entry ends with ')', and takes everything between '(' and the final
            // character. For "3(LEFT_UP)", parenIndex is 1 and the length is 10, so Substring(2,
            // 7) gives "LEFT_UP".
            string allRotations = data.Substring(parenIndex + 1, data.Length - parenIndex - 2);
            string[] allRotationsArray = allRotations.Split(',');

            //String arrays equality wasn't behaving as expected, so I did it manually.
            for (int i = 0; i < INVALID_ROTATION_IDENTIFIERS.Length; ++i)
            {
                bool found = false;
                foreach (string invalidRotationIdentifier in allRotationsArray)
                {
                    // The match is exact and case-sensitive with no trimming, so " LEFT_UP" after
                    // a comma and a space excludes nothing. "3()" splits to one empty string,
                    // leaving all six rotations valid.
                    if (invalidRotationIdentifier == INVALID_ROTATION_IDENTIFIERS[i])
                    {
                        found = true;
                    }
                }
                if (found == false)
                {
                    validRotations.Add(ALL_VALID_ROTATION_ENUMS[i]);
                }
            }
            
            return;
        }
    }
    public ValidNode[] validNodes;
    public string[] validUsers;

    /// <summary>
    /// Two min/max stat pairs whose meaning depends on the item type. Pair 0 is damage, or repair
    /// for armour. Pair 1 is range, attack or armour. Properties with different names therefore
    /// read the same pair.
    /// </summary>
    public class Stats
    {
        TreeItem minItem0;
        TreeItem maxItem0;
        TreeItem minItem1;
        TreeItem maxItem1;
        HeroItemState state;   //Needed to know what level the item is at

        public Stats(HeroItemState _state, HeroItem hI, TreeItem stats)
        {
            state = _state;
            // An item that is none of gun, melee or armour keeps all four items null, so the
            // level-based getters return 0.
            if (hI.isGunItem)
            {
                minItem0 = stats.getItem("damageMin");
                maxItem0 = stats.getItem("damageMax");
                minItem1 = stats.getItem("rangeMin");
                maxItem1 = stats.getItem("rangeMax");
            }
            else if (hI.isMeleeItem)
            {
                minItem0 = stats.getItem("damageMin");
                maxItem0 = stats.getItem("damageMax");
                minItem1 = stats.getItem("attackMin");
                maxItem1 = stats.getItem("attackMax");
            }
            else if (hI.isArmourItem)//armour
            {
                minItem0 = stats.getItem("repairMin");
                maxItem0 = stats.getItem("repairMax");
                minItem1 = stats.getItem("armourMin");
                maxItem1 = stats.getItem("armourMax");
            }
                
        }

        public float Repair
        {
            get
            {
                return GetStatValueFloat(minItem0, maxItem0);
            }
        }
        public float RepairAtLevel(float level)
        {
            return GetStatValueAtLevelFloat(minItem0, maxItem0, level);
        }
        public float MaxRepair
        {
            get
            {
                return maxItem0.Value.Float;
            }
        }

        public int Armour
        {
            get
            {
                return GetStatValue(minItem1, maxItem1);
            }
        }
        public int ArmourAtLevel(float level)
        {
            return GetStatValueAtLevel(minItem1, maxItem1, level);
        }
        public int MaxArmour
        {
            get
            {
                return maxItem1.Value.Int;
            }
        }

        public int Damage
        {
            get
            {
                return GetStatValue(minItem0, maxItem0);
            }
        }
        public int DamageAtLevel(float level)
        {
            return GetStatValueAtLevel(minItem0, maxItem0, level);
        }
        public int MaxDamage
        {
            get
            {
                return maxItem0.Value.Int;
            }
        }

        public int Attack
        {
            get
            {
                return GetStatValue(minItem1, maxItem1);
            }
        }
        public int AttackAtLevel(float level)
        {
            return GetStatValueAtLevel(minItem1, maxItem1, level);
        }
        public int MaxAttack
        {
            get
            {
                return maxItem1.Value.Int;
            }
        }

        public int Range
        {
            get
            {
                return GetStatValue(minItem1, maxItem1);
            }
        }
        public int RangeAtLevel(float level)
        {
            return GetStatValueAtLevel(minItem1, maxItem1, level);
        }
        public int MaxRange
        {
            get
            {
                return maxItem1.Value.Int;
            }
        }


        /// <summary>
        /// These wrappers supply the item's current state.level, or truncate the float result to
        /// int. For example, 12.5 becomes 12.
        /// </summary>
        int GetStatValue(TreeItem statMin, TreeItem statMax)
        {
            return (int)GetStatValueAtLevelFloat(statMin, statMax, state.level);
        }

        int GetStatValueAtLevel(TreeItem statMin, TreeItem statMax, float level)
        {
            return (int)GetStatValueAtLevelFloat(statMin, statMax, level);
        }

        float GetStatValueFloat(TreeItem statMin, TreeItem statMax)
        {
            return GetStatValueAtLevelFloat(statMin, statMax, state.level);
        }

        /// <summary>
        /// Interpolates linearly from min at level 1 to max at state.MaxLevel, clamped to that
        /// range. With min 10, max 50, MaxLevel 5 and level 3: (3-1)/(5-1) = 0.5, giving 30. Level
        /// 0 returns 0. Both ends are read as ints, even for Repair.
        /// </summary>
        float GetStatValueAtLevelFloat(TreeItem statMin, TreeItem statMax, float level)
        {
            if (statMin == null || level == 0)
            {
                return 0;
            }
            float statMultiplier = Mathf.Max(0.0f, Mathf.Min(1.0f, (level - 1) / (state.MaxLevel - 1)));
            return (Mathf.Lerp(statMin.Value.Int, statMax.Value.Int, statMultiplier));
        }
    }
    public Stats stats;

    public TreeItem locationItem;

    public string attackName;

	private GUISkin guiSkin;

    //rnd
    public float[] rndTime;
    public int[] rndCost;
    public int[] rndStartCost;
    public int numRnDLevels;

    private Vector3 muzzleLocation;
    private TrailRenderer meleeTrail;

    //item types
    public bool isGunItem = false;
    public bool isMeleeItem = false;
    public bool isArmourItem = false;

    public string typeName;
    public int typeIndex;

    /// <summary>
    /// Fallback skin used when no item-specific skin resolves.
    /// </summary>
    private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";

	/// <summary>
	/// Builds all derived data from the component. The localised name comes from
	/// "localisation.heroItems.&lt;name&gt;.name", or else from a de-camelled id.
	/// </summary>
	public HeroItem(HeroItemComponent heroItem)
    {
        component = heroItem;
        name = component.getId();

        TreeItem localisationTree = FacadeManager.Instance.getItem("localisation.heroItems." + name + ".name");
        if( localisationTree == null ) { localisedName = ScreenFacade.DeCamelString(name); }
        else { localisedName = localisationTree.Value.String; }

        // An existing "state" child is reused. Otherwise a clone of the shared template is
        // attached to the component, so state is stored with the item.
        state = (HeroItemState)heroItem.getItem("state");
        if (state == null)
        {
            state = (HeroItemState)FacadeManager.dataFacade.getItem("heroItemFacade.state").getClone();
            heroItem.addItem(state);
        }
        state.init(this);

        TreeItem isPlayer = heroItem.getItem("isPlayerItem");
        // Items without "isPlayerItem" count as player items.
        state.isPlayerItem = (isPlayer==null) ? true : isPlayer.Value.Bool;

        TreeItem tempItem = heroItem.getItem("attack");
        attackName = (tempItem != null) ? tempItem.Value.String : string.Empty;

        tempItem = heroItem.getItem("type");
        // Returning here leaves stats, locationItem, the R&D arrays and validNodes unset.
        if( tempItem == null )
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError(heroItem.getId() + " has no type!");
            }
            return;
        }

        typeName = tempItem.Value.String;
        // Unknown type names are appended to the facade's list, so they get a new index that none
        // of the cases below match. Accessory and invalid items also set no flag.
        typeIndex = FacadeManager.dataFacade.heroItemFacade.getTypeIndex(typeName); //c# doesn't have enums for strings

        switch(typeIndex)
        {
            case HeroItemFacade.GUN_ITEM_TYPE_INDEX:
                isGunItem = true;
                break;
            case HeroItemFacade.MELEE_ITEM_TYPE_INDEX:
                isMeleeItem = true;
                break;
            
            case HeroItemFacade.HELMET_ITEM_TYPE_INDEX:
            case HeroItemFacade.CHEST_ITEM_TYPE_INDEX:
            case HeroItemFacade.BIG_CLADDING_ITEM_TYPE_INDEX:
            case HeroItemFacade.NORMAL_CLADDING_ITEM_TYPE_INDEX:
            case HeroItemFacade.SMALL_CLADDING_ITEM_TYPE_INDEX:
            case HeroItemFacade.SHIELD_ITEM_TYPE_INDEX:
            case HeroItemFacade.FOOT_CLADDING_ITEM_TYPE_INDEX:
                isArmourItem = true;
                break;
        }

        // Stats must come after the type flags, because its constructor picks stat names from
        // them.
        stats = new Stats(state, this, heroItem.getItem("stats"));

        tempItem = heroItem.getItem("location");
        if (tempItem == null)   //Assume everyone has a default location and we won't know if it is specifically set
        {
            tempItem = FacadeManager.dataFacade.getItem("heroItemFacade.location");
        }
        // The location child's value is a reference to another tree item, which is later looked up
        // by id in `location`.
        locationItem = tempItem.Value.TreeItem;

        if (locationItem == null && Debug.isDebugBuild)
        {
            Debug.LogError("Location item is null!");
        }

        TreeItem tempRndItem = heroItem.getItem("rnd");
        if (tempRndItem == null)
        {
            tempRndItem = FacadeManager.dataFacade.getItem("heroItemFacade.rnd").getClone();
        }

        // Counts consecutive children "time1", "time2" and so on. For time1 to time3, the loop
        // exits with tempInt 4, giving 3 levels. Because the loop stops when tempInt reaches 10,
        // at most 9 levels are read.
        int tempInt = 0;
        do
        {
            tempInt++;
        } while (tempRndItem.getItem("time" + tempInt) != null && tempInt < 10);
        numRnDLevels = tempInt - 1;
        rndTime = new float[numRnDLevels];
        rndCost = new int[numRnDLevels];
        rndStartCost = new int[numRnDLevels];

        for (int i = 0; i < numRnDLevels; ++i)
        {
            // Each "timeN" holds a path to another item whose Float is the duration. "costN" and
            // "startCostN" are read directly and must exist for every counted level.
            rndTime[i] = FacadeManager.Instance.getItem(tempRndItem.getItem("time" + (i + 1)).Value.String).Value.Float;
            rndCost[i] = tempRndItem.getItem("cost" + (i + 1)).Value.Int;
            rndStartCost[i] = tempRndItem.getItem("startCost" + (i + 1)).Value.Int;
        }

        if (isGunItem)
        {
            TreeItem tempItem2 = heroItem.getItem("muzzleLocation");
            // Only guns record a muzzle offset, which defaults to zero. getHeroItemGameObject uses
            // it to place the MuzzleEnd object.
            muzzleLocation = (tempItem2 != null) ? heroItem.getItem("muzzleLocation").Value.Vector3 : Vector3.zero;            
        }

        TreeItem validConTree = heroItem.getItem("validCON");
        if (validConTree != null)
        {
            // "validCON" holds ValidNode entries separated by '|'. Without it the array is empty,
            // so getValidHeroItems never returns the item.
            string[] validNodesData = validConTree.Value.String.Split('|');
            validNodes = new ValidNode[validNodesData.Length];
            for (int i = 0; i < validNodesData.Length; ++i)
            {
                validNodes[i] = new ValidNode();
                validNodes[i].init(validNodesData[i]);
            }
        }
        else
        {
            validNodes = new ValidNode[0];
        }


        TreeItem validUsersTree = heroItem.getItem("users");
        if (validUsersTree != null)
        {
            // Split on commas and left null when absent; HeroItemFacade checks for null before
            // reading the first entry.
            validUsers = validUsersTree.Value.String.Split(',');
        }
    }

    public AttackItem getAttack(int attackLevel)
    {
        return FacadeManager.dataFacade.attackFacade[attackName];
    }

    /// <summary>
    /// Null when the item has no attack name; otherwise it is looked up by name on every read.
    /// </summary>
    public AttackItem currentAttack
    {
        get
        {
            if (string.IsNullOrEmpty(attackName)) { return null; }
            return FacadeManager.dataFacade.attackFacade[attackName];
        }
    }

    /// <summary>
    /// Uses the current state.level and needs currentAttack to be non-null.
    /// </summary>
    public Projectile projectile
    {
        get { return getProjectile(state.level); }
    }

    public MissionDataFacade.Location location
    {
        get { return FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.FindLocation(locationItem.getId()); }
    }

    public GUISkin hIGUISkin
    {
        get { return getGUISkin(); }
    }

    public bool isBlueprintItem
    {
        get { return state.IsBlueprintItem; }
    }

    public bool isPlayerItem
    {
        get { return state.isPlayerItem; }
    }

    /// <summary>
    /// The level argument selects the projectile object, while damage always comes from
    /// stats.Damage at state.level.
    /// </summary>
    Projectile getProjectile(int level)
    {
        Projectile projectile = currentAttack.projectileObject(level);
        projectile.heroItem = this;
        projectile.damage = stats.Damage;
        projectile.attack = currentAttack;

        return projectile;
    }

    public TrailRenderer getMeleeTrail()
    {
        return meleeTrail;
    }

	/// <summary>
	/// Resolves once and caches the result. It follows the "GUISkin" child's name through
	/// "lookUp.&lt;name&gt;" to a path, or else to "prototypes.additionalAssets.&lt;name&gt;", or
	/// else falls back to SKIN_PATH. The fallback is cached too, so a skin added later is not
	/// picked up.
	/// </summary>
	public GUISkin getGUISkin()
	{
		if (this.guiSkin != null)
        {
            return this.guiSkin;
        }

        TreeItem lookUpItem = component.getItem("GUISkin");
        TreeItem guiSkinTreeItem = null;
        if (lookUpItem != null)
        {
            TreeItem lookUpLookUpItem = FacadeManager.Instance.getItem("lookUp."+lookUpItem.Value.String);
            if (lookUpLookUpItem != null)
            {
                guiSkinTreeItem = FacadeManager.Instance.getItem(lookUpLookUpItem.Value.String);
            }
            else
            {
                guiSkinTreeItem = FacadeManager.Instance.getItem("prototypes.additionalAssets." + lookUpItem.Value.String);
            }
        }

		if (guiSkinTreeItem != null)
        {
            this.guiSkin = guiSkinTreeItem.Value.GUISkin;
        }
        else //Default skin if necessary
        {
            this.guiSkin = FacadeManager.Instance.getItem(SKIN_PATH).Value.GUISkin;
            if(Debug.isDebugBuild)
            {
                Debug.LogWarning("Unable to find hero item skin for ["+this.name+"] using default instead.");
            }
        }

        return this.guiSkin;
	}

    /// <summary>
    /// An empty colour means the component's "equipColour" is used. Guns get a hidden "MuzzleEnd"
    /// child at muzzleLocation, rotated 90 degrees on X. Melee items get a trail parented to the
    /// object and deactivated.
    /// </summary>
    public GameObject getHeroItemGameObject(string baseColour)
    {
        baseColour = (baseColour.Length == 0) ? component.getItem("equipColour").Value.String : baseColour;
        GameObject obj = component.generateHeroItem(baseColour); 

        if (obj != null)
        {
            if (isGunItem)  //create the muzzle end game object to accurately show where the projectile should be fired from
            {
                GameObject muzzleObject = currentAttack.muzzleFlashObject(state.level);
                muzzleObject.name = "MuzzleEnd";
                muzzleObject.transform.parent = obj.transform;
                muzzleObject.transform.localPosition = muzzleLocation;
                muzzleObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
                muzzleObject.transform.localScale = new Vector3(1, 1, 1);
                FacadeManager.setActiveOnGameObejctAndChildren(muzzleObject, false);
            }
            else if (isMeleeItem)
            {
                // Overwritten on each call, so getMeleeTrail returns the trail from the most
                // recently generated object.
                this.meleeTrail = currentAttack.meleeTrailObject(state.level);
                if (this.meleeTrail != null)
                {
                    this.meleeTrail.name = "MeleeTrail";
                    this.meleeTrail.transform.position = obj.transform.position;
                    this.meleeTrail.transform.parent = obj.transform;
                    this.meleeTrail.gameObject.active = false;
                }
            }
        }
        return obj; 
    }
}
/// <summary>
/// Registry of all hero items, keyed by name, with type-index lookup, per-type stat maxima, node
/// filtering and XML saving.
/// </summary>
public class HeroItemFacade : TreeItem, System.Collections.IEnumerable
{
    /// <summary>
    /// Keyed by component id; a second item with the same id makes Dictionary.Add throw.
    /// </summary>
    System.Collections.Generic.Dictionary<string, HeroItem> heroItems;

    /// <summary>
    /// Running maxima of each type's Max* stats, over items not restricted to the user "None".
    /// </summary>
    public float highestRepair = 0;
    public int highestArmour = 0;
    public int highestMeleeDamage = 0;
    public int highestMeleeAttack = 0;
    public int highestGunDamage = 0;
    public int highestGunRange = 0;

    /// <summary>
    /// These must match the order of itemTypes in the constructor, because getTypeIndex returns a
    /// list position.
    /// </summary>
    public const int GUN_ITEM_TYPE_INDEX = 0;
    public const int MELEE_ITEM_TYPE_INDEX = 1;
    public const int HELMET_ITEM_TYPE_INDEX = 2;
    public const int CHEST_ITEM_TYPE_INDEX = 3;
    public const int BIG_CLADDING_ITEM_TYPE_INDEX = 4;
    public const int NORMAL_CLADDING_ITEM_TYPE_INDEX = 5;
    public const int SMALL_CLADDING_ITEM_TYPE_INDEX = 6;
    public const int SHIELD_ITEM_TYPE_INDEX = 7;
    public const int FOOT_CLADDING_ITEM_TYPE_INDEX = 8;
    public const int ACCESSORY_ITEM_TYPE_INDEX = 9;
    public const int INVALID_ITEM_TYPE_INDEX = 10;
    public System.Collections.Generic.List<string> itemTypes;
    
    //Only needed in dataFacade for the moment.
    public HeroItemFacade() : base()
    {
        heroItems = new System.Collections.Generic.Dictionary<string, HeroItem>();
        
        itemTypes = new System.Collections.Generic.List<string>();
        itemTypes.Add("longWeapon");    //GUN_ITEM_TYPE_INDEX
        itemTypes.Add("shortWeapon");   //MELEE_TYPE_INDEX
        itemTypes.Add("helmet");        //HELMET_ITEM_TYPE_INDEX
        itemTypes.Add("chest");         //CHEST_ITEM_TYPE_INDEX
        itemTypes.Add("largeCladding");  //BIG_CLADDING_ITEM_TYPE_INDEX
        itemTypes.Add("normalCladding"); //NORMAL_CLADDING_ITEM_TYPE_INDEX
        itemTypes.Add("smallCladding"); //SMALL_CLADDING_ITEM_TYPE_INDEX
        itemTypes.Add("shield");        //SHIELD_ITEM_TYPE_INDEX
        itemTypes.Add("foot");          //FOOT_CLADDING_ITEM_TYPE_INDEX
        itemTypes.Add("accessory");     //ACCESSORY_ITEM_TYPE_INDEX
        itemTypes.Add("invalid");       //INVALID_ITEM_TYPE_INDEX
    }

	/// <summary>
	/// Builds one HeroItem per child of "prototypes.heroItems". loadXML has no body.
	/// </summary>
	public override void init ()
	{
		base.init ();

        TreeItem itemsTreeItem = FacadeManager.Instance.getItem("prototypes.heroItems");
        foreach (TreeItem item in itemsTreeItem.items)
        {
            createHeroItem(item);
        }

        loadXML();
	}

    /// <summary>
    /// Never returns -1, because unknown names are appended first. For example, the first lookup of
    /// a new name gets index 11, and later lookups of it return 11 again.
    /// </summary>
    public int getTypeIndex(string typeName)
    {
        if (!itemTypes.Contains(typeName))
        {
            itemTypes.Add(typeName);
        }
        return itemTypes.IndexOf(typeName);
    }

    void createHeroItem(TreeItem heroTreeItem)
    {
        HeroItemComponent heroItemComponent = heroTreeItem as HeroItemComponent;
        if (heroItemComponent == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Hero item could not be made because " + heroTreeItem.getId() + " was not a HeroItemComponent");
            }
            return;
        }

        HeroItem heroItem = new HeroItem(heroItemComponent);
        heroItems.Add(heroItem.name, heroItem);

        // Items whose first user is "None" are stored but not counted in the maxima.
        if(heroItem.validUsers != null && heroItem.validUsers[0] == "None")
        {
            return;
        }

        // Gun and melee maxima are kept apart, even though both read damage from the same stat
        // pair.
        if (heroItem.isGunItem)
        {
            if (heroItem.stats.MaxDamage > highestGunDamage)
            {
                highestGunDamage = heroItem.stats.MaxDamage;
            }

            if (heroItem.stats.MaxRange > highestGunRange)
            {
                highestGunRange = heroItem.stats.MaxRange;
            }
        }
        else if (heroItem.isMeleeItem)
        {
            if (heroItem.stats.MaxDamage > highestMeleeDamage)
            {
                highestMeleeDamage = heroItem.stats.MaxDamage;
            }
            if (heroItem.stats.MaxAttack > highestMeleeAttack)
            {
                highestMeleeAttack = heroItem.stats.MaxAttack;
            }
        }
        else if (heroItem.isArmourItem)
        {
            if (heroItem.stats.MaxArmour > highestArmour)
            {
                highestArmour = heroItem.stats.MaxArmour;
            }
            if (heroItem.stats.MaxRepair > highestRepair)
            {
                highestRepair = heroItem.stats.MaxRepair;
            }
        }
    }

    /// <summary>
    /// Returns items that are not blueprint-locked and have a ValidNode with this node number. An
    /// item listing the node twice is added twice.
    /// </summary>
    public System.Collections.Generic.List<HeroItem> getValidHeroItems(string characterName, int node)
    {
        System.Collections.Generic.List<HeroItem> validItems = new System.Collections.Generic.List<HeroItem>();
        foreach (System.Collections.Generic.KeyValuePair<string, HeroItem> d in heroItems)
        {
            HeroItem heroItem = d.Value;
            if (heroItem.state.blueprintLocked == true)
            {
                continue;
            }
            foreach (HeroItem.ValidNode n in heroItem.validNodes)
            {
                if (n.nodeNum == node)
                {
                    validItems.Add(heroItem);
                }
            }
        }
        return validItems;
    }

	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public HeroItem this [string id]
	{
		get
        {
            return (heroItems.ContainsKey(id)) ? heroItems[id] : null;
        }
	}
	
	/// <summary>
	/// Yields HeroItem values in the dictionary's own order.
	/// </summary>
	public IEnumerator GetEnumerator()
	{
		return heroItems.Values.GetEnumerator();
	}
	
	/// <summary>
	/// Saves from RootParent, the whole tree holding this facade, using the Override overlay.
	/// </summary>
	public void saveXML()
	{
        if (Debug.isDebugBuild)
        {
            Debug.Log("Saving Hero Items XML");
        }
        XMLData xmlFacade = FacadeManager.dataFacade.getItem("dataServicesFacade.XMLData") as XMLData;
        xmlFacade.saveTreeItemAsXML(RootParent, XmlOverlayType.Override, "HERO_FACTORY_BREAKOUT", "facades");
	}

    private void loadXML()
	{
	}

    /// <summary>
    /// Unknown event names are ignored.
    /// </summary>
    public override void receiveEvent(TreeItem treeItem)
    {
        string eventName = treeItem.getItem("event").Value.String;
        switch (eventName)
        {
            case "saveHeroItems":
                saveXML();
                break;
            case "loadHeroItems":
                loadXML();
                break;
        }
    }

}
