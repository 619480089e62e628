/*
 * Runs a boss fight as a table-driven state machine on top of BossController. Start enters Idle
 * and dispatches the intro event, and scene events push the boss into ExitHole, FleeToHole or Hit.
 * UpdateStateMachine runs the current state's update delegate each frame. A round goes ExitHole,
 * SwimToCrag, PreAttack, Attack or WeakAttack, then FleeToHole. A hit reaction leads to CuffReady
 * once energy has reached zero, and a cuff hit there moves the boss to Cuffed. Damage arrives
 * through the IProjectileTarget methods, and hole and crag positions are children of the
 * ProjectilePicker's current transform.
 */
using UnityEngine;
using ZALVITIA;

[AddComponentMenu("Characters/Enemies/Enemy")]
public class GameItem_JawBlade : BossController, IProjectileTarget
{
	AnimationState hitReaction;
	AnimationState swimAnim;
	AnimationState attackAnim;
	AnimationState idleAnim;

	/// <summary>
	/// Values index stateMachine directly, so this order must match the StateNode array built in
	/// Awake, and Inactive must stay 0.
	/// </summary>
	public enum State
	{
		// Combat States
		Inactive = 0,
		Idle,
		SwimToCrag,
		ExitHole,
		FleeToHole,
		PreAttack,
		Attack,
		WeakAttack,
		Hit,
		CuffReady,
		Cuffed,
	};
	
    // Animation names
    private static string ANIM_NAME_CUFFABLE   = "jawblade_dazed";
    private static string ANIM_NAME_CUFFED     = "jawblade_cuffed";
    private static string ANIM_NAME_ATTACK     = "jawblade_attack";
    private static string ANIM_NAME_HIT_REACTION = "jawblade_hit_reaction";
    
    // *** Enemy State Machine Setup ***
	StateNode[] stateMachine;
	/// <summary>
	/// Guards OnExitLevel so the win, mission stats and outro screen are recorded only once.
	/// </summary>
	bool doneExit;
	// States..
	internal delegate void UpdateState();
    internal delegate void EnterState(State fromState);
    internal delegate void ExitState(State toState);

    /// <summary>
    /// Any delegate may be null; ChangeState skips a null enter or exit, and a null update leaves
    /// the state idle each frame.
    /// </summary>
    internal struct StateNode
    {
        public EnterState enterFn;
        public UpdateState updateFn;
        public ExitState exitFn;

        public StateNode(EnterState enter, UpdateState update, ExitState exit)
        {
            enterFn = enter;
            updateFn = update;
            exitFn = exit;
        }
    }
	// **
	
	ProjectilePicker projectilePicker;
	/// <summary>
	/// Switches FleeingToHole from approaching the hole to the final dash.
	/// </summary>
	bool zoomingUpHole;
	/// <summary>
	/// Holds the rotate speed read from data, so StopHoleFlee can restore it after
	/// zoomUpHoleRotateSpeed has overridden it.
	/// </summary>
	float initialRotateSpeed;
	float attackDamage;
	float rockDamage;
	/// <summary>
	/// Shared data flag: init sets it false, HitByDamage sets it true once energy reaches zero, and
	/// BeingHit reads it to choose CuffReady over WeakAttack.
	/// </summary>
	TreeItem isCuffable;
	ThirdPersonPlayerAttack attack;

    // *** Notable Members
    private bool isIntroCutscene = true;
    
    /// <summary>
    /// rangeToZoomUpHole, rangeToSlow and rangeToWait are compared against sqrDistanceToTarget, not
    /// against a plain distance.
    /// </summary>
    public float rangeToZoomUpHole = 4f;
    public float holeDistance = 15f;
    public float zoomUpHoleRotateSpeed = 250f;
    public float fleeSpeed = 8f;
    public float fleeTime = 1.5f;
    public float rangeToSlow = 9;
    public float rangeToWait = 1.5f;
    public float attackWaitTime = 5f;
    public float attackSpeed = 24f;
    public float attackTimeOut = 2.5f;

