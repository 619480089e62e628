/*
 * Drives an enemy spider through a state machine built from a table. Each State value indexes a
 * StateNode holding enter, per-frame update and exit delegates, and ChangeState runs the old
 * state's exit, swaps the update delegate, then runs the new state's entry. UpdateStateMachine
 * calls the current update, and the update methods read shared perception fields such as
 * canSeeTarget and sqrDistanceToTarget to pick the next state. Scene events change the AI mode,
 * which resets the spider to Inactive so it comes back in through Idle. In combat the spider waits
 * and strafes, leaps and then scoots back; a projectile hit leads to Die, Dead, and then respawn
 * or destruction.
 */
using UnityEngine;
using System;

[AddComponentMenu("Characters/Enemies/Spider")]
[RequireComponent(typeof(CharacterController))]
public class GameItem_Spider : NPCController, IProjectileTarget
{
	/// <summary>
	/// The order of these values must match the StateNode array built in Awake, because ChangeState
	/// indexes that array with (int)state; moving a value without moving its node pairs it with the
	/// wrong delegates.
	/// </summary>
	public enum State
	{
		Inactive,
		Idle,
		Patrol,
		Chase,
		Scoot,
		Flee,
		Home,
		PreAttack,
		Attack,
		Die,
		Dead,
		WaitingForOrders
	}
	
	private const float attackThreshold = 1.25f;
	/// <summary>
	/// Squared form of attackThreshold (1.5625), so Attacking can subtract it from
	/// attackDistanceSqr without taking a square root.
	/// </summary>
	private const float attackThresholdSqr = 1.25f*1.25f;
	
	private AnimationState spiderIdle;
	private AnimationState spiderSkitter;
	private AnimationState spiderLeap;
	private AnimationState spiderLookAround;
	private AnimationState spiderDeath;
	
	private StateNode[] stateMachine;
	public State state = State.Inactive;
	private UpdateState currentStateUpdateDelegate;
	
	private float attackTimer = 0;
	private float reactTimer = 0;
	private float skitterAnimSpeed = 1f;
	private Transform root;
	
	private bool flying = false;
	
	/// <summary>
	/// idleLookAtTime holds an absolute Time.time deadline while waiting for orders and 0
	/// otherwise; Idling treats any nonzero value as a wait still pending.
	/// </summary>
	private float idleLookAtTime = 0;
	private float idleLookAtDuration = 0;
	
	//-------------------------------
	// Startup
	//-------------------------------
	
	void Awake()
	{
		FindTarget();
		
		// Index 0 is Inactive and has no delegates, so nothing runs until UpdateStateMachine moves
		// the spider to Idle. Exit functions receive the next state and enter functions receive
		// the previous one.
		stateMachine = new StateNode[] 
		{
			new StateNode(null, null, null),
	
			new StateNode(StartIdle, Idling, Stop),
			new StateNode(Walk, Patrolling, Stop),
			new StateNode(Run, Chasing, Stop),
			new StateNode(RunBack, Scooting, StopBack),
			new StateNode(Run, Fleeing, null),
			new StateNode(Walk, GoingHome, null),
			new StateNode(StartAttackWait, WaitingToAttack, null),
			new StateNode(StartAttacking, Attacking, StopFighting),
			new StateNode(StartDying, Dying, Die),
			new StateNode(null, RestingInPeace, Resurrect),
			new StateNode(StartWaitingForOrders, UpdateWaitingForOrders, null),
		};
	}
	
	/// <summary>
	/// The duration is only stored here, and StartWaitingForOrders turns it into a deadline. If the
	/// spider is already waiting, ChangeState returns early and the old deadline stays.
	/// </summary>
	public void WaitForOrders( float duration )
	{
		idleLookAtDuration = duration;
		ChangeState(State.WaitingForOrders);
	}
	
	void ChangeState(State toState)
	{
		// A request for the current state is ignored, so update methods can ask for a state every
		// frame without its enter and exit running again.
		if (state == toState) return;
		
		State fromState = state;
		if (showDebug && Debug.isDebugBuild) Debug.Log(gameObject.name + ": "+fromState+" -> "+toState);
		
		// we want to use repeat-calls to UpdateStateMachine as a "second update" (for animations), but we don't want to 
		// repeat timer-based actions. So we need to guard that.
		
		if (stateMachine[(int)fromState].exitFn != null) stateMachine[(int)fromState].exitFn(toState);
		
		currentStateUpdateDelegate = stateMachine[(int)toState].updateFn;
		
		// state is assigned only after enterFn runs, so while an enter function runs the state
		// field still reads the previous state.
		if (stateMachine[(int)toState].enterFn != null) stateMachine[(int)toState].enterFn(fromState);

		state = toState;
	}
	
