/*
 * Runs a flying boss fight as a table-driven state machine: stateMachine holds enter, update and
 * exit delegates indexed by State, ChangeState runs the old exit and the new enter, and
 * UpdateStateMachine calls the stored update delegate each tick. init loads energy, damage and
 * motion values from the data facade, scaling energy and damage by the player level bonus. Start
 * finds scene objects and enters Appear, an intro in which the boss drops, climbs and raises ten
 * barriers. The fight then loops through flying around, closing in and a random claw or sting
 * attack, while HitByDamage drives Hit, CuffReady and Cuffed.
 */
using System;
using UnityEngine;

[AddComponentMenu("Characters/Enemies/Enemy")]
public class GameItem_Thornraxx : BossController, IMeleeTarget, IProjectileTarget
{
	/// <summary>
	/// Seconds each barrier takes to rise; barriers rise one after another, so all ten take at
	/// least 1.5 seconds.
	/// </summary>
	private const float			barrierTime = 0.15f;
	private const int			numBarriers = 10;
	/// <summary>
	/// Heights added to a barrier's scene position to give the start and end points of its rise,
	/// used in NextBarrier.
	/// </summary>
	private const float			barrierStartY = 7.147953f;
	private const float			barrierEndY = 8.415997f;
	
	private static string		ANIM_NAME_SWOOP = "thornraxx_swoop_start";
	private static string		ANIM_NAME_CUFFABLE = "thornraxx_idle";
	private static string		ANIM_NAME_CUFFED = "thornraxx_cuffed";
	private static string		ANIM_NAME_CLAW_ATTACK = "thornraxx_claw_attack";
	private static string		ANIM_NAME_STING_ATTACK = "thornraxx_sting_attack";
	private static string		ANIM_NAME_FIRING = "thornraxx_fire";
	
	private AnimationState		swoopStartAnim;
	private AnimationState		clawAttackAnim;
	private AnimationState		stingAttackAnim;
	private AnimationState		firingAnim;
	
	public float				attackPosOffsetForward = 12.0f;
	public float				attackPosOffsetUp = 2.0f;
	
	private float				flyingAroundSpeed = 12.0f;
	public float				attackSpeed = 8.0f;
	public float				attackWait = 2.0f;	
	
	public State				state = State.Inactive;
	private bool				doneExit = false;
	private float				attackDamage;
	private Transform 			initialPlayerPos;
	private Transform			flyAroundAim;
	
	internal delegate void		EnterState(State fromState);
	internal delegate void		UpdateState();
	internal delegate void		ExitState(State toState);
	
	/// <summary>
	/// Set by ChangeState and called by UpdateStateMachine; null for Inactive and before the first
	/// ChangeState.
	/// </summary>
	private UpdateState			currentStateUpdateDelegate;
	
	/// <summary>
	/// Indexed by (int)State, so the entries built in Awake must keep the enum's order; StingAttack
	/// and ClawAttack share StartAttacking and StopFighting.
	/// </summary>
	private StateNode[]			stateMachine;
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
	public enum State
	{
		Inactive,
		Appear,
		Idle,
		FlyAround,
		IntoAttackPos,
		PreAttack,
		StingAttack,
		ClawAttack,
		Hit,
		CuffReady,
		Cuffed
	}

	private bool				descendingFromHives;
	private bool				puttingUpBarriers;
	private bool				appearDone;
	private float				barrierTimer;
	private int					currentBarrierIndex;
	private Transform			currentBarrier;
	private Vector3				barrierStartPos;
	private Vector3				barrierEndPos;
	private float				bossScreenTimer;
	private bool				shownBossScreen;
	private float				flyingAroundTimer;
	private float				flyingAroundTime;
	public bool					startSwoopDone;
	/// <summary>
	/// Counts projectile hits since the last StartAttackWait; the fourth sends the boss back to
	/// FlyAround.
	/// </summary>
	private int					hitCountDuringAttackWait;
	
	public void preInit() // Called just before children's init() called (for World and Station scripts to find their children appropriately)
	{
		connectors = findAllChildrenWhosNameIncludes(gameObject, "CON_");
	}
	
