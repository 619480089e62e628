/*
 * Runs a boss enemy through a table of states: Awake builds an array of enter, update and exit
 * delegates indexed by State, ChangeState runs the old state's exit, swaps in the new per-frame
 * update delegate and runs the new state's enter, and UpdateStateMachine calls that delegate every
 * frame. init reads weapon, motion, homing and death settings from the data tree, mounts the guns
 * on named connectors and adds melee trigger spheres and a push-back sphere; Start then caches
 * animations, paths, lasers and scene objects. In combat the boss waits, then fires shoulder guns,
 * spawns spiders, strafes and fires, swipes and retreats, or jump-smashes, depending on distance
 * and chance. Reaching zero energy in the first two sections sends it on a Special run along a
 * path and advances specialState; in the third section it becomes cuffable instead. A cuffs hit
 * starts a scripted swipe that kills the player, a run to the vault door and the end of the level.
 */
using UnityEngine;
 
[RequireComponent (typeof(CharacterController))]
[RequireComponent (typeof(EnemyAnimation))]
[AddComponentMenu ("Characters/Enemies/Enemy")]


public class GameItem_BlackPhantom : BossController, IProjectileTarget{


	/// <summary>
	/// Picked at random in StartAttacking; decides whether Attacking keeps spawning spiders or
	/// keeps firing.
	/// </summary>
	private AttackMode attackMode;

	/// <summary>
	/// Phase of the jump smash. StartJumpSmash always resets it to PRE_JUMP_CROUCH, and
	/// JumpSmashUpdate walks it forward one phase at a time.
	/// </summary>
	private JumpSmashSwipeState jumpSmashSwipeState 				= JumpSmashSwipeState.JUMP_ASCENDING;

	/// <summary>
	/// Clip names looked up in InitAnimations; each must exist on the Animation component, or the
	/// matching AnimationState field stays null.
	/// </summary>
	private static string ANIM_NAME_DEATH 						= "phantom_death";			
	private static string ANIM_NAME_IDLE 						= "phantom_idle";
	private static string ANIM_NAME_GROUNDPOUND					= "phantom_leaping_smash";
	private static string ANIM_NAME_SWIPE     					= "phantom_hit";
	private static string ANIM_NAME_CUFFABLE        			= "phantom_dizzy_idle";
	private static string ANIM_NAME_CUFFED      				= "phantom_cuffed";
	private static string ANIM_NAME_TAUNT			      		= "phantom_charge";
	private static string ANIM_NAME_WALK_BACKWARDS      		= "phantom_walk_backwards";

	/// <summary>
	/// Distances in world units. The squared forms are compared with sqrDistanceToTarget so no
	/// square root is needed: melee is 4 (16 squared), jump smash is 12 (144 squared).
	/// </summary>
	private static float MELEE_DISTANCE							= 4f;
	private static float JUMP_SMASH_DISTANCE						= MELEE_DISTANCE * 3f;	
	private static float MELEE_DISTANCE_SQR						= MELEE_DISTANCE * MELEE_DISTANCE;
	private static float JUMP_SMASH_DISTANCE_SQR					= JUMP_SMASH_DISTANCE * JUMP_SMASH_DISTANCE;
	/// <summary>
	/// Fixed damage passed to the player by HitPlayer for each melee or smash hit.
	/// </summary>
	private static float MELEE_DAMAGE							= 34;

	/// <summary>
	/// Radius of each trigger sphere made by addMeleeColliderTo.
	/// </summary>
	private static float MELEE_SPHERE_COLLIDER_RADIUS			= 0.7f;

	/// <summary>
	/// Data-tree paths read once in InitBlackPhantom: the knockback event that is filled in and
	/// dispatched on hits, and the prefab spawned where the smash lands.
	/// </summary>
	private static string KNOCKBACK_EVENT_LOCATION				= "events.CommonGame.knockbackPlayer";
	private static string IMPACT_PREFAB_LOCATION				= "prototypes.attacks.prefabs.impacts.CometDustCloud";
	
	/// <summary>
	/// Normalized-time boundaries inside the pound clip. JumpSmashUpdate uses them to split the
	/// clip into crouch, flight, smash and post-crouch parts, so they must stay in increasing
	/// order.
	/// </summary>
	private static float END_OF_PRECROUCH 						= 0.3809524f;		
	private static float END_OF_FLY			 					= 0.5476190f;
	private static float END_OF_SMASH							= 0.6904762f;
	private static float END_OF_POSTCROUCH 						= 0.9761905f;

	/// <summary>
	/// Durations in seconds, compared with timers that add Time.deltaTime each frame.
	/// </summary>
	private static float walkBackwardsTime						= 2f;
	private static float strafeTime								= 3f;
	private static float firingInterval 						= 0.9f;
	/// <summary>
	/// Height argument passed to Fling when the jump smash leaves the ground.
	/// </summary>
	private const float jumpSmashHeight							= 3f;

	
	
	/// <summary>
	/// Cached clip states, filled by InitAnimations, so normalizedTime can be read and set directly
	/// each frame.
	/// </summary>
	private AnimationState fightIdle;
	private AnimationState death;
	private AnimationState swipe;
	private AnimationState pound;
	private AnimationState taunt;
	private AnimationState walkBackwards;
	
	/// <summary>
	/// path1 and path2 are run during the Special state of sections one and two; path3 is the route
	/// RunToDoor sends the boss along.
	/// </summary>
	private GameItem_Path path1;
	private GameItem_Path path2;
	private GameItem_Path path3;
	private LaserSet laserSet1;
	private LaserSet laserSet2;
	


	/// <summary>
	/// spiderRef creates spider instances; wrist is the bone they are placed at before being flung.
	/// </summary>
	private SpiderReference spiderRef;
	private Transform wrist;
	private GameObject vaultDoor;
	private GameObject vaultDoorEffect;
	
	/// <summary>
	/// Indexed by (int)State, so entries must stay in the same order as the State enum.
	/// </summary>
	private StateNode[] stateMachine;
	
	/// <summary>
	/// Parallel arrays with one slot per connector name from the weapon data.
	/// fireShoulderGunsAtPlayer reads both at the same index.
	/// </summary>
	private GameObject[] gunConnectors;
	private GameObject[] muzzleFlashes;
	private GameObject headConnector;
	
	
	/// <summary>
	/// Set by OnExitLevel so the win and screen changes run only once.
	/// </summary>
	private bool doneExit;
	
	
	/// <summary>
	/// Trigger spheres on the hand and staff tip. They are switched on only while a swipe is active
	/// or the smash is descending.
	/// </summary>
	private ChildTrigger handMeleeOject;
	private ChildTrigger staffTopMeleeOject;
	private TreeItem knockbackEventItem;
	private GameObject impact;

	/// <summary>
	/// Added to the target's position when the head turns toward it, so the head aims 5 units below
	/// that point.
	/// </summary>
	private Vector3 headOffset = new Vector3(0, -5, 0);

	/// <summary>
	/// Trigger sphere that pushes the player back once while a jump smash is in progress.
	/// </summary>
	private GameObject jumpSmashPusherBall;
	
	/// <summary>
	/// Scale applied to targetDirection in the knockback event: knockBackPower for a melee hit,
	/// pushBackPower for contact with the push-back sphere.
	/// </summary>
	public float knockBackPower = 0.45f;
	public float pushBackPower = 0.25f; 

	private SwipeAndRetreatState swipeAndRetreatState = new SwipeAndRetreatState();

	
	/// <summary>
	/// Accumulated seconds for the retreat, the strafe and the gap between shots or spider batches.
	/// </summary>
	private float currentWalkBackwardsTime;
	private float currentStrafeTime;
	private float currentFiringInterval;

	
	
	
	
	
	/// <summary>
	/// Current state. ChangeState sets it only after the enter callback has run.
	/// </summary>
	public State state;

	
	/// <summary>
	/// The update function of the current state, called each frame by UpdateStateMachine.
	/// </summary>
	private UpdateState currentStateUpdateDelegate;
	
	/// <summary>
	/// Counts up in WaitingToAttack against firerate and in Attacking against attackTime.
	/// </summary>
	private float attackTimer;
	
	
	
	
	/// <summary>
	/// Boss section. It starts at SectionOne, the enum's default, and ExitSpecial moves it forward.
	/// </summary>
	private SpecialState specialState;
	
	
	
	/// <summary>
	/// Ground height when the jump began. The push-back sphere is pinned to it, and landing is
	/// measured against it.
	/// </summary>
	private float jumpSmashStartY;
	/// <summary>
	/// Chosen in StartStrafeAndFire. When true the strafe ends in a jump smash within 12 units;
	/// when false it ends in a swipe within 4 units.
	/// </summary>
	private bool stopFireWalkWhenInPoundRange;
	
	/// <summary>
	/// Keeps each taunt to a single spider wave.
	/// </summary>
	private bool spawnedSpiderWave = false;
	
	/// <summary>
	/// Flags and timer for the scripted swipe after cuffing, reset in StartCuffed.
	/// </summary>
	private bool swipingAfterCuffs = false;
	private bool killedPlayer      = false;
	private float swipeAfterCuffTimer = 0;