    protected override void InitEnemy(TreeItem enemyItem)
	{
		base.InitEnemy(enemyItem);
		FacadeManager.setLayerOnGameObejctAndChildren(gameObject, FacadeManager.ENEMY_LAYER);
	}
	
	protected override void Start()
	{
		base.Start();
		
		InitAnimations();
		
		state = State.Inactive;
		
		strafeMultiplier = 0.5f;
		
		targetable.Shootable = this;
	}
	
	void LateUpdate()
	{
		// LateUpdate runs after animation is applied, so this cancels any offset the leap clip
		// gives the "root" child, while Fling moves the spider itself.
		if (state == State.Attack)
		{
			root.localPosition = new Vector3(0, 0, 0);
		}
	}
	
	void InitAnimations()
	{
		root = transform.FindChild("root");
		
		// Higher layers override lower ones in the legacy Animation component, so death (100)
		// beats leap (3), skitter (2), idle (1) and look-around (0).
		spiderIdle = animation["spider_idle"];
		spiderIdle.layer = 1;
		spiderIdle.wrapMode = WrapMode.Loop;
		spiderIdle.normalizedTime = 0;
		
		spiderSkitter = animation["spider_skitter"];
		spiderSkitter.layer = 2;
		spiderSkitter.wrapMode = WrapMode.Loop;
		spiderSkitter.normalizedTime = 0;
		
		spiderLeap = animation["spider_leap"];
		spiderLeap.layer = 3;
		// ClampForever holds the last leap frame until StopFighting stops the clip when the spider
		// leaves Attack.
		spiderLeap.wrapMode = WrapMode.ClampForever;
		spiderLeap.normalizedTime = 0;
		animation.Stop(spiderLeap.name);
		
		spiderLookAround = animation["spider_look_around"];
		spiderLookAround.layer = 0;
		spiderLookAround.wrapMode = WrapMode.Loop;
		spiderLookAround.normalizedTime = 0;
		
		spiderDeath = animation["spider_death"];
		spiderDeath.layer = 100;
	}
	
	//--------------------------------
	// Main Update Loop
	//--------------------------------
	
	protected override void UpdateStateMachine()
	{
		// Inactive has no update delegate. On the first frame, and after each ChangeMode reset,
		// the spider moves into Idle before its update runs.
		if (state == State.Inactive) ChangeState(State.Idle);
		
		if (currentStateUpdateDelegate != null) currentStateUpdateDelegate();
	}
	
	void ChangeMode(AIMode _mode)
	{
		if (mode == _mode) return;
		
		if (showDebug && Debug.isDebugBuild) Debug.Log(gameObject.name + ": "+mode+" -> "+_mode + " (mode)");
			
		mode = _mode;
		
		leavePath(); // force the creature back home when the mode changes - the pathing can make it look dumb sometimes
		// Dead spiders keep their Die or Dead state. Otherwise the next frame comes back in
		// through Idle, where HandleIdleBreak picks chase or flee for the new mode.
		if (!Dead) ChangeState(State.Inactive);
	}
	
	void Stop(State fromState)
	{
		targetSpeed = 0;
		animation.Stop(spiderSkitter.name);
	}
	
	void RunBack(State fromState)
	{
		// Backing away uses 85% of run speed and of skitter playback, so runSpeed 6 gives 5.1.
		// StopBack clears moveBackwards when Scoot ends.
		targetSpeed = runSpeed * 0.85f;
		skitterAnimSpeed = 0.85f;
		moveBackwards = true;
	}
	
	void StopBack(State fromState)
	{
		targetSpeed = 0;
		moveBackwards = false;
	}
	
	void Walk(State fromState)
	{
		targetSpeed = walkSpeed;
		skitterAnimSpeed = 0.5f;
	}
	
	void Run(State fromState)
	{
		targetSpeed = runSpeed;
		skitterAnimSpeed = 1;
	}
	
	void StartWaitingForOrders(State fromState)
	{
		targetSpeed = 0;
		// Example: a duration of 2 at Time.time 10 sets the deadline to 12, and
		// UpdateWaitingForOrders switches to Chase once Time.time reaches 12.
		idleLookAtTime = Time.time + idleLookAtDuration;
		if (!IsFollowingPath) goToPath();
	}
	
