/*
 * Runs a boss enemy through a state machine stored as a table indexed by its State enum.
 * ChangeState runs the old state's exit delegate, installs the new update delegate and runs the
 * new enter delegate, and UpdateStateMachine calls that update delegate on each tick. Setup runs
 * in order: preInit gathers the CON_ children, init reads weapon, motion, homing and death values
 * from the data facade, Awake builds the table, and Start caches animations and scene objects.
 * Scene events switch AI modes and stages. In stage two the boss loops a boss-area path and sprays
 * blobs at a sludge area, and projectile hits drain energy toward a cuffable state.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(EnemyAnimation))]
[AddComponentMenu("Characters/Enemies/Enemy")]
public class GameItem_ToxicReaper : BossController, IProjectileTarget
{
	// ============ Animation Names ===================
	static string ANIM_NAME_DEATH 			= "death_03";
	static string ANIM_NAME_HITREACTION		= "hit_reaction";
	static string ANIM_NAME_IDLE 			= "reapa_idle";
	static string ANIM_NAME_CUFFABLE		= "reapa_dazed";
	static string ANIM_NAME_CUFFED			= "cuffed";
	static string ANIM_NAME_SPRAY			= "toxic_reapa_poison_gas";
	static string ANIM_NAME_TAUNT			= "reapa_taunt";

	/// <summary>
	/// Filled from the animation component in InitAnimations, which must run before any state
	/// touches them.
	/// </summary>
	AnimationState fightIdle;
	AnimationState hitReaction;
	AnimationState death;
	AnimationState jump;
	AnimationState pound;
	AnimationState sprayAnim;
	AnimationState taunt;

	/// <summary>
	/// Set in Start to the transform of the boss-area path object, and used as the teleport target
	/// on leaving Stage1 and on the TeleportStage2 event.
	/// </summary>
	Transform stage2Checkpoint = null;

	GameItem_Path waterfallPath = null;
	GameItem_Path cutSceneStage1Path = null;

	Transform head;
	Transform wrist;

	bool stage2;

	private StateNode[] stateMachine;

	GameObject[] gunConnectors = null; //The connectors on the gun to connect heroitems to

	GameObject[] muzzleFlashes = null; //The muzzle flashes on the gun to hide and show when shooting		
	
	// ================ Sludge specific stuff ====================
	GameItem_ToxicSludge toxicSludge = null;

	GameObject sludgeBlobRef;
	ParticleEmitter sludgeBlobEmitter;
	/// <summary>
	/// Absolute Time.time at which the current spray ends. It is zero when no spray is running, and
	/// HitByProjectile reads it.
	/// </summary>
	float sludgeTime;
	float sludgeSize;
	/// <summary>
	/// Stops OnExitLevel from running its win sequence more than once, since RestingInPeace keeps
	/// calling it on every tick after the timer runs out.
	/// </summary>
	bool doneExit = false;

	/// <summary>
	/// Picks the checkpoint name that HandleSpecialStateChanges writes. SectionOne writes nothing.
	/// </summary>
	private SpecialState specialState = SpecialState.SectionOne;

	/**
	 * 
	 * Extended States for Toxic Reaper; their order must match the state machine table.
	 * 
	 */
	public new enum State { Inactive, Idle, PreAttack, Attack, SludgeAttack, Hit, Die, Dead, CuffReady, Cuffed, Stage1, Taunting };
	/// <summary>
	/// Hides the base state. ChangeState casts it to int to index stateMachine.
	/// </summary>
	public new State state;

	private enum SpecialState { SectionOne, SectionTwo, SectionThree };

	/// <summary>
	/// One row per state. ChangeState skips a null enter or exit, and a null update means nothing
	/// runs on each tick.
	/// </summary>
	internal struct StateNode
	{
		public EnterState enterFn;
		public UpdateState updateFn;
		public ExitState exitFn;

		public StateNode( EnterState enter, UpdateState update, ExitState exit )
		{
			this.enterFn = enter;
			this.updateFn = update;
			this.exitFn = exit;
		}
	}

	/// <summary>
	/// Enter receives the state being left and exit receives the state being entered.
	/// </summary>
	internal delegate void EnterState( State fromState );
	internal delegate void ExitState( State toState );
	internal delegate void UpdateState();
	private UpdateState currentStateUpdateDelegate;

	/// <summary>
	/// Seconds left in the stage-two idle run before the next attack attempt.
	/// </summary>
	private float idleTimer;
	/// <summary>
	/// Public so it can be set from outside, and set to true by the Stage2 event. While false,
	/// PreAttack falls straight back to Idle.
	/// </summary>
	public bool canSludge;


	/// <summary>
	/// Must run before init, because InitToxicReapa only searches this connectors list.
	/// </summary>
	public void preInit()
	{
		connectors = GameItem.findAllChildrenWhosNameIncludes( this.gameObject, "CON_" );
	}

	// ======================================= Initialisation ========================================
	public override void init( TreeItem treeItemReference )
	{
		this.treeItemReference = treeItemReference;
		kS = FacadeManager.kickStart;

		enemyType = "ToxicReapa";

		// Without this entry no weapon, motion or energy values are loaded.
		TreeItem enemyItem = FacadeManager.dataFacade.getItem( "enemyFacade.ToxicReapa" );

		if( enemyItem != null )
		{
			InitToxicReapa( enemyItem );
		}
		else if ( Debug.isDebugBuild )
		{
			Debug.LogError( "Could not find facade information for enemy type: " + enemyType );
		}
	}

	void InitToxicReapa( TreeItem enemyItem )
	{
		TreeItem weaponItem = enemyItem.getItem("weapon");
		if( weaponItem != null )
		{
			// Entries are separated by '|', for example "CON_02|CON_06" gives two slots. Both
			// arrays below use the same indices, and slots stay null for empty entries or entries
			// that are not long-ranged.
			string[] connectorThings = weaponItem.getItem( "connector" ).Value.String.Split( '|' );

			gunConnectors = new GameObject[connectorThings.Length];
			muzzleFlashes = new GameObject[connectorThings.Length];

			TreeItem heroItemIdItem = weaponItem.getItem("heroItemId");
			string heroItemId = heroItemIdItem.Value.String;

			for( int i=0; i < connectorThings.Length; i++ )
			{
				// An empty entry or an empty hero item id skips the slot entirely, so no hero item
				// is made for it.
				if( connectorThings[i] == string.Empty || heroItemId == string.Empty ){
					continue;
				}
				//go through each connector and try to find the right one
				foreach( GameObject connector in this.connectors )
				{
					if( connector != null && connector.name == connectorThings[i] )
					{
						// gunConnector holds the last match found. If no child matches, it keeps
						// the previous slot's connector and the hero item attaches there.
						this.gunConnector = connector;
						this.gunConnectors[i] = connector;

						break;
					}
				}
				
				// Every slot builds its hero item from the same heroItemId, so all connectors
				// carry the same weapon model.
				TreeItem loadedHeroItem = GameItem_PlayerSkeletonArmour.lookupHeroItem( heroItemIdItem );
				Vector3 rotationEuler = GameItem_PlayerSkeletonArmour.getRotationFromEulerItem( weaponItem.getItem("rotationEuler") );

				GameObject heroItem = GameItem_PlayerSkeletonArmour.createHeroItem( kS, loadedHeroItem, "106,165,21" );

				//create the hero item
				if( heroItem != null )
				{
					heroItem.layer = FacadeManager.PLAYER_LAYER;
					GameItem_PlayerSkeletonArmour.connectHeroItemToConnector( heroItem, this.gunConnector, rotationEuler );

					// Only these two connector names count as long-ranged. They supply
					// longRangedHeroItem and a muzzle flash for their slot.
					if( connectorThings[i] == "CON_06" || connectorThings[i] == "CON_02" )
					{
						this.longRangedHeroItem = FacadeManager.dataFacade.heroItemFacade[loadedHeroItem.getId()];
						
						Transform muzzleEndT = heroItem.transform.FindChild("MuzzleEnd");
						if( muzzleEndT != null )
						{
							Transform parentMuzzleEndT = muzzleEndT.parent;

							for( int childrenCounter = 0; childrenCounter < parentMuzzleEndT.childCount; childrenCounter ++ )
							{
								if( parentMuzzleEndT.GetChild( childrenCounter ) != muzzleEndT )
								{
									// Re-parents MuzzleEnd under another child of its original
									// parent. The loop keeps using the original parent's child
									// list while MuzzleEnd is being moved.
									muzzleEndT.parent = parentMuzzleEndT.GetChild( childrenCounter );
								}
							}
							
							this.longRangedMuzzleFlash = ( muzzleEndT == null ) ? null : muzzleEndT.gameObject;

							// Pitches the flash back by 90 degrees about x after the move.
							Vector3 rotationFix = muzzleEndT.eulerAngles;
							rotationFix.x -= 90;
							muzzleEndT.eulerAngles = rotationFix;

							this.muzzleFlashes[i] = this.longRangedMuzzleFlash;
						}
						
						
					}
					
				}
	
			}
			
			//cache the preset weapon values from the facade
			this.firerate = weaponItem.getItem("firerate").Value.Float;
			this.attackTime = weaponItem.getItem("attackTime").Value.Float;
			this.attackDistance = weaponItem.getItem("range").Value.Float;
			this.hasMeleeWeapon = weaponItem.getItem("melee").Value.Bool;
			this.accuracy = weaponItem.getItem("accuracy").Value.Float;
			this.attackLevel = weaponItem.getItem("attackLevel").Value.Int;

			// Base damage of 20 scaled by the player-level multiplier. For example, a multiplier
			// of 0.5 gives 20 + 10 = 30.
			this.damage = 20;
			this.damage += ((float)this.damage * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);
			
		}		
		else if( Debug.isDebugBuild )
		{			
			Debug.LogError( "NO WEAPON FOUND FOR TOXIC REAPER!!" );
		}
		
		//get motion settings from facade
		TreeItem motionItem = enemyItem.getItem("motion");
		if( motionItem != null ) 
		{
			this.rotateSpeed = motionItem.getItem("rotateSpeed").Value.Float;
			this.speedSmoothing = motionItem.getItem("speedSmoothing").Value.Float;
			this.runSpeed = motionItem.getItem("runSpeed").Value.Float;
			this.walkSpeed = motionItem.getItem("walkSpeed").Value.Float;

			this.gravity = motionItem.getItem("gravity").Value.Float;

			this.fleeUpdateInterval = motionItem.getItem("fleeUpdateInterval").Value.Float;
			this.cowerDistance = motionItem.getItem("cowerDistance").Value.Float;
		}
		else if( Debug.isDebugBuild )
		{					
			Debug.LogError( "No Motion Item For Toxic Reapa!");
		}
		
		this.detectDistance = enemyItem.getItem("detectionRadius").Value.Float;

		
		TreeItem homingItem = enemyItem.getItem("homing");
		if( homingItem != null ) 
		{
			this.returnHome = homingItem.getItem("returnHome").Value.Bool;
			this.respawnTimeout = homingItem.getItem("respawnTimeout").Value.Float;
		}
		
		//get death settings from facade
		TreeItem deathItem = enemyItem.getItem("death");
		if( deathItem != null )
		{
			this.energy = deathItem.getItem("energy").Value.Float;
			// Same scaling as damage, and startEnergy keeps the result so Resurrect can restore
			// it.
			this.energy += ((float)this.energy * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier);

			this.startEnergy = this.energy;
			this.numberOfPickupsToDrop = deathItem.getItem("numberOfPickupsToDrop").Value.Int;
			// RestingInPeace waits this many seconds after death before OnExitLevel.
			this.cleanUpTime = 2.5f;
			this.respawnAtCleanUp = false;
		}

		FacadeManager.setLayerOnGameObejctAndChildren( this.gameObject, FacadeManager.ENEMY_LAYER );

	}
	// ------------------------------ Initialisation End --------------------------------------


	// ---------------------------------- API - State -------------------------------	
	void Awake()
	{
		FindTarget();

		// Row order must follow the State enum exactly, because ChangeState indexes by (int)state.
		// Row 0 (Inactive) is all null, so entering Inactive runs no code and UpdateStateMachine
		// moves it on to Idle.
		stateMachine = new StateNode[]
		{
			new StateNode( null,					null,					null ),			// Not Used
			new StateNode( new EnterState(StartIdle),			new UpdateState(Idling),				new ExitState(Stop) ),
			new StateNode( new EnterState(StartAttackWait),		new UpdateState(WaitingToAttack),		new ExitState(StopFighting) ),
			new StateNode( new EnterState(StartAttacking),		new UpdateState(Attacking),				new ExitState(StopFighting) ),
			new StateNode( new EnterState(BeginSludge),			new UpdateState(UpdateSludge),			new ExitState(EndSludge) ),
			new StateNode( new EnterState(StartBeingHit),		new UpdateState(BeingHit),				new ExitState(StopBeingHit) ),
			new StateNode( new EnterState(StartDying),			new UpdateState(Dying),					new ExitState(Die) ),
			new StateNode( null,								new UpdateState(RestingInPeace),		new ExitState(Resurrect) ),
			new StateNode( new EnterState(StartCuffable),		new UpdateState(WaitingForCuffs),		new ExitState(StopCuffable) ),		
			new StateNode( new EnterState(StartCuffed),			new UpdateState(BeingCuffed),			new ExitState(StopCuffed) ),
			new StateNode( new EnterState(EnterStage1),			new UpdateState(UpdateStage1),			new ExitState(ExitStage1) ),
			new StateNode( new EnterState(StartTaunt),			new UpdateState(TauntUpdate),			new ExitState(ExitTaunt) ),

		};
	}


	private void FireBlob()
	{
		// Emission is switched on only around Instantiate, so the reference object's emitter is
		// left off afterwards.
		sludgeBlobEmitter.emit = true;
		GameObject smallBlobObj = (GameObject)GameObject.Instantiate( sludgeBlobRef, wrist.position, Quaternion.identity );
		smallBlobObj.renderer.enabled = true;
		smallBlobObj.rigidbody.useGravity = true;
		sludgeBlobEmitter.emit = false;

		float sludgeBlobSize = Random.Range(0.2f, 0.5f);
		smallBlobObj.transform.localScale = new Vector3(sludgeBlobSize, sludgeBlobSize, sludgeBlobSize);

		// The target is a random point inside the sludge rectangle: the centre plus up to half the
		// width in x and half the length in z.
		Vector3 center = toxicSludge.Center;
		float w = toxicSludge.Width * 0.5f;
		float l = toxicSludge.Length * 0.5f;
		center.x += Random.Range(-w, w);
		center.z += Random.Range(-l, l);

		float dist = Vector3.Distance(transform.position, center);
		Vector3 dir = center - transform.position; dir.y = 0;
		dir.Normalize();
		float forwardForce = 1.0f;
		float upForce = 1.5f + Random.Range(0, 1);
		// Horizontal speed equals the distance, so a point 6 units away gives 6 units per second,
		// plus a fixed upward component.
		smallBlobObj.rigidbody.velocity = dir * dist * forwardForce + new Vector3(0,  upForce, 0);

		// Each blob lasts one second whether it lands or not.
		Destroy( smallBlobObj, 1f );

	}

	protected override bool FindTarget()
	{
		// While spraying, the target stays the sludge's Targetable that BeginSludge set, and no
		// base lookup replaces it.
		if (state == State.SludgeAttack)
		{
			return true;
		}
		else
		{
			return base.FindTarget();
		}
	}
	
	private void EnterStage1( State fromState )
	{
		// Follows the flee path in Furniture mode. Passing false keeps ChangeMode from resetting
		// the state to Inactive in the middle of this enter call.
		patrolWhenIdle 	= true;
		patrolPath 		= cutSceneStage1Path;		
		
		leavePath( true );
		goToPath();
		ChangeMode( AIMode.Furniture, false );
		
		targetable.isActiveTarget = false;
		
	}
	
	private void UpdateStage1()
	{
		UpdateTargetFacing();
		targetSpeed = runSpeed;
		
		// The end of the flee path ends the stage, and leaving Stage1 teleports the boss to the
		// stage-two point.
		if( !IsFollowingPath )
		{
			ChangeState( State.Idle );
		}
	}
	
	private void ExitStage1( State toState )
	{
		Teleport( stage2Checkpoint );
	}
		
	private void StartTaunt( State fromState )
	{
		// Restarts the clip, because ClampForever would otherwise leave normalizedTime above 1
		// from the last taunt.
		taunt.normalizedTime = 0;
	}
	
	private void TauntUpdate()
	{
		animation.CrossFade( taunt.name );
		
		// ClampForever lets normalizedTime pass 1, which marks one full play.
		if( taunt.normalizedTime > 1f )
		{
			ChangeState( State.Idle );
		}
	}
	
	private void ExitTaunt( State toState )
	{
		animation.Stop( taunt.name );
	}

	private void HandleSpecialStateChanges()
	{
		switch( specialState )
		{
		case SpecialState.SectionTwo:
		{
			FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = "Phantom Checkpoint 2";
		}break;
				
		case SpecialState.SectionThree:
		{
			FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = "Phantom Checkpoint 3";
		}break;
		}
	}

	private void ChangeState( State toState )
	{
		// Re-entering the same state is ignored. Callers that need a restart go through Inactive
		// first.
		if( state == toState )
		{
			return;
		}

		State fromState = state;

		if( showDebug && Debug.isDebugBuild )
		{
			Debug.Log( gameObject.name + ": " + fromState + " -> " + toState );
		}

		// The exit runs before the enter. During both, state still reads fromState, because the
		// assignment comes last.
		if( stateMachine[(int)fromState].exitFn != null )
		{
			stateMachine[(int)fromState].exitFn( toState );
		}

		// The update delegate is swapped before enter runs, so an enter that changes state again
		// leaves the newer delegate in place.
		currentStateUpdateDelegate = stateMachine[(int)toState].updateFn;

		if( stateMachine[(int)toState].enterFn != null )
		{
			stateMachine[(int)toState].enterFn( fromState );
		}		

		state = toState;
	}
	// ----------------------------------- State -------------------------------	

	// --------------------------------- API -------------------------------	
	protected override void Start()
	{
		if(Debug.isDebugBuild) Debug.Log("* S T A R T -- TR");
		base.Start();

		InitAnimations();

		// Start leaves the boss in Inactive, and the first UpdateStateMachine call moves it to
		// Idle.
		state = State.Inactive;

		// ===================== SLUDGE SPECIFIC START ========================
		wrist = transform.Find( "root/middleSpine/leftArm/leftElbow/leftWrist" );
		if( wrist == null && Debug.isDebugBuild )
		{
			Debug.LogWarning( "Could not find Toxic Reaper's wrist!" );
		}

		// Load ref items for sludge attack
		GameObject Sludge = GameObject.Find( "Boss/Sludge" );
		toxicSludge = Sludge.GetComponent<GameItem_ToxicSludge>();

		sludgeBlobRef = GameObject.Find( "Boss/SludgeBlobRef" );

		if( sludgeBlobRef == null && Debug.isDebugBuild )
		{
			Debug.LogWarning( "Could not find SludgeBlobRef in Boss Object" );
		}

		// Find and store the Blob smoke emitter
		sludgeBlobEmitter = sludgeBlobRef.transform.FindChild( "Smoke" ).GetComponent( typeof(ParticleEmitter) ) as ParticleEmitter;
		// The reference blob is hidden. Only the clones made in FireBlob are shown.
		sludgeBlobRef.renderer.enabled = false;
		sludgeBlobEmitter.emit = false;

		// Find the way point path enemies will run to
		GameObject waterFallPath		= GameObject.Find( "Boss/BossAreaPath" );
		this.waterfallPath 				= waterFallPath.GetComponent<GameItem_Path>();

		if( waterfallPath == null && Debug.isDebugBuild ){
			Debug.LogError( "Toxic Reaper's waterfallPath path not found" );
		}

		// The boss-area path object also serves as the stage-two teleport point.
		this.stage2Checkpoint = waterFallPath.transform;
		if( stage2Checkpoint == null && Debug.isDebugBuild ){
			Debug.LogError( "Toxic Reaper's stage2Checkpoint teleport point not found" );
		}
		
		// Find the Way point path for the fleeing stage
		GameObject cutSceneStage1 		= GameObject.Find( "Boss/Stage 1/Path_ToxicFlee" );
		this.cutSceneStage1Path			= cutSceneStage1.GetComponent<GameItem_Path>();
		if( cutSceneStage1Path == null && Debug.isDebugBuild ){
			Debug.LogError( "Toxic Reaper's flee into the temple path not found" );
		}

		// Furniture mode with a state reset leaves any path and returns to Inactive, unless the
		// mode is already Furniture.
		ChangeMode( AIMode.Furniture );
		showDebug = true;

		targetable.Shootable = this;
	}
	
	private void UpdateLasers()
	{	
	
	}

	// ==================================== Init Animations =======================================	
	private void InitAnimations()
	{
		fightIdle 			= animation[ANIM_NAME_IDLE];
		hitReaction 		= animation[ANIM_NAME_HITREACTION];
		death 				= animation[ANIM_NAME_DEATH];
		cuffableAnim 		= animation[ANIM_NAME_CUFFABLE];
		cuffedAnim 			= animation[ANIM_NAME_CUFFED];
		sprayAnim			= animation[ANIM_NAME_SPRAY];
		taunt				= animation[ANIM_NAME_TAUNT];
		
		// Higher layers override lower ones in Unity animation blending, so death (100) beats
		// cuffed (33), spray and taunt (32), dazed (30), hit (20) and idle (2).
		fightIdle.layer = 2;
		fightIdle.wrapMode = WrapMode.Loop;
		fightIdle.normalizedTime = 0;

		sprayAnim.layer = 32;
		// ClampForever holds the last frame and lets normalizedTime keep rising, which the "> 1"
		// completion checks rely on.
		sprayAnim.wrapMode = WrapMode.ClampForever;
		sprayAnim.normalizedTime = 0;
		
		taunt.layer = 32;
		taunt.wrapMode = WrapMode.ClampForever;
		taunt.normalizedTime = 0;
		
		hitReaction.layer = 20;
		hitReaction.wrapMode = WrapMode.ClampForever;
		hitReaction.normalizedTime = 0;

		cuffableAnim.layer = 30;

		cuffedAnim.layer = 33;
		cuffedAnim.wrapMode = WrapMode.Loop;
		cuffedAnim.normalizedTime = 0;

		death.layer = 100;
		death.wrapMode = WrapMode.ClampForever;
		death.normalizedTime = 0;
	}
	// --------------------------- Initialisation End ------------------------------

	// ==================================== UPDATE ========================================
	protected override void UpdateStateMachine()
	{
		// Turns the null Inactive row into Idle within the same tick, before the update delegate
		// runs.
		if (state == State.Inactive)
		{
			ChangeState(State.Idle);
		}
		
		if (currentStateUpdateDelegate != null)
		{
			currentStateUpdateDelegate();
		}
	}
	// -------------------------------------- Update End ------------------------------------
	
	// ------------------------------------- HELPERS --------------------------------------
	private void ChangeMode( AIMode _mode )
	{
		ChangeMode( _mode, true );
	}
	
	private void ChangeMode( AIMode _mode, bool changeState )
	{
		// Setting the current mode again is ignored, so no state reset happens.
		if( mode == _mode )
		{
			return;
		}
		
		if( showDebug && Debug.isDebugBuild )
		{
			Debug.Log( gameObject.name + ": " + mode + " -> " + _mode + " (mode)" );
		}
		
		mode = _mode;
		
		// With changeState true, the boss drops its path and falls to Inactive, and the next tick
		// re-enters Idle.
		if( changeState )
		{
			leavePath();
			ChangeState( State.Inactive );
		}
	}

	private void Stop( State fromState )
	{
		targetSpeed = 0;
	}
	
	// can help set EnterWalk or EnterWander
	private void Walk( State fromState )
	{
		targetSpeed = walkSpeed;
	}
	
	private void Run( State fromState )
	{
		targetSpeed = runSpeed;
	}
	
	private void goToWaterfallPath()
	{
		patrolWhenIdle 	= true;
		patrolPath 		= waterfallPath;		
		
		leavePath( true );
		goToPath();
		ChangeMode( AIMode.Attack, false );
		
		PathFollower p = gameObject.GetComponentInChildren(typeof(PathFollower)) as PathFollower;
		if (p != null) 
		{
			
			// Picks the node nearest the boss, so the loop starts there. For example, with nodes 3
			// and 8 units away it picks the first. If every node is 9999 or more units away,
			// FirstNode is used.
			IPathNode closestNode = patrolPath.FirstNode;
			float closestDist = 9999;
			for (int i = 0; i < patrolPath.nodes.Count; i++) 
			{
				float dist = Vector3.Distance(patrolPath.nodes[i].getTransform().position, transform.position);
				if (dist < closestDist) 
				{
					closestNode = (IPathNode)patrolPath.nodes[i];
					closestDist = dist;
				}
			}
			
			p.AIwrapMode = AIWrapMode.Loop;
			p.Follow( closestNode, false );
		}
	}

	// -------------------------------------- STATES -----------------------------------------
	private void StartBeingHit( State fromState )
	{
		targetSpeed = 0;

		// Rewinds the clip so each hit plays from the start.
		hitReaction.wrapMode = WrapMode.ClampForever;
		hitReaction.normalizedTime = 0;
	}

	private void StartDying( State fromState )
	{
		// Forces energy to zero and marks the boss dead before the pickups drop.
		energy 	= 0;
		Dead 	= true;

		death.normalizedTime = 0;
		targetable.isActiveTarget = false;
		
		DropPickups();
	}

	private void StopBeingHit( State toState )
	{
		animation.Stop( hitReaction.name );
	}

	private void Resurrect( State toState )
	{
		// Leaving Dead restores full energy and makes the boss targetable again.
		energy 		= startEnergy;
		Dead 		= false;
		
		targetable.isActiveTarget = true;

		animation.Stop( death.name );
 	}

	private void Die( State toState )
	{
		// Leaving Dying zeroes the counter, so RestingInPeace counts cleanUpTime from the start.
		cleanupTimer = 0;
	}

	// ===================================== IDLE STATE =======================================
	private void StartIdle( State fromState )
	{
		// Stage two keeps running the waterfall loop while idle. Before that, idle stands still.
		if( stage2 == true )
		{
			targetSpeed = runSpeed;
			goToWaterfallPath();
			// Each idle run lasts between 7.5 and 10 seconds before PreAttack is tried.
			idleTimer = Random.Range(7.5f, 10.0f);
		}
		else
		targetSpeed = 0.0f; // should be stopped anyway
	}
	
	private void Idling()
	{
		UpdateTargetFacing();
		if( stage2 == true )
		{
			targetSpeed = runSpeed;
			idleTimer -= Time.deltaTime;
			// Once the countdown drops below zero, the boss tries to attack.
			if( idleTimer < 0 )
			{
				ChangeState( State.PreAttack );
			}
		}
		else
		targetSpeed = 0.0f; // should be stopped anyway
	}
	// ===================================== END IDLE STATE =======================================

	// ============================== PREATTACK STATE ======================================
	private void StartAttackWait( State fromState )
	{
		Stop( fromState );
	}
	
	private void StartAttacking( State fromState )
	{
	}
	
	private void WaitingToAttack()
	{
		UpdateTargetFacing();
		// PreAttack only decides. Within one tick it goes to SludgeAttack if allowed, otherwise
		// back to Idle.
		if( canSludge == true )
		{
			ChangeState( State.SludgeAttack );
		}
		else
		{
			ChangeState( State.Idle );
		}
	}
	
	private void Attacking()
	{
		UpdateTargetFacing();
		ChangeState( State.Idle );
	}
	
		
	private void BeginSludge( State fromState )
	{
		// A spray lasts four seconds from entry.
		sludgeTime = Time.time + 4f;
		
		toxicSludge.SpawnSludge( 10f, 10f, damage, transform);
		
		sprayAnim.normalizedTime = 0f;
		
		// Aims at the sludge area, and FindTarget leaves this target alone while SludgeAttack
		// lasts.
		target = ((MonoBehaviour)toxicSludge).gameObject.GetComponent<Targetable>();
	}
	
	private void UpdateSludge()
	{

		animation.CrossFade( sprayAnim.name );
		
		UpdateTargetFacing();

		// With four seconds total: the first three seconds hold the clip at the halfway mark and
		// fire three blobs per tick once it passes 0.4, and the last second lets the clip play on
		// without firing. At zero the boss returns to Idle.
		if( sludgeTime - Time.time <= 0 )
		{
			ChangeState( State.Idle );
		}
		else if( sludgeTime - Time.time >= 1 )
		{
			// Freeze the animation until the sludge emitter has the same distance as the scripted sludge object,
			// so the projectiles appear to come out of the animation.
			
			if( sprayAnim.normalizedTime >= 0.5f )
				sprayAnim.normalizedTime = 0.5f;
			
			// He is shooting
			if( sprayAnim.normalizedTime > 0.4f )
				for( int i = 0; i < 3; i++ )
					FireBlob();
			
		}

	}
	
	private void EndSludge( State toState )
	{
		// Zero marks that no spray is running, which stops HitByProjectile from triggering a hit
		// reaction.
		sludgeTime = 0;
		
		target = null;
		
		animation.Stop( sprayAnim.name );
	}
	
	private void StopFighting( State toState )
	{
	}
	// ============================ END PREATTACK STATE ===================================
	
	// =============================== HIT STATE ====================================
	private void BeingHit()
	{
		animation.CrossFade( ANIM_NAME_HITREACTION );
		
		// With ClampForever the clip passes 1 after one full play, and then the boss goes back to
		// Idle.
		if( hitReaction.normalizedTime > 1f )
		{
			ChangeState( State.Idle );
		}
	}

	// ============================= END HIT STATE ===================================

	// ================================== DIE STATE =========================================
	
	private void Dying()
	{
		animation.CrossFade( death.name );

		// Dead is entered only after the death clip has fully played.
		if( death.normalizedTime > 1f )
		{
			if(Debug.isDebugBuild) Debug.Log("************** Toxic Reapa Died.");			
			ChangeState( State.Dead );
		}
	}
	// ================================== DIE STATE ENDS =========================================

	// ============================== REST IN PEACE STATE ==============================
	private void RestingInPeace()
	{
		cleanupTimer += Time.deltaTime;
		// Once past cleanUpTime this calls OnExitLevel on every tick, and doneExit absorbs the
		// repeats.
		if( cleanupTimer > cleanUpTime )
		{
			OnExitLevel();
		}
	}
	
	protected override void OnExitLevel()
	{		
		// Records the win, shows the outro and records the mission completion once.
		if( !doneExit )
		{
		
			if(Debug.isDebugBuild) Debug.Log("Exit was done.");
			
			FacadeManager.gameSceneFacade.gameStatsFacade.win();		
		
			FacadeManager.screenFacade.hideAllScreens();
		
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter( "completedMission03", true, 1, 0 );
		
			FacadeManager.screenFacade.showScreen( EScreenType.MISSION_OUTRO_SCREEN );		
		
			doneExit = true;
		}
	}
	
	// ---------------------------- REST IN PEACE END STATE ----------------------------------

	// =============================== CUFFABLE STATE ==============================
	private void StartCuffable( State fromState )
	{
		StartCuffableImpl();
	}
	
	private void WaitingForCuffs()
	{
		// A timeout without cuffs sends the boss back into the attack cycle.
		if( WaitingForCuffsImpl() == WaitingForCuffsStatus.Timeout )
		{
			ChangeState( State.PreAttack );
		}
	}
	
	private void StopCuffable( State toState )
	{
		StopCuffableImpl();
	}
	// ---------------------------- END CUFFABLE STATE ----------------------------------

	// =============================== CUFFED STATE ==============================
	private void StartCuffed( State fromState )
	{		
		if(Debug.isDebugBuild) Debug.Log("TOXIC REAPA - CUFFED STATE ENTERED.");

		// Furniture mode without a state reset, so this enter call is not interrupted by a change
		// to Inactive.
		ChangeMode( AIMode.Furniture, false );
		StartCuffedImpl();
	}
	
	private void BeingCuffed()
	{	
		BeingCuffedImpl();
	}
	
	private void StopCuffed( State toState )
	{
		StopCuffedImpl();
	}

	// ---------------------------- END CUFFED STATE ----------------------------------
	
	// ====================================== PROJECTILE - AI RESPONSE =========================================
	public void HitByProjectile( ProjectileInfo info )
	{
		// Hits are ignored while dead, during the Stage1 flee and while cuffed.
		if( Dead
			|| ( state == State.Stage1 )
			|| ( state == State.Cuffed ) )
		{
			return;
		}

		// use cuffs while vounerable
		if( state == State.CuffReady && info.isCuffs )
		{
			if(Debug.isDebugBuild) Debug.Log( gameObject.name + " HIT BY CUFFS!!" );
			ChangeState( State.Cuffed );
			return;
		}

		// Reaching zero energy makes the boss cuffable. It does not kill it.
		energy -= info.damage;
		if( energy <= 0 )
		{
			ChangeState( State.CuffReady );
		}
		else if( sludgeTime != 0 )
		{
			// A hit reaction only happens while a spray is running, which interrupts it. Otherwise
			// damage is taken silently.
			ChangeState( State.Hit );
		}
	}

	public float HealthAfterProjectileHit( Projectile projectile )
	{
		// Predicts health without changing it, and the result can be negative.
		return this.energy - projectile.info.damage;
	}

	public float HealthAfterProjectileHits( Projectile[] projectiles )
	{
		// Subtracts every projectile's damage. For example, 100 energy hit by two 30-damage
		// projectiles gives 40, with no clamping.
		float currentHealth = this.energy;
		foreach( Projectile projectile in projectiles )
		{
			currentHealth -= projectile.info.damage;
		}

		return currentHealth;
	}

	private void OnLostTarget()
	{
		ChangeState( State.Idle );
	}

	private void Respawn()
	{
		transform.position = homePosition;		
		ChangeState( State.Idle );
	}
	// ============================== END AI RESPONSE =================================

	// ================================== GENERATORS =======================================
	private Vector3 GetProjectileDirectionFrom( Vector3 gunBarrelPosition )
	{
		Vector3 direction = ( target.BodyAimPosition - gunBarrelPosition ).normalized;
		// A shot misses its aim with probability 1 − accuracy. For example, accuracy 0.8 turns
		// about 20% of shots 5 degrees left or right, split evenly.
		if( Random.value > accuracy )
		{
			Quaternion spread = Quaternion.identity;
			if( Random.value > 0.5f )
			{
				spread = Quaternion.Euler( 0, -5.0f, 0.0f );			
			}
			else
			{
				spread = Quaternion.Euler( 0, 5.0f, 0.0f );
			}
			
			direction =  spread * direction;
		}

		return direction;
	}

	public void OnSceneEvent( GameSceneEvent gameSceneEvent )
	{
		switch( gameSceneEvent.eventType )
		{
		case "Furniture":
		{
			ChangeMode( AIMode.Furniture );
		}
		break;

		case "Flee":
		{
			ChangeMode( AIMode.Flee );
		}
		break;

		case "Attack":
		{
			// Writes the checkpoint name before the mode change.
			HandleSpecialStateChanges();
			ChangeMode( AIMode.Attack );
			patrolWhenIdle = true;			
		}
		break;
		case "Defend":
		{
			ChangeMode( AIMode.Defend );
		}
		break;

		case "Patrol":
		{
			ChangeMode( AIMode.Furniture );
			patrolWhenIdle = true;
		}
		break;
		
		case "Stage1":
		{
			if(Debug.isDebugBuild) Debug.Log("* STAGE 1 TR");
			ChangeState( State.Stage1 );
		}
		break;

		case "Taunt":
		{
			if(Debug.isDebugBuild) Debug.Log("* TAUNT TR");
			ChangeState( State.Taunting );
		}
		break;		
		
		case "disableGravity":
			{
				DisableController("gravity");
			}
			break;
			
		case "TeleportStage2":
			{
				Teleport( stage2Checkpoint );
			}
			break;
			
		case "Stage2":
			{
				EnableController();
				// Attack mode without a reset. Going through Inactive and then Idle forces
				// StartIdle to run again with stage2 set, even if the boss was already idle.
				ChangeMode( AIMode.Attack, false );
				stage2 = true;
				ChangeState( State.Inactive );
				ChangeState( State.Idle );
				canSludge = true;
				targetable.isActiveTarget = true;
			}
			break;
			
		default:
			break;
		}
	}
}