    // Dynamic State Members
    public State state;
    UpdateState currentStateUpdateDelegate;
    // some float vars
    float attackTimer;
    /// <summary>
    /// Set when the intro exit reaches the hole; ExitingHole then only faces the target until
    /// StartExitHole clears it.
    /// </summary>
    bool introWait;
    /// <summary>
    /// False only before the first hole exit; every later exit runs at double runSpeed.
    /// </summary>
    bool speedUpExit;
    float fleeTimer;
    /// <summary>
    /// Makes FleeingToHole do nothing after the dash, leaving the boss stopped until another state
    /// is entered.
    /// </summary>
    bool stopFleeing;

    // animation implementation
    private float attackAnimStartTime;
    private bool weakAttack;

    private float cuffableTimer;
    private bool cuffableOn;

    // prefab update: Allows the gameobject to be preload in the root
    // and synced with the system without having to set properties in
    // the inspector
    public void preInit()
    {
        // Collects every child whose name contains "CON_".
        connectors = GameItem.findAllChildrenWhosNameIncludes(gameObject, "CON_");
    }

    public override void init(TreeItem treeItemReference)
    {
        this.treeItemReference = treeItemReference;

        kS = FacadeManager.kickStart;
        enemyType = "JawBlade";
        TreeItem enemyItem = FacadeManager.dataFacade.getItem("enemyFacade." + enemyType);

        if (enemyItem != null)
        {
            InitJawBlade(enemyItem);
        }
        else if (Debug.isDebugBuild)
        {
            Debug.LogError("Could not find facade information for enemy type: " + enemyType);
        }

        // The shared flag is reset on each init, so a new fight always starts not cuffable.
        isCuffable = FacadeManager.Instance.getItem("facades.cutSceneFacade.JawbladeHit.isCuffable");
        isCuffable.Value.Bool = false;

        collider.enabled = true;
    }
    
    private void InitJawBlade(TreeItem enemyItem)
    {
    	if (Debug.isDebugBuild) {
        	Debug.Log ("Init Jawblade Script!");
        }
        TreeItem motionItem = enemyItem.getItem("motion");
        if (motionItem != null)
    	{
    	    if (Debug.isDebugBuild) {
    			Debug.Log ("Found Motion Info");
            }
			rotateSpeed = motionItem.getItem("rotateSpeed").Value.Float;
			if (Debug.isDebugBuild) { 
				Debug.Log ("Set rotateSpeed to " + rotateSpeed);
			}
			speedSmoothing = motionItem.getItem("speedSmoothing").Value.Float;
			runSpeed = motionItem.getItem("runSpeed").Value.Float;
			walkSpeed = motionItem.getItem("walkSpeed").Value.Float;
			gravity = motionItem.getItem("gravity").Value.Float;
			fleeUpdateInterval = motionItem.getItem("fleeUpdateInterval").Value.Float;
			cowerDistance = motionItem.getItem("cowerDistance").Value.Float;
		}
		initialRotateSpeed = rotateSpeed;
		detectDistance = enemyItem.getItem("detectionRadius").Value.Float;
		
		TreeItem deathItem = enemyItem.getItem("death");
		if (deathItem != null)
    	{
    		energy = deathItem.getItem("energy").Value.Float;
    		
    		// Energy scales with the player level bonus, e.g. 100 with a multiplier of 0.2 gives
    		// 120; startEnergy keeps the scaled value.
    		energy += energy * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier;
    		
    		startEnergy = energy;
			numberOfPickupsToDrop = deathItem.getItem("numberOfPickupsToDrop").Value.Int;
			cleanUpTime = 2.5f;
			respawnAtCleanUp = false;
		}
		attackDamage = enemyItem.getItem("attackDamage").Value.Float;
		// Attack damage gets the same level scaling, while rock damage from hit reactions does
		// not.
		attackDamage += attackDamage * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier;
		rockDamage = enemyItem.getItem("rockDamage").Value.Float;
		
		FacadeManager.setLayerOnGameObejctAndChildren(gameObject, FacadeManager.ENEMY_LAYER);
    }

