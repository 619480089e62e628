/*
 * Drives a non-player enemy each frame: it configures itself from facade data for its enemy type,
 * finds the player's Targetable, measures distance and line of sight, lets a subclass state
 * machine pick behaviour, then turns and moves with gravity and fling velocities. init hands the
 * facade item to InitEnemy, which sets weapon, motion, homing, death and armour values; Start then
 * derives squared distances and startEnergy from whatever values are set by then. Update runs
 * FindTarget, UpdateTargetVector, the overridable UpdateStateMachine and then UpdateDeadMovement
 * or UpdateTargetMovement. Subclasses steer through targetSpeed, moveBackwards, Strafe, the facing
 * methods and the path methods, while CharacterController collision flags feed IsGrounded and the
 * flee bounce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The Targetable is required because Start and InitEnemy fetch it and every Update asks it for the
/// player sightline.
/// </summary>
[RequireComponent(typeof(Targetable))]
public class NPCController : GameItem, ICharacterMetrics, IController, IArmsBearer
{
	// Class of enemy
	public string enemyType = "Henchman";

	// Method of attack
	public AIMode mode = AIMode.Attack;

	// Connected paths to patrol
	public GameItem_Path patrolPath;

	// onDeath targets
	public List<SceneEventTarget> onDeathTargetList = new List<SceneEventTarget>();

	public bool showDebug;

	/// <summary>
	/// Used in three roles: the horizontal-speed limit below which on-the-spot rotation is
	/// measured, the seconds of bounceTimeout after a flee wall hit, and an arrow size in the
	/// gizmos.
	/// </summary>
	protected const float rechaseDistanceSqr = 0.25f;

	/// <summary>
	/// Scales the measured turn rate in degrees per second into onTheSpotRotationalSpeed.
	/// </summary>
	private const float biscayConstant = 0.014f;

	/// <summary>
	/// Current heading, normalized; UpdateRotation turns it gradually toward targetDirection rather
	/// than snapping.
	/// </summary>
	protected Vector3 moveDirection = Vector3.forward;
	protected Vector3 targetDirection = Vector3.forward;
	protected Vector3 homePosition = Vector3.zero;
	/// <summary>
	/// From this NPC to the player's aim point or to the crowd attack locator; its y is zeroed for
	/// XZ movers, so sqrDistanceToTarget is then a ground distance.
	/// </summary>
	protected Vector3 targetVector = Vector3.forward;
	protected Vector3 facingVector = Vector3.forward;

	protected Targetable targetable;

	public KickStart kS;
	public Targetable target;
	protected ThirdPersonController player;
	public float moveSpeed;
	protected float strafeMultiplier = 1f;
	protected int strafeDirection = 0;
	protected float targetSpeed;
	protected CollisionFlags collisionFlags;

	public float attackDistance = 0.5f;
	public float preferredAttackDistance = 0.5f;
	public float detectDistance = 30f;
	/// <summary>
	/// Update recomputes both squared distances every frame, so runtime edits to the plain
	/// distances take effect.
	/// </summary>
	protected float detectDistanceSqr;
	protected float attackDistanceSqr;
	public float sqrDistanceToTarget;
	public bool canSeeTarget = false;
	public bool targetCanSeeMe = false;
	/// <summary>
	/// Taken before the y of targetVector is flattened, so it keeps the real height difference.
	/// </summary>
	protected float heightToTarget;

	public float rotateSpeed = 500;
	public float speedSmoothing = 1f;

	protected float cleanupTimer = 0.0f;
	protected float horizontalSpeed;

	/// <summary>
	/// Seconds in a row during which the player could not see this NPC; reset to zero on any frame
	/// it can.
	/// </summary>
	protected float offScreenTime;

	/// <summary>
	/// Captured in Start; healthDecimal divides current energy by it, e.g. 9 left of 15 gives 0.6.
	/// </summary>
	protected float startEnergy = 0;
	public float energy = 15f;
	protected float respawnTimeout = 5.0f;
	protected float fleeUpdateInterval = 2.0f;

	protected List<GameObject> connectors;


	protected float patrolWaitTimer;
	protected bool moveBackwards;

	protected bool meleeStruck;
	protected int strafe;
	protected float preAttackTime;

	protected float cleanUpTime = 30.0f;
	protected bool isSelfAnimation = false;

	protected bool respawnAtCleanUp = false;
	protected bool returnHome = false;
	protected NPCMovement npcMovement;
	protected bool landed;
	protected int numberOfPickupsToDrop = 5;

	public float verticalSpeed;

	/// <summary>
	/// Vertical speed at the last fling, used by JumpHeightDecimal as the full-height reference.
	/// </summary>
	private float startingFlingVerticalSpeed;
	private Vector3 previousPosition;
	private Vector3 flingVelocity = Vector3.zero;
	/// <summary>
	/// Starts below zero so the first fleeing frame can choose a direction at once.
	/// </summary>
	private float fleeIntervalTimer = -1f;
	/// <summary>
	/// After a flee wall bounce, holds off new flee directions until it runs out; while it is zero
	/// or above, HasAttackPosition is false.
	/// </summary>
	private float bounceTimeout;
	private bool fleeHit;

	private Vector3 hitNormal;
	protected float gravity = 20.0f;
	protected float walkSpeed = 1.0f;
	protected float runSpeed = 4.0f;

	protected float firerate = 1.0f;
	protected float attackTime = 0.5f;
	protected float damage = 0.1f;
	protected float accuracy = 1f;
	protected int attackLevel = 1;
	protected bool hasMeleeWeapon = true;
	protected GameObject gunConnector;
	private bool dead = false;

	protected float cowerDistance = 1.0f;
	private bool strafeing;

	protected EnemyAnimation animController;
	private float onTheSpotRotationalSpeed;
	public bool patrolWhenIdle = true;

	protected bool attackEnabled = true;
	protected bool aiEnabled = true;
	protected bool motionEnabled = true;
	protected bool gravityEnabled = true;

	private bool hasRunInit = false;
	protected EnemyArmour armourScript;
	private Transform attackLocator;
	/// <summary>
	/// A non-null crowd node is needed both to accept an attack locator and for HasAttackPosition;
	/// the Dead setter removes it from NPCCrowdController.
	/// </summary>
	protected LinkedListNode<NPCController> crowdNode;

	private Transform followAxis;
	private bool followingPath;

	/// <summary>
	/// Records which branch of UpdateTargetFacing ran last; Fleeing turns on side-collision bounce
	/// detection in UpdateTargetMovement.
	/// </summary>
	public enum TargetFacing { FollowingPath, Fleeing, Normal }
	public TargetFacing targetFacing = TargetFacing.Normal;

	private HeroItem _leftFootHeroItem;
	public HeroItem leftFootHeroItem
	{
		get { return _leftFootHeroItem; }
		set { _leftFootHeroItem = value; }
	}

	private HeroItem _rightFootHeroItem;
	public HeroItem rightFootHeroItem
	{
		get { return _rightFootHeroItem; }
		set { _rightFootHeroItem = value; }
	}

	private HeroItem _longRangedHeroItem;
	public HeroItem longRangedHeroItem
	{
		get { return _longRangedHeroItem; }
		set { _longRangedHeroItem = value; }
	}

	private HeroItem _shortRangedHeroItem;
	public HeroItem shortRangedHeroItem
	{
		get { return _shortRangedHeroItem; }
		set { _shortRangedHeroItem = value; }
	}

	private GameObject _longRangedMuzzleFlash;
	public GameObject longRangedMuzzleFlash
	{
		get { return _longRangedMuzzleFlash; }
		set { _longRangedMuzzleFlash = value; }
	}
	
	/// <summary>
	/// While the flash is active, Update lowers this by one per frame and hides the flash once it
	/// reaches zero; a value of 2 keeps it visible for two more frames before the third hides it.
	/// </summary>
	private int _muzzleFlashWaitFrames = 0;
	public int muzzleFlashWaitFrames
	{
		get { return _muzzleFlashWaitFrames; }
		set { _muzzleFlashWaitFrames = value; }
	}

	private GameObject _shortRangedMeleeTrail;
	public GameObject shortRangedMeleeTrail
	{
		get { return _shortRangedMeleeTrail; }
		set { _shortRangedMeleeTrail = value; }
	}

	private int _meleeTrailWaitFrames = 0;
	public int meleeTrailWaitFrames
	{
		get { return _meleeTrailWaitFrames; }
		set { _meleeTrailWaitFrames = value; }
	}

	/// <summary>
	/// The locator counts only while no flee bounce is running, so a bouncing NPC aims at the
	/// player's body instead.
	/// </summary>
	protected bool HasAttackPosition
	{
		get { return crowdNode != null && attackLocator != null && bounceTimeout < 0f; }
	}

	/// <summary>
	/// Ignored, with a debug-build warning, for NPCs that have no crowd node.
	/// </summary>
	public void SetAttackPosition(Transform locator)
	{
		if (crowdNode == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogWarning("Setting attack position for non-enemy positioning AI");
			}

			return;
		}

		attackLocator = locator;
	}

	/// <summary>
	/// Setting true moves the object to the Ignore Raycast layer, fires the death targets once by
	/// nulling the list after use, and leaves the crowd; setting false only restores the Enemy
	/// layer.
	/// </summary>
	protected bool Dead
	{
		get { return dead; }
		set
		{
			dead = value;

			gameObject.layer = dead ? LayerMask.NameToLayer("Ignore Raycast") : LayerMask.NameToLayer("Enemy");

			if (dead && onDeathTargetList != null)
			{
				ExecuteTargetList(onDeathTargetList);
				onDeathTargetList = null;
			}

			if (dead && crowdNode != null)
			{
				NPCCrowdController.Instance.Remove(crowdNode);
			}
		}
	}

	protected bool IsFollowingPath
	{
		get { return followingPath; }
	}

	#region ICharacterInfo

	/// <summary>
	/// Meaningful only after Start has stored startEnergy.
	/// </summary>
	public float healthDecimal
	{
		get { return energy / startEnergy; }
	}

	#endregion

	#region debug
	public bool debugVSpeedOn = true;
	public bool debugFlingOn = true;
	#endregion

	#region Initialisation

	/// <summary>
	/// The CON_ connectors are gathered before InitEnemy, because weapon attachment searches that
	/// list by name.
	/// </summary>
	public override void init(TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;

		kS = FacadeManager.kickStart;

		connectors = findAllChildrenWhosNameIncludes(gameObject, "CON_");

		// For the default type this looks up "enemyFacade.Henchman".
		TreeItem enemyItem = FacadeManager.dataFacade.getItem("enemyFacade." + enemyType);

		if (enemyItem != null)
		{
			InitEnemy(enemyItem);
		}
		else if (Debug.isDebugBuild)
		{
			Debug.LogError("Could not find facade information for enemy type: " + enemyType);
		}
	}

	/// <summary>
	/// hasRunInit makes the setup run at most once per instance, even if init is called again.
	/// </summary>
	protected virtual void InitEnemy(TreeItem enemyItem)
	{
		if (hasRunInit)
		{
			return;
		}

		hasRunInit = true;

		TreeItem claddingLookUp = enemyItem.getItem("claddingLookUp");

		if (claddingLookUp != null)
		{
			TreeItem charcterCladding = FacadeManager.Instance.getItem("prototypes.henchmen." + claddingLookUp.Value.String);

			if (charcterCladding != null)
			{
				armourScript = gameObject.AddComponent<EnemyArmour>();

				TreeItem humanoidScaleApplied = charcterCladding.getItem("size");

				// A cladding entry with no size item is scaled by 1.
				armourScript.init(charcterCladding.getItem("claddingInfo").items, (ColorPaletteFacade)charcterCladding.getItem("colourPalette"), humanoidScaleApplied == null ? 1 : humanoidScaleApplied.Value.Float);
			}
		}

		TreeItem weapon = enemyItem.getItem("weapon");

		if (weapon != null)
		{
			string connector = weapon.getItem("connector").Value.String;

			TreeItem heroItemIdItem = weapon.getItem("heroItemId");
			string heroItemId = heroItemIdItem.Value.String;

			// The weapon model is attached only when both strings are non-empty, while the weapon
			// stats below are read either way.
			if (connector != string.Empty && heroItemId != string.Empty)
			{
				// The first connector with a matching name wins; gunConnector stays null if none
				// matches.
				foreach (GameObject con in connectors)
				{
					if (con != null && con.name == connector)
					{
						gunConnector = con;
						break;
					}
				}

				TreeItem heroItem = GameItem_PlayerSkeletonArmour.lookupHeroItem(heroItemIdItem);

				Vector3 rotation = weapon.getItem("rotationEuler").Value.Vector3;

				TreeItem gunOffsetItem = weapon.getItem("offset");

				TreeItem gunColour = weapon.getItem("colour");

				// A fallback colour string is used when the weapon has no colour item.
				GameObject itemObject = GameItem_PlayerSkeletonArmour.createHeroItem(kS, heroItem, gunColour == null ? "72,72,72" : gunColour.Value.String);

				if (itemObject != null)
				{
					GameItem_PlayerSkeletonArmour.bearArms(this, heroItem.getId(), itemObject, connector);
					GameItem_PlayerSkeletonArmour.connectHeroItemToConnector(itemObject, gunConnector, rotation);


					if (gunOffsetItem != null)
					{
						// The offset is added in world space after the item is attached to its
						// connector.
						itemObject.transform.position += gunOffsetItem.Value.Vector3;
					}
				}
			}

			firerate = weapon.getItem("firerate").Value.Float;
			attackTime = weapon.getItem("attackTime").Value.Float;
			// The weapon range sets both the current and the preferred attack distance.
			preferredAttackDistance = attackDistance = weapon.getItem("range").Value.Float;
			hasMeleeWeapon = weapon.getItem("melee").Value.Bool;
			accuracy = weapon.getItem("accuracy").Value.Float;
			attackLevel = weapon.getItem("attackLevel").Value.Int;
			damage = weapon.getItem("damage").Value.Float;
			// Damage grows by the player level multiplier, e.g. 0.1 with a multiplier of 0.5
			// becomes 0.15.
			damage += damage * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier;
		}

		TreeItem motion = enemyItem.getItem("motion");

		if (motion != null)
		{
			rotateSpeed = motion.getItem("rotateSpeed").Value.Float;
			speedSmoothing = motion.getItem("speedSmoothing").Value.Float;
			runSpeed = motion.getItem("runSpeed").Value.Float;
			walkSpeed = motion.getItem("walkSpeed").Value.Float;
			gravity = motion.getItem("gravity").Value.Float;
			fleeUpdateInterval = motion.getItem("fleeUpdateInterval").Value.Float;
			cowerDistance = motion.getItem("cowerDistance").Value.Float;
		}

		detectDistance = enemyItem.getItem("detectionRadius").Value.Float;

		TreeItem returnHomeItem = enemyItem.getItem("homing");

		if (returnHomeItem != null)
		{
			returnHome = returnHomeItem.getItem("returnHome").Value.Bool;
			respawnTimeout = returnHomeItem.getItem("respawnTimeout").Value.Float;
		}

		TreeItem enemyDeath = enemyItem.getItem("death");
		
		if (enemyDeath != null)
		{
			energy = enemyDeath.getItem("energy").Value.Float;
			// add bonus for player level...
			energy += energy * FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.PlayerLevelBonusMultiplier;
			numberOfPickupsToDrop = enemyDeath.getItem("numberOfPickupsToDrop").Value.Int;
			cleanUpTime = enemyDeath.getItem("corpseTime").Value.Float;
			respawnAtCleanUp = enemyDeath.getItem("respawnAtCleanUp").Value.Bool;
		}

		// init can run before Start, so the Targetable may not be cached yet.
		if (targetable == null)
		{
			targetable = GetComponent(typeof(Targetable)) as Targetable;
		}

		targetable.priority = enemyItem.getItem("priority").Value.Int;

		// Applied to children as well so every collider of the NPC sits on the enemy layer.
		FacadeManager.setLayerOnGameObejctAndChildren(gameObject, FacadeManager.ENEMY_LAYER);
	}

	protected virtual void Start()
	{
		targetable = GetComponent(typeof(Targetable)) as Targetable;

		homePosition = transform.position;
		previousPosition = homePosition;
		// The initial heading and facing goal both start from where the object is facing.
		targetDirection = moveDirection = transform.forward;

		detectDistanceSqr = detectDistance * detectDistance;
		attackDistanceSqr = attackDistance * attackDistance;

		startEnergy = energy;

		animController = GetComponent(typeof(EnemyAnimation)) as EnemyAnimation;

		if (animController != null)
		{
			animController.initFrom("enemyFacade." + enemyType + ".standardAnims");
		}

		// A ControllerProvider pointing back at this controller is added each time Start runs.
		ControllerProvider provider = gameObject.AddComponent(typeof(ControllerProvider)) as ControllerProvider;
		provider.Controller = this;
	}

	#endregion

	#region IController

	public void EnableController()
	{
		attackEnabled = true;
		aiEnabled = true;
		motionEnabled = true;
		gravityEnabled = true;
	}

	/// <summary>
	/// Only the four exact, case-sensitive names do anything; any other string is ignored.
	/// </summary>
	public void DisableController(string param)
	{
		switch (param)
		{
			case "attack":
				attackEnabled = false;
				break;
			case "motion":
				motionEnabled = false;
				break;
			case "AI":
				aiEnabled = false;
				break;
			case "gravity":
				gravityEnabled = false;
				break;
		}
	}

	/// <summary>
	/// Unlike the string overload, this leaves attackEnabled as it is.
	/// </summary>
	public void DisableController()
	{
		aiEnabled = false;
		motionEnabled = false;
		gravityEnabled = false;
	}

	#endregion

	/// <summary>
	/// Once found, the target is cached; until then each call scans every Targetable and picks the
	/// first whose object name equals the player's. A false result makes Update skip the whole
	/// frame, including gravity and movement.
	/// </summary>
	protected virtual bool FindTarget()
	{
		if (target != null)
		{
			return true;
		}

		player = FacadeManager.gameSceneFacade.findPlayer();

		if (player == null)
		{
			return false;
		}

		string playerName = player.gameObject.name;

		Targetable[] targetables = FindObjectsOfType(typeof(Targetable)) as Targetable[];

		foreach (Targetable candidate in targetables)
		{
			if (candidate.name == playerName)
			{
				target = candidate;
				return true;
			}
		}

		return false;
	}

	private void Update()
	{
		if (!FindTarget())
		{
			return;
		}

		// Without a crowd locator the configured attack distance applies; with one a fixed 1.5 is
		// used, squared to 2.25.
		detectDistanceSqr = detectDistance * detectDistance;

		if (!HasAttackPosition)
		{
			attackDistanceSqr = attackDistance * attackDistance;
		}
		else
		{
			attackDistanceSqr = 2.25f;
		}

		PlayerSightline sightline = targetable.GetPlayerSightline(target.gameObject);

		// The sightline is a bit set, so each direction is tested by masking; a dead NPC never
		// reports seeing its target.
		canSeeTarget = !dead && (sightline & PlayerSightline.TargetCanSeePlayer) == PlayerSightline.TargetCanSeePlayer;
		// The player counts as seeing this NPC only while the target is also an active target.
		targetCanSeeMe = (sightline & PlayerSightline.PlayerCanSeeTarget) == PlayerSightline.PlayerCanSeeTarget && target.isActiveTarget;

		if (!HasAttackPosition)
		{
			UpdateTargetVector(target.BodyAimPosition);
		}
		else
		{
			UpdateTargetVector(attackLocator.position);
		}

		if (targetCanSeeMe)
		{
			offScreenTime = 0f;
		}
		else
		{
			offScreenTime += Time.deltaTime;
		}

		// Strafing is cleared every frame, so the state machine must call Strafe each frame to
		// keep it going.
		ResetStrafing();

		if (aiEnabled)
		{
			UpdateStateMachine();
		}

		if (dead)
		{
			UpdateDeadMovement();
		}
		else
		{
			UpdateTargetMovement();
		}

		if (longRangedMuzzleFlash != null && longRangedMuzzleFlash.active)
		{
			if (muzzleFlashWaitFrames > 0)
			{
				muzzleFlashWaitFrames--;
			}
			else
			{
				FacadeManager.setActiveOnGameObejctAndChildren(longRangedMuzzleFlash, false);
			}
		}
	}

	/// <summary>
	/// Hook for subclass behaviour; it runs only while aiEnabled is true, after targeting data is
	/// fresh and before movement.
	/// </summary>
	protected virtual void UpdateStateMachine()
	{
	}

	/// <summary>
	/// Also refreshes heightToTarget and sqrDistanceToTarget for the given point.
	/// </summary>
	private void UpdateTargetVector(Vector3 position)
	{
		targetVector = position - transform.position;
		heightToTarget = targetVector.y;

		if (npcMovement == NPCMovement.XZ)
		{
			targetVector.y = 0f;
		}

		sqrDistanceToTarget = targetVector.sqrMagnitude;
	}

	private void ResetStrafing()
	{
		strafeing = false;
		strafeDirection = 0;
	}

	protected void Strafe(int direction)
	{
		strafeing = direction != 0;
		strafeDirection = direction;
	}

	/// <summary>
	/// Turns below 0.2 degrees either way count as no turn. Example: 10 degrees in 0.02 s gives
	/// 0.014 × 10 / 0.02 = 7, with strafeDirection set to 1.
	/// </summary>
	private void UpdateOnTheSpotRotation(float previousYRotation)
	{
		if (Time.deltaTime < float.Epsilon)
		{
			return;
		}

		// SignedAngleDistance keeps the change in the range of -180 to 180 so a wrap past 0
		// degrees reads as a small turn.
		float angleDelta = SignedAngleDistance(previousYRotation, transform.rotation.eulerAngles.y);

		if (angleDelta < -0.2f)
		{
			strafeDirection = -1;
		}
		else if (angleDelta > 0.2f)
		{
			strafeDirection = 1;
		}
		else
		{
			strafeDirection = 0;
		}

		if (Time.deltaTime == 0f)
		{
			onTheSpotRotationalSpeed = 0f;
		}
		else
		{
			onTheSpotRotationalSpeed = biscayConstant * Mathf.Abs(angleDelta) / Time.deltaTime;
		}
	}

	protected void UpdateTargetFacing()
	{
		UpdateTargetFacing(false);
	}

	/// <summary>
	/// Path following wins over fleeing, which wins over chasing; bounceTimeout runs down only in
	/// the flee and chase branches.
	/// </summary>
	protected void UpdateTargetFacing(bool fleeing)
	{
		if (followingPath)
		{
			targetDirection = followAxis.forward;

			if (npcMovement == NPCMovement.XZ)
			{
				targetDirection.y = 0f;
			}

			targetDirection = targetDirection.normalized;
			targetFacing = TargetFacing.FollowingPath;
		}
		else if (fleeing)
		{
			fleeIntervalTimer -= Time.deltaTime;
			bounceTimeout -= Time.deltaTime;

			if (fleeIntervalTimer < 0f && bounceTimeout < 0f)
			{
				ChangeFleeDirection();
			}

			targetFacing = TargetFacing.Fleeing;
		}
		else
		{
			targetFacing = TargetFacing.Normal;
			bounceTimeout -= Time.deltaTime;
			targetDirection = targetVector.normalized;
		}

		UpdateRotation();
	}

	/// <summary>
	/// Overwrites targetVector and sqrDistanceToTarget for this frame with values toward the given
	/// position.
	/// </summary>
	protected void UpdatePositionFacing(Vector3 position)
	{
		UpdateTargetVector(position);
		targetDirection = targetVector.normalized;
		UpdateRotation();
	}

	/// <summary>
	/// Sets the transform directly, without a CharacterController move and without changing
	/// moveDirection.
	/// </summary>
	public void Teleport(Transform pad)
	{
		transform.position = pad.position;
		transform.rotation = pad.rotation;
	}

	/// <summary>
	/// The turn per frame is capped at rotateSpeed degrees per second, e.g. 500 at 0.02 s allows 10
	/// degrees.
	/// </summary>
	private void UpdateRotation()
	{
		if (!motionEnabled)
		{
			return;
		}

		moveDirection = Vector3.RotateTowards(moveDirection, targetDirection, rotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 1000f);
		moveDirection = moveDirection.normalized;

		float previousYRotation = transform.rotation.eulerAngles.y;

		// With a crowd locator on an XZ mover, the body faces the player's aim point while
		// moveDirection still heads toward the locator.
		if (attackLocator == null || npcMovement == NPCMovement.XYZ)
		{
			facingVector = moveDirection;
			transform.rotation = Quaternion.LookRotation(moveDirection);
		}
		else
		{
			facingVector = target.BodyAimPosition - transform.position;
			facingVector.y = 0f;
			facingVector = facingVector.normalized;
			transform.rotation = Quaternion.LookRotation(facingVector);
		}

		// horizontalSpeed is compared with 0.25, so the turn-in-place measure applies only when
		// nearly still and not strafing.
		if (!strafeing && horizontalSpeed < rechaseDistanceSqr)
		{
			UpdateOnTheSpotRotation(previousYRotation);
		}
		else
		{
			onTheSpotRotationalSpeed = 0f;
		}
	}

	/// <summary>
	/// Uses v = √(2gh), e.g. a height of 1 with gravity 20 gives about 6.32.
	/// </summary>
	private float CalculateJumpVerticalSpeed(float targetJumpHeight)
	{
		return Mathf.Sqrt(2f * targetJumpHeight * gravity);
	}

	/// <summary>
	/// The vertical part becomes verticalSpeed and gravity acts on it; the flat part is kept as
	/// flingVelocity.
	/// </summary>
	public void Fling(Vector3 velocity)
	{
		collisionFlags = CollisionFlags.None;
		verticalSpeed = velocity.y;
		startingFlingVerticalSpeed = verticalSpeed;
		velocity.y = 0f;
		flingVelocity = velocity;
		landed = false;
	}

	/// <summary>
	/// The horizontal part is renormalized, so (1,1,0) at speed 5 gives 5 upward and (5,0,0)
	/// across.
	/// </summary>
	public void Fling(Vector3 direction, float speed)
	{
		collisionFlags = CollisionFlags.None;
		verticalSpeed = direction.y * speed;
		startingFlingVerticalSpeed = verticalSpeed;
		direction.y = 0f;
		direction = direction.normalized;
		flingVelocity = direction * speed;
		landed = false;
	}

	/// <summary>
	/// Air time is 2v/g, e.g. height 1 and gravity 20 give about 0.63 s, so 5 m needs about 7.9
	/// m/s; direction is used as given, so its length also scales the result.
	/// </summary>
	public void Fling(Vector3 direction, float distance, float jumpHeight)
	{
		collisionFlags = CollisionFlags.None;
		verticalSpeed = CalculateJumpVerticalSpeed(jumpHeight);
		startingFlingVerticalSpeed = verticalSpeed;

		float airTime = 2f * (verticalSpeed / gravity);
		float horizontalFlingSpeed = distance / airTime;

		flingVelocity = direction * horizontalFlingSpeed;
		landed = false;
	}

	/// <summary>
	/// On the ground the fling halves each frame and the fall stops; in the air gravity pulls only
	/// while enabled.
	/// </summary>
	private void UpdateDeadMovement()
	{
		if (IsGrounded())
		{
			flingVelocity = Vector3.Lerp(flingVelocity, Vector3.zero, 0.5f);
			verticalSpeed = 0f;
		}
		else if (gravityEnabled)
		{
			verticalSpeed -= gravity * Time.deltaTime;
		}
		else
		{
			verticalSpeed = 0f;
		}

		Vector3 movement = flingVelocity + new Vector3(0f, verticalSpeed, 0f);
		movement *= Time.deltaTime;

		// Without a CharacterController the transform moves freely and the flags are cleared, so
		// IsGrounded reports false.
		CharacterController controller = GetComponent(typeof(CharacterController)) as CharacterController;

		if (controller == null)
		{
			transform.position += movement;
			collisionFlags = CollisionFlags.None;
		}
		else
		{
			collisionFlags = controller.Move(movement);
		}
	}

	// Moves the living NPC: speed eases towards targetSpeed along its facing (backwards or sideways when asked),
	// plus gravity and any fling; ground contact stops the fall of NPCs that walk (XZ), not of those that fly or swim (XYZ);
	// landed is true on the frame it touches down.
	private void UpdateTargetMovement()
	{
		bool wasGrounded = IsGrounded();

		// Eases by a fraction speedSmoothing × deltaTime per frame, e.g. 1 × 0.02 closes 2% of the
		// gap; disabled motion stops at once.
		moveSpeed = motionEnabled ? Mathf.Lerp(moveSpeed, targetSpeed, speedSmoothing * Time.deltaTime) : 0f;

		Vector3 direction = moveBackwards ? -moveDirection : moveDirection;

		if (strafeing)
		{
			// Strafing replaces the forward or backward direction entirely rather than adding to
			// it.
			direction = transform.right * strafeDirection * strafeMultiplier;
		}

		if (!gravityEnabled || (wasGrounded && npcMovement == NPCMovement.XZ))
		{
			verticalSpeed = 0f;
		}
		else
		{
			verticalSpeed -= gravity * Time.deltaTime;
		}

		// The fling halves each frame while grounded.
		if (wasGrounded)
		{
			flingVelocity = Vector3.Lerp(flingVelocity, Vector3.zero, 0.5f);
		}

		Vector3 movement = direction * moveSpeed + flingVelocity + new Vector3(0f, verticalSpeed, 0f);
		movement *= Time.deltaTime;

		CharacterController controller = GetComponent(typeof(CharacterController)) as CharacterController;

		if (controller == null)
		{
			transform.position += movement;
			collisionFlags = CollisionFlags.None;
		}
		else
		{
			collisionFlags = controller.Move(movement);
		}

		// landed is true only on the frame the NPC goes from not grounded to grounded.
		landed = !wasGrounded && IsGrounded();

		// A side hit while fleeing zeroes the flee timer so the next facing update reflects off
		// the wall.
		if (targetFacing == TargetFacing.Fleeing && (collisionFlags & CollisionFlags.Sides) != 0)
		{
			fleeHit = true;
			fleeIntervalTimer = 0f;
		}

		Vector3 travelled = transform.position - previousPosition;
		travelled.y = 0f;
		// Measured from the real displacement, so movement blocked by walls reads as slow.
		horizontalSpeed = Time.deltaTime > 0f ? travelled.magnitude / Time.deltaTime : 0f;
		previousPosition = transform.position;
	}

	/// <summary>
	/// Resets the flee timer, then either reflects off the last contact normal and starts a bounce
	/// timeout, or heads away from the target with a random yaw. The integer Range(0, 30) excludes
	/// 30, so the yaw runs from -15 to 14 degrees.
	/// </summary>
	private void ChangeFleeDirection()
	{
		fleeIntervalTimer = fleeUpdateInterval;

		if (fleeHit)
		{
			targetDirection = Vector3.Reflect(targetDirection, hitNormal);
			bounceTimeout = rechaseDistanceSqr;
			fleeHit = false;
		}
		else
		{
			Vector3 awayFromTarget = -targetVector;
			awayFromTarget = awayFromTarget.normalized;

			Quaternion deviation = Quaternion.AngleAxis((float)(UnityEngine.Random.Range(0, 30) - 15), Vector3.up);
			targetDirection = deviation * awayFromTarget;
		}
	}

	/// <summary>
	/// Keeps the last contact normal for the flee bounce reflection.
	/// </summary>
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		hitNormal = hit.normal;
	}

	/// <summary>
	/// Both angles are wrapped first, e.g. 350 to 10 gives +20, while 10 to 350 gives 340, which
	/// becomes -20.
	/// </summary>
	protected float SignedAngleDistance(float a, float b)
	{
		a = Mathf.Repeat(a, 360f);
		b = Mathf.Repeat(b, 360f);

		float distance = b - a;

		if (distance > 180f)
		{
			distance -= 360f;
		}
		else if (distance < -180f)
		{
			distance += 360f;
		}

		return distance;
	}

	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.grey;
		GizmosPlus.DrawArc(transform.position, transform.forward, 360f, detectDistance);

		Gizmos.color = Color.red;
		GizmosPlus.DrawArc(transform.position, transform.forward, 360f, attackDistance);

		Gizmos.color = Color.yellow;
		GizmosPlus.DrawArc(transform.position, transform.forward, 360f, Mathf.Sqrt(sqrDistanceToTarget));

		Gizmos.color = Color.cyan;
		GizmosPlus.DrawArrow(transform.position, moveDirection, Vector3.Cross(moveDirection, transform.up), 0.5f, 0.75f, rechaseDistanceSqr, Mathf.Max(0.5f, moveSpeed));
	}

	/// <summary>
	/// Red marks the default 1.5 radius; green links to the crowd attack locator when one is
	/// active.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (!HasAttackPosition)
		{
			Gizmos.color = Color.red;
			GizmosPlus.DrawArc(transform.position, transform.forward, 360f, 1.5f);
		}
		else
		{
			Gizmos.color = Color.green;
			Gizmos.DrawLine(transform.position, attackLocator.position);
		}
	}

	/// <summary>
	/// Pickups spawn one unit above the NPC's position.
	/// </summary>
	protected virtual void DropPickups()
	{
		FacadeManager.dataFacade.pickupsFacade.spawnRandomPickups(numberOfPickupsToDrop, transform.position + new Vector3(0f, 1f, 0f), PickupType.SCORE);
	}

	#region ICharacterMetrics

	public float GetWalkSpeed()
	{
		return walkSpeed;
	}

	/// <summary>
	/// Returns the measured horizontal speed, not the requested moveSpeed.
	/// </summary>
	public float GetSpeed()
	{
		return horizontalSpeed;
	}

	public float GetOnTheSpotRotationalSpeed()
	{
		return onTheSpotRotationalSpeed;
	}

	public Vector3 GetDirection()
	{
		return moveDirection;
	}

	public int GetStrafeDirection()
	{
		return strafeDirection;
	}

	public virtual bool IsJumping()
	{
		return false;
	}

	public virtual bool IsGrounded()
	{
		return (collisionFlags & CollisionFlags.Below) != 0;
	}

	public virtual bool IsMovingBackwards()
	{
		return moveBackwards;
	}

	/// <summary>
	/// The apex counts as reached once the NPC is grounded, has just landed, or no longer moves
	/// upward.
	/// </summary>
	public virtual bool HasJumpReachedApex()
	{
		return IsGrounded() || landed || verticalSpeed + flingVelocity.y <= 0f;
	}

	/// <summary>
	/// Gives 0 at launch, 1 at the apex and back to 0 on landing, e.g. with a start of 10, both +5
	/// rising and -5 falling give 0.5; below zero it is clamped.
	/// </summary>
	public virtual float JumpHeightDecimal()
	{
		return Mathf.Max(0f, (startingFlingVerticalSpeed + (verticalSpeed + flingVelocity.y) * (HasJumpReachedApex() ? 1f : -1f)) / startingFlingVerticalSpeed);
	}

	public virtual bool IsGroundedWithTimeout()
	{
		return true;
	}

	public virtual bool IsControlledDescent()
	{
		return false;
	}

	public virtual bool IsTargeting()
	{
		return false;
	}

	public bool IsSelfAnimating()
	{
		return isSelfAnimation;
	}

	public bool IsFacingOpposite()
	{
		return false;
	}

	public bool IsDead()
	{
		return dead;
	}

	#endregion

	#region Paths

	/// <summary>
	/// Path calls are ignored entirely when patrolWhenIdle is false.
	/// </summary>
	public void followPath(Transform axis)
	{
		if (!patrolWhenIdle)
		{
			return;
		}

		followingPath = true;
		followAxis = axis;
	}

	/// <summary>
	/// PingPong reverses from the current node, Loop restarts at the patrol path's first node, and
	/// any other mode leaves the path; nothing happens if no path was being followed.
	/// </summary>
	public void reachedEndOfPath(PathFollower follower)
	{
		if (!patrolWhenIdle)
		{
			return;
		}

		bool wasFollowingPath = followingPath;

		followingPath = false;
		followAxis = null;

		if (wasFollowingPath)
		{
			switch (follower.AIwrapMode)
			{
				case AIWrapMode.PingPong:
					follower.Follow(follower.Node, !follower.Backwards);
					break;
				case AIWrapMode.Loop:
					follower.Follow(patrolPath.FirstNode, false);
					break;
				case AIWrapMode.None:
				default:
					leavePath();
					break;
			}
		}
	}

	/// <summary>
	/// Stores the node's wait time in patrolWaitTimer.
	/// </summary>
	public void arrivedAtNode(IPathNode node)
	{
		if (!patrolWhenIdle)
		{
			return;
		}

		patrolWaitTimer = node.getAIWaitTime();
	}

	/// <summary>
	/// Starts the child PathFollower at the first node of patrolPath, going forwards.
	/// </summary>
	protected virtual void goToPath()
	{
		if (!patrolWhenIdle || patrolPath == null)
		{
			return;
		}

		PathFollower follower = gameObject.GetComponentInChildren(typeof(PathFollower)) as PathFollower;

		if (follower != null && patrolPath != null)
		{
			follower.Follow(patrolPath.FirstNode, false);
		}
	}

	protected void leavePath()
	{
		leavePath(false);
	}

	/// <summary>
	/// force clears the path state and unfollows even when no path is being followed.
	/// </summary>
	protected void leavePath(bool force)
	{
		if (followingPath || force)
		{
			followingPath = false;
			followAxis = null;

			PathFollower follower = gameObject.GetComponentInChildren(typeof(PathFollower)) as PathFollower;

			if (follower != null)
			{
				follower.Unfollow();
			}
		}
	}

	#endregion

	/// <summary>
	/// Sends each listed event from this NPC's object to that entry's receivers, in list order.
	/// </summary>
	private void ExecuteTargetList(List<SceneEventTarget> target_list)
	{
		foreach (SceneEventTarget sceneEventTarget in target_list)
		{
			FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, sceneEventTarget.eventToSend, sceneEventTarget.receivers);
		}
	}
}