	public override void init(TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;
		kS = FacadeManager.kickStart;
		enemyType = "Thornraxx";
		
		TreeItem enemyItem = FacadeManager.dataFacade.getItem ("enemyFacade." + enemyType);
	
		if(enemyItem != null)
		{
			InitThornraxx(enemyItem);
		}
		else if(UnityEngine.Debug.isDebugBuild)
		{
            UnityEngine.Debug.LogError ("Could not find facade information for enemy type: " + enemyType);
		}
		
		collider.enabled = false;
		
	}
	
	private void InitThornraxx(TreeItem enemyItem)
	{
		if(UnityEngine.Debug.isDebugBuild)
			UnityEngine.Debug.Log("Init Thornraxx Script!");
		
		// motion group
		TreeItem motionGroup = enemyItem.getItem ("motion");
		if(motionGroup != null){
			if(UnityEngine.Debug.isDebugBuild)
				UnityEngine.Debug.Log("Found Motion Info");
			
			// Each key under motion is read through getItem(...).Value with no null check, so the
			// data must contain every one of them.
			rotateSpeed = motionGroup.getItem ("rotateSpeed").Value.Float;
            if(UnityEngine.Debug.isDebugBuild){
				UnityEngine.Debug.Log("Set rotateSpeed to " + this.rotateSpeed);
			}
			// extra props
			speedSmoothing = motionGroup.getItem ("speedSmoothing").Value.Float;
			
			// default stuff
			runSpeed = motionGroup.getItem ("runSpeed").Value.Float;
			walkSpeed = motionGroup.getItem ("walkSpeed").Value.Float;
			gravity = motionGroup.getItem ("gravity").Value.Float;
			fleeUpdateInterval = motionGroup.getItem ("fleeUpdateInterval").Value.Float;
			cowerDistance = motionGroup.getItem ("cowerDistance").Value.Float;
	
		}
		
		// FOV GROUP
		detectDistance = enemyItem.getItem ("detectionRadius").Value.Float;
		
		// death group
		TreeItem deathGroup = enemyItem.getItem ("death");
		if(deathGroup != null)
		{
			energy = deathGroup.getItem ("energy").Value.Float;
			// Scales base energy by the level bonus, e.g. 100 with a multiplier of 0.25 becomes
			// 125; startEnergy keeps the scaled value.
			energy+=energy*FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier;		
			startEnergy = energy;
			numberOfPickupsToDrop=deathGroup.getItem ("numberOfPickupsToDrop").Value.Int;
			// extra
			cleanUpTime = 2.5f;
			respawnAtCleanUp = false;
		}
		// attack group
		attackDamage = enemyItem.getItem ("attackDamage").Value.Float;
		attackDamage += attackDamage*FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier;
		
		// Set framework versions of layers
		FacadeManager.setLayerOnGameObejctAndChildren(gameObject, FacadeManager.ENEMY_LAYER);
	}
	
	void Awake()
	{
		FindTarget();
		
		stateMachine = new StateNode[] {
			new StateNode(null, null, null),
			new StateNode(Appear, Appearing, Stop),
			new StateNode(StartIdle, Idling, Stop),			
			new StateNode(StartFlyingAround, FlyingAround, Stop),			
			new StateNode(StartAttackPos, GoingToAttackPos, Stop),
			new StateNode(StartAttackWait, WaitingToAttack, StopFighting),
			new StateNode(StartAttacking, StingAttacking, StopFighting),
			new StateNode(StartAttacking, ClawAttacking, StopFighting),
			new StateNode(StartBeingHit, BeingHit, StopBeingHit),
			new StateNode(StartCuffable, WaitingForCuffs, StopCuffable),
			new StateNode(StartCuffed, BeingCuffed, StopCuffed),
		};
		
	}
	
	private void ChangeState(State toState)
	{
		// Re-entering the current state does nothing, so its exit and enter delegates do not run
		// again.
		if(state == toState)
			return;
		
		State fromState = state;
        if (showDebug && UnityEngine.Debug.isDebugBuild)
		{
            UnityEngine.Debug.Log (gameObject.name + ": " + fromState + " -> " + toState);
		}
		
		if(stateMachine[(int)fromState].exitFn != null)
		{
			stateMachine[(int)fromState].exitFn(toState);
		}
		
		// The new update delegate is installed before the enter delegate runs, and state is
		// assigned only afterwards, so during exit and enter state still reads as the old state.
		currentStateUpdateDelegate = stateMachine[(int)toState].updateFn;
		
		if(stateMachine[(int)toState].enterFn != null)
		{
			stateMachine[(int)toState].enterFn(fromState);
		}
	
		state = toState;
	}
	
