/*
 * Runs a three-phase boss enemy built on a state machine whose enter, update and exit delegates
 * sit in an array indexed by the State enum. init and InitEnemy read the enemy's data tree, attach
 * weapons to "CON_" connector children, build trigger spheres for hand and stomp hits, and scale
 * damage and energy by the player level bonus. Awake builds the state table; UpdateStateMachine
 * runs the current state's update delegate, and ChangeState is the only route between states
 * besides Start's direct reset. Each time energy runs out, HitByProjectile moves attackMode from
 * MeleeOnly to RangedOnly to AnythingGoes and then into CuffReady, while receiveEvent lets
 * cutscene events move, teleport, animate or re-state the boss.
 */
using UnityEngine;
using System;

/// <summary>
/// Unity adds EnemyAnimation and CharacterController whenever this component is attached;
/// ScriptUpdate casts GetComponent's result to CharacterController and calls Move on it each frame
/// of a scripted move.
/// </summary>
[RequireComponent (typeof(EnemyAnimation))]
[AddComponentMenu("Characters/Enemies/Enemy")]
[RequireComponent (typeof(CharacterController))]

public class GameItem_SplitFace : BossController, IProjectileTarget {

    /// <summary>
    /// The boss phase: makeNewAttack picks attacks from it, and HitByProjectile advances it one
    /// step each time energy reaches zero.
    /// </summary>
    public enum AttackMode {
		RangedOnly,
		MeleeOnly,
		AnythingGoes
	}

	/// <summary>
	/// ChangeState casts each member to int and uses it as an index into stateMachine, so this
	/// order must match the order of the StateNode entries built in Awake; Inactive is index 0,
	/// whose node has no handlers.
	/// </summary>
	public enum State {
        Inactive,
        Walk,
        CuffReady,
        Cuffed,
        ScriptMovement,
        BullRush,
        CometStomp,
        MachineGun,
        Grenade,
        MeleeAttack
    }

    /// <summary>
    /// Stages of CometStompUpdate, always advanced in this order within one stomp.
    /// </summary>
    public enum StompStage {
        PreJump,
        Rising,
        Falling,
        PostJump
    }

    private enum SpecialState {
        SectionMelee,
        SectionShooting,
        SectionBoth
    }

    /// <summary>
    /// InitAnimations looks these clips up by name and sets layer and wrap properties on several of
    /// the results directly, so each name must exist on the Animation component.
    /// </summary>
    private static string ANIM_NAME_WALK = "splitface_walk";
    private static string ANIM_NAME_RUN = "splitface_run";
    private static string ANIM_NAME_DEATH = "death_03";
    private static string ANIM_NAME_JUMP = "jump";
    private static string ANIM_NAME_IDLE = "fight_idle";
    private static string ANIM_NAME_HIT_REACTION = "hit_reaction";
    private static string ANIM_NAME_CUFFABLE = "dizzy_idle";
    private static string ANIM_NAME_CUFFED = "cuffed";
    private static string ANIM_NAME_STAND_UP = "splitface_stand";
    private static string ANIM_NAME_MELEE_ATTACK = "splitface_charge";

    /// <summary>
    /// AnimationState handles cached once by InitAnimations so the state updates can set time,
    /// speed and layer without repeated lookups.
    /// </summary>
    private UnityEngine.AnimationState fightIdle;
    private UnityEngine.AnimationState hitReaction;
    private UnityEngine.AnimationState death;
    private UnityEngine.AnimationState walk;
    private UnityEngine.AnimationState run;
    private UnityEngine.AnimationState jump;
    private UnityEngine.AnimationState meleeAttack;
    private UnityEngine.AnimationState standUp;
    
    /// <summary>
    /// Walk draws its duration as BASE - VARIABLE + random * 2 * VARIABLE, so 2.0 - 1.5 + [0,1) *
    /// 3.0 gives a walk of 0.5 up to 3.5 seconds before the next attack.
    /// </summary>
    private static float BASE_WALK_DURATION = 2.0f;
    private static float VARIABLE_WALK_DURATION = 1.5f;

    /// <summary>
    /// Keys for FacadeManager.Instance.getItem; InitEnemy resolves them to prefabs once.
    /// </summary>
    private static string SPEED_EMPHASIS_PREFAB_LOCATION = "prototypes.attacks.prefabs.muzzleFlares.muzzleFlash01";
    private static float SPEED_EMPHASIS_FORWARD_DISTANCE = 1.5f;
    /// <summary>
    /// makeSpeedEmphasis applies this scale to every copy of the emphasis prefab.
    /// </summary>
    private static Vector3 SPEED_EMPHASIS_SCALE = new Vector3(6.0f, 6.0f, 6.0f);
    private static Color SPEED_EMPHASIS_GREY = new Color(0.36470588235294117647058823529412f, 
                                                        0.36470588235294117647058823529412f, 
                                                        0.36470588235294117647058823529412f, 1.0f);
    private static Color SPEED_EMPHASIS_RED = new Color(0.28235294117647058823529411764706f, 
                                                        0.019607843137254901960784313725f, 
                                                        0.019607843137254901960784313725f, 1.0f);
    private static string IMPACT_PREFAB_LOCATION = "prototypes.attacks.prefabs.impacts.CometDustCloud";

    /// <summary>
    /// HitPlayer writes a new direction into this shared event item and dispatches it on each melee
    /// or stomp hit.
    /// </summary>
    private static string KNOCKBACK_EVENT_LOCATION = "events.CommonGame.knockbackPlayer";

    /// <summary>
    /// Walking and BullRushUpdate compare this against sqrDistanceToTarget, so it works as a
    /// squared distance: 2.0 means about 1.41 units.
    /// </summary>
    private static float MELEE_DISTANCE = 2.0f;
    /// <summary>
    /// MELEE_DAMAGE is static and rebuilt in InitEnemy from the readonly base, so a second init
    /// does not compound the bonus: with a multiplier of 0.5, 12 becomes 18 each time rather than
    /// 27 on the second call.
    /// </summary>
    private static float MELEE_DAMAGE = 12.0f;
    private static readonly float BASE_MELEE_DAMAGE = MELEE_DAMAGE;
    /// <summary>
    /// After a hit, MeleeUpdate clears meleeStruck once this many seconds pass, so a long swing can
    /// land again.
    /// </summary>
    private static float MELEE_DAMAGE_TIME_INTERVAL = 0.7f;
    private static float MELEE_SPHERE_COLLIDER_RADIUS = 0.7f;

    /// <summary>
    /// Start sets the first comet stomp to INTRO_JUMP_HEIGHT; CometStompUpdate switches to
    /// JUMP_HEIGHT after its first fling, so every later stomp is half as high.
    /// </summary>
    private static float INTRO_JUMP_HEIGHT = 7.5f;
    private static float JUMP_HEIGHT = 3.75f;
    /// <summary>
    /// Seconds spent crouched in the PreJump and PostJump stages of CometStompUpdate.
    /// </summary>
    private static float PRE_JUMP_CROUCH_TIME = 0.5f;
    private static float POST_JUMP_CROUCH_TIME = 0.3f;
    private static float STOMP_DAMAGE = 12.0f;
    private static readonly float BASE_STOMP_DAMAGE = STOMP_DAMAGE;
    /// <summary>
    /// Radius of the trigger sphere on CON_17 that is enabled during the falling part of a stomp.
    /// </summary>
    private static float STOMP_SPHERE_COLLIDER_RADIUS = 2.7f;

    /// <summary>
    /// Plays the stage two and stage three cutscenes when HitByProjectile changes phase.
    /// </summary>
    private CutSceneFacade cSF;

    private GameItem_Path path1;
    private GameItem_Path path2;