	void StartIdle(State fromState)
	{
		targetSpeed = 0;
		if (!IsFollowingPath) goToPath();
	}
	
	void StartAttackWait(State fromState)
	{
		Walk(fromState);
		attackTimer = 0;
		// Example: firerate 2 gives a wait drawn between 1.5 and 2.5 seconds.
		preAttackTime = UnityEngine.Random.Range(firerate-0.5f, firerate+0.5f);
		// Random.value above 0.5 gives -1, otherwise 1; that strafe direction holds for the whole
		// wait.
		strafe = UnityEngine.Random.value > 0.5 ? -1 : 1;
	}
	
	void StartAttacking(State fromState)
	{
		attackTimer = 0;
		spiderLeap.normalizedTime = 0;
		
		float yDelta = target.BodyAimPosition.y - transform.position.y;
		// The clamp keeps the leap height at least 0.5, so a target 2 units below gives -2, which
		// becomes 0.5.
		yDelta = Mathf.Max(0.5f, yDelta);
		
		Fling(targetDirection, attackDistance, yDelta);
		
		// meleeStruck is reset so OnChildTriggerEnter can deal one hit per leap; flying marks the
		// leap as airborne until Attacking sees it land.
		meleeStruck = false;
		flying = true;
	}
	
	void StartDying(State fromState)
	{
		reactTimer = 0;
		energy = 0;
		// With Dead set, HitByProjectile ignores later hits and ChangeMode leaves the state alone.
		Dead = true;
		targetable.isActiveTarget = false;
		skitterAnimSpeed = 0.2f;
	}
	
	void StopFighting(State toState)
	{
		animation.Stop(spiderLeap.name);
	}
	
	void Resurrect(State toState)
	{
		// Runs when the spider leaves Dead, for example through Respawn moving it to Idle.
		energy = startEnergy;
		Dead = false;
		targetable.isActiveTarget = true;
	}
	
	void Die(State toState)
	{
		// Runs when Die hands over to Dead. It resets the clock that RestingInPeace counts and
		// drops pickups once per death.
		cleanupTimer = 0;
		DropPickups();
		animation.Stop(spiderDeath.name);
	}
	
	//--------------------------------
	// State Update Methods
	//--------------------------------
	
	void Idling()
	{
		animation.CrossFade(spiderIdle.name);
		
		// A deadline still pending from WaitForOrders comes before idle breaks and patrol timing.
		if (idleLookAtTime != 0)
		{
			ChangeState(State.WaitingForOrders);
		}
		else if (!HandleIdleBreak() && IsFollowingPath)
		{
			patrolWaitTimer -= Time.deltaTime;
			if (patrolWaitTimer < 0) ChangeState(State.Patrol);
		}
	}
	
	void UpdateWaitingForOrders()
	{
		animation.CrossFade(spiderIdle.name);
		
		// A zero deadline means no wait was set, so the spider chases at once. The deadline is
		// cleared after the change so Idling does not start the wait again.
		if (Time.time >= idleLookAtTime || idleLookAtTime == 0)
		{
			ChangeState(State.Chase);
			idleLookAtTime = 0;
		}
	}
	
	void Patrolling()
	{
		Skitter();
		UpdateTargetFacing();
		
		if (HandleIdleBreak())
		{
			// HandleIdleBreak has already switched to Chase or Flee, and the path is left
			// afterwards.
			leavePath();
		}
		else if (!IsFollowingPath) // getting tired of the noisy yo-yo paths
		{
			ChangeState(State.Idle);
		}
		else if (patrolWaitTimer > 0) // set only by being close to the target
		{
			moveSpeed *= rechaseDistanceSqr;
			ChangeState(State.Idle);
		}
	}
	
	bool HandleIdleBreak()
	{
		bool stateChanged = false;
		
		// only start pursuing if they haven't come to get you (ie, can see you)
		
		if (mode != AIMode.Idle && canSeeTarget && sqrDistanceToTarget < detectDistanceSqr)
		{
			if (mode == AIMode.Attack)
			{
				ChangeState(State.Chase);
				
				stateChanged = true;
			}
			else if (mode == AIMode.Flee)
			{
				ChangeState(State.Flee);
				
				stateChanged = true;
			}
		}
		
		return stateChanged;
	}
	