	protected override void Start()
	{
        if (UnityEngine.Debug.isDebugBuild)
            UnityEngine.Debug.Log("* S T A R T -- Thornraxx");
		
		// go back to super
		base.Start();
		
		InitAnimations();
		
		// If the mode changes, the ChangeState(Inactive) inside ChangeMode does nothing here,
		// because state was just set to Inactive.
		state = State.Inactive;
		ChangeMode(AIMode.Attack, true);

		targetable.Shootable = this;
		targetable.Hittable = this;
		targetable.isActiveTarget = true;

		flyAroundAim = GameObject.Find("Boss/Fly Pivot/Fly Arm/Fly Aim").transform;
		
		// need to set the camera target
		OrbitCamera bossCamera = GameObject.Find ("Boss/Thornraxx Camera").GetComponent<OrbitCamera>();
		bossCamera.target = transform.Find("root/pelvis");

		initialPlayerPos = GameObject.Find("Player Paths/Checkpoints/Boss Checkpoint").transform;
		
		npcMovement = NPCMovement.XYZ;
		EnableController();

		// Gravity 2 is the drop phase of the intro; Appearing flips it to -0.5 once verticalSpeed
		// falls below -2.
		gravity = 2.0f;

		descendingFromHives = true;
		puttingUpBarriers = false;
		barrierTimer = 0.0f;
		appearDone = false;
		// Starts at -1 so the NextBarrier call just below advances to Barrier0.
		currentBarrierIndex = -1;
		NextBarrier();
		ChangeState(State.Appear);

		player.DisableController();
		player.StrafeRequested = true;

		if (audio != null)
		{
			audio.volume = FacadeManager.audioFacade.sfxVolume;
		}

		GameItem_CameraManager  manager = (GameItem_CameraManager)FacadeManager.gameSceneFacade.getGameItemReference("CameraManager").Value.GameItem;
		manager.Select ("Thornraxx Camera");
	}

	/// <summary>
	/// Advances to the next barrier, named Barrier0 to Barrier9 under Boss/Barrier Pivot, and
	/// records its start and end points; returns false once the index reaches numBarriers, e.g. 10
	/// after Barrier9.
	/// </summary>
	private bool NextBarrier()
	{
		barrierTimer = 0.0f;
		currentBarrierIndex++;
		if (currentBarrierIndex == numBarriers)
			return false;

		currentBarrier = GameObject.Find("Boss/Barrier Pivot/Barrier" + currentBarrierIndex).transform;

		if (currentBarrier.audio)
		{
			FacadeManager.audioFacade.setSFXClipOn(currentBarrier.audio, currentBarrier.audio.clip);
		}

		barrierStartPos = currentBarrier.position + new Vector3(0.0f, barrierStartY, 0.0f);
		barrierEndPos = currentBarrier.position + new Vector3(0.0f, barrierEndY, 0.0f);

		return true;
	}

	private void Appear(State fromState)
	{
		bossScreenTimer = 0.0f;

		FacadeManager.Instance.publicDispatchEvent("CommonGame.playBossMusic");

		shownBossScreen = false;

		FacadeManager.gameSceneFacade.findPlayer().Teleport(initialPlayerPos, true);
	}

    void Appearing()
    {
		player.DisableController();

		if (!shownBossScreen)
		{
			bossScreenTimer += Time.deltaTime;
			if (bossScreenTimer > 1.5f)
			{
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showBossScreen_Thornraxx");
				shownBossScreen = true;
			}
		}

		if (appearDone)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.LogError ("This state should only be called once at the start");
			}