    private LaserSet laserSet1;
    private LaserSet laserSet2;
    private HitAreaTrigger areaTrigger1;
    private HitAreaTrigger areaTrigger2;
    private SpiderReference spiderRef;

    private Transform wrist;

    /// <summary>
    /// The boss starts in the melee phase; only HitByProjectile changes this.
    /// </summary>
    private AttackMode attackMode = AttackMode.MeleeOnly;
    
    /// <summary>
    /// One StateNode per State member, in enum order, filled by Awake.
    /// </summary>
    private StateNode[] stateMachine;

    /// <summary>
    /// Keeps InitEnemy to one run even if init is called again.
    /// </summary>
    private bool hasDoneInit = false;
    
    /// <summary>
    /// Set by ChangeState after the transition handlers run, and by Start without running any.
    /// </summary>
    public State state;
    /// <summary>
    /// UpdateState runs once per UpdateStateMachine call; EnterState receives the state being left
    /// and ExitState the state being entered.
    /// </summary>
    delegate void UpdateState();
    /// <summary>
    /// Null until the first ChangeState, since Start sets state without touching it.
    /// </summary>
    private UpdateState currentStateUpdateDelegate;
    delegate void EnterState(State fromState);
    delegate void ExitState(State toState);
    
    /// <summary>
    /// A null field is skipped by ChangeState, which lets Inactive and ScriptMovement omit
    /// handlers.
    /// </summary>
    struct StateNode {
        public EnterState enterFn;
        public UpdateState updateFn;
        public ExitState exitFn;
        public StateNode (EnterState enter, UpdateState update, ExitState exit) {
            enterFn = enter;
            updateFn = update;
            exitFn = exit;
        }
    }

    /// <summary>
    /// gunConnectors and muzzleFlashes are parallel arrays indexed by position in the data's
    /// '|'-separated connector list; a skipped or unmatched entry stays null.
    /// </summary>
    private GameObject[] gunConnectors;
    private GameObject[] muzzleFlashes;
    private Transform midSpine;

    /// <summary>
    /// Makes the win flow in OnExitLevel run once.
    /// </summary>
    private bool doneExit = false;

    private float walkDuration;
    private float currentWalkDuration;

    /// <summary>
    /// Vertical displacement fed to CharacterController.Move during scripted moves; it grows
    /// downward while airborne and resets to zero on the ground.
    /// </summary>
    private float specialVerticalMovement = 0.0f;

    /// <summary>
    /// Scripted move: ScriptUpdate lerps from startPos to targetPos over moveTime seconds, counting
    /// currentMoveTime.
    /// </summary>
    private bool scriptMovement;
    private float moveTime;
    private float currentMoveTime;
    private Vector3 startPos;
    private Vector3 targetPos;

    /// <summary>
    /// Scripted animation: ScriptUpdate ends it after animTime seconds; animSpeedPrior is not set
    /// in this class.
    /// </summary>
    private bool scriptAnimation;
    private float animSpeedPrior;
    private float animTime;
    private float currentAnimTime;
    private string scriptAnimName;

    /// <summary>
    /// Spinning effects created by StartBullRush and at the stomp apex and destroyed in
    /// StopBullRush and StopCometStomp; CometStompUpdate only creates them while
    /// speedEmphasisGreyInstance compares equal to null, once per jump.
    /// </summary>
    private GameObject speedEmphasis;
    private GameObject speedEmphasisGreyInstance;
    private GameObject speedEmphasisRedInstance;
    private GameObject impact;
    private TreeItem knockbackEventItem;

    private float currentMeleeAnimTime;
    private float meleeDamageIntervalTimer;
	/// <summary>
	/// Hand trigger spheres built in InitEnemy, enabled only between StartMelee and StopMelee.
	/// </summary>
	private ChildTrigger leftMeleeObject;
	private ChildTrigger rightMeleeOject;

    /// <summary>
    /// Current stage of the stomp, reset to PreJump by StartCometStomp.
    /// </summary>
    private StompStage stompStage;
    private float cometJumpHeight;
    private float prePostJumpTimer;

    /// <summary>
    /// Trigger sphere on CON_17; enabled at the jump apex and disabled on landing or on leaving the
    /// state.
    /// </summary>
    private ChildTrigger stompMeleeObject;
    /// <summary>
    /// True aims the stomp at the player; a "cometStomp" changeState event sets it false and fills
    /// stompTarget, and StopCometStomp sets it back to true.
    /// </summary>
    private bool doStompPlayer = true;
    private Vector3 stompTarget = Vector3.zero;

    /// <summary>
    /// Three volleys at 0.75 second spacing end the MachineGun state about 2.25 seconds after it
    /// starts.
    /// </summary>
    private float shotTimer;
    private float shotsFired;
    private static float DELAY_BETWEEN_SHOTS = 0.75f;
    private static float NUMBER_OF_SHOTS = 3.0f;

    /// <summary>
    /// Passed to GameItem_Grenade.init in fireGrenade; GRENADE_DAMAGE is rescaled from its base in
    /// InitEnemy like the melee damage.
    /// </summary>
    private static float GRENADE_DAMAGE_RADIUS = 5.0f;
    private static float GRENADE_DAMAGE = 10.0f;
    private static readonly float BASE_GRENADE_DAMAGE = GRENADE_DAMAGE;
    /// <summary>
    /// The grenade light ramps from 0 to its prefab intensity over this time before it is thrown.
    /// </summary>
    private static float GRENADE_CHARGE_TIME = 1.5f;
    private static float GRENADE_FUSE_TIME = 5.0f;

    /// <summary>
    /// Copied into showDebug in Start, which gates the state and hit logs.
    /// </summary>
    private static bool DO_DEBUG = true;

    private static string GRENADE_PREFAB_LOCATION = "prototypes.attacks.prefabs.projectiles.grenade";
    private float grenadeTimer;
    private GameObject grenadePrefab;
    private GameObject grenadeInstance;
    private Light grenadeLight;
    private float initialLightIntensity;

    /// <summary>
    /// Position of the scene's AsteroidReference item, read in InitEnemy.
    /// </summary>
    private Vector3 arenaCentralpoint;


    /// <summary>
    /// Collects child objects whose names include "CON_" into connectors; InitEnemy searches that
    /// array for weapon and hit-collider connectors, so this must run before init.
    /// </summary>
    public void preInit() {
        connectors = GameItem.findAllChildrenWhosNameIncludes(gameObject, "CON_");
    }

    /// <summary>
    /// Looks up this enemy's data under "enemyFacade.SplitFace"; if it is absent, nothing is
    /// initialised and only a debug build logs an error.
    /// </summary>
    public override void init(TreeItem treeItemReference) {
        this.treeItemReference = treeItemReference;
        kS = FacadeManager.kickStart;
        enemyType = "SplitFace";

        TreeItem enemyItem = FacadeManager.dataFacade.getItem("enemyFacade.SplitFace");

        if (enemyItem != null) {
            InitEnemy(enemyItem);
        } else if (Debug.isDebugBuild) {
            Debug.LogError("Could not find facade information for enemy type: " + enemyType);
        }
    }
    