	void Chasing()
	{
		Skitter();
		UpdateTargetFacing();
		
		// A target that is out of sight or beyond detect range drops the spider to Idle; one
		// inside attack range starts the pre-attack wait.
		if ( !canSeeTarget || sqrDistanceToTarget > detectDistanceSqr )
		{
			ChangeState(State.Idle);
		}
		else if (sqrDistanceToTarget < attackDistanceSqr)
		{
			ChangeState(State.PreAttack);
		}
	}
	
	void Scooting()
	{
		Skitter();
		UpdateTargetFacing();
		
		// can't see you? Just wait till I am in the right place.
		
		if (sqrDistanceToTarget > attackDistanceSqr)
		{
			// Scoot backs away until the target is beyond attack distance, then waits to leap
			// again.
			ChangeState(State.PreAttack);
		}
	}
	
	void Fleeing()
	{
		Skitter();
		UpdateTargetFacing(true);
		
		// detectDistanceSqr * 4 is twice the detect distance: a detect distance of 10 gives 100,
		// so fleeing ends beyond 400, which is 20 units.
		if (!canSeeTarget || sqrDistanceToTarget > detectDistanceSqr * 4) // fleeSqr is farther away than detectSqr, so when we get beyond
			// fleeSqr from our source, we stop. If we can't see our source, we stop.
		{
			OnLostTarget();
		}
		else if (targetCanSeeMe)
		{
			// The spider is cornered when the target, which can see it, is inside cowerDistance,
			// or when it moves slower than 0.5 while touching something at its sides. Attack mode
			// then sends it through Inactive and Idle into Chase.
			if (sqrDistanceToTarget < cowerDistance*cowerDistance || (horizontalSpeed < 0.5f && (collisionFlags & CollisionFlags.Sides) != 0))
			{
				ChangeMode(AIMode.Attack);
			}
		}
	}
	
	void GoingHome()
	{
		Skitter();
		
		if (offScreenTime > respawnTimeout)
		{
			Respawn();
		}
		else
		{
			// oldDist keeps the value read before UpdatePositionFacing(homePosition), and the
			// player check uses it; the 3*3 test (3 units) uses the value read after that call.
			float oldDist = sqrDistanceToTarget;
		
			UpdatePositionFacing(homePosition);
			
			// stop when we are home - we'll respawn over time when off-screen.
			
			if (sqrDistanceToTarget < 3*3)
			{
				ChangeState(State.Idle);
			}
			else if (canSeeTarget && oldDist < detectDistanceSqr) // pop back to flee/chase if we come close to player.
			{																	 // oldDist check is to make sure we don't thrash.
				if (mode == AIMode.Attack)
				{
					ChangeState(State.Chase);
				}
				else if (mode == AIMode.Flee)
				{
					ChangeState(State.Flee);
				}
			}
		}
	}
	
	void WaitingToAttack()
	{
		UpdateTargetFacing();
		Strafe(strafe);
		Skitter();
		
		attackTimer += Time.deltaTime;
		
		// Checks run in order: the attack starts first, then a lost target, then distance.
		if (targetCanSeeMe && attackTimer > preAttackTime)
		{
			ChangeState(State.Attack);
		}
		else if ( !canSeeTarget )
		{
			// can't see you, lost you, ok. resume hunting you?
			
			OnLostTarget();
		}
		else if ( sqrDistanceToTarget > attackDistanceSqr + rechaseDistanceSqr )
		{
			// The extra rechaseDistanceSqr adds slack beyond the attackDistanceSqr that Chasing
			// uses to enter PreAttack, so a target just outside range doesn't swap the two states
			// every frame.
			ChangeState(State.Chase);
		}
	}
	
	void Attacking()
	{
		UpdateTargetFacing();
		animation.CrossFade(spiderLeap.name);
		attackTimer += Time.deltaTime;
		
		// A landed frame clears flying, and the attack then ends by landing only once landed reads
		// false; until then only a melee hit ends it.
		var attackFinished = !landed && !flying;
		if (flying && landed) flying = false;
		
		if (meleeStruck || attackFinished)
		{
			if (showDebug && Debug.isDebugBuild) Debug.Log(name + ", Ending Attack: meleeStruck="+meleeStruck+", landed="+attackFinished);
			
			// slightly close than attack distance before the spider like bouncing around - because of default collider sizes and physics, have to
			// overshoot atack distance a bit to do damage
			
			if (sqrDistanceToTarget < (attackDistanceSqr - attackThresholdSqr))
			{
				// Example: attackDistanceSqr 9 minus 1.5625 gives 7.4375, so a spider closer than
				// about 2.73 units scoots back, and otherwise it waits to leap again.
				ChangeState(State.Scoot);	// bounce around to try to knock you down
			}
			else
			{
				ChangeState(State.PreAttack);
			}
		}
	}
	