    // *** Custom Methods & Functions
    // prepare the state machine the following are pairs: an update function and an exit triggering function
    void Awake ()
    {
        FindTarget();

    	// initialize all states
        stateMachine = new StateNode[]
        {
            new StateNode(null, null, null),
            new StateNode(StartIdle, Idling, Stop),
            new StateNode(StartCragSwim, SwimmingToCrag, Stop),
            new StateNode(StartExitHole, ExitingHole, Stop),
            new StateNode(StartHoleFlee, FleeingToHole, StopHoleFlee),
            new StateNode(StartAttackWait, WaitingToAttack, StopFighting),
            new StateNode(StartAttacking, Attacking, StopFighting),
            new StateNode(StartWeakAttacking, WeakAttacking, StopFighting),
            new StateNode(StartBeingHit, BeingHit, StopBeingHit),
            new StateNode(StartCuffable, WaitingForCuffs, StopCuffable),
            new StateNode(StartCuffed, BeingCuffed, StopCuffed)
        };
    }
	
    /// <summary>
    /// The old state's exit runs first, then the new update delegate is installed and the new enter
    /// runs. state is assigned last, so inside an enter function it still holds the previous value.
    /// Requesting the current state is ignored, so a state can't be re-entered to restart it.
    /// </summary>
    void ChangeState(State toState)
    {
    	// do nothing if the state does not change
    	if (state == toState) {
    	    return;
    	}
    	
    	State fromState = state;
    	
    	if (showDebug && Debug.isDebugBuild) {
			Debug.Log (gameObject.name + ": " + fromState + " -> " + toState);
		}
    	// execute the exit function of previous state (if any)
        if (stateMachine[(int)fromState].exitFn != null)
            stateMachine[(int)fromState].exitFn(toState);
        
        currentStateUpdateDelegate = stateMachine[(int)toState].updateFn;
        
        // execute the entering function of the new state (if any)
        if (stateMachine[(int)toState].enterFn != null)
            stateMachine[(int)toState].enterFn(fromState);
        
        // change the new state
        state = toState;
    }

    protected override void Start()
    {
    	if (Debug.isDebugBuild) {
        	Debug.Log ("* S T A R T -- JB");
        }
        base.Start();
        
        // when hit by cuffs, the camera will look at this target
        bossCuffCameraTarget = transform.Find("root/pelvis/midSpine");
            
        InitAnimations();
        
        // set the initial state
        state = State.Inactive;
        // set the initial mode
        ChangeMode(AIMode.Furniture, true);
        // initial targetableer target state
        targetable.Shootable = this;
        targetable.isActiveTarget = false;

        // enable the invisible wall across the boss room
        Collider wall = GameObject.Find("Boss/Boss Door Collision").collider;
        if (wall == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Could not find Jawblade's boss door collider!");
            }
        }
        else
        {
            wall.enabled = true;
        }
        
        projectilePicker = GameObject.Find("Boss/Shoot Points").GetComponent<ProjectilePicker>();
        
        DisableController("gravity");
        npcMovement = NPCMovement.XYZ;
        // start with the intro cutscene
        isIntroCutscene = true;
        
        // Chooses the shoot point whose Hole and Waypoint children the rounds use.
        projectilePicker.PickByName("Shoot Point 03");
        ChangeState(State.Idle);
        FacadeManager.Instance.publicDispatchEvent("Level2_1.jawbladeIntro");
        
