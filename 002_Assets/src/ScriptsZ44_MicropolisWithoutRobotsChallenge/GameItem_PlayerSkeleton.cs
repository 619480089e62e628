/*
 * Represents the player body and implements IArmsBearer. It holds the hero items and effect
 * objects that other code reads and writes through plain properties. init must run first. It
 * caches the controller, colours every child with the dark grey lookup colour, falls back to the
 * saved current hero, gathers the children whose names include "CON_" as connectors, and builds
 * the armour helper. receiveEvent sends scripted events to the armour, to a hero change, or to the
 * ThirdPersonController for moves, animations, teleport and knockback.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Items/Player Skeleton")]
public class GameItem_PlayerSkeleton : GameItem, IArmsBearer
{
    public List<GameObject> connectors;
    public string currentHero;
    public KickStart kS;
    /// <summary>
    /// Created in init. Before that it is null, so Update skips it, and the changeHeroItem event
    /// and changeHero need init first.
    /// </summary>
    private GameItem_PlayerSkeletonArmour armour;
    private ThirdPersonController tpc;

    public float currentScale = 1;

    private HeroItem _leftFootHeroItem = null;
    private HeroItem _rightFootHeroItem = null;
    private HeroItem _longRangedHeroItem = null;
    private HeroItem _shortRangedHeroItem = null;
    private GameObject _longRangedMuzzleFlash = null;
    private GameObject _shortRangedMeleeTrail = null;
    private int _meleeTrailWaitFrames = 0;
    /// <summary>
    /// Counts the Updates left before the muzzle flash is hidden. Only this counter is counted down
    /// in this class.
    /// </summary>
    private int _muzzleFlashWaitFrames = 0;

    public override void init(TreeItem treeItemReference)
    {
        this.treeItemReference = treeItemReference;
        kS = FacadeManager.kickStart;
        tpc = GetComponent(typeof(ThirdPersonController)) as ThirdPersonController;
		
        FacadeManager.setColourOnAllChildernOf(gameObject, FacadeManager.Instance.getItem("lookUp.DARK_GREY").Value.Colour);

        // A null or empty inspector value is replaced with the saved current hero. Any other value
        // is kept.
        if (currentHero == null || currentHero.Length == 0)
        {
            currentHero = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentHero").Value.String;
        }
        connectors = findAllChildrenWhosNameIncludes(gameObject, "CON_");
        // Built last, once connectors and currentHero hold their values.
        armour = new GameItem_PlayerSkeletonArmour(this);

    }

    public GameItem_PlayerSkeletonArmour Armour
    {
        get { return this.armour; }
    }

    public HeroItem leftFootHeroItem
    {
        get
        {
            return _leftFootHeroItem;
        }
        set
        {
            _leftFootHeroItem = value;
        }
    }
    public HeroItem rightFootHeroItem
    {
        get
        {
            return _rightFootHeroItem;
        }
        set
        {
            _rightFootHeroItem = value;
        }
    }
    public HeroItem longRangedHeroItem
    {
        get
        {
            return _longRangedHeroItem;
        }
        set
        {
            _longRangedHeroItem = value;
        }
    }
    public HeroItem shortRangedHeroItem
    {
        get
        {
            return _shortRangedHeroItem;
        }
        set
        {
            _shortRangedHeroItem = value;
        }
    }
    public GameObject longRangedMuzzleFlash
    {
        get
        {
            return _longRangedMuzzleFlash;
        }
        set
        {
            _longRangedMuzzleFlash = value;
        }
    }
    public int muzzleFlashWaitFrames
    {
        get
        {
            return this._muzzleFlashWaitFrames;
        }
        set
        {
            this._muzzleFlashWaitFrames = value;
        }
    }
    public GameObject shortRangedMeleeTrail
    {
        get
        {
            return _shortRangedMeleeTrail;
        }
        set
        {
            _shortRangedMeleeTrail = value;
        }
    }
    public int meleeTrailWaitFrames
    {
        get
        {
            return this._meleeTrailWaitFrames;
        }
        set
        {
            this._meleeTrailWaitFrames = value;
        }
    }

    public override void receiveEvent(TreeItem treeItem)
    {
        switch (treeItem.getItem("event").Value.String)
        {
            case "changeHeroItem":
                armour.changeHeroItem(treeItem);
                break;
            case "changeHero":
                changeHero(treeItem.getItem("hero").Value.String);
                break;

            case "PLAYER_movePlayerAndRot":
                // This passes the whole target transform, so position and rotation are used.
                // movePlayer below passes only the position.
                GameItem targetObject = treeItem.getItem("targetReference").Value.GameItem;
                tpc.moveByScript(targetObject.transform, treeItem);
                break;

            case "PLAYER_movePlayer":
                targetObject = treeItem.getItem("targetReference").Value.GameItem;
                tpc.moveByScript(targetObject.transform.position, treeItem);
                break;

            case "PLAYER_teleport":
                GameItem target = treeItem.getItem("targetReference").Value.GameItem;
                // Of the three target events, only teleport checks for a missing target, and then
                // ignores the event.
                if (target == null)
                {
                    return;
                }

                gameObject.transform.position = target.gameObject.transform.position;
                gameObject.transform.rotation = target.gameObject.transform.rotation;
                break;

            case "PLAYER_abortScriptMovement":
                tpc.endScriptMovement();
                break;

            case "PLAYER_playAnim":
                string animationId = treeItem.getItem("animId").Value.String;
                if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("Player animation on player: " + animationId);
                tpc.playAnimationByScript(animationId);
                break;

            case "PLAYER_abortScriptedAnim":
                tpc.endAnimationByScript();
                break;
            case "PLAYER_knockback":

                TreeItem directionTreeItem = treeItem.getItem("direction");
                // Knockback is ignored when no direction is given or the player is dead.
                if (directionTreeItem == null || tpc.IsDead())
                {
                    return;
                }
                Vector3 knockbackDirection = directionTreeItem.Value.Vector3;

                tpc.PlayerKnockBack(knockbackDirection);
                break;

        }
    }

    /// <summary>
    /// Re-initialises the armour after storing the new hero name.
    /// </summary>
    public void changeHero(string heroName)
    {
        currentHero = heroName;
        armour.init();
    }

    void Update()
    {
        if (armour != null)
        {
            armour.update();
        }

        // Example: with 2 wait frames, two Updates count down to 0 and the third hides the flash
        // and its children.
        if (longRangedMuzzleFlash != null && longRangedMuzzleFlash.active)
        {
            if (this.muzzleFlashWaitFrames > 0)
            {
                this.muzzleFlashWaitFrames--;
            }
            else
            {
                FacadeManager.setActiveOnGameObejctAndChildren(longRangedMuzzleFlash, false);
            }
        }
    }

}