			collider.enabled = true;
			ChangeState(State.Idle);
			return;
		}

		// The intro has three phases: falling until verticalSpeed drops below -2, then, with
		// gravity at -0.5, waiting for verticalSpeed to turn positive, then raising barriers with
		// gravity off and the main camera selected.
		if (descendingFromHives)
		{
			// wait until start to ascend
			if (verticalSpeed < -2.0f)
			{
				gravity = -0.5f;
				descendingFromHives = false;
			}
		}
		else if (puttingUpBarriers)
		{
			bool updatePosition = false;
			// The lerp uses the timer from before this frame's increment, and the frame that
			// passes barrierTime forces it to 1; e.g. at 0.075 of 0.15 s, SmoothStep gives 0.5.
			float lerpValue = Mathf.SmoothStep(0f, 1f, barrierTimer / barrierTime);
			barrierTimer += Time.deltaTime;
			if (barrierTimer > barrierTime)
			{
				lerpValue = 1.0f;
				updatePosition = true;
			}
			currentBarrier.position = Vector3.Lerp(barrierStartPos, barrierEndPos, lerpValue);
			// A barrier hands over only after reaching its end point; when NextBarrier runs out,
			// the player is freed and the fight starts in FlyAround.
			if (updatePosition && !NextBarrier())
			{
				puttingUpBarriers = false;
                // reenable player control
				player.EnableController();

				// After putting ups barriers the battle begins
				ChangeState(State.FlyAround);
				appearDone = true;
			}
		}
		else if (verticalSpeed > 0.0f)
		{
			puttingUpBarriers = true;
			gravity = 0.0f;
			DisableController("gravity");
            GameItem_CameraManager manager = (GameItem_CameraManager)FacadeManager.gameSceneFacade.getGameItemReference("CameraManager").Value.GameItem;
            manager.Select("Main Camera");
		}
	}

	private void InitAnimations()
	{
		// Caches the clips and sets their layers: attacks and firing on 1, swoop on 2, cuffable
		// and cuffed on numBarriers, which is 10.
		swoopStartAnim = animation[ANIM_NAME_SWOOP];
		swoopStartAnim.layer = 2;

		clawAttackAnim = animation[ANIM_NAME_CLAW_ATTACK];
		clawAttackAnim.layer = 1;

		stingAttackAnim = animation[ANIM_NAME_STING_ATTACK];
		stingAttackAnim.layer = 1;

		cuffableAnim = animation[ANIM_NAME_CUFFABLE];
		cuffableAnim.layer = numBarriers;

		cuffedAnim = animation[ANIM_NAME_CUFFED];
		cuffedAnim.layer = numBarriers;

		firingAnim = animation[ANIM_NAME_FIRING];
		firingAnim.layer = 1;
	}


	/**
	 * Main Enemy AI
	 */
	protected override void UpdateStateMachine()
	{
		// An Inactive boss, e.g. after ChangeMode forces that state, moves to Idle on the next
		// tick, and Idling moves it to FlyAround on the tick after that.
		if (state == State.Inactive)
		{
			ChangeState(State.Idle);
		}
		
		if (currentStateUpdateDelegate != null)
		{
			currentStateUpdateDelegate();
		}
	}

	/// <summary>
	/// Does nothing when the mode is unchanged; with changeState true it leaves the path and forces
	/// Inactive, which UpdateStateMachine then turns into Idle.
	/// </summary>
	private void ChangeMode(AIMode _mode, bool changeState = true)
	{
		if(mode == _mode)
			return;
		
        if (showDebug && UnityEngine.Debug.isDebugBuild)
            UnityEngine.Debug.Log(gameObject.name + ": " + mode + " -> " + _mode +" (mode)");
		mode = _mode;
		
		if(changeState)
		{
			leavePath();
            ChangeState(State.Inactive);
		}
	}
	
	private void Stop(State fromState)
	{
		targetSpeed = 0;
	}
	
	private void Walk(State fromState)
	{
		targetSpeed = walkSpeed;
	}
	
	private void Run(State fromState)
	{
		targetSpeed = runSpeed;
	}
	
	private void StartBeingHit(State fromState)
	{
		targetSpeed = 0;
	}

	private void BeingHit()
	{
		ChangeState(State.FlyAround);
	}

	private void StopBeingHit(State toState)
	{
		
	}
	
	private void StartIdle(State fromState)
	{	
		targetSpeed = 0;
	}

	private void Idling()
	{
		UpdateTargetFacing();
		ChangeState(State.FlyAround);
	}

	private void StartFlyingAround(State fromState)
	{
		flyingAroundTimer = 0.0f;
		// Each flying-around spell lasts a fresh random 2.5 to 5 seconds.
		flyingAroundTime = UnityEngine.Random.Range (2.5f, 5.0f);

		targetSpeed = flyingAroundSpeed;
	}

	private void FlyingAround()
	{
		UpdatePositionFacing(flyAroundAim.position);

		flyingAroundTimer += Time.deltaTime;
		if (flyingAroundTimer > flyingAroundTime)
			ChangeState(State.IntoAttackPos);
	}

	/// <summary>
	/// E.g. a position at y 12.5 is moved straight to y 5, keeping x and z.
	/// </summary>
	private void HackFix() // keeps the boss from flying too high
	{
		if (transform.position.y > 12.0f)
		{
			Vector3 pos = transform.position;
			transform.position = new Vector3(pos.x, 5.0f, pos.z);
		}
	}
	
	private void StartAttackPos(State fromState)
	{
		Walk(fromState);
	}

	private void GoingToAttackPos()
	{
		HackFix();

		// With the default offsets the aim point is 12 units in front of the target and 2 above
		// it, along the target's own axes.
		Vector3 aimPos = target.transform.position
			+ target.transform.forward * attackPosOffsetForward
			+ target.transform.up * attackPosOffsetUp;

		UpdatePositionFacing(aimPos);

		// sqrDistanceToTarget is squared, so 1.0 here means within 1 unit, and 2.0 in
		// WaitingToAttack means about 1.41 units.
		if (sqrDistanceToTarget < 1.0f)
		{
			ChangeState(State.PreAttack);
		}
	}

	private void StartAttackWait(State fromState)
	{
		targetSpeed = attackSpeed;

		// startSwoopDone is set at once, so WaitingToAttack is gated only by distance.
		startSwoopDone = true;

		hitCountDuringAttackWait = 0;
	}

	private void WaitingToAttack()
	{
		UpdateTargetFacing();

		if (startSwoopDone && sqrDistanceToTarget < 2.0f)
		{
			if (UnityEngine.Random.value > 0.5f)
				ChangeState(State.ClawAttack);
			else
				ChangeState(State.StingAttack);
		}
	}
	
	private void StartAttacking(State fromState)
	{
		targetSpeed = 0;
		// Both clips are rewound because the attack updates read normalizedTime to detect the end
		// of the swing.
		attackTime = 0.0f;
		
		clawAttackAnim.normalizedTime = 0.0f;
		stingAttackAnim.normalizedTime = 0.0f;
	}

	private void StingAttacking()
	{
		UpdateTargetFacing();

		attackTime += Time.deltaTime;

		// Once attackWait has passed, the clip is crossfaded every frame; when it finishes,
		// ChangeState runs StopFighting, which stops the clips, and only then does the player take
		// attackDamage.
		if (attackTime > attackWait)
		{
			animation.CrossFade(stingAttackAnim.name);
			if (stingAttackAnim.normalizedTime >= 1.0f)
			{
				ChangeState(State.FlyAround);
				HitPlayer();
			}
		}
	}

	private void ClawAttacking()
	{
		UpdateTargetFacing();

		attackTime += Time.deltaTime;

		if (attackTime > attackWait)
		{
			animation.CrossFade(clawAttackAnim.name);
			if (clawAttackAnim.normalizedTime >= 1.0f)
			{
				ChangeState(State.FlyAround);
				HitPlayer();
			}
		}
	}

	private void HitPlayer()
	{
		((ThirdPersonPlayerAttack)target.GetComponent(typeof(ThirdPersonPlayerAttack))).HitByDamage(attackDamage);
	}

	private void StopFighting(State toState)
	{
		animation.Stop(swoopStartAnim.name);
		animation.Stop(clawAttackAnim.name);
		animation.Stop(stingAttackAnim.name);
	}
	
	protected override void OnExitLevel()
	{
		// doneExit makes the win, the mission record and the outro screen happen once, however
		// often OnExitLevel is called.
		if(!doneExit)
		{
			if(UnityEngine.Debug.isDebugBuild)
				UnityEngine.Debug.Log("Exit was done.");
			
			FacadeManager.gameSceneFacade.gameStatsFacade.win();
			
			FacadeManager.screenFacade.hideAllScreens();
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter
                ("completedMission05", true, 1, 0);
			FacadeManager.screenFacade.showScreen(EScreenType.MISSION_OUTRO_SCREEN);
			doneExit = true;
		}
	}

	private void StartCuffable(State fromState)
	{
		StartCuffableImpl();
	}
	
	private void WaitingForCuffs()
	{
		// A timed-out cuff window returns the boss to PreAttack, not to the flying loop.
		if (WaitingForCuffsImpl() == WaitingForCuffsStatus.Timeout)
		{
			ChangeState(State.PreAttack);
		}
	}

	private void StopCuffable(State toState)
	{
		StopCuffableImpl();
	}
	
	private void StartCuffed(State fromState)
	{
		// changeState false keeps ChangeMode from forcing Inactive while Cuffed is being entered.
		ChangeMode(AIMode.Furniture, false);
		StartCuffedImpl();
	}
	
	private void BeingCuffed()
	{
		BeingCuffedImpl();
	}
	
	private void StopCuffed(State toState)
	{
		StopCuffedImpl();
	}
	
	/// <summary>
	/// Routes every hit: cuffs in CuffReady cuff the boss, melee damage is doubled, energy at or
	/// below zero makes it cuffable, and otherwise melee goes to Hit while projectiles count toward
	/// the four-hit limit. E.g. energy 30 and a melee hit of 10 leaves 10 and enters Hit, which
	/// flies off on the next tick.
	/// </summary>
	private void HitByDamage(float damage, bool isCuffs, bool isMelee)
	{
		if (Dead || state == State.Cuffed)
		{
			// Cannot do damage if you're dead or already cuffed
			return;
		}

		// Cuffs only cuff in CuffReady; at any other time their damage is applied like any other
		// projectile's.
		if (state == State.CuffReady && isCuffs)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log(gameObject.name + " HIT BY CUFFS!!");
			}
			ChangeState(State.Cuffed);
			return;
		}
		
		if (isMelee)
		{
			damage *= 2.0f;
		}

		energy -= damage;
		if (energy <= 0.0f)
		{
			ChangeState(State.CuffReady);
		}
		else if (isMelee)
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("Thornraxx damaged by melee hit " + damage + ", energy left: " + energy);
			}
			ChangeState(State.Hit);
		}
		else
		{
			// The counter is reset only in StartAttackWait, so projectile hits in any state count
			// toward the four.
			++hitCountDuringAttackWait;

			if (UnityEngine.Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("Thornraxx damaged by projectile " + damage + ", energy left: " + energy);
			}
			
			if (hitCountDuringAttackWait >= 4)
			{
				ChangeState(State.FlyAround);
			}
		}
	}

	public void HitByProjectile(ProjectileInfo info)
	{
		HitByDamage(info.damage, info.isCuffs, false);
	}

	public float HealthAfterProjectileHit(Projectile projectile)
	{
		// Predicts health without changing energy, and leaves out the melee doubling and cuff
		// handling that HitByDamage applies.
		return energy - projectile.info.damage;
	}

	public float HealthAfterProjectileHits(Projectile[] projectiles)
	{
		float remainingHealth = energy;
		foreach (Projectile projectile in projectiles)
		{
			remainingHealth -= projectile.info.damage;
		}
		return remainingHealth;
	}
	
	public void HitByMeleeAttack(MeleeAttackInfo attackInfo)
	{
		HitByDamage(attackInfo.damage, false, true);
	}

	private void OnLostTarget()
	{
		ChangeState(State.Idle);
	}
	
	private void Respawn()
	{
		transform.position = homePosition;
		
		ChangeState(State.Idle);
	}
	
	private Vector3 GetProjectileDirectionFrom(Vector3 gunBarrelPosition)
	{
		// When a random value exceeds accuracy, the shot is turned by -5 or +5 degrees of yaw;
		// e.g. with accuracy 0.8, about one shot in five is off.
		Vector3 direction = (target.BodyAimPosition - gunBarrelPosition).normalized;
		
		if (UnityEngine.Random.value > accuracy)
		{
			Quaternion errorOffsetRotation = Quaternion.identity;
			
			if (UnityEngine.Random.value > 0.5f)
			{
				errorOffsetRotation = Quaternion.Euler(0, -5.0f, 0);
			}
			else
			{
				errorOffsetRotation = Quaternion.Euler(0, 5.0f, 0);
			}
			
			direction = errorOffsetRotation * direction;
		}
		
		return direction;
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
        switch (gameSceneEvent.eventType)
		{
			// A Furniture event switches the mode and, through ChangeMode, forces Inactive, which
			// the next tick turns into Idle.
			case "Furniture":
			ChangeMode(AIMode.Furniture);
			break;
			default:
				break;
		}
	}
}