        attack = player.GetComponent<ThirdPersonPlayerAttack> ();
        // Aiming stays off until PreAttack or CuffReady enables it.
        attack.enableAiming = false;
    }
    
    void InitAnimations ()
    {
    	// Higher layers take precedence in legacy Animation, so the cuff clips (40) override the
    	// hit reaction (30), which overrides the attack (1).
    	attackAnim = animation [ANIM_NAME_ATTACK];
    	attackAnim.layer = 1;
    	
    	hitReaction = animation[ANIM_NAME_HIT_REACTION];
		hitReaction.layer = 30;
		
    	cuffableAnim = animation[ANIM_NAME_CUFFABLE];
		cuffableAnim.layer = 40;
		cuffedAnim = animation[ANIM_NAME_CUFFED];
		cuffedAnim.layer = 40;
    }

  	// perform the current state function call
    protected override void UpdateStateMachine()
    {
        // Inactive is only a reset point: the next update moves on to Idle at once.
        if (state == State.Inactive)
		    ChangeState (State.Idle);
        if (currentStateUpdateDelegate != null)
            currentStateUpdateDelegate();
    }
    
    void ChangeMode(AIMode _mode, bool changeState = true)
    {
    	if (mode == _mode) {
    	    return;
    	}
    	
    	if (showDebug && Debug.isDebugBuild) {
			Debug.Log (gameObject.name + ": " + mode + " -> " + _mode + " (mode)");
		}
    	mode = _mode;
    	// Resetting to Inactive makes the next UpdateStateMachine restart from Idle; callers that
    	// must keep the current state pass false.
    	if (changeState) {
			leavePath();
    		ChangeState (State.Inactive);
		}
    }
    
    void Stop (State fromState)
    {
    	targetSpeed = 0;
    }
    
    void Walk (State fromState)
    {
    	targetSpeed = walkSpeed;
    }
    
    // *** Hit Reaction ***
    void StartBeingHit (State fromState)
    {
    	targetSpeed = 0;
		
		// Restarts the clip at three quarters speed; ClampForever holds the last pose instead of
		// looping.
		hitReaction.wrapMode = WrapMode.ClampForever;
		hitReaction.normalizedTime = 0.0f;
		hitReaction.normalizedSpeed = 0.75f;
		
		// Rock damage is applied on entry; because state still holds the previous value here,
		// HitByDamage's Cuffed check sees the state being left.
		HitByDamage(rockDamage, false);
		
		attack.ForceTarget (targetable);
    }
    
    void BeingHit ()
    {
    	animation.CrossFade(hitReaction.name);
    	// Once the reaction has played through, the shared flag chooses: a cuffable boss waits for
    	// cuffs, and any other boss makes a weakened counter-attack.
    	if (hitReaction.normalizedTime > 1.0f)
		{
			if (isCuffable.Value.Bool == true)
			{
				ChangeState (State.CuffReady);
			}
			else
			{
				ChangeState (State.WeakAttack);
			}
		}
    }
    
    void StopBeingHit (State toState)
    {
    	animation.Stop(hitReaction.name);
    }
    
    void StartIdle (State fromState)
    {
    	targetSpeed = 0;
    }
    
    void Idling ()
    {
    	UpdateTargetFacing ();
    }

    // place the jawblade near the hole, to prepare for a quick swim exit
    void LineUpForHoleExit ()
    {
    	Transform holeTransform = projectilePicker.CurrentTransform.FindChild ("Hole");
    	// Places the boss holeDistance units out along the hole's forward axis and facing back
    	// along it, e.g. 15 units out with the default, so ExitingHole swims straight at the hole.
    	transform.position = holeTransform.position + holeTransform.forward * holeDistance;
    	transform.rotation = Quaternion.LookRotation(-holeTransform.forward);
    	targetDirection = moveDirection = -holeTransform.forward;
    }

    void StartExitHole (State fromState)
    {
    	if (speedUpExit)
    	{
    		// Only the first exit uses runSpeed; the flag then makes every later exit twice as
    		// fast.
    		targetSpeed = runSpeed * 2;
    	}
    	else 
    	{
    		targetSpeed = runSpeed;
    		speedUpExit = true;
    	}
    	
    	LineUpForHoleExit();
		introWait = false;
    	
    	player.StrafeRequested = true;
    }
    
    void ExitingHole ()
    {
    	if (introWait == true)
    	{
    		targetSpeed = 0;
    		UpdateTargetFacing ();
    		return;
    	}
    	Transform holeTransform = projectilePicker.CurrentTransform.FindChild ("Hole");
    	
    	UpdatePositionFacing (holeTransform.position);
    	
    	if (sqrDistanceToTarget < 1.6f)
    	{
    		// The intro exit stops at the hole and waits; only later exits go on to the crag and
    		// move the player to heroCuffPosition.
    		if (isIntroCutscene)
    		{
    			introWait = true;
    			isIntroCutscene = false;
    		}
    		else 
    		{
    			ChangeState(State.SwimToCrag);
    			player.Teleport (heroCuffPosition);
    			FacadeManager.Instance.publicDispatchEvent("Level2_1.transitionToPlayerTargetCamera");
    		}
    	}
    }
    
    void StartHoleFlee (State fromState)
    {
    	// After an attack or an exit, the boss turns faster and drops to zero speed so that it
    	// swings around sharply before fleeing.
    	if (fromState == State.Attack || fromState == State.WeakAttack || fromState == State.ExitHole)
    	{
    		rotateSpeed = zoomUpHoleRotateSpeed;
    		moveSpeed = 0;
    	}
    	targetSpeed = walkSpeed;
    	zoomingUpHole = false;
    	
    	player.StrafeRequested = false;
    	collider.enabled = true;
    	
    	stopFleeing = false;
    }
    
    void FleeingToHole ()
    {
    	if (stopFleeing == true)
    		return;
    	Transform holeTransform = projectilePicker.CurrentTransform.FindChild ("Hole");
    	if (zoomingUpHole == true)
    	{
    		// The dash aims at the point holeDistance out along the hole's forward axis, at twice
    		// fleeSpeed (16 with the defaults).
    		targetSpeed = fleeSpeed * 2;
    		UpdatePositionFacing(holeTransform.position + holeTransform.forward * holeDistance);
    		fleeTimer += Time.deltaTime;
    		// With fleeTime 1.5 the dash lasts about one and a half seconds before the boss stops
    		// in place.
    		if (fleeTimer > fleeTime)
    		{
    			stopFleeing = true;
    			moveSpeed = 0;
    			targetSpeed = 0;
    		}
    	}
    	else 
    	{
	    	UpdatePositionFacing(holeTransform.position);
    		
    		if (sqrDistanceToTarget > rangeToZoomUpHole) 
    		{
    			targetSpeed = fleeSpeed;
    		}
    		else
    		{
	    		zoomingUpHole = true;
	    		// The collider is off during the dash; StopHoleFlee turns it back on when another
	    		// state is entered.
	    		collider.enabled = false;
	    		rotateSpeed = zoomUpHoleRotateSpeed;
	    		fleeTimer = 0;
	    	}
    	}
    }
    
    void StopHoleFlee (State toState)
    {
    	rotateSpeed = initialRotateSpeed;
    	collider.enabled = true;
    }
    
    void StartCragSwim (State fromState)
    {
		targetSpeed = runSpeed;
		// Stays untouchable while swimming; Attack, WeakAttack and flee turn the collider back on.
		collider.enabled = false;
		
		attack.ForceTarget (projectilePicker.CurrentTargetable);
		attack.enableAiming = false;
    }
    
    void SwimmingToCrag ()
    {
    	Transform cragTransform = projectilePicker.CurrentTransform.FindChild ("Waypoint");
    	
    	UpdatePositionFacing(cragTransform.position);
    	// Beyond rangeToSlow it swims at walk speed, and closer in it creeps at a fifth of that
    	// until inside rangeToWait.
    	if (sqrDistanceToTarget > rangeToSlow) {
    		targetSpeed = walkSpeed;
    	} else {
    		targetSpeed = walkSpeed * 0.2f;
    	}
    	if (sqrDistanceToTarget < rangeToWait) {
    		ChangeState (State.PreAttack);
    	}
    }
    
    void StartAttackWait (State fromState)
    {
    	targetSpeed = 0;
    	attackTimer = 0;
    	
    	// E.g. a wait of 5 s and a 1.5 s clip start the clip at 3.5 s.
    	attackAnimStartTime = attackWaitTime - attackAnim.clip.length;
    	if (attackAnimStartTime < 0)
    	{
    		if (Debug.isDebugBuild) Debug.LogWarning("JawBlade Attack time is shorter than the attack animation length");
    		// A clip longer than the wait raises the public attackWaitTime itself, so later rounds
    		// keep the longer wait.
    		attackWaitTime = attackAnim.clip.length;
    		attackAnimStartTime = 0;
    	}
    	attackAnim.normalizedTime = 0;
    	
    	attack.enableAiming = true;
    	attack.ForceTarget (projectilePicker.CurrentTargetable);
    }
    
    void WaitingToAttack ()
    {
    	UpdateTargetFacing ();
    	attackTimer += Time.deltaTime;
    	// animation should start in (attackWaitTime - animationClip.length) seconds (before attackWaitTime is finished)
		if (attackTimer >= attackAnimStartTime) {
			// The attack begins only after the clip has played through.
			animation.CrossFade(attackAnim.name);
			if (attackAnim.normalizedTime >= 1) {
				ChangeState (State.Attack);
			}
    	}
    }
    
    void StartAttacking (State fromState)
    {
    	weakAttack = false;
    	targetSpeed = attackSpeed;
    	attackTimer = 0;
    	
    	FacadeManager.Instance.publicDispatchEvent("Level2_1.jawbladeCueAttack");
    	FacadeManager.Instance.publicDispatchEvent("Level2_1.moveToGameCamera");
    	
    	collider.enabled = true;
    	player.StrafeRequested = false;
    	attack.ForceTarget (targetable);
    }
    
    void Attacking ()
    {
    	UpdateTargetFacing ();
    	
    	if (sqrDistanceToTarget < 1)
    	{
    		// The state changes before the hit; StartHoleFlee doesn't touch weakAttack, so
    		// HitPlayer still sees which attack landed.
    		ChangeState (State.FleeToHole);
    		HitPlayer ();
    	}
    }
    
    void StartWeakAttacking (State fromState)
    {
    	weakAttack = true;
    	targetSpeed = attackSpeed * rechaseDistanceSqr;
    	attackTimer = 0;
    	
    	collider.enabled = true;
    	player.StrafeRequested = false;
    }
    
    void WeakAttacking ()
    {
		UpdateTargetFacing ();
		
    	attackTimer += Time.deltaTime;
    	
		if (sqrDistanceToTarget < 1) {
			ChangeState (State.FleeToHole);
			HitPlayer ();
		} else if (attackTimer >= attackTimeOut) {
			ChangeState (State.FleeToHole);
		}
    }
    
    void HitPlayer()
    {
    	float damage = attackDamage;
    	if (weakAttack)
    	{
    		// A weak attack deals half, e.g. 10 scaled damage becomes 5.
    		damage *= 0.5f;	
    	}
		attack.HitByDamage (damage);
	}
    
    void StopFighting (State toState)
    {
    	animation.Stop(attackAnim.name);
    }

    protected override void OnExitLevel()
    {
    	// Later calls do nothing once the first exit is recorded.
    	if (doneExit == false)
    	{
    		if (Debug.isDebugBuild) Debug.Log ("Exit was done.");
	        FacadeManager.gameSceneFacade.gameStatsFacade.win ();
	        FacadeManager.screenFacade.hideAllScreens();
	        FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter("completedMission02", true, 1, 0);
		    FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("mission02plays", 1);
	        FacadeManager.screenFacade.showScreen(EScreenType.MISSION_OUTRO_SCREEN);
	        doneExit = true;
        }
    }
    
    // *** CUFF STATE ***
    void StartCuffable (State fromState)
    {
    	cuffableTimer = 0;
    	cuffableOn = false;
    	
    	attack.enableAiming = true;
    }
    
    void WaitingForCuffs ()
    {
    	if (cuffableOn == false)
    	{
    		cuffableTimer += Time.deltaTime;
    		// The cuffable setup starts only after the boss has been in this state for one second.
    		if (cuffableTimer > 1f)
    		{
    			StartCuffableImpl ();
    			cuffableOn = true;
    		}
    	}
    	else if (WaitingForCuffsImpl () == WaitingForCuffsStatus.Timeout)
    	{
			ChangeState (State.PreAttack);
    	}
    }
    
    void StopCuffable (State toState)
    {
    	StopCuffableImpl ();
    }

    void StartCuffed(State fromState)
    {
        // Switches to Furniture mode without a state reset, since a reset would throw the boss out
        // of Cuffed.
        ChangeMode(AIMode.Furniture, false);
        StartCuffedImpl();
        
        // play the "cuffed" animation on the cuffs object
        cuffsOnBoss.animation["jawblade_cuffed_loop"].layer = 100;
    }

    void BeingCuffed()
    {
    	BeingCuffedImpl();
    	cuffsOnBoss.animation.CrossFade("jawblade_cuffed_loop");
    	
    	// we need to zoom up
    	if (shownVictory)
    	{
    		// Once victory has been shown, the very narrow field of view zooms the cuff camera in
    		// tight.
    		cuffCamera.camera.fieldOfView = 5.5f;
    	}
    }

    void StopCuffed(State toState)
    {
        StopCuffedImpl();
    }
    
    // IProjectileTarget
    public void HitByDamage(float damage, bool isCuffs)
    {
        // Hits are ignored once the boss is dead or cuffed.
        if (Dead || state == State.Cuffed) {
        	// already dead..
        	return;
        }
        // Cuffs count only in CuffReady, where they cuff without damage; at any other time they
        // deal damage like any other hit.
        if (state == State.CuffReady && isCuffs)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + " HIT BY CUFFS!!");
            }
			ChangeState(State.Cuffed);
			return;
        }

        energy -= damage;
        if (Debug.isDebugBuild)
        {
            Debug.Log("Jawblade damaged by " + damage + ", energy left: " + energy);
        }
		
		// Reaching zero only sets the shared flag; the switch to CuffReady happens when the next
		// hit reaction ends.
		if (energy <= 0)
		{
			isCuffable.Value.Bool = true;
		}
    }
    
    public void HitByProjectile(ProjectileInfo info)
    {
        HitByDamage(info.damage, info.isCuffs);
    }
    
    public float HealthAfterProjectileHit(Projectile projectile)
    {
        // A prediction that doesn't apply damage, e.g. energy 30 and a 12-damage projectile gives
        // 18.
        return energy - projectile.info.damage;
    }
    
    public float HealthAfterProjectileHits(Projectile[] projectiles)
    {
        // Damages are summed without applying them, e.g. energy 30 with hits of 12 and 10 gives 8;
        // the result may go negative.
        float theoreticalEnergy = energy;
        foreach(Projectile projectile in projectiles)
			theoreticalEnergy -= projectile.info.damage;
        return theoreticalEnergy;
    }
    
    private void OnLostTarget()
    {
        ChangeState(State.Idle);
    }

    private void Respawn()
    {
        // respawn
        transform.position = homePosition;
        ChangeState(State.Idle);
    }
    
    
    private Vector3 GetProjectileDirectionFrom(Vector3 gunBarrelPosition)
    {
        Vector3 projectileStartDirection = (target.BodyAimPosition - gunBarrelPosition).normalized;
        
        // With accuracy 0.8 about one shot in five is turned 5 degrees left or right, each side
        // equally likely.
        if(Random.value > accuracy)
        {
            Quaternion randomRotation = Quaternion.identity;
            
            if (Random.value > 0.5f) {
            	randomRotation = Quaternion.Euler(0, -5,0);
            } else {
            	randomRotation = Quaternion.Euler(0, 5, 0);
            }
            projectileStartDirection = randomRotation * projectileStartDirection;
        }
        return projectileStartDirection;
    }

    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        // Unknown event types are ignored; "Furniture" resets through Inactive back to Idle.
        switch (gameSceneEvent.eventType)
        {
            	case "Furniture":
            		ChangeMode(AIMode.Furniture, true);
            		break;
        		case "moveToAttack":
        			ChangeState(State.ExitHole);
        			break;
				case "fleeToHole":
					ChangeState(State.FleeToHole);
					break;
				case "hitReaction":
					ChangeState(State.Hit);
					break;
            default:
                break;
        }
    }
    
}