	/// <summary>
	/// Gathers every child whose name contains "CON_". It must run before init, because
	/// InitBlackPhantom searches this list for gun, hand and head connectors.
	/// </summary>
	public void preInit()
	{
		connectors = findAllChildrenWhosNameIncludes(this.gameObject, "CON_");
	}


	/// <summary>
	/// Entry point from the owner. It sets references and the enemy type, then configures
	/// everything from the "enemyFacade.BlackPhantom" data item, or logs an error in debug builds
	/// if that item is missing.
	/// </summary>
	public override void init(TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;

		this.kS = FacadeManager.kickStart;
		this.enemyType = "BlackPhantom";
		
		TreeItem enemyItem = FacadeManager.dataFacade.getItem("enemyFacade.BlackPhantom");
		if(enemyItem != null)
			InitBlackPhantom(enemyItem);
		else if(Debug.isDebugBuild)
			Debug.LogError("Could not find facade information for enemy type: " + "BlackPhantom");
	}

	/// <summary>
	/// Copies tuning values from the data tree onto the base controller fields and builds the
	/// weapons, melee triggers and push-back sphere. Each data group is optional, but inside a
	/// present group every listed key is read without a null check.
	/// </summary>
	private void InitBlackPhantom(TreeItem enemyItem)
	{
		TreeItem weaponItem = enemyItem.getItem("weapon");
		if(weaponItem != null)
		{
			// Connector names are separated by '|'. For example "CON_06|CON_02" gives two gun and
			// muzzle slots.
			string[] connectorName				= weaponItem.getItem("connector").Value.String.Split('|');
			this.gunConnectors					= new GameObject[connectorName.Length];
			this.muzzleFlashes					= new GameObject[connectorName.Length];

			TreeItem gunId 						= weaponItem.getItem("heroItemId");
			string heroItemName					= gunId.Value.String;

			for(int n = 0; n < connectorName.Length;n++)
			{
				// Empty names skip the slot, which leaves null in both arrays at that index.
				if(connectorName[n] == string.Empty || heroItemName == string.Empty)
					continue;

				// The last matching connector is kept in gunConnector, and the hero item below is
				// attached to it.
				foreach(GameObject potentialGunConnector in connectors)
				{
					if(potentialGunConnector != null && potentialGunConnector.name == connectorName[n])
					{
						gunConnector							= potentialGunConnector;
						this.gunConnectors[n] 					= gunConnector;
						break;
					}
				}

				// A separate weapon object is created for each non-empty connector, all from the
				// same heroItemId and rotation.
				TreeItem heroItem 					= GameItem_PlayerSkeletonArmour.lookupHeroItem(gunId);
				Vector3 heroItemRotation			= GameItem_PlayerSkeletonArmour.getRotationFromEulerItem(weaponItem.getItem("rotationEuler"));
				
				GameObject heroItemGO				= GameItem_PlayerSkeletonArmour.createHeroItem(this.kS, heroItem, "72,72,72"); 
				if(heroItemGO != null)
				{
					heroItemGO.layer				= FacadeManager.PLAYER_LAYER;
					GameItem_PlayerSkeletonArmour.connectHeroItemToConnector(heroItemGO, gunConnector, heroItemRotation);
	
	
	
					// Only these two connectors register as the long-range weapon and get a muzzle
					// flash; the last one configured wins longRangedHeroItem and
					// longRangedMuzzleFlash.
					if(connectorName[n] == "CON_06" || connectorName[n] == "CON_02")
					{
						longRangedHeroItem					= FacadeManager.dataFacade.heroItemFacade[heroItem.getId()];
						
						Transform muzzleFlashTransform 		= heroItemGO.transform.FindChild("MuzzleEnd");
						Transform heroItemParent			= muzzleFlashTransform.parent;
						
						// Reparents MuzzleEnd under a sibling inside its weapon. Unity keeps its
						// world pose when transform.parent changes, so from then on it moves with
						// that sibling.
						for(int i = 0; i < heroItemParent.childCount; i++)
						{
							if(heroItemParent.GetChild(i) != muzzleFlashTransform)
								muzzleFlashTransform.parent = heroItemParent.GetChild(i);
						}
						
						longRangedMuzzleFlash				= muzzleFlashTransform == null? null : muzzleFlashTransform.gameObject;
						Vector3 newMuzzleTransform				= muzzleFlashTransform.eulerAngles;
						// Tilts the muzzle 90 degrees back about its x axis, as a world Euler
						// adjustment.
						newMuzzleTransform.x					-= 90;
						
						muzzleFlashTransform.eulerAngles	= newMuzzleTransform;
						
						
						
						this.muzzleFlashes[n]				= longRangedMuzzleFlash;
						
					}
				}
			}
			
			this.firerate					= weaponItem.getItem("firerate").Value.Float;
			this.attackTime					= weaponItem.getItem("attackTime").Value.Float;
			this.attackDistance				= weaponItem.getItem("range").Value.Float;
			this.hasMeleeWeapon				= weaponItem.getItem("melee").Value.Bool;
			this.accuracy					= weaponItem.getItem("accuracy").Value.Float;
			this.attackLevel				= weaponItem.getItem("attackLevel").Value.Int;
			this.damage						= weaponItem.getItem("damage").Value.Float;
			// Damage grows with the player-level bonus: for a base of 10 and a multiplier of 0.2
			// it becomes 10 + 10 * 0.2 = 12.
			this.damage						= damage + (damage * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
		}
		
		
		TreeItem motionItem = enemyItem.getItem("motion");
		if(motionItem != null)
		{
			this.rotateSpeed				= motionItem.getItem("rotateSpeed").Value.Float;
			this.speedSmoothing				= motionItem.getItem("speedSmoothing").Value.Float;
			this.runSpeed					= motionItem.getItem("runSpeed").Value.Float;
			this.walkSpeed					= motionItem.getItem("walkSpeed").Value.Float;
			this.gravity					= motionItem.getItem("gravity").Value.Float;
			this.fleeUpdateInterval			= motionItem.getItem("fleeUpdateInterval").Value.Float;
			this.cowerDistance				= motionItem.getItem("cowerDistance").Value.Float;
		}
		
		this.detectDistance				= enemyItem.getItem("detectionRadius").Value.Float;
		
		this.impact 					= FacadeManager.Instance.getItem(IMPACT_PREFAB_LOCATION).Value.GameObject;
		this.knockbackEventItem			= FacadeManager.Instance.getItem(KNOCKBACK_EVENT_LOCATION);
		
		TreeItem homingItem				= enemyItem.getItem("homing");
		if(homingItem != null)
		{
			this.returnHome					= homingItem.getItem("returnHome").Value.Bool;
			this.respawnTimeout				= homingItem.getItem("respawnTimeout").Value.Float;
		}
		
		TreeItem deathItem				= enemyItem.getItem("death");
		if(deathItem != null)
		{
			this.energy						= deathItem.getItem("energy").Value.Float;
			// Energy is scaled the same way. startEnergy keeps the scaled value, which every later
			// reset restores.
			this.energy						= this.energy + (this.energy * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
			this.startEnergy				= this.energy;

			this.numberOfPickupsToDrop		= deathItem.getItem("numberOfPickupsToDrop").Value.Int;
			// Seconds RestingInPeace waits after death before OnExitLevel.
			this.cleanUpTime				= 2.5f;
			
			if(deathItem != null)
				this.respawnAtCleanUp		= false;
		}
		
		// Puts the boss and all its children on the enemy layer before the extra colliders below
		// set their own layers.
		FacadeManager.setLayerOnGameObejctAndChildren(this.gameObject, FacadeManager.ENEMY_LAYER); 

		// CON_09 holds the hand. The staff tip is reached through a chain of direct children: hand
		// prefab, CON_02, staff prefab, CON_01. getChildByName looks only one level deep, so each
		// name must be an immediate child of the one before.
		foreach(GameObject potentialConnector in connectors)
		{
			if(potentialConnector != null && potentialConnector.name == "CON_09")
			{

				Transform rightArmConnector					= getChildByName("CON_01",	getChildByName("phantomStaff_01_PREFAB(Clone)",	getChildByName("CON_02", getChildByName("hand_01_PREFAB(Clone)",		potentialConnector.transform))));
				this.handMeleeOject							= addMeleeColliderTo(potentialConnector.transform, 		"HandMeleeCollider");
				this.staffTopMeleeOject						= addMeleeColliderTo(rightArmConnector, 				"StaffTopMeleeCollider");

			}
			
			// The head connector that UpdateStateMachine turns toward the target.
			if(potentialConnector != null && potentialConnector.name == "CON_01")
			{
				this.headConnector = potentialConnector;
			}
				
		}

		// The push-back sphere is a child at the boss origin, with radius 2.5 and its centre
		// raised by 1.25. It starts disabled and is on the "Player Only" layer; its ChildTrigger
		// receiver is this object, so OnChildTriggerEnter can tell it apart from the melee spheres
		// by trigger.child.
		jumpSmashPusherBall								= new GameObject("Jump Smash Pusher Ball");
		jumpSmashPusherBall.transform.parent			= this.transform;
		jumpSmashPusherBall.transform.localPosition 	= Vector3.zero;
		jumpSmashPusherBall.transform.localRotation		= Quaternion.identity;

		SphereCollider newCollider						= jumpSmashPusherBall.AddComponent<SphereCollider>();
		newCollider.radius								= 2.5f;
		newCollider.center							   += new Vector3(0, newCollider.radius/2, 0);
		newCollider.enabled								= false;
		jumpSmashPusherBall.layer 						= LayerMask.NameToLayer("Player Only");
		jumpSmashPusherBall.collider.isTrigger			= true;
		
		ChildTrigger newChildTrigger					= jumpSmashPusherBall.AddComponent<ChildTrigger>();
		newChildTrigger.isEnabled						= true;
		newChildTrigger.receiver						= this.gameObject;



	}
	
	/// <summary>
	/// Builds a melee hitbox at the parent's pose: a trigger sphere on the enemy projectile layer,
	/// with a ChildTrigger that reports to this object and starts disabled until an attack enables
	/// it.
	/// </summary>
	private ChildTrigger addMeleeColliderTo(Transform parent, string MeleeColliderName)
	{
		GameObject newObject							= (GameObject)GameObject.Instantiate(new GameObject(), parent.position, parent.rotation);
		newObject.transform.parent 						= parent;
		newObject.layer 					 			= FacadeManager.ENEMY_PROJECTILE_LAYER;

		SphereCollider newCollider						= (SphereCollider)newObject.AddComponent(typeof(SphereCollider));	
		newCollider.isTrigger							= true;
		newCollider.radius								= MELEE_SPHERE_COLLIDER_RADIUS;
		ChildTrigger childTrigger						= (ChildTrigger)newObject.AddComponent(typeof(ChildTrigger));
		childTrigger.isEnabled							= false;
		childTrigger.receiver							= this.gameObject;
		newObject.name   								= MeleeColliderName;
		return childTrigger;
	}
	
	
	/// <summary>
	/// Returns the first direct child with this exact name, or null; deeper descendants are not
	/// searched.
	/// </summary>
	private Transform getChildByName(string name, Transform parent)
	{
		for(int i = 0; i < parent.childCount; i++)
		{
			if(parent.GetChild(i).gameObject.name == name)
				return parent.GetChild(i);
		}
		
		return null;
	}	
	
	/// <summary>
	/// Caches the clip states and sets their layers. In Unity's legacy Animation higher layers take
	/// precedence, so death (100) overrides taunt and cuff clips (30 to 32), which override swipe
	/// and pound (10), which override idle and walking backwards (2). ClampForever holds the last
	/// frame while normalizedTime keeps rising past 1, which the "&gt; 1" checks in Dying and
	/// TauntUpdate rely on.
	/// </summary>
	private void InitAnimations()
	{
		fightIdle						= animation[ANIM_NAME_IDLE];
		death							= animation[ANIM_NAME_DEATH];
		swipe	      					= animation[ANIM_NAME_SWIPE];
		pound							= animation[ANIM_NAME_GROUNDPOUND];
		cuffableAnim					= animation[ANIM_NAME_CUFFABLE];
		cuffedAnim						= animation[ANIM_NAME_CUFFED];
		taunt							= animation[ANIM_NAME_TAUNT];
		walkBackwards					= animation[ANIM_NAME_WALK_BACKWARDS];
		
		walkBackwards.layer				= 2;
		walkBackwards.wrapMode 			= WrapMode.Loop;
		walkBackwards.normalizedTime 	= 0;
		
		fightIdle.layer					= 2;
		fightIdle.wrapMode 				= WrapMode.Loop;
		fightIdle.normalizedTime 		= 0;
		
		swipe.layer	     				= 10;
		swipe.wrapMode 					= WrapMode.ClampForever;
		swipe.normalizedTime 			= 0;
		
		pound.layer	     				= 10;
		pound.wrapMode 					= WrapMode.ClampForever;
		pound.normalizedTime 			= 0;
		
		taunt.layer						= 32;
		taunt.wrapMode					= WrapMode.ClampForever;
		taunt.normalizedTime			= 0;
		
		cuffableAnim.layer				= 30; 
		cuffedAnim.layer	     		= 31;
		cuffedAnim.wrapMode 			= WrapMode.Loop;
		cuffedAnim.normalizedTime 		= 0; 
		 
		
		
		death.layer						= 100;
		death.wrapMode 					= WrapMode.ClampForever;
		death.normalizedTime 			= 0;

		
	}

	/// <summary>
	/// Row order follows State: Inactive, Idle, Patrol, Chase, Home, PreAttack, Attack, Die, Dead,
	/// CuffReady, Cuffed, Special, Taunting, SwipeAndRetreat, JumpSmash, WalkAndFire. A null
	/// callback is skipped by ChangeState.
	/// </summary>
	private void Awake()
	{
		this.stateMachine = new StateNode[]{
			new StateNode(null, 												null, 											null), 				// None
			new StateNode(new EnterState(StartIdle), 							new UpdateState(Idling), 						new ExitState(Stop)),		// Idle
			new StateNode(new EnterState(Walk), 								new UpdateState(Patrolling), 					new ExitState(Stop)),		// Patrol			
			new StateNode(new EnterState(Run), 									new UpdateState(Chasing),						null),						// Chase		
			new StateNode(new EnterState(Walk), 								new UpdateState(GoingHome),						null),						// Home			
			new StateNode(new EnterState(StartAttackWait), 						new UpdateState(WaitingToAttack), 				new ExitState(StopFighting)),		// Waiting Attack
			new StateNode(new EnterState(StartAttacking), 						new UpdateState(Attacking), 					new ExitState(StopFighting)),		// Attack
			new StateNode(new EnterState(StartDying), 							new UpdateState(Dying), 						new ExitState(Die)),		// Die
			new StateNode(null, new UpdateState(RestingInPeace), 								new ExitState(Resurrect)),	// Resurrect		

			new StateNode(new EnterState(StartCuffable), 						new UpdateState(WaitingForCuffs), 				new ExitState(StopCuffable)),	// Cuffable
			new StateNode(new EnterState(StartCuffed), 							new UpdateState(BeingCuffed), 					new ExitState(StopCuffed)),	// Cuffed			
			new StateNode(new EnterState(StartSpecial), 						new UpdateState(SpecialUpdate), 				new ExitState(ExitSpecial)),	// Special
			new StateNode(new EnterState(StartTaunt), 							new UpdateState(TauntUpdate), 					new ExitState(ExitTaunt)),				// Taunt
			new StateNode(new EnterState(StartSwipeAndRetreat), 				new UpdateState(SwipeAndRetreatUpdate), 		new ExitState(ExitSwipeAndRetreat)),	// SwipeAndRetreat
			new StateNode(new EnterState(StartJumpSmash),			 			new UpdateState(JumpSmashUpdate), 				new ExitState(ExitJumpSmash)),	// JumpSmash
			new StateNode(new EnterState(StartStrafeAndFire), 					new UpdateState(StrafeAndFireUpdate), 			new ExitState(ExitStrafeAndFire)	)		// WalkAndFire			
		};
	}
	
	/// <summary>
	/// Draws the melee radius in white and the jump-smash radius in cyan in the editor.
	/// </summary>
	protected override void OnDrawGizmosSelected() 
	{
		Gizmos.color = Color.white;
		GizmosPlus.DrawArc(transform.position, transform.forward, 360, MELEE_DISTANCE);
		Gizmos.color = Color.cyan;
		GizmosPlus.DrawArc(transform.position, transform.forward, 360, JUMP_SMASH_DISTANCE);
	}

	
	/// <summary>
	/// Sets the state to Inactive so the first UpdateStateMachine moves to Idle. It then finds
	/// scene objects by path; the spider reference and the vault-door effect item are used without
	/// null checks, so those objects must exist.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		InitAnimations();
		
		this.state						= State.Inactive;
		GameObject path1Object			= GameObject.Find("Boss/Boss Path 1");
		GameObject path2Object			= GameObject.Find("Boss/Boss Path 2");		
		GameObject path3Object			= GameObject.Find("Boss/Boss Path 3");			
		if(path1Object == null || path2Object == null)
		{
			
			if(Debug.isDebugBuild)
				Debug.LogError("Could not find paths for Black Phantom (Missing GameObject)");
		}
		else
		{
			this.path1						= path1Object.GetComponent(typeof(GameItem_Path)) as GameItem_Path;
			this.path2						= path2Object.GetComponent(typeof(GameItem_Path)) as GameItem_Path;
			this.path3						= path3Object.GetComponent(typeof(GameItem_Path)) as GameItem_Path;		
			
			if(this.path1 == null || this.path2 == null || this.path3 == null)
			{
				if(Debug.isDebugBuild)
					Debug.LogError("Could not find paths for Black Phantom (Missing GameItem_Path Script)");
			}
		}		

		
		// Both laser sets are switched on here; StartSpecial turns one off for each section and
		// HandleSpecialStateChanges turns it back on.
		this.laserSet1					= new LaserSet( GameObject.Find("Lasers/Area Two Laser"));		
		this.laserSet2					= new LaserSet( GameObject.Find("Lasers/Area One Laser"));
		laserSet1.SetEnable(true);
		laserSet2.SetEnable(true);


		// Sets the checkpoint label; HandleSpecialStateChanges later replaces it with the label
		// for section two or three.
		FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = "Phantom Checkpoint";



		this.spiderRef					= (SpiderReference)GameObject.Find("Boss/Spawned Spider").GetComponent(typeof(SpiderReference));
		this.wrist						= transform.Find("root/middleSpine/rightArm/rightElbow/rightWrist");



		// Registers this object as the shootable for the targeting system, which delivers hits
		// through HitByProjectile.
		this.targetable.Shootable		= this;
		Destroy(GameObject.Find("Player Paths/Checkpoints"));

		this.vaultDoor					= GameObject.Find("storageVaultDoor/polySurface42");
		this.vaultDoorEffect			= FacadeManager.Instance.getItem("prototypes.specialEffects.storageVaultDoorEffect").Value.GameObject;



		
		// Starts in Furniture mode, where HandleIdleBreak never reacts to the player and
		// HitByProjectile ignores damage, until a scene event changes the mode.
		ChangeMode(AIMode.Furniture);
	}

	/// <summary>
	/// Runs once per frame. It leaves Inactive, runs the state's update, hides the muzzle flashes
	/// once their frame count has run out, and aims each gun barrel (grandchild of its connector)
	/// and the head at the target.
	/// </summary>
	protected override void UpdateStateMachine()
	{
		if(this.state == State.Inactive)
			ChangeState(State.Idle);

		if(currentStateUpdateDelegate != null)
			currentStateUpdateDelegate();

		// muzzleFlashes[0] being active stands in for all flashes; fireShoulderGunsAtPlayer sets
		// muzzleFlashWaitFrames to 3 when it shows them.
		if(muzzleFlashes.Length > 0 && muzzleFlashes[0].active && muzzleFlashWaitFrames <= 0)
		{
			foreach(GameObject muzzleFlash in muzzleFlashes)
			{
				FacadeManager.setActiveOnGameObejctAndChildren(muzzleFlash, false);
			}
		}

		if(target != null)
		{
			foreach(GameObject unitConnector in gunConnectors)
			{
				unitConnector.transform.GetChild(0).GetChild(0).LookAt(target.transform);
			}
		}

		if(target != null && headConnector != null)
		{
			headConnector.transform.LookAt(target.gameObject.transform.position + headOffset);
		}
	}
	
	/// <summary>
	/// Changes mode and also resets the state machine.
	/// </summary>
	private void ChangeMode(AIMode _mode)
	{
		ChangeMode(_mode, true);
	}

	/// <summary>
	/// Does nothing if the mode is unchanged. With changeState the boss leaves its path and drops
	/// to Inactive, so the next frame re-enters Idle. Without it the current state carries on under
	/// the new mode.
	/// </summary>
	private void ChangeMode(AIMode _mode, bool changeState)
	{
		if(this.mode == _mode)
			return;

		
		if(Debug.isDebugBuild)
			Debug.Log(gameObject.name + ": " + this.mode + " -> " + _mode + " (mode)");
		
		this.mode						= _mode;
		if(changeState)
		{
			leavePath();
			ChangeState(State.Inactive);
		}
	}
	
	/// <summary>
	/// Runs the old state's exit with the destination, installs the new update function, then runs
	/// the new state's enter with the source. this.state still holds the old value during both
	/// callbacks and is set last.
	/// </summary>
	private void ChangeState(State toState)
	{
		if(this.state == toState)
			return;

		
		State fromState							= this.state;

		
		if(showDebug && Debug.isDebugBuild)
			Debug.Log(gameObject.name + ": " + fromState + " -> " + toState);


		
		// Tears down state here
		if(this.stateMachine[(int)fromState].exitFn != null)
			this.stateMachine[(int)fromState].exitFn(toState);


		// Update call back
		this.currentStateUpdateDelegate			= this.stateMachine[(int)toState].updateFn;
		
		
		// Initalize state here
		if(this.stateMachine[(int)toState].enterFn != null)
			this.stateMachine[(int)toState].enterFn(fromState);



		// change current state.
		this.state								= toState;	
	}


	/// <summary>
	/// Starts the run-around after energy runs out. Section one turns off laserSet1 and follows
	/// path1, section two turns off laserSet2 and follows path2, and in both the boss becomes
	/// untargetable Furniture with full energy. SectionThree has no case here.
	/// </summary>
	private void StartSpecial(State fromState)
	{
		this.targetSpeed				        = runSpeed;
		switch (this.specialState)
		{
		case SpecialState.SectionOne:
			//END SECTION ONE
			//START SECTION TWO
			this.laserSet1.SetEnable( false );
			this.patrolWhenIdle		= true;
			this.patrolPath			= path1;
			this.leavePath(true);
			this.goToPath();
			
			
			this.ChangeMode(AIMode.Furniture, false);
			this.targetable.isActiveTarget = false;
			this.energy				= this.startEnergy;
			break;
		case SpecialState.SectionTwo:
			//START SECTION THREE
			this.laserSet2.SetEnable( false );
			this.patrolWhenIdle		= true;
			this.patrolPath			= path2;
			this.leavePath(true);
			this.goToPath();
			
			
			this.ChangeMode(AIMode.Furniture, false);
			this.targetable.isActiveTarget = false;
			this.energy				= this.startEnergy;
			break;
		}
	}
	
	/// <summary>
	/// Called from the "Start New Stage" event. It turns back on the laser set that StartSpecial
	/// switched off and moves the checkpoint to the current section; SectionOne has no case.
	/// </summary>
	private void HandleSpecialStateChanges()
	{
		switch (this.specialState)
		{
			case SpecialState.SectionTwo:
				if(Debug.isDebugBuild)
					Debug.Log("Player Initiated BP Stage Two!");
				this.laserSet1.SetEnable(true);
				FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = "Phantom Checkpoint 2";
				break;
			case SpecialState.SectionThree:
				if(Debug.isDebugBuild)	
					Debug.Log("Player Initiated BP Stage Three!");
				this.laserSet2.SetEnable(true);
				FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = "Phantom Checkpoint 3";
				break;
		}
	}
	
	/// <summary>
	/// Keeps the boss running along the Special path and returns to Idle once it is no longer
	/// following a path.
	/// </summary>
	private void SpecialUpdate()
	{
		UpdateTargetFacing();
		

		this.targetSpeed				        = runSpeed;			
			
		

		//just finish the run around
		if(!IsFollowingPath)
		{
			ChangeState(State.Idle);
		}
	}
	
	/// <summary>
	/// Clears the patrol path, makes the boss targetable again and advances the section: One
	/// becomes Two and Two becomes Three.
	/// </summary>
	private void ExitSpecial(State toState)
	{
		this.patrolPath							= null;
		this.patrolWhenIdle						= false;
		UpdateTargetFacing();
		
		this.targetable.isActiveTarget			= true; 

		switch ( this.specialState )
		{
		case SpecialState.SectionOne:
			if(Debug.isDebugBuild)
				Debug.Log("FINISHED SPECIAL STATE ONE");
			
			this.specialState = SpecialState.SectionTwo;
			break;
		case SpecialState.SectionTwo:
			if(Debug.isDebugBuild)
				Debug.Log("FINISHED SPECIAL STATE TWO");
			this.specialState = SpecialState.SectionThree;
			break;
		}
	}

	/// <summary>
	/// Resets the pound clip and records the ground height, then enables the push-back sphere at
	/// that height for the duration of the smash.
	/// </summary>
	private void StartJumpSmash(State fromState)
	{
		UpdateTargetFacing();

		jumpSmashSwipeState = JumpSmashSwipeState.PRE_JUMP_CROUCH;
		this.pound.normalizedTime							= 0f;
		jumpSmashStartY										= transform.position.y;
		jumpSmashPusherBall.transform.position				= new Vector3(jumpSmashPusherBall.transform.position.x, this.jumpSmashStartY, jumpSmashPusherBall.transform.position.z);

		jumpSmashPusherBall.collider.enabled				= true;
	}

	/// <summary>
	/// Drives the pound clip by hand. Crouch plays until END_OF_PRECROUCH, then the boss is flung.
	/// In the air normalizedTime follows the jump height: a height fraction of 0.5 gives 0.381 +
	/// 0.5 * (0.548 - 0.381), about 0.464, going up, and 0.548 + 0.5 * (0.690 - 0.548), about
	/// 0.619, coming down. After landing the clip plays to END_OF_POSTCROUCH, then the state moves
	/// to PreAttack.
	/// </summary>
	private void JumpSmashUpdate()
	{


		// The height fraction is only read during the two flight phases and is 0 otherwise.
		float jumpHeightDecimal		= jumpSmashSwipeState == JumpSmashSwipeState.JUMP_ASCENDING || jumpSmashSwipeState == JumpSmashSwipeState.JUMP_DECENDING? this.JumpHeightDecimal() : 0;

		// The sphere is a child of the boss, so its y is pinned back to the ground height every
		// frame while the body rises.
		jumpSmashPusherBall.transform.position				= new Vector3(jumpSmashPusherBall.transform.position.x, this.jumpSmashStartY, jumpSmashPusherBall.transform.position.z);

		switch(jumpSmashSwipeState)
		{
		case JumpSmashSwipeState.PRE_JUMP_CROUCH:

			if(pound.normalizedTime < END_OF_PRECROUCH)
				this.animation.CrossFade(pound.name);
			else
			{
				UpdateTargetFacing();
				jumpSmashSwipeState								= JumpSmashSwipeState.JUMP_ASCENDING;

				// Aims 90% of the way to the target. With the target 10 units away, the horizontal
				// fling distance is 9.
				Vector3 desiredDirection						= Vector3.Lerp(target.transform.position, transform.position, 0.1f) - transform.position;
				desiredDirection.y								= 0;
				Fling(desiredDirection.normalized, Mathf.Sqrt(desiredDirection.sqrMagnitude), jumpSmashHeight);
								
			}
			break;
		case JumpSmashSwipeState.JUMP_ASCENDING:
			// At the apex the hand and staff triggers turn on, so only the descent can hit.
			if(HasJumpReachedApex())
			{
				if(Debug.isDebugBuild)
					Debug.Log("Jump reached Apex!");
				jumpSmashSwipeState 				= JumpSmashSwipeState.JUMP_DECENDING;
				handMeleeOject.isEnabled			= true;
				staffTopMeleeOject.isEnabled		= true;
			}
			else
			{
				pound.normalizedTime = END_OF_PRECROUCH + jumpHeightDecimal * (END_OF_FLY - END_OF_PRECROUCH);
				this.animation.CrossFade(pound.name);
			}
			break;
		case JumpSmashSwipeState.JUMP_DECENDING:
			// Despite the name, this is the height above the starting ground; the boss counts as
			// landed once it is less than 0.2 units above it.
			float fallVelocity = transform.position.y - jumpSmashStartY;
			if(fallVelocity < 0.20f)
			{
				if(Debug.isDebugBuild)
					Debug.Log("Jump has landed!");
				jumpSmashSwipeState 				= JumpSmashSwipeState.POST_JUMP_CROUCH;


				// The dust cloud appears at the staff tip and is destroyed after 3 seconds. Melee
				// triggers and the push-back sphere stop at the same moment.
				Destroy(GameObject.Instantiate(impact, staffTopMeleeOject.gameObject.transform.position, staffTopMeleeOject.gameObject.transform.rotation), 3);
				handMeleeOject.isEnabled			= false;
				staffTopMeleeOject.isEnabled		= false;
				jumpSmashPusherBall.collider.enabled= false;
			}
			else
			{
				if(Debug.isDebugBuild)
					Debug.Log("DESCENDING Jump height Decimal: " + jumpHeightDecimal);
				pound.normalizedTime = END_OF_FLY + (1 - jumpHeightDecimal) * (END_OF_SMASH - END_OF_FLY);
				this.animation.CrossFade(pound.name);
			}
			break;
		// Plays the rest of the pound clip, then hands over to PreAttack.
		case JumpSmashSwipeState.POST_JUMP_CROUCH: 
			if(pound.normalizedTime < END_OF_POSTCROUCH)
				this.animation.CrossFade(pound.name);
			else
			{
				this.animation.Stop(pound.name);
				ChangeState(State.PreAttack);	
			}
			
			break;
		}
	}

	/// <summary>
	/// Turns off the push-back sphere and stops the clip, even when the smash is left before it
	/// lands.
	/// </summary>
	private void ExitJumpSmash(State toState)
	{
		jumpSmashPusherBall.collider.enabled= false;
		this.animation.Stop(pound.name);
	}

	/// <summary>
	/// Enables both melee triggers, restarts the swipe at 0.8 speed and stops the boss in place.
	/// </summary>
	private void StartSwipeAndRetreat(State fromState)
	{
		UpdateTargetFacing();
		this.swipeAndRetreatState 		= SwipeAndRetreatState.SWIPING;


		
		staffTopMeleeOject.isEnabled	= true;
		this.handMeleeOject.isEnabled	= true;
		this.swipe.normalizedTime		= 0f;
		this.swipe.speed				= 0.8f;
		this.targetSpeed				= 0f;
		this.moveSpeed					= 0f;
	}
	
	private void SwipeAndRetreatUpdate()
	{
		
		switch (this.swipeAndRetreatState)
		{
		case SwipeAndRetreatState.SWIPING:
			// At 80% of the swipe the hitboxes turn off and the retreat begins at a quarter of
			// walk speed, aiming for walkSpeed. If the target is already more than about 2.24
			// units away (squared distance 5), the retreat is skipped and the boss goes to Idle.
			if(this.swipe.normalizedTime >= 0.8f)
			{
				this.swipeAndRetreatState 		= SwipeAndRetreatState.WALKING_BACKWARDS;
				this.targetSpeed				= walkSpeed;
				this.moveSpeed					= walkSpeed / 4;
				this.moveBackwards				= true;
				this.currentWalkBackwardsTime	= 0;
				staffTopMeleeOject.isEnabled	= false;
				this.handMeleeOject.isEnabled	= false;
				
				if(this.sqrDistanceToTarget > 5)
				{
					this.moveBackwards			= false;
					ChangeState(State.Idle);
				}
			}
			else
			{
				this.animation.CrossFade(this.swipe.name);
				
				if(Debug.isDebugBuild)
					Debug.Log("Swipe progress: " + this.swipe.normalizedTime);
			}
			
			break;
		case SwipeAndRetreatState.WALKING_BACKWARDS:
			UpdateTargetFacing();
			
			// Backs away while facing the target until walkBackwardsTime (2 seconds) has passed,
			// then stops and goes to Idle.
			if(this.currentWalkBackwardsTime < walkBackwardsTime)
				this.currentWalkBackwardsTime 		+= Time.deltaTime;
			else
			{
				this.moveBackwards			= false;
				this.targetSpeed			= 0;
				this.moveSpeed				= 0;
				ChangeState(State.Idle);
			}
			
			break;
		}
		
	}
	
	/// <summary>
	/// Stops the swipe clip so it doesn't keep holding its last frame after the state ends.
	/// </summary>
	private void ExitSwipeAndRetreat(State toState)
	{
		this.animation.Stop(swipe.name);
	}
	
	/// <summary>
	/// Handles contacts reported by the child triggers. The push-back sphere sends one knockback
	/// and then disables itself; the melee spheres hurt only the current target, and only during
	/// JumpSmash or SwipeAndRetreat.
	/// </summary>
	private void OnChildTriggerEnter(ChildTriggerInfo trigger)
	{

		if(trigger.child == jumpSmashPusherBall)
		{
			if(Debug.isDebugBuild)
				Debug.Log("Push Back Player");

			knockbackEventItem.getItem("direction").Value.Vector3 	= targetDirection * pushBackPower;
			FacadeManager.Instance.publicDispatchEvent(knockbackEventItem);
			jumpSmashPusherBall.collider.enabled					= false;
		}
		else
		{
			if(Debug.isDebugBuild)
				Debug.Log(name + " hit: " + trigger.other.gameObject.name + ", state=" + state);
	
			if (state == State.JumpSmash || state == State.SwipeAndRetreat)
				if(trigger.other.gameObject == target.gameObject)
				{	
					this.HitPlayer();
				}
		}
	
	}
	
	/// <summary>
	/// Applies MELEE_DAMAGE, dispatches a knockback along targetDirection and turns off both
	/// hitboxes, so each swing or smash hits at most once.
	/// </summary>
	private void HitPlayer()
	{
		((ThirdPersonPlayerAttack)target.GetComponent(typeof(ThirdPersonPlayerAttack))).HitByDamage(MELEE_DAMAGE);
	

		knockbackEventItem.getItem("direction").Value.Vector3 	= targetDirection * knockBackPower;
		FacadeManager.Instance.publicDispatchEvent(knockbackEventItem);
		
		
		
		staffTopMeleeOject.isEnabled	= false;
		this.handMeleeOject.isEnabled	= false;
	}
	
	/// <summary>
	/// Starts a timed walk with gunfire. Random.Range(0, 100) returns 0 to 99, so "&gt; 50" is true
	/// 49 times in 100, and only in section one does the walk end in a jump smash.
	/// </summary>
	private void StartStrafeAndFire(State fromState)
	{
		this.UpdateTargetFacing();
		
		this.currentStrafeTime		= 0;
		this.currentFiringInterval		= 0;
		this.targetSpeed				= this.walkSpeed;
		
		this.stopFireWalkWhenInPoundRange			= specialState == SpecialState.SectionOne && UnityEngine.Random.Range(0, 100) > 50; 
	}
	
	/// <summary>
	/// Ends after strafeTime (3 seconds) and fires a volley each time the interval passes
	/// firingInterval (0.9 seconds); the first volley comes after about 0.9 seconds. Getting within
	/// range cuts the walk short with a smash or a swipe.
	/// </summary>
	private void StrafeAndFireUpdate()
	{
		// strafe
		if(currentStrafeTime > strafeTime)
			ChangeState(State.Idle);
		else
			currentStrafeTime += Time.deltaTime;
		
		if(this.currentFiringInterval > firingInterval)
		{
			this.currentFiringInterval = 0;
			fireShoulderGunsAtPlayer();
		}
		else
			this.currentFiringInterval += Time.deltaTime;
		
		// If we can't strafe any more, get closer or pound
		
		if(stopFireWalkWhenInPoundRange)
		{
			if(sqrDistanceToTarget < JUMP_SMASH_DISTANCE_SQR)
				ChangeState(State.JumpSmash);
		}
		else
		{
			if(sqrDistanceToTarget < MELEE_DISTANCE_SQR)
				ChangeState(State.SwipeAndRetreat);
		}
	
	}
	/// <summary>
	/// WalkAndFire needs no teardown; the next state's enter sets speed and animation.
	/// </summary>
	private void ExitStrafeAndFire(State toState)
	{
		
	}
	
	/// <summary>
	/// Stops movement and restarts the wait that WaitingToAttack measures against firerate.
	/// </summary>
	private void StartAttackWait(State fromState)
	{
		this.Stop(fromState);
		this.attackTimer				= 0;
	}
	
	/// <summary>
	/// Once firerate seconds have passed and targetCanSeeMe holds, the boss picks an attack by
	/// distance: within 4 units a swipe; within 12 units, in section one, with "&gt; 75" on 0 to 99
	/// (24 in 100), a jump smash; otherwise strafe and fire. Losing sight ends the fight; drifting
	/// beyond attack plus rechase distance starts a chase.
	/// </summary>
	private void WaitingToAttack()
	{
		this.UpdateTargetFacing();
		this.attackTimer				+= Time.deltaTime;
		
		
		if(this.targetCanSeeMe && this.attackTimer > firerate )
		{
			if(this.sqrDistanceToTarget < MELEE_DISTANCE_SQR)
				ChangeState(State.SwipeAndRetreat);
			else if (this.sqrDistanceToTarget < JUMP_SMASH_DISTANCE_SQR && specialState == SpecialState.SectionOne  && UnityEngine.Random.Range(0, 100) > 75)
					ChangeState(State.JumpSmash);
			else
				ChangeState(State.WalkAndFire);
		}
		else if(!this.canSeeTarget)
			OnLostTarget();
		else if(this.sqrDistanceToTarget > (attackDistanceSqr + rechaseDistanceSqr))
			ChangeState(State.Chase);
	}
	
	/// <summary>
	/// Keeps the idle clip while moving between PreAttack and Attack, and stops it for any other
	/// destination.
	/// </summary>
	private void StopFighting(State toState)
	{
		if(toState != State.Attack && toState != State.PreAttack)
			this.animation.Stop(ANIM_NAME_IDLE);
	}
	
	/// <summary>
	/// Faces the target and plays the taunt from the start, clearing the wave flag so this taunt
	/// spawns its own wave.
	/// </summary>
	private void StartTaunt(State fromState)
	{
		UpdateTargetFacing();
		this.taunt.normalizedTime = 0;
		
		spawnedSpiderWave = false;
		
		this.animation.CrossFade(this.taunt.name);
	}
	
	/// <summary>
	/// Spawns ten spiders once the taunt passes 47% of its clip, arranged in a layout only in
	/// section one. When the held clip passes 1, the boss moves to PreAttack.
	/// </summary>
	private void TauntUpdate()
	{
		if(!spawnedSpiderWave && taunt.normalizedTime > 0.47f)
		{
			SpawnSpiderWave(10, (specialState == SpecialState.SectionOne));
			spawnedSpiderWave = true;
		}
		
		if(taunt.normalizedTime > 1)
		{
			this.animation.Stop(taunt.name);
			ChangeState(State.PreAttack);		
		}
	}
	
	private void ExitTaunt(State toState)
	{
		
	}	
	
	/// <summary>
	/// Spawns spiders at the wrist. In the arranged layout the endpoints lie halfway between a
	/// point 3 units to one side and one 2 units ahead. For count 10, pos runs 0.05, 0.15 ... 0.95
	/// along the arc, and the forward push 4 * pos (or 4 * (1 - pos)) peaks at 1.8 units for the
	/// middle two. Each spider is flung 8 times its horizontal distance with height 5. Otherwise
	/// spiders are flung forward a random 1 to 4.
	/// </summary>
	private void SpawnSpiderWave(int count, bool cutsceneBehaviour)
	{
		
		UpdateTargetFacing();
		
		if(Debug.isDebugBuild)
			Debug.Log("BP Spider Wave!");
		
		Vector3 left		= Vector3.zero;
		Vector3 right		= Vector3.zero;
		
		if(cutsceneBehaviour)
		{
			Vector3 rightTo	= transform.right * 3;
			Vector3 forwardTo	= transform.forward * 2;
			
			left				= Vector3.Lerp(transform.position + rightTo, transform.position + forwardTo, .5f);
			right				= Vector3.Lerp(transform.position - rightTo, transform.position + forwardTo, .5f);
		}
		
		
		for(int i = 0; i < count; i ++)
		{
			GameItem_Spider spider = (GameItem_Spider)spiderRef.Create().GetComponent(typeof(GameItem_Spider));
			spider.gameObject.transform.position	= wrist.position;
			spider.gameObject.transform.rotation		= transform.rotation;
			
			if(cutsceneBehaviour)
			{
				float pos			= (i + 0.5f) / count;
				Vector3 spiderPos	= Vector3.Slerp(left, right, pos);
				spider.gameObject.name = spider.gameObject.name + "_" + i;
				
				// 1st half is straight to throwing point, next half is reverse back again.
				if(pos <= .5f)
					spiderPos			+= transform.forward * 4 * pos;
				else
					spiderPos			+= transform.forward * 4 * (1 - pos);
				
				Vector3 dir			= spiderPos - spider.gameObject.transform.position;
				dir.y = 0;
				spider.Fling(dir.normalized, Mathf.Sqrt(dir.sqrMagnitude) *  8, 5);
				

			}
			else
				spider.Fling(transform.forward, Random.Range(1f, 4f), Random.Range(rechaseDistanceSqr, 3f));
		}
	}
	
	/// <summary>
	/// Random.Range(2, 4) on integers gives 2 or 3 spiders per batch, each flung forward from the
	/// wrist.
	/// </summary>
	private void SpawnSpiders(int count)
	{
		for(int i = 0; i < count; i ++)
		{
			GameItem_Spider spider = (GameItem_Spider)spiderRef.Create().GetComponent(typeof(GameItem_Spider));
			spider.gameObject.transform.position	= wrist.position;
			spider.gameObject.transform.rotation		= transform.rotation;
			spider.Fling(transform.forward, Random.Range(1f, 4f), Random.Range(rechaseDistanceSqr, 3f));
		}
	}
	
	
	/// <summary>
	/// Random.Range(0, 100) &lt; 40 picks spiders 40 times in 100, otherwise guns. The first batch
	/// or volley happens at once on entry.
	/// </summary>
	private void StartAttacking(State fromState)
	{
		if(Random.Range(0, 100) < 40)
			attackMode = AttackMode.Spiders;
		else
			attackMode = AttackMode.Fire;
		
		attackTimer		= 0;
		
		if(attackMode == AttackMode.Spiders)
		{
			this.currentFiringInterval = 0;
			SpawnSpiders(Random.Range(2, 4));
		}
		else if(attackMode == AttackMode.Fire)
		{
			this.currentFiringInterval = 0;
			fireShoulderGunsAtPlayer();
		}
	}
	
	/// <summary>
	/// Repeats the chosen action every firingInterval until attackTimer passes attackTime, then
	/// returns to PreAttack. The default branch only waits out the timer for modes StartAttacking
	/// never picks.
	/// </summary>
	private void Attacking()
	{
		UpdateTargetFacing();
		
		
		switch (this.attackMode)
		{
		case AttackMode.Spiders:
			this.currentFiringInterval += Time.deltaTime;
			
			if(this.currentFiringInterval > firingInterval)
			{
				this.currentFiringInterval = 0;
				SpawnSpiders(Random.Range(2, 4));
			}
			
			this.attackTimer				+= Time.deltaTime;
			if(this.attackTimer > attackTime)
				ChangeState(State.PreAttack);
			break;
		case AttackMode.Fire:
			this.currentFiringInterval += Time.deltaTime;
			
			if(this.currentFiringInterval > firingInterval)
			{
				this.currentFiringInterval = 0;
				fireShoulderGunsAtPlayer();
			}
			
			this.attackTimer				+= Time.deltaTime;
			if(this.attackTimer > attackTime)
				ChangeState(State.PreAttack);
			break;
		default:
			this.attackTimer				+= Time.deltaTime;
			if(this.attackTimer > attackTime)
				ChangeState(State.PreAttack);
			break;
		}
	}
	
	/// <summary>
	/// Fires one projectile per gun slot from muzzleFlashes[i], aimed at the target with the
	/// accuracy spread from GetProjectileDirectionFrom. The sound plays from the parent of
	/// longRangedMuzzleFlash, which gets an AudioSource the first time one is needed. Each flash is
	/// shown for 3 frames with a random roll about z.
	/// </summary>
	private void fireShoulderGunsAtPlayer()
	{

		for(int i = 0; i < gunConnectors.Length; i++)
		{
			
			this.gunConnector									= gunConnectors[i];
			Projectile newProjectile					 		= longRangedHeroItem.projectile;
			newProjectile.gameObject.layer					 	= FacadeManager.ENEMY_PROJECTILE_LAYER;
			newProjectile.Init(this.muzzleFlashes[i].transform.position, attackDistance);
			newProjectile.transform.rotation				 	= this.muzzleFlashes[i].transform.rotation;
			newProjectile.damage							 	= this.damage;
			newProjectile.rigidbody.velocity				 	= GetProjectileDirectionFrom(this.muzzleFlashes[i].transform.position) * newProjectile.projectileSpeed;
			
			string firingSound 									= longRangedHeroItem.currentAttack.muzzleFlareItem.getFiringSound();
			
			if(!string.IsNullOrEmpty(firingSound))
			{
				AudioSource audioSource 						= (AudioSource)longRangedMuzzleFlash.transform.parent.gameObject.GetComponent(typeof(AudioSource));
				if(audioSource == null)
					audioSource									= (AudioSource)longRangedMuzzleFlash.transform.parent.gameObject.AddComponent(typeof(AudioSource));

				FacadeManager.audioFacade.setSFXClipOn(audioSource, firingSound);
					
			}
			
			muzzleFlashWaitFrames								= 3;
			
			FacadeManager.setActiveOnGameObejctAndChildren(this.muzzleFlashes[i], true);
			
			Vector3 muzzleFlashEulers							=  this.muzzleFlashes[i].transform.eulerAngles;
			muzzleFlashEulers.z									= UnityEngine.Random.value * 360;
			this.muzzleFlashes[i].transform.eulerAngles 		= muzzleFlashEulers;
		}


	}
	
	/// <summary>
	/// Shared enter and exit callback that only zeroes the desired speed; the base movement code
	/// eases toward it.
	/// </summary>
	private void Stop(State fromState)
	{
		this.targetSpeed				= 0f;
	}
	
	private void Walk(State fromState)
	{
		this.targetSpeed				= this.walkSpeed;
	}
	
	private void Run(State fromState)
	{
		this.targetSpeed				= this.runSpeed;
	}
	
	/// <summary>
	/// Stops and rejoins a path if the boss isn't already on one.
	/// </summary>
	private void StartIdle(State fromState)
	{
		this.targetSpeed				= 0f;
		
		if(!this.IsFollowingPath)
			this.goToPath();
	}
	
	/// <summary>
	/// Marks the boss dead, untargetable and out of energy, restarts the death clip and drops its
	/// pickups once.
	/// </summary>
	private void StartDying(State fromState)
	{
		this.energy						= 0;
		this.Dead						= true;
		this.death.normalizedTime		= 0;
		this.targetable.isActiveTarget	= false;
		DropPickups();
	}
	
	/// <summary>
	/// Exit from Dead: restores energy, targetability and the idle-ready pose.
	/// </summary>
	private void Resurrect(State toState)
	{
		this.energy						= this.startEnergy;
		this.Dead						= false;
		this.targetable.isActiveTarget	= true; 
		this.animation.Stop(this.death.name);
	}
	
	/// <summary>
	/// Exit from Die: zeroes cleanupTimer so RestingInPeace counts cleanUpTime from the moment of
	/// death.
	/// </summary>
	private void Die(State toState)
	{
		this.cleanupTimer				= 0f;
	}
	
	/// <summary>
	/// If no chase was triggered and the boss is on a path, it waits out patrolWaitTimer and then
	/// resumes patrolling.
	/// </summary>
	private void Idling()
	{
		UpdateTargetFacing();
		if(!HandleIdleBreak())
			if(this.IsFollowingPath)
			{
				this.patrolWaitTimer                    -= Time.deltaTime;
				if(this.patrolWaitTimer < 0)
					ChangeState(State.Patrol);
			}
	}
	
	/// <summary>
	/// A chase trigger takes the boss off its path. Reaching the end of the path, or a positive
	/// patrol wait at a waypoint, returns it to Idle.
	/// </summary>
	private void Patrolling()
	{
		UpdateTargetFacing();
		
		if(HandleIdleBreak())
			this.leavePath();
		else
			if(!IsFollowingPath)
				ChangeState(State.Idle);
		else if(this.patrolWaitTimer > 0) // Slow down and change states to Idle
		{
			this.moveSpeed			*= rechaseDistanceSqr;
			ChangeState(State.Idle);
		}
	}
	
	/// <summary>
	/// Returns true only when it changed state. That happens outside Furniture mode, with the
	/// target seen within detect distance, in Attack or Flee mode (both chase); Defend and other
	/// modes never break.
	/// </summary>
	private bool HandleIdleBreak()
	{
		bool breakTriggered		= false;
		if(this.mode != AIMode.Furniture && this.canSeeTarget)
		{
			if(this.sqrDistanceToTarget < this.detectDistanceSqr)
			{
				switch (this.mode)
				{
				case AIMode.Attack:
					ChangeState(State.Chase);
					breakTriggered	= true;
					break;
				case AIMode.Flee:
					ChangeState(State.Chase);
					breakTriggered	= true;
					break;
				}
			}
		}
		else
			this.UpdateTargetFacing();
		return breakTriggered;
	}
	
	/// <summary>
	/// Gives up when the target is out of sight or beyond detect distance, and moves to PreAttack
	/// once within attack distance.
	/// </summary>
	private void Chasing()
	{
		this.UpdateTargetFacing();
		
		if(!this.canSeeTarget || this.sqrDistanceToTarget > this.detectDistanceSqr)
			ChangeState(State.Idle);
		else if(this.sqrDistanceToTarget < this.attackDistanceSqr)
			ChangeState(State.PreAttack);
	}
	
	/// <summary>
	/// Teleports home after being off-screen longer than respawnTimeout. Otherwise it steers toward
	/// homePosition, stops once sqrDistanceToTarget is under 9 (3 units) after that update, and
	/// chases if the target was seen within detect distance before the update.
	/// </summary>
	private void GoingHome()
	{
		if(this.offScreenTime > this.respawnTimeout)
		{
			this.Respawn();
		}
		else
		{
			float sqrDistanceBeforeUpdate	= this.sqrDistanceToTarget;
			
			this.UpdatePositionFacing(this.homePosition);
			if(this.sqrDistanceToTarget < 9f)
				ChangeState(State.Idle);
			else if(canSeeTarget && sqrDistanceBeforeUpdate < this.detectDistanceSqr)
			{
				switch (this.mode)
				{
				case AIMode.Attack:
					ChangeState(State.Chase);
					break;
				case AIMode.Flee:
					ChangeState(State.Chase);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the death clip and, once it has held past its end, moves to Dead.
	/// </summary>
	private void Dying()
	{
		this.animation.CrossFade(this.death.name);
		
		if(this.death.normalizedTime > 1f )
		{
			if(Debug.isDebugBuild)
				Debug.Log("************** Black Phantom Died.");
			this.ChangeState(State.Dead);	
		}
	}
	
	/// <summary>
	/// Counts up for cleanUpTime (2.5 seconds) after death, then ends the level.
	/// </summary>
	private void RestingInPeace()
	{
		this.cleanupTimer		+= Time.deltaTime;
		if(this.cleanupTimer > this.cleanUpTime)
			this.OnExitLevel();
	}
	
	/// <summary>
	/// Records the win and swaps screens exactly once. Demo builds show the demo screen; otherwise
	/// the first mission is marked complete and the mission outro is shown.
	/// </summary>
	protected override void OnExitLevel()
	{
		if(!doneExit)
		{
			if(Debug.isDebugBuild)
				Debug.Log("Exit was done.");

			if(FacadeManager.dataFacade.isDemo)
			{
				FacadeManager.gameSceneFacade.gameStatsFacade.win();
				FacadeManager.screenFacade.hideAllScreens();
				FacadeManager.Instance.publicDispatchEvent("DemoScreen.showDemoScreen");
			}
			else
			{
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter("completedMission01", true, 1,0); // Done for stated mission
				FacadeManager.gameSceneFacade.gameStatsFacade.win();
				FacadeManager.screenFacade.hideAllScreens();
				FacadeManager.screenFacade.showScreen(EScreenType.MISSION_OUTRO_SCREEN);
			}
		
			doneExit				= true;
		}
	}
	
	
	/// <summary>
	/// Thin wrappers that plug the base class cuffable behaviour into the state table; a timeout
	/// without cuffs returns to PreAttack.
	/// </summary>
	private void StartCuffable(State fromState)
	{
		this.StartCuffableImpl();
	}
	
	private void WaitingForCuffs()
	{
		if(this.WaitingForCuffsImpl() == WaitingForCuffsStatus.Timeout)
			ChangeState(State.PreAttack);
	}
	
	private void StopCuffable(State toState)
	{
		this.StopCuffableImpl();
	}
	
	/// <summary>
	/// Starts the scripted ending. It resets the timers and swipe, frees the cuff camera from its
	/// target, dispatches the cutscene event, restores normal time scale, clears the player's
	/// flying cuffs, and turns the boss into untargetable Furniture without resetting its state.
	/// </summary>
	private void StartCuffed(State fromState)
	{

		if(Debug.isDebugBuild)
				Debug.Log("ENTERING LAST FLEE");

		this.cuffTimer						= 0f;

		swipe.wrapMode 						= WrapMode.ClampForever;
		swipe.normalizedTime 				= 0f;
		swipe.speed							= 0.8f;
		this.targetSpeed					= 0f;

		this.cuffCamera.target				= null;
		this.cuffCamera.useDamping			= true; 
		this.cuffCamera.orbiting 			= false;
		FacadeManager.Instance.publicDispatchEvent("Level1_1.cuffedEmCutscene");
		Time.timeScale						= 1f;
		player.KillFlyingCuffs();
		ChangeMode(AIMode.Furniture, false);
		this.targetable.isActiveTarget		= false;
		this.killedPlayer					= false;
		
		swipeAfterCuffTimer					= 0f;
		swipingAfterCuffs					= false;
		
	}
	
	/// <summary>
	/// Sends the boss along path3 at walk speed with full energy, opens the vault door with its
	/// effect and makes the player drop its lock on the boss.
	/// </summary>
	private void RunToDoor()
	{
		if(Debug.isDebugBuild)
			Debug.Log("BP Run To Door");
		
		this.patrolWhenIdle				= true;
		this.patrolPath					= path3;
		this.leavePath(true);
		this.goToPath();		

		this.energy						= this.startEnergy;
		this.targetSpeed					= walkSpeed;
		

		vaultDoor.animation.Play();
		Instantiate(vaultDoorEffect);
		// disconnect to enemy
		player.ForceTarget(null);
		player.StrafeRequested = false;
		
		
	}
	
	
	/// <summary>
	/// Scripted sequence. After 1.1 seconds the swipe starts; at half the clip the player is killed
	/// once; at the end of the clip the boss runs for the door. From then on cuffTimer (zeroed on
	/// entry) drives the ending: past 5.5 seconds vignetting rises 100 per second (50 at 6.0), and
	/// at 6.25 seconds the level ends.
	/// </summary>
	private void BeingCuffed()
	{
		this.UpdateTargetFacing();
		swipe.wrapMode 						= WrapMode.ClampForever;
		
		
		if(!swipingAfterCuffs && !killedPlayer)
		{
			swipeAfterCuffTimer += Time.deltaTime;
			if(swipeAfterCuffTimer > 1.1f)
				swipingAfterCuffs = true;
		}
		
		
		if(swipingAfterCuffs)
		{
			this.animation.CrossFade(this.swipe.name);
					
			if(!killedPlayer && swipe.normalizedTime >= 0.5f)
			{
				FacadeManager.gameSceneFacade.findPlayer().KillPlayer(true);
				killedPlayer						= true;
			}
			
			if(swipe.normalizedTime >= 1)
			{
				RunToDoor();
				swipingAfterCuffs			= false;
				this.animation.Stop(swipe.name);	
			}
		}
		else if(killedPlayer)
		{
			cuffTimer								+= Time.deltaTime;
			if(cuffTimer > 5.5f)
				vignetting.intensity 				= (cuffTimer - 5.5f) * 100;
		
			if(cuffTimer > 6.25f)
				OnExitLevel();
		}
	}
	
	/// <summary>
	/// Cuffed needs no teardown; OnExitLevel ends the level from inside the state.
	/// </summary>
	private void StopCuffed(State toState)
	{
		
	}
	
	/// <summary>
	/// Cuffs switch to Cuffed whatever the current state. Otherwise damage counts only while alive,
	/// outside Special and Cuffed, and outside Furniture mode. At zero energy in sections one and
	/// two the boss refills, drops two health pickups and goes to Special; in section three it
	/// becomes CuffReady. A hit that doesn't empty energy pulls the boss into PreAttack unless it
	/// is already in an attack state.
	/// </summary>
	public void HitByProjectile(ProjectileInfo info)
	{
		if(info.isCuffs)
		{
			if(Debug.isDebugBuild)
				Debug.Log(this.gameObject.name + " HIT BY CUFFS!!");
			
			ChangeState(State.Cuffed);
			return;
		}
		
		if(!this.Dead && this.state != State.Special && this.state != State.Cuffed && this.mode != AIMode.Furniture)
		{
			this.energy						-= info.damage;
			if(this.energy <= 0)
			{
				if(specialState != SpecialState.SectionThree)
				{
					ChangeState(State.Special);
					this.energy				= this.startEnergy;
					FacadeManager.dataFacade.pickupsFacade.spawnRandomPickups(2, this.transform.position + new Vector3(0, 1, 0), PickupType.HEALTH);
					
				}
				else
					ChangeState(State.CuffReady);
				
			}
			else
			{
				if(this.state != State.PreAttack && this.state != State.Attack && this.state != State.WalkAndFire && this.state != State.SwipeAndRetreat && this.state != State.JumpSmash)
					ChangeState(State.PreAttack);
			}
		}
	}
	
	
	/// <summary>
	/// Predicts the energy after one projectile without applying any damage.
	/// </summary>
	public float HealthAfterProjectileHit(Projectile projectile)
	{
		return this.energy - projectile.info.damage;
	}
	
	/// <summary>
	/// Sums the damage of all given projectiles against current energy; an empty array returns the
	/// current energy.
	/// </summary>
	public float HealthAfterProjectileHits(Projectile[] projectiles)
	{
		float energyRemaining			= this.energy;
		
		foreach(Projectile projectile in projectiles)
		{
			energyRemaining				-= projectile.info.damage;
		}
		return energyRemaining;
	}
	
	/// <summary>
	/// Returns home if homing data enabled it, otherwise falls back to Idle.
	/// </summary>
	private void OnLostTarget()
	{
		if(this.returnHome)
			ChangeState(State.Home);
		else
			ChangeState(State.Idle);
	}
	
	/// <summary>
	/// Places the boss at its home position and starts over from Idle.
	/// </summary>
	private void Respawn()
	{
		this.transform.position		= this.homePosition;
		ChangeState(State.Idle);
	}
	
	/// <summary>
	/// accuracy acts as a hit probability: with accuracy 0.8, about one shot in five is turned 5
	/// degrees left or right about the vertical axis.
	/// </summary>
	private Vector3 GetProjectileDirectionFrom(Vector3 gunBarrelPosition)
	{
		Vector3 projectileDirection									= (target.BodyAimPosition - gunBarrelPosition).normalized;
		
		if(UnityEngine.Random.value > this.accuracy)
			projectileDirection										= (UnityEngine.Random.value > 0.5f?  Quaternion.Euler(0, -5, 0) : Quaternion.Euler(0, 5, 0)) * projectileDirection;
		
		return projectileDirection;
	}
	
	/// <summary>
	/// Maps scene event names to modes. Taunt switches to Attack without resetting the state and
	/// starts the taunt; "Start New Stage" resets into Attack and restores the lasers and
	/// checkpoint for the current section.
	/// </summary>
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
		switch (gameSceneEvent.eventType)
		{
		case "Furniture":
			this.ChangeMode(AIMode.Furniture);
			break;
		case "Flee":
			this.ChangeMode(AIMode.Flee);
			break;
		case "Attack":
			this.ChangeMode(AIMode.Attack);
			patrolWhenIdle		= true;
			break;
		case "Taunt":
			if(Debug.isDebugBuild)
				Debug.Log("BP Taunt");
			this.ChangeMode(AIMode.Attack, false);
			ChangeState(State.Taunting);
			break;
		case "Defend":
			this.ChangeMode(AIMode.Defend);
			break;
		case "Patrol":
			this.ChangeMode(AIMode.Furniture);
			patrolWhenIdle		= true;
			break;
		case "Start New Stage":
			if(Debug.isDebugBuild)
				Debug.Log("Start Next Stage!");
			this.ChangeMode(AIMode.Attack);
			HandleSpecialStateChanges();
			break;
		}
		
	}
		
	/// <summary>
	/// Values double as indexes into stateMachine, so adding or reordering members needs the same
	/// change in Awake.
	/// </summary>
	public enum State
	{
		Inactive,
		Idle,
		Patrol,
		Chase,
		Home,
		PreAttack,
		Attack,
		Die,
		Dead,
		
		CuffReady,
		Cuffed,
		
		Special,
		Taunting,
		SwipeAndRetreat,
		JumpSmash,
		WalkAndFire,
	}
	
	/// <summary>
	/// One row of the state table; any of the three callbacks may be null.
	/// </summary>
	internal struct StateNode
	{
		public EnterState enterFn;
		public UpdateState updateFn;
		public ExitState exitFn;
		
		public StateNode(EnterState enter, UpdateState update, ExitState exit)
		{
			this.enterFn	= enter;
			this.updateFn	= update;
			this.exitFn		= exit;
		}
	}
	
	internal delegate void EnterState(State fromState);
	internal delegate void ExitState(State toState);
	internal delegate void UpdateState();
	
	
	
	/// <summary>
	/// StartAttacking only ever picks Fire or Spiders.
	/// </summary>
	public enum AttackMode
	{
		Fire,
		Spiders,
		Swipe,
		Pound,
	}
	
	
	/// <summary>
	/// Boss section. Only the move from SectionThree to zero energy leads to cuffing instead of
	/// Special.
	/// </summary>
	private enum SpecialState
	{
		SectionOne,
		SectionTwo,
		SectionThree
	}
	
	
	/// <summary>
	/// Phases in the order JumpSmashUpdate moves through them.
	/// </summary>
	public enum JumpSmashSwipeState
	{
		PRE_JUMP_CROUCH,
		JUMP_ASCENDING,
		JUMP_DECENDING,
		POST_JUMP_CROUCH
	}
	
	
	
	
	/// <summary>
	/// SWIPING runs until 80% of the swipe clip; WALKING_BACKWARDS then lasts up to
	/// walkBackwardsTime.
	/// </summary>
	public enum SwipeAndRetreatState
	{
		SWIPING,
		WALKING_BACKWARDS,
	}
}
