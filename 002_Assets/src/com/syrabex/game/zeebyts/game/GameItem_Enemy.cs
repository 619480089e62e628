/*
 * Drives an enemy character through a table-driven state machine. Awake fills an array indexed by
 * State with enter, update and exit delegates. ChangeState runs the old exit and then the new
 * enter, and UpdateStateMachine calls the current update delegate each tick. The update delegates
 * read perception values such as canSeeTarget, sqrDistanceToTarget and the AI mode to choose the
 * next state among patrol, chase, pre-attack, attack, scoot, flee and cower. Damage arrives
 * through HitByProjectile and HitByMeleeAttack, which either enter Hit or pick one of three death
 * routes, and scene events switch the AI mode.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Characters/Enemies/Enemy")]
[RequireComponent(typeof(EnemyAnimation))]
public class GameItem_Enemy : NPCController
	, IMeleeTarget, IProjectileTarget
{
	/// <summary>
	/// After a shot, a target within 4 units (16 squared) makes the enemy scoot back; the squared
	/// form is compared with sqrDistanceToTarget.
	/// </summary>
	const float tooCloseRange = 4f;
	const float tooCloseRangeSqr = tooCloseRange*tooCloseRange;
	/// <summary>
	/// Longest a scoot lasts, in seconds, before the enemy returns to PreAttack even if the target
	/// is still too close.
	/// </summary>
	const float scootTimeout = 2f;


	private AnimationState fightIdle;
	private AnimationState hitReaction;
	private AnimationState cowering;
	/// <summary>
	/// Set by DeathComplete; Dying waits for it before moving to Dead.
	/// </summary>
	private bool deathComplete = false;
	
	/// <summary>
	/// Indexed by (int)State; filled in Awake and read by ChangeState.
	/// </summary>
	StateNode[] stateMachine;
	State state;
	/// <summary>
	/// Update delegate of the current state; it is null in Inactive, whose node has no functions.
	/// </summary>
	UpdateState currentStateUpdateDelegate;
	/// <summary>
	/// Seconds spent in the current fighting or scooting state; reset by the enter functions of
	/// PreAttack, Attack and Scoot.
	/// </summary>
	float attackTimer = 0f;
	/// <summary>
	/// Time since the last armour piece was shed during Shrink; a piece is shed each time it
	/// reaches SHED_TIME (0.15 s).
	/// </summary>
	float currentShedTime = 0f;
	const float SHED_TIME = 0.15f;
	
	static Dictionary<String, int> bv;
	
	public GameItem_Enemy()
	{
	}
	
	/// <summary>
	/// Added to eulerAngles once per frame in Shrink: 36 degrees of yaw, so a full turn takes ten
	/// frames whatever the frame time.
	/// </summary>
	Vector3 spinDirecton = new Vector3(0f, 360f/10, 0f);
			
	void Awake()
	{
		FindTarget();

		// Size is the last enum value plus one (Shrink is 14, so 15 slots); a state added after
		// Shrink needs this bound changed.
		stateMachine = new StateNode[(int) State.Shrink + 1];

		// Inactive has no functions; UpdateStateMachine moves out of it on the next tick.
		stateMachine[(int) State.Inactive] = new StateNode(null, null, null);

		// Wander around - much like a Patrol state, except we follow a wander path
		stateMachine[(int) State.Idle] = new StateNode(
			new EnterState(StartIdle),
			new UpdateState(Idling),
			new ExitState(Stop));

		// Patrol path through our home area
		stateMachine[(int) State.Patrol] = new StateNode(
			new EnterState(Walk),
			new UpdateState(Patrolling),
			new ExitState(Stop));

		// Run towards the target
		stateMachine[(int) State.Chase] = new StateNode(
			new EnterState(Run),
			new UpdateState(Chasing),
			null);

		// Scoot away after pre-attack
		stateMachine[(int) State.Scoot] = new StateNode(
			new EnterState(RunBack),
			new UpdateState(Scooting), 
			new ExitState(StopBack));

		// Move away from the player at full speed
		stateMachine[(int) State.Flee] = new StateNode(
			new EnterState(Run),
			new UpdateState(Fleeing),
			null);

		// Lose our cool at state of affairs
		stateMachine[(int) State.Cower] = new StateNode(
			new EnterState(StartCowering),
			new UpdateState(Cowering),
			new ExitState(StopCowering));

		// Move back to our home position
		stateMachine[(int) State.Home] = new StateNode(
			new EnterState(Walk),
			new UpdateState(GoingHome),
			null);

		// Stand for a bit, checking if the player is visible
		stateMachine[(int) State.PreAttack] = new StateNode(
			new EnterState(StartAttackWait),
			new UpdateState(WaitingToAttack),
			new ExitState(StopFighting));

		// Fire our weapon at the target
		stateMachine[(int) State.Attack] = new StateNode(
			new EnterState(StartAttacking),
			new UpdateState(Attacking),
			new ExitState(StopFighting));

		// Attack with melee weapon
		stateMachine[(int) State.Melee] = new StateNode(
			new EnterState(StartMelee),
			new UpdateState(MeleeAttacking),
			new ExitState(StopMelee));

		// Being shot at
		stateMachine[(int) State.Hit] = new StateNode(
			new EnterState(StartBeingHit),
			new UpdateState(BeingHit),
			new ExitState(StopBeingHit));

		// The kill count and cleanup timer are in Die's exit, not its entry, so they run when
		// Dying hands over to Dead.
		stateMachine[(int) State.Die] = new StateNode(
			new EnterState(StartDying),
			new UpdateState(Dying),
			new ExitState(Die));

		// Dead has no entry; its exit, Resurrect, runs when the enemy respawns into Idle.
		stateMachine[(int) State.Dead] = new StateNode(
			null, 
			new UpdateState(RestingInPeace),
			new ExitState(Resurrect));

		// Shrink spins the body and sheds armour until none is left, then moves to Die.
		stateMachine[(int) State.Shrink] = new StateNode(
			new EnterState(StartSpinAndShedDeath),
			new UpdateState(SpinAndShedDeathUpdate),
			new ExitState(EndSpinAndShedDeath));
	}

	/// <summary>
	/// Runs the old state's exit with the target state, installs the new update delegate, then runs
	/// the new state's entry with the previous state. The state field is assigned last, so a
	/// ChangeState made from inside an exit or entry still sees the old state. A request for the
	/// current state is ignored; for example, a second hit while in Hit does not restart the hit
	/// reaction.
	/// </summary>
	private void ChangeState(State toState)
	{
		if (state == toState) return;

		State lastState = state;

		if (showDebug && Debug.isDebugBuild)
			Debug.Log(gameObject.name + ": " + lastState + " -> " + toState);

		if (stateMachine[(int)lastState].exitFn != null)
			stateMachine[(int) lastState].exitFn(toState);

		currentStateUpdateDelegate = stateMachine[(int) toState].updateFn;

		if (stateMachine[(int) toState].enterFn != null)
			stateMachine[(int) toState].enterFn(lastState);

		state = toState;
	}

	// Use this for initialization
	protected override void Start() {
		base.Start();
		crowdNode = NPCCrowdController.Instance.Add(this);
		
		InitAnimations();

		// Starting Inactive makes the first UpdateStateMachine tick enter Idle and run Idling in
		// that same tick.
		state = State.Inactive;

		strafeMultiplier = 0.85f;

        targetable.Shootable = this;
		targetable.Hittable = this;
	}

	private void InitAnimations() 
	{
		fightIdle = animation["fight_idle"];
		hitReaction = animation["hit_reaction"];
		cowering = animation["cowering"];
		
		// In Unity's Animation component, higher layers take precedence: hit reaction (20) over
		// cowering (15) over fight idle (2).
		fightIdle.layer=2;
		fightIdle.wrapMode = WrapMode.Loop;
		fightIdle.normalizedTime = 0f;

		
		// The mixing transform limits the hit reaction to the middle spine and its children.
		hitReaction.AddMixingTransform(transform.Find("root/middleSpine"));
		hitReaction.layer=20;
		// ClampForever holds the last frame while normalizedTime keeps rising past 1; BeingHit
		// uses that to detect the end of the reaction.
		hitReaction.wrapMode = WrapMode.ClampForever;
		hitReaction.normalizedTime = 0f;
		hitReaction.weight = 1f;
		hitReaction.normalizedSpeed = 1f;

		cowering.layer=15;
		cowering.wrapMode = WrapMode.Loop;
	}
	
	protected override void UpdateStateMachine() {

		if (state == State.Inactive)
		{
			// The update delegate is installed by this call, so Idling also runs below in the same
			// tick.
			ChangeState(State.Idle);
		}

		if (currentStateUpdateDelegate != null)
			currentStateUpdateDelegate();
	}

	/// <summary>
	/// Drops any path and, for a living enemy, forces Inactive so the next tick restarts from Idle
	/// under the new mode. An unchanged mode returns at once. That stops the loop when StopBeingHit
	/// calls this, since the nested ChangeState runs StopBeingHit a second time, and the outer
	/// transition still ends in the state it asked for.
	/// </summary>
	void ChangeMode(AIMode _mode)
	{
		if (mode == _mode) return;

		if (showDebug && Debug.isDebugBuild)
			Debug.Log(gameObject.name + ": " + mode + " -> " + _mode + " (mode)");

		mode = _mode;
		leavePath();
		
		if (!Dead) ChangeState(State.Inactive);
	}

	void Stop(State fromState)
	{
		targetSpeed = 0;
	}

	void Walk(State fromState)
	{
		targetSpeed = walkSpeed;
	}

	void Run(State fromState)
	{
		targetSpeed = runSpeed;
	}

	void RunBack(State fromState)
	{
		targetSpeed = runSpeed;
		moveBackwards = true;
		attackTimer = 0f;
	}

	void StopBack(State fromState)
	{
		targetSpeed = 0f;
		moveBackwards = false;
	}

	void StartIdle(State fromState)
	{
		targetSpeed = 0;
		if (!IsFollowingPath)
			goToPath();
	}

	/// <summary>
	/// The pre-attack pause is random around firerate: with firerate 2 it lies between 1.5 and 2.5
	/// seconds. Without an attack position there is a half chance to strafe, left or right with
	/// equal odds; otherwise strafe is 0.
	/// </summary>
	void StartAttackWait(State fromState)
	{
		Run(fromState);
		attackTimer = 0;
		preAttackTime = UnityEngine.Random.Range(this.firerate - .5f, this.firerate + .5f);
		
		if (!HasAttackPosition && UnityEngine.Random.value > .5f) {
			strafe = (UnityEngine.Random.value > .5f) ? -1 : 1;
		} else {
			strafe = 0;
		}
	}

	void StartMelee(State fromState) {
	}

	void StartAttacking(State fromState) 
	{
		// One projectile is fired each time Attack is entered; Attacking then only waits
		// attackTime before leaving.
		Projectile projectile = longRangedHeroItem.projectile;
		projectile.gameObject.layer = ProjectileInf.GetProjectileLayerFromSource(gameObject.layer);
		
		projectile.damage = this.damage;
        projectile.Init(gunConnector.transform.position, attackDistance);
        projectile.transform.rotation = transform.rotation;
        
        projectile.rigidbody.velocity = GetProjectileDirectionFrom(gunConnector.transform.position) * projectile.projectileSpeed;
		string firingSound = longRangedHeroItem.currentAttack.muzzleFlareItem.getFiringSound();
		if(!String.IsNullOrEmpty(firingSound)){
			AudioSource firingSoundAudioSource = (AudioSource)longRangedMuzzleFlash.transform.parent.gameObject.GetComponent(typeof(AudioSource));
			if(firingSoundAudioSource==null)
				firingSoundAudioSource = (AudioSource)longRangedMuzzleFlash.transform.parent.gameObject.AddComponent(typeof(AudioSource));
			FacadeManager.audioFacade.setSFXClipOn(firingSoundAudioSource, firingSound);
		}
		muzzleFlashWaitFrames = 3;
		FacadeManager.setActiveOnGameObejctAndChildren(longRangedMuzzleFlash, true);
		// The muzzle flash gets a random roll about its z axis so that repeated shots look
		// different.
		Vector3 muzzleFlashEulers = longRangedMuzzleFlash.transform.eulerAngles;
		muzzleFlashEulers.z = UnityEngine.Random.value * 360f;
		longRangedMuzzleFlash.transform.eulerAngles = muzzleFlashEulers;

		attackTimer = 0;
	}

	void StartCowering(State fromState)
	{
		moveSpeed = 0;
		targetSpeed = 0;
		cowering.normalizedTime = 0f;
	}

	void StartBeingHit(State fromState)
	{
		targetSpeed = 0f;
		hitReaction.wrapMode = WrapMode.ClampForever;
		hitReaction.normalizedTime = 0f;
	}

	void StartDying(State fromState)
	{
		energy = 0f;
		Dead = true;
        targetable.isActiveTarget = false;
        deathComplete = false;
        DropPickups();
	}

	/// <summary>
	/// The enemy is marked dead and untargetable at entry, so the hit handlers ignore it while the
	/// spin plays. PingPong at 0.7 speed keeps the hit reaction swaying instead of clamping.
	/// </summary>
	void StartSpinAndShedDeath(State fromState)
	{
		energy = 0f;
		targetSpeed = 0;
		walkSpeed = 0;
		targetable.isActiveTarget = false;
		targetable.isVisibleTarget = false;
		deathComplete = false;
		Dead = true;

		isSelfAnimation = true;
		hitReaction.wrapMode = WrapMode.PingPong;
		hitReaction.normalizedTime = 0f;
		hitReaction.speed = .7f;
		
		currentShedTime = 0f;

		Fling(new Vector3(0, 0, 0), 0f, 1f);
		// Reuses an existing AudioSource or adds one before playing the spin sound.
		AudioSource audioSourceComponent = (this.gameObject.GetComponent<AudioSource>() != null) ? this.gameObject.GetComponent<AudioSource>() : this.gameObject.AddComponent<AudioSource>();											
		FacadeManager.audioFacade.setSFXClipOn(audioSourceComponent,"henchman_spin");
	}
	
	void SpinAndShedDeathUpdate() {
		animation.CrossFade(hitReaction.name);
		Vector3 newEulerAngles = transform.eulerAngles;
		newEulerAngles += spinDirecton;
		targetable.isActiveTarget = false;

		transform.eulerAngles = newEulerAngles;
		
		currentShedTime += Time.deltaTime;
		
		// Every 0.15 s one armour piece from the given index list is shed; once
		// shedRandomArmourPiece returns false, the spin ends in Die.
		if (currentShedTime >= SHED_TIME) {
			currentShedTime = 0;
			
			int [] toBlowUp = {16,13};
			bool shedResult = armourScript.shedRandomArmourPiece(toBlowUp);
			if(!shedResult)
			{
				ChangeState(State.Die);
			}
		}
	}
	
	void EndSpinAndShedDeath(State toState) {
		isSelfAnimation = false;
	}
	
	private void spawnExplosionAtBodyAimPoint()
	{
		TreeItem item= FacadeManager.Instance.getItem("prototypes.attacks.prefabs.explosions.smallExplosion");
		if(item != null && item.Value.GameObject != null)
		{
		Instantiate(item.Value.GameObject,
								targetable.BodyAimPosition,
		                        gameObject.transform.rotation);
		}
	}

	void StopFighting(State toState)
	{
		// fight_idle is stopped only when leaving the fighting states, so moving among PreAttack,
		// Attack and Melee keeps it looping.
		if (toState != State.Attack && toState != State.PreAttack && toState != State.Melee) {
			animation.Stop("fight_idle");
		}
		// StopBack also zeroes speed and clears backwards movement left over from Scoot.
		StopBack(toState);
	}

	void StopMelee(State toState) {
		if (toState != State.Attack && toState != State.PreAttack && toState != State.Melee) {
			animation.Stop("fight_idle");
		}
	}

	void StopBeingHit(State toState)
	{
		animation.Stop("hit_reaction");

		// After a hit the enemy attacks if the target is within detect range and flees otherwise;
		// ChangeMode resolves this as a nested transition.
		if (sqrDistanceToTarget < detectDistanceSqr) {
			ChangeMode(AIMode.Attack);
		} else {
			ChangeMode(AIMode.Flee);
		}
	}

	void StopCowering(State toState)
	{
		animation.Stop("cowering");
	}

	void Resurrect(State toState)
	{
		// Exit of Dead: restores full energy and targetability.
		energy = startEnergy;
		Dead = false;
		targetable.isActiveTarget = true;
	}

	void Die(State toState)
	{
		// Exit of Die: restarts the timer that RestingInPeace counts and adds one to the mission's
		// transient kill counter.
		cleanupTimer = 0f;
		FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("enemiesKilledTransient", 1);
	}

	private void Idling()
	{
		// HandleIdleBreak may already have changed state, so Idling returns at once; otherwise it
		// waits on patrolWaitTimer and starts Patrol once the timer drops below zero.
		if (HandleIdleBreak()) {
			return;
		}

		if (IsFollowingPath) {
			patrolWaitTimer -= Time.deltaTime;

			if (patrolWaitTimer < 0) {
				ChangeState(State.Patrol);
			}
		}
	}

	private void Patrolling()
	{
		UpdateTargetFacing();

		if (HandleIdleBreak()) {
			return;
		}
		// Returns to Idle when the path ends or a new wait begins.
		if (!IsFollowingPath){
			ChangeState(State.Idle);
		}
		else if (patrolWaitTimer > 0)
		{
			moveSpeed *= rechaseDistanceSqr;
			ChangeState(State.Idle);
		}
	}

	/// <summary>
	/// Returns true only when the mode is Attack or Flee and the target is visible within detect
	/// range. In that case it has already moved to Chase or Flee and left the path, so callers must
	/// return.
	/// </summary>
	private bool HandleIdleBreak()
	{
		bool breakOut = false;

		if (mode != AIMode.None && canSeeTarget && sqrDistanceToTarget < detectDistanceSqr)
		{
			switch (mode) {
			case AIMode.Attack:
				// Start attacking the player, set mode to attack
				ChangeState(State.Chase);
				breakOut = true;
				break;
			case AIMode.Flee:
				// Run away
				ChangeState(State.Flee);
				breakOut = true;
				break;
			default:
				break;
			}
		}

		if (breakOut) {
			leavePath();
		}
		
		return breakOut;
	}

	private void Chasing()
	{
		UpdateTargetFacing();

		// Losing the target is checked before attacking, so a target out of sight never triggers
		// PreAttack.
		if (!canSeeTarget || sqrDistanceToTarget > detectDistanceSqr)
		{
			ChangeState(State.Idle);
		}
		else if ( attackEnabled && sqrDistanceToTarget < attackDistanceSqr)
		{
			ChangeState(State.PreAttack);
		}
	}

	private void Scooting()
	{
		UpdateTargetFacing();

		attackTimer += Time.deltaTime;
		
		// Backs off until the target is farther than 4 units or 2 seconds pass; RunBack reset
		// attackTimer for this.
		if (sqrDistanceToTarget > tooCloseRangeSqr || attackTimer > scootTimeout) {
			ChangeState(State.PreAttack);
		}
	}

	private void Fleeing()
	{
		UpdateTargetFacing(true);

		if (!canSeeTarget || sqrDistanceToTarget > (tooCloseRange * detectDistanceSqr)) 
		{
			OnLostTarget();
		}
		else if (targetCanSeeMe)
		{
			// Cowering starts only while the target can see the enemy and the enemy is inside
			// cowerDistance or nearly stopped (under 0.5 horizontal speed) against a side
			// collision.
			if (sqrDistanceToTarget < (cowerDistance * cowerDistance)
			    || (horizontalSpeed < 0.5f && (collisionFlags & CollisionFlags.CollidedSides) != 0))
			{
				ChangeState(State.Cower);
			}
		}
	}

	private void Cowering()
	{
		animation.CrossFade("cowering");
		// Fleeing resumes as soon as the target cannot see the enemy.
		if (!targetCanSeeMe) ChangeState(State.Flee);
	}

	void GoingHome()
	{
		// Teleports home when off screen longer than respawnTimeout. Otherwise it walks home and
		// becomes Idle within 3 units (9 squared). The detection test uses the distance read
		// before UpdatePositionFacing, and the arrival test uses the value after it.
		if (offScreenTime > respawnTimeout) {
			Respawn();
			return;
		}
		float prevSqrDistance = sqrDistanceToTarget;

		UpdatePositionFacing(homePosition);

		if (sqrDistanceToTarget < 3*3)
		{
			ChangeState(State.Idle);
		}
		else if (canSeeTarget && prevSqrDistance < detectDistanceSqr)
		{
			switch (mode) {
			case AIMode.Attack:
				// Start attacking the player
				ChangeState(State.Chase);
				break;
			case AIMode.Flee:
				ChangeState(State.Flee);
				break;
			default:
				break;
			}
		}
	}

	private int Side(Vector3 f, Vector2 m) 
	{
		// Returns the sign of m projected on (-f.z, 0, f.x), a horizontal perpendicular of f.
		// Mathf.Sign gives +1 for exactly 0, so the result is always +1 or -1.
		Vector3 right = new Vector3(-f.z, 0, f.x);
		float dist = Vector3.Dot(m, right);
		return (int) Mathf.Sign(dist);
	}
	
	private void UpdateAttackMovement()
	{
		UpdateTargetFacing();

		// Without an attack position, the strafe chosen in StartAttackWait is used; with one,
		// strafing stops and movement is judged against facing.
		if (!HasAttackPosition) {
			Strafe(strafe);
		} else {
			Strafe(0);

		    float a = Vector3.Angle(moveDirection, facingVector);
		    if (a < 90f) {
		        moveBackwards = false;
		    } else if (a > 270f) {
		        moveBackwards = true;
		    } else {
		        moveBackwards = false;
		        // strafeDirection takes the opposite sign of Side for moveDirection.
		        strafeDirection = -Side(facingVector, moveDirection);
		    }
		}
	}

	private void WaitingToAttack()
	{
		UpdateAttackMovement();
		attackTimer += Time.deltaTime;

		// Branch order matters: attacking is checked first, then losing the target. Re-chasing
		// happens only beyond attackDistanceSqr plus rechaseDistanceSqr, a sum of squares: 10 and
		// 5 units give 125, about 11.2 units.
		if (targetCanSeeMe && attackTimer > preAttackTime && attackEnabled) 
		{
			if (hasMeleeWeapon) {
				ChangeState(State.Melee);
			} else {
				ChangeState(State.Attack);
			}
		}
		else if (!canSeeTarget || !attackEnabled) 
		{
			OnLostTarget();
		}
		else if (sqrDistanceToTarget > attackDistanceSqr + rechaseDistanceSqr)
		{
			ChangeState(State.Chase);
		}
	}

	private void Attacking()
	{
		UpdateAttackMovement();
		attackTimer += Time.deltaTime;
		
		if (!attackEnabled)
		{
			ChangeState(State.Idle);
		}
		else if (attackTimer > attackTime)
		{
			// After attackTime the enemy scoots back if the target is within 4 units; otherwise it
			// waits for the next shot in PreAttack.
			if (sqrDistanceToTarget < tooCloseRangeSqr) 
			{
				ChangeState(State.Scoot);
			}
			else 
			{
				ChangeState(State.PreAttack);
			}
		}
		
	}

	private void MeleeAttacking()
	{
		UpdateTargetFacing();
		
		animation.CrossFade("fight_idle");
		attackTimer += Time.deltaTime;
		
		if (!attackEnabled)
		{
			ChangeState(State.Idle);
		}
		else if (attackTimer > attackTime)
		{	
			ChangeState(State.PreAttack);
		}
	}

	private void BeingHit()
	{
		animation.CrossFade("hit_reaction");
		
		// This relies on ClampForever letting normalizedTime pass 1.
		if (hitReaction.normalizedTime > 1f) {
			ChangeState(State.Idle);
		}
	}

	private void Dying()
	{
		if (deathComplete) {
			// The kill is logged with game stats before the move to Dead.
			FacadeManager.gameSceneFacade.gameStatsFacade.logKill(true);
			ChangeState(State.Dead);
		}
	}

	private void DeathComplete()
	{
		deathComplete = true;
	}

	private void RestingInPeace()
	{
		cleanupTimer += Time.deltaTime;
		
		// After cleanUpTime seconds in Dead, the enemy either respawns, whose move to Idle runs
		// Resurrect, or destroys its GameObject.
		if (cleanupTimer > cleanUpTime) {
			if (respawnAtCleanUp) {
				Respawn();
			} else {
				GameObject.Destroy(gameObject);
			}
		}
	}

	// This method is called when this enemy is hit by the player's weapon
	public void HitByProjectile(ProjectileInfo info)
	{
		// Hits on a dead enemy are ignored, including during Shrink, which sets Dead on entry; the
		// hit counter below counts only hits on a living enemy.
		if (Dead) return;

		energy -= info.damage;

        
		if (energy <= 0f) {
			chooseHowToDie();
		}
		else {
			ChangeState(State.Hit);
		}
		FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("enemyProjectileHitsTransient", 1, 0);
	}
	
	public float HealthAfterProjectileHit(Projectile projectile) {
		// Predicts energy without changing it: energy 50 and damage 20 give 30.
		return energy - projectile.info.damage;
	}
	
	public float HealthAfterProjectileHits(Projectile[] projectiles) {
		float healthAfterProjectileHits = energy;
		
		foreach (Projectile projectile in projectiles) {
			if(projectile!=null){
				// Null entries are skipped: energy 50 with projectiles of 20, null and 40 gives
				// -10.
				healthAfterProjectileHits -= projectile.info.damage;
			}
		}
		
		return healthAfterProjectileHits;
	}

	public void HitByMeleeAttack(MeleeAttackInfo attackInfo)
	{
		if (Dead) return;

		energy -= attackInfo.damage;

		// Counts a melee hit landed while the enemy has no AI mode.
		if (mode == AIMode.None) {
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("ninjadEnemies", 1, 0);
		}

		if (energy <= 0f) {
			chooseHowToDie();
		}
		else {
			ChangeState(State.Hit);
		}
		
		
	
	}

	private void chooseHowToDie()
	{
		// One uniform roll picks the death. Up to 0.33 detonates armour and enters Die. Up to 0.66
		// enters the Shrink spin. Above that, it spawns a small explosion, detonates with an extra
		// 3f argument and enters Die.
		float chanceResult = UnityEngine.Random.value;
		if(chanceResult <= .33){
			armourScript.detonate(new int[] { 16,13 });
			ChangeState(State.Die);
		}
		else if(chanceResult <= .66){
			ChangeState(State.Shrink);
		}
		else {
			spawnExplosionAtBodyAimPoint();
			armourScript.detonate(3f, new int[] { 16,13 });
			energy = 0f;
            targetable.isActiveTarget = false;
            deathComplete = true;
			Dead = true;
			ChangeState(State.Die);
		}
	}
	
	private void OnLostTarget()
	{
		// With returnHome set the enemy walks home; otherwise it idles where it is.
		if (returnHome) {			
			ChangeState(State.Home);
		} else {
			ChangeState(State.Idle);
		}
	}
	
	private void Respawn()
	{
		this.transform.position = homePosition;
		// Moving to Idle runs the exit of the current state, such as Resurrect when leaving Dead.
		ChangeState(State.Idle);
	}

	private Vector3 GetProjectileDirectionFrom(Vector3 gunBarrelPosition)
	{
		Vector3 projectileDirection = (target.BodyAimPosition - gunBarrelPosition).normalized;

		// With probability 1 - accuracy the aim turns 5 degrees either way about the vertical
		// axis; accuracy 0.8 gives a 20% chance of a deflected shot.
		if (UnityEngine.Random.value > accuracy)
		{
            Quaternion d = Quaternion.identity;
			
			if (UnityEngine.Random.value > 0.5f)
			{
				d = Quaternion.Euler(0f, -5f, 0f);
			}
			else
			{
				d = Quaternion.Euler(0f, 5f, 0f);
			}

			projectileDirection = d * projectileDirection;
		}

		return projectileDirection;
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent) 
	{
		// Unknown event types are ignored. Attack also forces Idle right after ChangeMode, and
		// Attack and Patrol both set patrolWhenIdle.
		switch (gameSceneEvent.eventType) {
		case "Furniture":
			ChangeMode(AIMode.Furniture);
			break;
		case "Flee":
			ChangeMode(AIMode.Flee);
			break;
		case "Attack":
			ChangeMode(AIMode.Attack);
			if (!Dead) ChangeState(State.Idle);
			patrolWhenIdle=true;
			break;
		case "Defend":
			ChangeMode(AIMode.Defend);
			break;
		case "Patrol":
			ChangeMode(AIMode.Furniture);
			patrolWhenIdle=true;
			break;
		}
	}

	/// <summary>
	/// The enum order fixes the stateMachine indices; Shrink must stay last or Awake's array size
	/// is wrong.
	/// </summary>
	internal enum State
	{
		Inactive,
		Idle,
		Patrol,
		Chase,
		Scoot,
		Flee,
		Cower,
		Home,
		PreAttack,
		Attack,
		Melee,
		Hit,
		Die,
		Dead,
        Shrink
	}

	internal delegate void UpdateState();
	internal delegate void EnterState(State fromState);
	internal delegate void ExitState(State toState);

	/// <summary>
	/// Any of the three functions may be null; ChangeState skips a missing enter or exit, and
	/// UpdateStateMachine skips a missing update.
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