	void Dying()
	{
		animation.CrossFade(spiderDeath.name);
		reactTimer += Time.deltaTime;
		
		// After 0.1 seconds the kill is counted in mission stats and game stats. Moving to Dead
		// stops this update, so the kill is logged once.
		if (reactTimer > 0.100f)
		{
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("spidersKilled", 1);
			
			FacadeManager.gameSceneFacade.gameStatsFacade.logKill(false);
				
			ChangeState(State.Dead);
		}
	}
	
	void RestingInPeace()
	{
		cleanupTimer += Time.deltaTime;
		// Once cleanUpTime passes, the spider respawns at home or its GameObject is destroyed.
		if (cleanupTimer > cleanUpTime)
		{
			if (respawnAtCleanUp)
			{
				Respawn();
			}
			else
			{
				if (showDebug && Debug.isDebugBuild) Debug.Log("Destroying "+gameObject.name);
				Destroy(gameObject);
			}
		}
	}
	
	//----------------------------
	// Attack stuff
	//----------------------------
	
	public void HitByProjectile(ProjectileInfo info)
	{
		if (Dead) return;
		
		// Knocks the spider along the projectile's direction, then dies; every hit is lethal,
		// matching the zero health the two methods below report.
		Fling(info.velocity.normalized, 1.5f, 1);
		
		ChangeState(State.Die);
	}
	
	public float HealthAfterProjectileHit(Projectile projectile)
	{
		return 0;
	}
	
	public float HealthAfterProjectileHits(Projectile[] projectiles)
	{
		return 0;
	}

	void OnChildTriggerEnter(ChildTriggerInfo trigger)
	{
		if (showDebug && Debug.isDebugBuild) Debug.Log(name + " hit: "+trigger.other.gameObject.name+", melee="+meleeStruck+", state="+state);
		
		// fudging a bit here. Is he hit during the attack animation?
		
		if (!meleeStruck && state == State.Attack && trigger.other.gameObject == target.gameObject)
		{
			// Only the first contact with the target during Attack counts; meleeStruck stays set
			// until the next StartAttacking.
			meleeStruck = true;
			HitPlayer();
		}
	}
	
	void HitPlayer()
	{
		((ThirdPersonPlayerAttack)target.GetComponent(typeof(ThirdPersonPlayerAttack))).HitByDamage(damage);
	}
	
	void Skitter()
	{
		animation.CrossFade(spiderSkitter.name);
		// Speed is set again each frame so values from Walk, Run, RunBack or StartDying take
		// effect while skitter plays.
		spiderSkitter.wrapMode = WrapMode.Loop;
		spiderSkitter.speed = skitterAnimSpeed;
	}
	
	void OnLostTarget()
	{
		// returnHome decides whether a lost target sends the spider walking home or just to Idle.
		if (returnHome)
		{
			ChangeState(State.Home);
		}
		else
		{
			ChangeState(State.Idle);
		}
	}
	
	void Respawn()
	{
		if (showDebug && Debug.isDebugBuild) Debug.Log("Respawning "+gameObject.name);
			
		// Moving to Idle from Dead runs Resurrect, restoring energy and targetability.
		transform.position = homePosition;
		ChangeState(State.Idle);
	}
	
	//----------------------------
	// Scene Events / Commands
	//----------------------------
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
		// Patrol uses Furniture mode plus patrolWhenIdle, Attack also enables patrolling, and
		// unknown event types are ignored.
		switch (gameSceneEvent.eventType)
		{
		case "Furniture":
			ChangeMode(AIMode.Furniture);
			break;
			
		case "Flee":
			ChangeMode(AIMode.Flee);
			break;
			
		case "Attack":
			ChangeMode(AIMode.Attack);
			patrolWhenIdle = true;
			break;
			
		case "Defend":
			ChangeMode(AIMode.Defend);
			break;
			
		case "Patrol":
			ChangeMode(AIMode.Furniture);
			patrolWhenIdle = true;
			break;
		}
	}
	
	//--------------------------
	// types
	//--------------------------
	
	internal delegate void UpdateState();
	internal delegate void EnterState( State fromState );
	internal delegate void ExitState( State toState );
	
	/// <summary>
	/// ChangeState and UpdateStateMachine skip any null delegate, so a node may leave out enter,
	/// update or exit.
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
}