    /// <summary>
    /// Reads weapon, motion, homing and death data from the enemy item, builds the trigger
    /// colliders and loads the prefabs the attacks use.
    /// </summary>
    protected override void InitEnemy(TreeItem enemyItem) {
        if (hasDoneInit) { return; }
        hasDoneInit = true;

        TreeItem weaponItem = enemyItem.getItem("weapon");
        midSpine = gameObject.transform.Find("root/middleSpine");
        cSF = (CutSceneFacade) FacadeManager.Instance.getItem("facades.cutSceneFacade");
        // The arena centre comes from a scene item reference, so that item must be registered
        // before init runs.
        arenaCentralpoint = FacadeManager.gameSceneFacade.getGameItemReference("AsteroidReference").Value.GameItem.gameObject.transform.position;

        if (weaponItem != null) {
            // One weapon slot per '|'-separated connector name; both arrays are sized to that
            // count before any slot is filled.
            String[] valueStrings = weaponItem.getItem("connector").Value.String.Split('|');

            gunConnectors = new GameObject[valueStrings.Length];
            muzzleFlashes = new GameObject[valueStrings.Length];

            TreeItem heroItemIdTreeItem = weaponItem.getItem("heroItemId");
            String heroItemIdString = heroItemIdTreeItem.Value.String; // only 1 Projectile per enemy for now, will be a change needed here to add more and should be backwardly compatible
            for (int i = 0; i < valueStrings.Length; i++) {

                // An empty connector name or empty hero item id leaves this slot null and moves on
                // to the next.
                if (valueStrings[i] == String.Empty || heroItemIdString == String.Empty) {
                    if (Debug.isDebugBuild) { Debug.Log("Initialising Enemy '" + enemyItem.getId() + "' with no weapon"); }
                    continue;
                }

                //find hero item connector
                foreach (GameObject connector in connectors) {
                    if (connector != null && connector.name == valueStrings[i]) {
                        this.gunConnector = connector;
                        gunConnectors[i] = connector;
                        break;
                    }
                }

                TreeItem heroItem = GameItem_PlayerSkeletonArmour.lookupHeroItem(heroItemIdTreeItem);
                if (Debug.isDebugBuild) { Debug.Log("Initialising Enemy '" + enemyItem.getId() + "' with " + heroItem.getId() + " on connector " + valueStrings[i]); }

                Vector3 rotationEuler = GameItem_PlayerSkeletonArmour.getRotationFromEulerItem(weaponItem.getItem("rotationEuler"));
                GameObject heroItemGameObject = GameItem_PlayerSkeletonArmour.createHeroItem(kS, heroItem, "72,72,72");

                if (heroItemGameObject != null) {

                    heroItemGameObject.layer = FacadeManager.PLAYER_LAYER;

                    GameItem_PlayerSkeletonArmour.connectHeroItemToConnector(heroItemGameObject, gunConnector, rotationEuler);
                    // Only the weapon on CON_09 sets longRangedHeroItem and gets a muzzle flash
                    // entry, so the flash arrays hold a value only at that connector's index.
                    if (valueStrings[i] == "CON_09"){
                        // now connected, set hero item specific things.
                        longRangedHeroItem = FacadeManager.dataFacade.heroItemFacade[heroItem.getId()];

                        Transform muzzleEnd = heroItemGameObject.transform.FindChild("MuzzleEnd");
                        longRangedMuzzleFlash = muzzleEnd == null ? null : muzzleEnd.gameObject;
                        longRangedMuzzleFlash.transform.localScale = new Vector3(200f, 200f, 200f);

                        // Tilts the muzzle end 90 degrees about x after it is attached.
                        Vector3 euler = muzzleEnd.eulerAngles;
                        euler.x += 90;
                        muzzleEnd.eulerAngles = euler;

                       muzzleFlashes[i] = longRangedMuzzleFlash;
                    }
                        
                }
            }


            // Builds trigger spheres under the hand connectors (CON_05 as left, CON_09 as right)
            // and under CON_17 for the stomp; each reports to this object's OnChildTriggerEnter
            // and starts disabled.
            foreach (GameObject meleeConnector in connectors){
                if (meleeConnector != null) {
                    if (meleeConnector.name == "CON_09" || meleeConnector.name == "CON_05") { // if left or right-hand

                        bool leftHand = meleeConnector.name == "CON_05";
					    
                        // Parenting to the connector makes the sphere follow the animated hand.
                        GameObject attackObject = (GameObject) Instantiate(new GameObject(), meleeConnector.transform.position, meleeConnector.transform.rotation);
                        attackObject.transform.parent = meleeConnector.transform;
                        attackObject.layer = FacadeManager.ENEMY_PROJECTILE_LAYER;

                        SphereCollider attackCollider = (SphereCollider) attackObject.AddComponent(typeof(SphereCollider));
					    attackCollider.isTrigger = true;
					    attackCollider.radius = MELEE_SPHERE_COLLIDER_RADIUS;

					    ChildTrigger meleeObject = (ChildTrigger) attackObject.AddComponent(typeof(ChildTrigger));
                        meleeObject.isEnabled = false;
                        meleeObject.receiver = gameObject;

                        if (leftHand) {
                            attackObject.name = "LeftMeleeCollider";
                            leftMeleeObject = meleeObject;
                        } else {
                            attackObject.name = "RightMeleeCollider";
						    rightMeleeOject= meleeObject;
                        }
				    }
                }
                // The stomp sphere is larger than the hand spheres so a landing catches a player
                // close by.
                if (meleeConnector != null && meleeConnector.name == "CON_17") {
                    GameObject attackObject = (GameObject) Instantiate(new GameObject(), meleeConnector.transform.position, meleeConnector.transform.rotation);
                    attackObject.transform.parent = meleeConnector.transform;
                    attackObject.layer = FacadeManager.ENEMY_PROJECTILE_LAYER;
                
                    SphereCollider attackCollider = (SphereCollider) attackObject.AddComponent(typeof(SphereCollider));
				    attackCollider.isTrigger = true;
				    attackCollider.radius = STOMP_SPHERE_COLLIDER_RADIUS;

				    stompMeleeObject = (ChildTrigger) attackObject.AddComponent(typeof(ChildTrigger));
                    stompMeleeObject.isEnabled = false;
                    stompMeleeObject.receiver = gameObject;
                }
            }

            // Prefabs and the knockback event are resolved once here and reused by every attack.
            speedEmphasis = FacadeManager.Instance.getItem(SPEED_EMPHASIS_PREFAB_LOCATION).Value.GameObject;
            impact = FacadeManager.Instance.getItem(IMPACT_PREFAB_LOCATION).Value.GameObject;
            knockbackEventItem = FacadeManager.Instance.getItem(KNOCKBACK_EVENT_LOCATION);

            grenadePrefab = FacadeManager.Instance.getItem(GRENADE_PREFAB_LOCATION).Value.GameObject;

			// Weapon damage grows by the player level bonus: damage 10 with a multiplier of 0.2
			// gives 12.
			firerate = weaponItem.getItem("firerate").Value.Float;
            attackTime = weaponItem.getItem("attackTime").Value.Float;
			attackDistance = weaponItem.getItem("range").Value.Float;
			hasMeleeWeapon = weaponItem.getItem("melee").Value.Bool;
			accuracy = weaponItem.getItem("accuracy").Value.Float;
			attackLevel = weaponItem.getItem("attackLevel").Value.Int;
			damage = weaponItem.getItem("damage").Value.Float;
            damage = damage + (damage * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
        }

        // The static attack damages are always recomputed from their readonly bases, even when the
        // data has no weapon item.
        GRENADE_DAMAGE = BASE_GRENADE_DAMAGE + (BASE_GRENADE_DAMAGE * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
        STOMP_DAMAGE = BASE_STOMP_DAMAGE + (BASE_STOMP_DAMAGE * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
        MELEE_DAMAGE = BASE_MELEE_DAMAGE + (BASE_MELEE_DAMAGE * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);

        // Motion values are optional as a block; when present, every listed child must exist.
        TreeItem motionItem = enemyItem.getItem("motion");
		if (motionItem != null) {
			rotateSpeed = motionItem.getItem("rotateSpeed").Value.Float;
			speedSmoothing = motionItem.getItem("speedSmoothing").Value.Float;
			runSpeed = motionItem.getItem("runSpeed").Value.Float;
			walkSpeed = motionItem.getItem("walkSpeed").Value.Float;
			gravity = motionItem.getItem("gravity").Value.Float;
			fleeUpdateInterval = motionItem.getItem("fleeUpdateInterval").Value.Float;
			cowerDistance = motionItem.getItem("cowerDistance").Value.Float;
        }

        // detectionRadius is read without a null check, so the enemy data must contain it.
        detectDistance = enemyItem.getItem("detectionRadius").Value.Float;

		TreeItem homingItem = enemyItem.getItem("homing");
		if (homingItem != null) {
			returnHome = homingItem.getItem("returnHome").Value.Bool;
			respawnTimeout = homingItem.getItem("respawnTimeout").Value.Float;
		}

		// Energy is scaled by the level bonus and saved as startEnergy, which HitByProjectile uses
		// to refill energy between phases.
		TreeItem deathItem = enemyItem.getItem("death");
		if (deathItem != null) {
			energy = deathItem.getItem("energy").Value.Float;
            energy = energy + (energy * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
			startEnergy = energy;
			numberOfPickupsToDrop = deathItem.getItem("numberOfPickupsToDrop").Value.Int;
			cleanUpTime = 2.5f;
			respawnAtCleanUp = false;
        }

        // Puts the boss and all its children, including the new trigger spheres, on the enemy
        // layer.
        FacadeManager.setLayerOnGameObejctAndChildren(gameObject, FacadeManager.ENEMY_LAYER);
    }

    /// <summary>
    /// Builds the state table; entry order must stay matched to the State enum because ChangeState
    /// indexes it by enum value.
    /// </summary>
    void Awake() {
        stateMachine = new StateNode[] {
            new StateNode(null, null, null),

            // control states
            new StateNode(new EnterState (Walk), new UpdateState (Walking), new ExitState (Stop)),
            new StateNode(new EnterState(StartCuffable), new UpdateState(WaitingForCuffs), new ExitState(StopCuffable)),
            new StateNode(new EnterState(StartCuffed), new UpdateState(BeingCuffed), new ExitState(StopCuffed)),
            new StateNode(null, new UpdateState(ScriptUpdate), new ExitState(ExitScript)),

            // pawn states
            new StateNode(new EnterState(StartBullRush), new UpdateState(BullRushUpdate), new ExitState(StopBullRush)),
            new StateNode(new EnterState(StartCometStomp), new UpdateState(CometStompUpdate), new ExitState(StopCometStomp)),
            new StateNode(new EnterState(StartMachineGun), new UpdateState(MachineGunUpdate), new ExitState(StopMachineGun)),
            new StateNode(new EnterState(StartGrenade), new UpdateState(GrenadeUpdate), new ExitState(StopGrenade)),
            new StateNode(new EnterState(StartMelee), new UpdateState(MeleeUpdate), new ExitState(StopMelee))
        };
    }
    

    #region SCRIPTS

    /// <summary>
    /// Sets the move fields before ChangeState; if the boss is already in ScriptMovement,
    /// ChangeState returns early but the new move still takes over on the next ScriptUpdate.
    /// </summary>
    public void moveByScript(Vector3 targetPos, float moveTime) {
        scriptMovement = true;
        this.moveTime = moveTime;
        currentMoveTime = 0.0f;
        this.targetPos = targetPos;
        startPos = gameObject.transform.position;

        ChangeState(State.ScriptMovement);
    }

    /// <summary>
    /// Resets only the move fields; the state stays ScriptMovement, where ScriptUpdate then does
    /// nothing until another state change.
    /// </summary>
    public void endScriptMovement() {
        scriptMovement = false;
        currentMoveTime = 0.0f;
        moveTime = 0.0f;
        targetPos = Vector3.zero;
        startPos = Vector3.zero;
        moveSpeed = 0.0f;
    }

    /// <summary>
    /// An animTime of -1 makes ScriptUpdate compute a negative ratio that never reaches 1, so the
    /// scripted animation runs until ended by an event or a state change.
    /// </summary>
    public void playAnimationByScript(String scriptAnimName) {
        playAnimationByScript(scriptAnimName, -1);
    }

    public void playAnimationByScript(String scriptAnimName, float animTime) {
        scriptAnimation = true;
        this.animTime = animTime;
        currentAnimTime = 0.0f;
        this.scriptAnimName = scriptAnimName;
        // The clip starts before the state change so that it is already fading in when
        // ScriptUpdate starts counting.
        animation.CrossFade(scriptAnimName);

        ChangeState(State.ScriptMovement);
    }

    /// <summary>
    /// Stops the named scripted clip and clears the animation fields; also called from ExitScript
    /// on every exit from ScriptMovement.
    /// </summary>
    public void endAnimationByScript() {
        animation.Stop(scriptAnimName); 
        scriptAnimation = false;
        currentAnimTime = 0.0f;
        scriptAnimName = String.Empty;
    }

    /// <summary>
    /// Runs the scripted move and scripted animation together; either one finishing returns the
    /// boss to Inactive, whose exit path through ExitScript ends both.
    /// </summary>
    private void ScriptUpdate() {
        if (scriptMovement) {
            currentMoveTime += Time.deltaTime;
            // Example: moveTime 2 after 0.5 seconds gives t = 0.25; a moveTime of 0 gives a
            // positive number over zero, infinity, clamped to 1, so the move ends on the first
            // frame.
            float t = Mathf.Min(currentMoveTime/moveTime, 1.0f);
            if (t < 1.0f) {
                // The step is the gap from the current position to the lerp point, so drift from
                // collisions is corrected on the next frame instead of piling up.
                Vector3 v = Vector3.Lerp(startPos, targetPos, t) - gameObject.transform.position;
                updateSpecialVerticalMovement();
                // Horizontal motion follows the lerp while vertical motion comes only from the
                // gravity term, so the boss stays on the ground or falls while moving.
                v = new Vector3(v.x, specialVerticalMovement, v.z);
                collisionFlags = ((CharacterController) GetComponent(typeof(CharacterController))).Move(v);
            } else {
                ChangeState(State.Inactive);
            }
        }

        if (scriptAnimation) {
            currentAnimTime += Time.deltaTime;
            float t = Mathf.Min(currentAnimTime/animTime, 1.0f);
            if (t >= 1.0f) {
                ChangeState(State.Inactive);
            }
        }
    }

    /// <summary>
    /// Grounded resets to zero; airborne subtracts gravity * deltaTime each frame, e.g. gravity 20
    /// at 0.02 seconds per frame adds -0.4 per frame to the displacement passed to Move.
    /// </summary>
    private void updateSpecialVerticalMovement() {
        specialVerticalMovement = IsGrounded() ? 0.0f : specialVerticalMovement -= gravity * Time.deltaTime;
    }

    /// <summary>
    /// Clears both scripted modes so a later return to ScriptMovement starts clean.
    /// </summary>
    private void ExitScript(State toState) {
        endAnimationByScript();
        endScriptMovement();
    }

    #endregion


    #region STRANGLED

    /// <summary>
    /// Runs the old state's exit with the new state, swaps the update delegate, runs the new
    /// state's enter with the old state, and only then sets state; a request for the current state
    /// returns early, so re-entering Walk from Walking does not restart its timer.
    /// </summary>
    private void ChangeState(State toState) {
        if (state == toState) { return; }

        State fromState = state;
        if (showDebug && Debug.isDebugBuild) { Debug.Log(gameObject.name + ": " + fromState + " -> " + toState); }
        
        if (stateMachine[ (int)fromState ].exitFn != null) { 
            stateMachine[ (int)fromState ].exitFn(toState); 
        }
        currentStateUpdateDelegate = stateMachine[ (int)toState ].updateFn;
        if (stateMachine[ (int)toState ].enterFn != null) { 
            stateMachine[ (int)toState ].enterFn(fromState); 
        }

        state = toState;
    }

    /// <summary>
    /// Sets Inactive directly instead of through ChangeState, so no enter handler runs and no
    /// update delegate is installed until the first transition.
    /// </summary>
    protected override void Start () {
        base.Start ();
        InitAnimations();
        state = State.Inactive;
        showDebug = DO_DEBUG;

        targetable.Shootable = this;

        // The first stomp uses the taller intro jump.
        cometJumpHeight = INTRO_JUMP_HEIGHT;
    }

    /// <summary>
    /// Caches clips and sets their layers; in Unity's legacy Animation a higher layer takes weight
    /// first, so death (100) overrides cuff poses (30, 31), which override melee (21), hit
    /// reactions (20) and idle (8).
    /// </summary>
    private void InitAnimations() {
        walk = animation[ANIM_NAME_WALK];
        run = animation[ANIM_NAME_RUN];
        hitReaction = animation[ANIM_NAME_HIT_REACTION];
        jump = animation[ANIM_NAME_JUMP];
        death = animation[ANIM_NAME_DEATH];
        cuffableAnim = animation[ANIM_NAME_CUFFABLE];
        cuffedAnim = animation[ANIM_NAME_CUFFED];
        meleeAttack = animation[ANIM_NAME_MELEE_ATTACK];

        standUp = animation[ANIM_NAME_STAND_UP];
        // Stand-up plays on layer 1, clamps on its last frame and is stopped at start so it only
        // shows in the stomp's PostJump stage.
        standUp.layer = 1;
        standUp.wrapMode = WrapMode.ClampForever;
        standUp.normalizedTime = 0.0f;
        animation.Stop(standUp.name);

        meleeAttack.layer = 21;

        fightIdle = animation[ANIM_NAME_IDLE];
        fightIdle.layer = 8;
        fightIdle.wrapMode = WrapMode.Loop;
        fightIdle.normalizedTime = 0.0f;

        hitReaction.layer = 20;
        hitReaction.wrapMode = WrapMode.ClampForever;
        hitReaction.normalizedTime = 0.0f;

        cuffableAnim.layer = 30; 
        cuffedAnim.layer = 31;

        cuffedAnim.wrapMode = WrapMode.Loop;
        cuffedAnim.normalizedTime = 0.0f;

        death.layer = 100;
        death.wrapMode = WrapMode.ClampForever;
        death.normalizedTime = 0.0f;
    }

    /// <summary>
    /// Inactive keeps crossfading to idle each call; other states drive their own clips in their
    /// update delegates.
    /// </summary>
    protected override void UpdateStateMachine() {

        if (state == State.Inactive) { animation.CrossFade(fightIdle.name); }

        if (currentStateUpdateDelegate != null) {
            currentStateUpdateDelegate();
        }


        //MANAGE drawing switching off of muzzle flashes.
        if (muzzleFlashes.Length > 0 && muzzleFlashes[0].active && muzzleFlashWaitFrames <= 0) {
            foreach (GameObject muzzleFlash in muzzleFlashes) {
                FacadeManager.setActiveOnGameObejctAndChildren(muzzleFlash, false);
            }
        }
    }

    private void ChangeMode(AIMode _mode) {
        ChangeMode(_mode, true);
    }

    /// <summary>
    /// With changeState false only the AI mode changes, which StartCuffed needs because it already
    /// runs inside a ChangeState call.
    /// </summary>
    private void ChangeMode(AIMode _mode, bool changeState) {
        if (mode == _mode) { return; }

        if (showDebug && Debug.isDebugBuild) { Debug.Log(gameObject.name + ": " + mode + " -> " + _mode + " (mode)"); }
        mode = _mode;
        if (changeState) {
            leavePath();
            ChangeState(State.Inactive);
        }
    }

    /// <summary>
    /// Resets the walk timer and draws a new random walk length for each entry into Walk.
    /// </summary>
    private void Walk(State fromState) {
        targetSpeed = walkSpeed;
        moveSpeed = 0;
        walkDuration = BASE_WALK_DURATION - VARIABLE_WALK_DURATION + UnityEngine.Random.value * (VARIABLE_WALK_DURATION * 2.0f);
        currentWalkDuration = 0.0f;

        animation.CrossFade(walk.name);
    }

    /// <summary>
    /// Faces the target while walking and starts a melee attack when close; otherwise, once the
    /// walk time runs out, hands over to makeNewAttack.
    /// </summary>
    private void Walking() {
        animation.CrossFade(walk.name);

        // turn to face player
        if (target != null) {
            UpdatePositionFacing(target.BodyAimPosition);
        } else {
            UpdatePositionFacing(transform.forward);
        }
        UpdateTargetFacing();

        if (sqrDistanceToTarget < MELEE_DISTANCE) {
            ChangeState(State.MeleeAttack);
            return;
        }
        
        // After the time runs out the timer is not reset, so makeNewAttack runs on every frame in
        // Walk until it picks an attack state.
        if (currentWalkDuration >= walkDuration) {
            makeNewAttack();
        } else {
            currentWalkDuration += Time.deltaTime;
        }
    }

    private bool isPlayerInArena() {
        Vector3 playerPos = target.gameObject.transform.position;
        playerPos.y = 0.0f;
        arenaCentralpoint.y = 0.0f;

        return false;
    }
    /// <summary>
    /// Needs both line-of-sight flags; without them it asks for Walk, which does nothing when
    /// already walking, so the check repeats next frame.
    /// </summary>
    private void makeNewAttack() {
        UpdateTargetFacing();
        if (canSeeTarget == false || targetCanSeeMe == false) {
            ChangeState(State.Walk);
            return;
        }

        // Example in MeleeOnly: r = 0.8 is not below 0.75, so the boss comet stomps; on average
        // three attacks in four are bull rushes.
        float r = UnityEngine.Random.value;

        switch (attackMode) {
            case AttackMode.MeleeOnly:
                if (r < 0.75f) {
                    ChangeState(State.BullRush);
                } else {
                    ChangeState(State.CometStomp);
                }
                break;
            case AttackMode.RangedOnly:
                if (r < 0.75f) {
                    ChangeState(State.MachineGun);
                } else {
                    ChangeState(State.Grenade);
                }
                break;
            case AttackMode.AnythingGoes:
                // AnythingGoes takes its first threshold from rechaseDistanceSqr, then splits the
                // rest at 0.5 and 0.75 between machine gun, comet stomp and grenade.
                if (r < rechaseDistanceSqr) {
                    ChangeState(State.BullRush);
                } else if (r < 0.5f) {
                    ChangeState(State.MachineGun);
                } else if (r < 0.75f) {
                    ChangeState(State.CometStomp);
                } else {
                    ChangeState(State.Grenade);
                }
                break;
        }
    }

    /// <summary>
    /// Leaving Walk zeroes only targetSpeed; attack states that need a set speed set moveSpeed
    /// themselves.
    /// </summary>
    private void Stop(State fromState) {
        targetSpeed = 0;
    }

    /// <summary>
    /// Places two opposite-spinning effects ahead of the body aim point, turned 180 degrees to face
    /// back, and parents them so they travel with the rush.
    /// </summary>
    private void StartBullRush(State fromState) {
        Vector3 emphasisAngle = transform.eulerAngles;
        emphasisAngle.y -= 180.0f;

        speedEmphasisGreyInstance = makeSpeedEmphasis(-4.0f, SPEED_EMPHASIS_GREY);
        speedEmphasisGreyInstance.transform.position = targetable.BodyAimPosition + transform.forward * SPEED_EMPHASIS_FORWARD_DISTANCE;
        speedEmphasisGreyInstance.transform.eulerAngles = emphasisAngle;
        speedEmphasisGreyInstance.transform.parent = gameObject.transform;

        speedEmphasisRedInstance = makeSpeedEmphasis(4.0f, SPEED_EMPHASIS_RED);
        speedEmphasisRedInstance.transform.position = targetable.BodyAimPosition + transform.forward * SPEED_EMPHASIS_FORWARD_DISTANCE;
        speedEmphasisRedInstance.transform.eulerAngles = emphasisAngle;
        speedEmphasisRedInstance.transform.parent = gameObject.transform;

        // Setting moveSpeed as well as targetSpeed makes the rush start at runSpeed at once.
        targetSpeed = runSpeed;
        moveSpeed = runSpeed;
    }

    /// <summary>
    /// The rush ends only on a side collision: far from the target it returns to Walk with a dust
    /// cloud destroyed after 3 seconds, and within MELEE_DISTANCE it turns into a melee attack.
    /// </summary>
    private void BullRushUpdate() {
        animation.CrossFade(run.name);
        if ((collisionFlags & CollisionFlags.CollidedSides) != 0) {
            if (sqrDistanceToTarget > MELEE_DISTANCE) {
                ChangeState(State.Walk);
                Destroy(Instantiate(impact, transform.position, transform.rotation),3.0f);
            } else {
                ChangeState(State.MeleeAttack);
            }
        }
    }

    private void StopBullRush(State toState) {
        Destroy(speedEmphasisGreyInstance);
        Destroy(speedEmphasisRedInstance);
    }

    /// <summary>
    /// Copies the muzzle flash prefab, removes its light and two named children, and adds a z-axis
    /// SimpleRotate whose increment is baseRotation * 60, so 4 gives 240 and -4 gives -240.
    /// </summary>
    private GameObject makeSpeedEmphasis(float baseRotation, Color colour) {
        GameObject emphasis = (GameObject) Instantiate(speedEmphasis);
        emphasis.transform.localScale = SPEED_EMPHASIS_SCALE;

        Destroy(emphasis.transform.FindChild("Point light").gameObject);
        Destroy(emphasis.transform.FindChild("straight1Muzzle2").gameObject);
        Destroy(emphasis.transform.FindChild("straight2Muzzle2").gameObject);

        SimpleRotate simpleRotation = (SimpleRotate) emphasis.AddComponent(typeof(SimpleRotate));
        simpleRotation.yAxis = false;
        simpleRotation.zAxis = true;
        simpleRotation.variableIncriment = 0.0f;
        simpleRotation.baseIncrement = baseRotation * 60.0f;
        simpleRotation.init();

        FacadeManager.setColourOnAllChildernOf(emphasis, colour);
        FacadeManager.setLayerOnGameObejctAndChildren(emphasis, FacadeManager.ENEMY_PROJECTILE_LAYER);

        return emphasis;
    }

    /// <summary>
    /// Starts the jump clip and the crouch timer; the launch itself happens in PreJump.
    /// </summary>
    private void StartCometStomp(State fromState) {
        prePostJumpTimer = 0.0f;
        animation.CrossFade (jump.name);
        stompStage = StompStage.PreJump;
    }

    /// <summary>
    /// A stomp crouches, jumps toward its target, turns at the apex into a straight downward fling
    /// with the stomp trigger on, lands with an impact, and stands up before walking again.
    /// </summary>
    private void CometStompUpdate() {
        switch (stompStage) {
            case StompStage.PreJump:
                prePostJumpTimer += Time.deltaTime;
                if (prePostJumpTimer > PRE_JUMP_CROUCH_TIME) {
					if (!doStompPlayer){
                        Vector3 toFlingAt = (stompTarget - transform.position);
                        toFlingAt.y = 0.0f;
                        // A scripted target gets double the current jump height; for both targets
                        // the second value is 1.8 times the flat distance, e.g. 10 units gives 18.
                        Fling(toFlingAt.normalized, Mathf.Sqrt(toFlingAt.sqrMagnitude) * 1.8f, cometJumpHeight * 2.0f);
					}else{
						Fling(targetDirection, Mathf.Sqrt (sqrDistanceToTarget) * 1.8f, cometJumpHeight);
					}
                    cometJumpHeight = JUMP_HEIGHT;
                    stompStage = StompStage.Rising;
                }
                break;

            case StompStage.Rising:
                // The apex effects, trigger enable and downward fling happen once, only when
                // airborne and HasJumpReachedApex reports the top of the arc.
                if (!IsGrounded() && HasJumpReachedApex() && speedEmphasisGreyInstance == null) {
                    Vector3 emphasisAngle = transform.eulerAngles;
                    emphasisAngle.y -= 180.0f;
                    emphasisAngle.x -= 80.0f;

                    speedEmphasisGreyInstance = makeSpeedEmphasis(-4.0f, SPEED_EMPHASIS_GREY);
                    speedEmphasisGreyInstance.transform.position = transform.position;
                    speedEmphasisGreyInstance.transform.eulerAngles = emphasisAngle;
                    speedEmphasisGreyInstance.transform.parent = gameObject.transform;

                    speedEmphasisRedInstance = makeSpeedEmphasis(4.0f, SPEED_EMPHASIS_RED);
                    speedEmphasisRedInstance.transform.position = transform.position;
                    speedEmphasisRedInstance.transform.eulerAngles = emphasisAngle;
                    speedEmphasisRedInstance.transform.parent = gameObject.transform;

                    stompMeleeObject.isEnabled = true;
                    // Clearing meleeStruck lets the stomp land a hit even if a melee hit happened
                    // recently.
                    meleeStruck = false;
                    prePostJumpTimer = 0.0f;

                    Fling(new Vector3(0.0f, -1.0f, 0.0f));
                    stompStage = StompStage.Falling;
                }
                break;

            case StompStage.Falling:
                // Landing only counts while the stomp trigger is still on, so the impact and stage
                // change happen once.
                if (IsGrounded() && stompMeleeObject.isEnabled) {
                    Destroy(Instantiate(impact, transform.position, transform.rotation),3.0f);
                    stompMeleeObject.isEnabled = false;
                    stompStage = StompStage.PostJump;
                    standUp.normalizedTime = 0.0f;
                    // The stand-up clip restarts from its first frame at 1.3 times normal speed
                    // for the short PostJump stage.
                    standUp.normalizedSpeed = 1.3f;
                    animation.Stop(jump.name);
                }
                break;

            case StompStage.PostJump:
                prePostJumpTimer += Time.deltaTime;
                animation.CrossFade(standUp.name);
                if (prePostJumpTimer > POST_JUMP_CROUCH_TIME) {
                    animation.Stop(standUp.name);
                    ChangeState(State.Walk);
                }
                break;
        }
    }

    /// <summary>
    /// Cleans up from whatever stage the stomp was in, for example a phase change mid-air.
    /// </summary>
    private void StopCometStomp(State toState) {
        Destroy (speedEmphasisGreyInstance);
        Destroy (speedEmphasisRedInstance);
        stompMeleeObject.isEnabled = false;
		doStompPlayer = true;
    }

    /// <summary>
    /// The timer starts at zero, so the first volley fires after DELAY_BETWEEN_SHOTS, not on entry.
    /// </summary>
    private void StartMachineGun(State fromState) {
        shotTimer = 0.0f;
        shotsFired = 0.0f;

        targetSpeed = 0;
        moveSpeed = 0;

        fightIdle.normalizedTime = 0.0f;
    }

    /// <summary>
    /// Fires one volley every 0.75 seconds and returns to Walk after the third.
    /// </summary>
    private void MachineGunUpdate() {
        shotTimer += Time.deltaTime;
        if (shotTimer < DELAY_BETWEEN_SHOTS) { return; }

        shotTimer = 0.0f;
        fireGunAtPlayer();
        shotsFired++;

        if (shotsFired >= NUMBER_OF_SHOTS) {
            ChangeState(State.Walk);
        }
    }

    /// <summary>
    /// Each gun slot reuses the projectile of longRangedHeroItem, sets it to the enemy projectile
    /// layer, places it at that slot's muzzle with range attackDistance and sends it at
    /// projectileSpeed along GetProjectileDirectionFrom.
    /// </summary>
    private void fireGunAtPlayer() {
        for (int i = 0; i < gunConnectors.Length; i++) {
            gunConnector = gunConnectors[i];
            Projectile p = longRangedHeroItem.projectile;
            p.gameObject.layer = FacadeManager.ENEMY_PROJECTILE_LAYER;
            p.Init(muzzleFlashes[i].transform.position, attackDistance);
            p.transform.rotation = muzzleFlashes[i].transform.rotation;
            p.damage = damage;
            
            //aim
            p.rigidbody.velocity = GetProjectileDirectionFrom(muzzleFlashes[i].transform.position) * p.projectileSpeed;
            
            //sound
            String firingSound = longRangedHeroItem.currentAttack.muzzleFlareItem.getFiringSound();
            if (!String.IsNullOrEmpty(firingSound)) {
                // An AudioSource is added to the muzzle's parent the first time a firing sound is
                // needed.
                AudioSource sound = (AudioSource)longRangedMuzzleFlash.transform.parent.gameObject.GetComponent(typeof(AudioSource));
                if (sound == null) {
                    sound = (AudioSource)longRangedMuzzleFlash.transform.parent.gameObject.AddComponent(typeof(AudioSource));
                }
                FacadeManager.audioFacade.setSFXClipOn(sound, firingSound);
            }
            
            //muzzleflash
            muzzleFlashWaitFrames = 3;
            FacadeManager.setActiveOnGameObejctAndChildren(muzzleFlashes[i], true);
            Vector3 euler = muzzleFlashes[i].transform.eulerAngles;
            // A random roll about z changes the flash's look each shot.
            euler.z = UnityEngine.Random.value * 360f;
            muzzleFlashes[i].transform.eulerAngles = euler;
        }
    }

    private void StopMachineGun(State toState) {
        animation.Stop(fightIdle.name);
    }

    /// <summary>
    /// Runs after animation each frame, so in the MachineGun and Grenade states the LookAt turns
    /// the animated mid spine toward the target over the idle pose.
    /// </summary>
    public void LateUpdate(){
        if (state != State.MachineGun && state != State.Grenade) { return; }

        animation.CrossFade(fightIdle.name);
        midSpine.LookAt(target.transform);
    }
    /// <summary>
    /// Spawns the grenade at the first muzzle and parents it there so it is carried while its light
    /// charges up from zero.
    /// </summary>
    private void StartGrenade(State fromState) {
        targetSpeed = 0;
        moveSpeed = 0;

        grenadeTimer = 0.0f;
        animation.CrossFade(walk.name);
        fightIdle.normalizedTime = 0.0f;

        grenadeInstance = (GameObject)Instantiate(grenadePrefab);
        grenadeInstance.transform.position = muzzleFlashes[0].transform.position;
        grenadeInstance.transform.rotation = muzzleFlashes[0].transform.rotation;
        grenadeInstance.transform.parent = muzzleFlashes[0].transform;
        grenadeInstance.layer = FacadeManager.ENEMY_PROJECTILE_LAYER;

        grenadeLight = (Light)grenadeInstance.GetComponent(typeof(Light));
        initialLightIntensity = grenadeLight.intensity;
        grenadeLight.intensity = 0.0f;
    }

    /// <summary>
    /// Example: at 0.75 seconds t = 0.5 and the light is at half its prefab intensity; at 1.5
    /// seconds the grenade is thrown and the boss walks.
    /// </summary>
    private void GrenadeUpdate() {
        animation.CrossFade(fightIdle.name);
        grenadeTimer += Time.deltaTime;

        if (grenadeTimer < GRENADE_CHARGE_TIME) {
            float t = Mathf.Min(1.0f, grenadeTimer/GRENADE_CHARGE_TIME);
            grenadeLight.intensity = initialLightIntensity * t;
            return;
        }

        fireGrenade();
        ChangeState(State.Walk);
    }

    /// <summary>
    /// Unparenting first lets the grenade fly free of the muzzle; Fire gets 0.9 times the target
    /// distance and 3.0 as its last argument.
    /// </summary>
    private void fireGrenade() {
        grenadeInstance.transform.parent = null;
        GameItem_Grenade grenadeSettings = (GameItem_Grenade)grenadeInstance.GetComponent(typeof(GameItem_Grenade));
        grenadeSettings.init(GRENADE_DAMAGE_RADIUS, GRENADE_DAMAGE, GRENADE_FUSE_TIME, false);
        grenadeSettings.Fire(targetDirection, Mathf.Sqrt(sqrDistanceToTarget) * 0.9f, 3.0f);
    }

    private void StopGrenade(State toState) {
        animation.Stop(fightIdle.name);
    }

    /// <summary>
    /// The clip clamps on its last frame so normalizedTime reaches 1 and stays there for
    /// MeleeUpdate; both hand triggers turn on and the boss creeps forward at speed 2.
    /// </summary>
    private void StartMelee(State fromState) {
        meleeAttack.normalizedTime = 0.0f;
        meleeAttack.wrapMode = WrapMode.ClampForever;
        targetSpeed = 2.0f;
        moveSpeed = 2.0f;
        meleeStruck = false;
        leftMeleeObject.isEnabled = true;
        rightMeleeOject.isEnabled = true;
    }

    /// <summary>
    /// Ends the attack when the clip finishes; after a hit, meleeStruck clears once
    /// MELEE_DAMAGE_TIME_INTERVAL passes, so a clip longer than 0.7 seconds can hit twice.
    /// </summary>
    private void MeleeUpdate() {
        animation.CrossFade(meleeAttack.name);
        if (meleeAttack.normalizedTime >= 1.0f) { ChangeState(State.Walk);}

        if (meleeStruck){
            meleeDamageIntervalTimer += Time.deltaTime;
            if (meleeDamageIntervalTimer > MELEE_DAMAGE_TIME_INTERVAL){
                meleeStruck = false;
            }
        }
    }
    
    /// <summary>
    /// Receives contacts from all three trigger spheres; a contact deals damage only in MeleeAttack
    /// or CometStomp, only on the current target, and only when no hit is still cooling down.
    /// </summary>
    private void OnChildTriggerEnter(ChildTriggerInfo trigger) {
        if (showDebug && Debug.isDebugBuild) { Debug.Log(name + " hit: " + trigger.other.gameObject.name + ", melee=" + meleeStruck + ", state=" + state);}
        if (!meleeStruck) {
            if (state == State.MeleeAttack || state == State.CometStomp) {
                if (trigger.other.gameObject == target.gameObject) {
                    meleeStruck = true;
                    meleeDamageIntervalTimer = 0.0f; //reset timer for consecutive melee attacks
                    HitPlayer();
                }
            }
        }
    }

    /// <summary>
    /// Deals melee damage in MeleeAttack and stomp damage otherwise, then knocks the player back
    /// along half the target direction.
    /// </summary>
    private void HitPlayer() {
        ((ThirdPersonPlayerAttack) target.GetComponent(typeof(ThirdPersonPlayerAttack))).HitByDamage(state == State.MeleeAttack ? MELEE_DAMAGE : STOMP_DAMAGE);
        knockbackEventItem.getItem("direction").Value.Vector3 = targetDirection * 0.5f;
        FacadeManager.Instance.publicDispatchEvent(knockbackEventItem);
    }

    private void StopMelee(State toState) {
        animation.Stop(meleeAttack.name);
        leftMeleeObject.isEnabled = false;
        rightMeleeOject.isEnabled = false;
    }

    /// <summary>
    /// Records the win and mission completion and shows the outro screen, once per boss.
    /// </summary>
    protected override void OnExitLevel () {
		if (!doneExit) {
			if (Debug.isDebugBuild) { Debug.Log ("Exit was done."); }
            FacadeManager.gameSceneFacade.gameStatsFacade.win();
			FacadeManager.screenFacade.hideAllScreens ();
            FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter("completedMission04", true, 1, 0);
            FacadeManager.screenFacade.showScreen(EScreenType.MISSION_OUTRO_SCREEN);
            doneExit = true;
		}
	}



    /// <summary>
    /// The cuff states wrap the base class's cuff logic; a Timeout while waiting sends the boss
    /// back to Walk.
    /// </summary>
    private void StartCuffable(State fromState) {
        StartCuffableImpl();
    }

    private void WaitingForCuffs() {
        if (WaitingForCuffsImpl() == WaitingForCuffsStatus.Timeout) {
            ChangeState(State.Walk);
        }
    }

    private void StopCuffable(State toState) {
        StopCuffableImpl();
    }

    /// <summary>
    /// changeState is false because StartCuffed runs inside ChangeState; switching mode alone stops
    /// the AI.
    /// </summary>
    private void StartCuffed(State fromState) {
        ChangeMode(AIMode.Furniture, false); // stop AI
        StartCuffedImpl();
    }
 
    private void BeingCuffed() {
        BeingCuffedImpl();
    }

    private void StopCuffed(State toState) {
        StopCuffedImpl();
    }

    #endregion

    #region IProjectileTarget implementation

    /// <summary>
    /// Cuffs only count while CuffReady; any other projectile deals damage, and hits are ignored
    /// when dead or already cuffed.
    /// </summary>
    public void HitByProjectile(ProjectileInfo info) {
        if (Dead || state == State.Cuffed) { return; }
        if (state == State.CuffReady && info.isCuffs) {
			if (Debug.isDebugBuild) { Debug.Log(name + " HIT BY CUFFS!!"); }
			ChangeState(State.Cuffed);
			return;
        }

        // Example with startEnergy 100: the first depletion refills to 100 and starts the ranged
        // phase, the second refills and allows any attack, and the third leaves the boss waiting
        // for cuffs.
        energy -= info.damage;
        if (energy <= 0) {
            // A phase change only alters attackMode; the current attack finishes and the new mode
            // applies at the next makeNewAttack.
            switch (attackMode) {
                case AttackMode.MeleeOnly:
                    attackMode = AttackMode.RangedOnly;
                    energy = startEnergy;
                    cSF.Play("SplitFaceStage2CutScene");
                    break;
                case AttackMode.RangedOnly:
                    attackMode = AttackMode.AnythingGoes;
                    energy = startEnergy;
                    cSF.Play("SplitFaceStage3CutScene");
                    break;
                case AttackMode.AnythingGoes:
                    ChangeState(State.CuffReady);
                    break;
            }
        }

        if (state == State.BullRush) { collisionFlags = (CollisionFlags)0; }
    }

    /// <summary>
    /// Predicts the energy after a hit without applying it.
    /// </summary>
    public float HealthAfterProjectileHit(Projectile projectile) {
        return (energy - projectile.info.damage);
    }

    /// <summary>
    /// Sums the damage of every projectile given; an empty array returns the current energy.
    /// </summary>
    public float HealthAfterProjectileHits(Projectile[] projectiles) {
        float h = energy;
        foreach (Projectile p in projectiles) {
            h -= p.info.damage;
        }
        return h;
    }

    #endregion

    /// <summary>
    /// With probability 1 - accuracy the aim yaws 5 degrees left or right: accuracy 0.8 sends about
    /// one shot in five off line.
    /// </summary>
    private Vector3 GetProjectileDirectionFrom(Vector3 gunBarrelPosition) {
        Vector3 toReturn = (target.BodyAimPosition - gunBarrelPosition).normalized;
        if (UnityEngine.Random.value > accuracy) {
            Quaternion offset = Quaternion.identity;
            if (UnityEngine.Random.value > 0.5f) {
                offset = Quaternion.Euler(0, -5, 0 );
            }else{
                offset = Quaternion.Euler(0, 5, 0);
            }
            toReturn = offset * toReturn;
        }
        return toReturn;
    }

    /// <summary>
    /// Every scene event type falls to the default case and is ignored.
    /// </summary>
    public void OnSceneEvent(GameSceneEvent gameSceneEvent) {
        switch (gameSceneEvent.eventType) {
            default:
                break;
        }
    }

	/// <summary>
	/// Handles cutscene events after the base class: scripted moves and animations, teleports and
	/// forced state changes, keyed by the item's "event" string.
	/// </summary>
	public override void receiveEvent(TreeItem treeItem) {
        if (Debug.isDebugBuild) {
            Debug.Log("SplitFace received event: " + treeItem.getId());
        }

		base.receiveEvent(treeItem);

		String eventString = treeItem.getItem("event").Value.String;

        switch (eventString) {
            case "move": {
                GameItem targetObject = treeItem.getItem("targetReference").Value.GameItem;
                Vector3 targetPosition = transform.position;
                // A move or teleport without a target reference is dropped.
                if (targetObject == null) { return; }
                targetPosition = targetObject.transform.position;
                if (Debug.isDebugBuild) {
                    Debug.Log(name + " moving to " + targetPosition + " by script.");
                }
                float moveTime = treeItem.getItem("moveTime").Value.Float;
                moveByScript(targetPosition, moveTime);
                break;
            }

            case "teleport": {
                GameItem targetObject = treeItem.getItem("targetReference").Value.GameItem;
                if (targetObject == null) { return; }
                gameObject.transform.position = targetObject.gameObject.transform.position;
                gameObject.transform.rotation = targetObject.gameObject.transform.rotation;
                break;
            }

            // Ends only the movement fields; the boss stays in ScriptMovement until another state
            // change.
            case "abortScriptMovement": {
                endScriptMovement();
                break;
            }

            case "playAnim": {
                 playAnimationByScript(treeItem.getItem("animId").Value.String);
                break;
            }

            case "abortScriptedAnim": {
                endAnimationByScript();
                break;
            }

            case "changeState": {
                TreeItem newStateTreeItem = treeItem.getItem("newState");

                if (newStateTreeItem == null) { return; }
                switch(newStateTreeItem.Value.String) {
                    case "inactive":
                        ChangeState(State.Inactive);
                        break;

                    // The target fields are set before ChangeState so the stomp's PreJump stage
                    // flings toward stompTarget with doubled height; the child item is read as
                    // "stompTaget".
                    case "cometStomp":
                        doStompPlayer = false;
                        stompTarget = treeItem.getItem("stompTaget").Value.GameItem.transform.position;
                        ChangeState(State.CometStomp);
                        break;

                    case "walk":
                        ChangeState(State.Walk);
                        break;
                }break;
            }
        }
    }
}
