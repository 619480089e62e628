/*
 * Picks the player's current target and handles melee, shooting and incoming damage. Every 0.2
 * seconds, unless the target is locked, RefreshTargets raycasts and frustum-tests each Targetable,
 * keeps those in range and inside the aim cone, and makes the nearest the current target.
 * UpdateCurrentTargetRange then classes the target as Short (melee) or Long (gun), and that range
 * decides what Fire1 does and which arm animation plays. LateUpdate runs the melee or firing step
 * and then turns the mid spine toward a smoothed aim point. Damage goes through HitByDamage, which
 * scales it, and either sends the player-death event or starts a hit reaction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("Characters/Player/Third Person Player Attack")]
[RequireComponent(typeof(ThirdPersonController))]
public class ThirdPersonPlayerAttack : MonoBehaviour, IProjectileTarget
{
	/// <summary>
	/// Record of one targeting ray from the last refresh, kept only so OnDrawGizmos can draw it
	/// coloured by its result.
	/// </summary>
	private class TargetRay
	{
		public enum Obstruction
		{
			PhysicsHit,
			NotInFrame,
			Okay
		}
		public Obstruction obstruction;
		public Ray ray;
		public float distance;
		
		public TargetRay()
		{
		}
	}
	
	/// <summary>
	/// Melee damage is this factor times the short-range item's Damage stat.
	/// </summary>
	private const float kMeleeAttackMultiplier = 6.0f;
	
	/// <summary>
	/// Short means a melee attack on Fire1, Long means a shot, and Out means Fire1 does nothing.
	/// </summary>
	private enum Range
	{
		Short,
		Long,
		Out
	}
	
	/// <summary>
	/// Seconds between shots, shorter at higher item level: level 0 gives 1/2 = 0.5 s and level 1
	/// gives 1/3 s.
	/// </summary>
	private float RateOfFire
	{
		get 
		{
			return 1.0f / (longRangedHeroItem.state.level + 2.0f);
		}
	}
	
	/// <summary>
	/// Horizontal targeting reach for ranged targets; a Range stat of 90 gives 30 units.
	/// </summary>
	private float GunRange 
	{
		get
		{
			return longRangedHeroItem.stats.Range / 3.0f;
		}
	}
	
	
	/// <summary>
	/// canFire turns false on each shot, and UpdateRateOfFire turns it back on once
	/// currentFireTimer reaches RateOfFire.
	/// </summary>
	private bool canFire = true;
	private List<Targetable> validTargets = new List<Targetable>();
	private float currentFireTimer = 0.0f;
	private Targetable[] targets;
	private Targetable currentTarget;
	public  bool              enableAiming = true;
	public LayerMask includeMask = new LayerMask();
	/// <summary>
	/// These defaults hold only until loadSettings overwrites them from the game parameters.
	/// </summary>
	private float shortRangeDistance = 5.0f;
	private float longRangeDistanceH = 30.0f;
	private float longRangeDistanceV = 15.0f;
	private float smoothLag = 0.1f;
	private float maxSpeed = 25.0f;
	private float aimConeAngle = 30.0f;
	private float meleeHitTime = 1.0f;
	private float meleeTrailEndTime = 1.0f;
	
	public Rigidbody shortRangeProjectile;
	public Rigidbody longRangeProjectile;
	
	public int numValidTargets = 0;
	public int numPossibleTargets = 0;
	
	private Vector3           aimVelocity = Vector3.zero;
	private Range range         = Range.Out;
	/// <summary>
	/// Shots still in flight, oldest first, used to predict whether the current target will die
	/// before the kill camera triggers.
	/// </summary>
	private Queue<Projectile> projectileQueue = new Queue<Projectile>();
	
	
	/// <summary>
	/// When set, RefreshTargets considers only this target and skips its raycast and frustum
	/// checks.
	/// </summary>
	private Targetable    forcedTarget;
	public  int           killCamTargetsInRange = 0;
	private bool          aiming          = false;
	private float         targetTimer     = 0.0f;
	private bool          hitReacting     = false;
	/// <summary>
	/// OnLaserDamage raises hitByLaserCounter; UpdateLaserDamageAudio compares it with the previous
	/// frame's value to tell whether lasers are still hitting.
	/// </summary>
	private int           hitByLaserCounter = 0;
	private int           prevHitByLaserCounter = 0;
	private bool          meleeAttacking      = false;
	private float         meleeTrailStartTime = 0.0f;
	private bool          meleeHit            = false;
	private Targetable    meleeTarget         = null;
	private Ray           targetRay = new Ray();
	
	private Transform     midSpine;
	private Transform     rightHand;
	private Transform     defaultAimPoint;
	private AnimationState  fightIdle;
	private AnimationState  hitReaction;
	private AnimationState  meleeAttack;
	private Vector3         aimPosition;
	private AudioClip     damageClip;
	private ThirdPersonController     controller;
	private IArmsBearer  armsBearerInterface;
	
	
	private List<TargetRay> targetRays = new List<TargetRay>();
	
	public bool showTargetRays = false;
	
	private float killCameraTime;
	private float killCameraTimer;
	private float killCameraDistance;
	
	/// <summary>
	/// While lockTarget is set, RefreshTargets leaves the current target alone. A melee attack sets
	/// it, and so can outside code through LockTarget.
	/// </summary>
	private bool lockTarget = false;
	private bool haveTarget = false;
	
	private HeroItem shortRangedHeroItem { get { return armsBearerInterface.shortRangedHeroItem; } }
	private HeroItem longRangedHeroItem  { get { return armsBearerInterface.longRangedHeroItem;  } }

	
	
	// Use this for initialization
	void Start () 
	{
		// The bone paths must exist under this transform; midSpine is needed by the animation
		// setup and by every later targeting call.
		defaultAimPoint = transform.Find("aim");
		midSpine        = transform.Find("root/middleSpine");
		rightHand       = transform.Find("root/middleSpine/rightArm/rightElbow/rightWrist/rightHand");
		
		// loadSettings mixes fightIdle onto midSpine, so midSpine must already be found at this
		// point.
		loadSettings();
		RefreshTargetsList();
		
		// The hit reaction affects only the mid spine and its children, and its layer 10 sits
		// above the fight idle (8) and melee (9) layers, so it overrides them while it plays.
		hitReaction               = animation["hit_reaction"];
		hitReaction.AddMixingTransform(midSpine);
		hitReaction.layer         = 10; 
		hitReaction.weight        = 1;
		hitReaction.normalizedSpeed = 1;
		hitReaction.normalizedTime = 0;
		
		aimPosition             = defaultAimPoint.position;
		controller                = GetComponent(typeof(ThirdPersonController)) as ThirdPersonController;
		armsBearerInterface       = GetComponent(typeof(GameItem_PlayerSkeleton)) as IArmsBearer;
		
		damageClip = FacadeManager.audioFacade.getClip("electricity_shocking_loop_08");
		
		
		(GetComponent(typeof(Targetable)) as Targetable).Shootable = this;
	}
	
	
	private void loadSettings()
	{
		TreeItem gameParameters = FacadeManager.dataFacade.getItem("gameParametersFacade");
		// If the parameters are missing, the field defaults stay and no animation state is set up
		// here.
		if (gameParameters == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Could not find gameParametersFacade");
			return;
		}
		
		shortRangeDistance = gameParameters.getItem("playerMeleeTargetingDistance").Value.Float;
		longRangeDistanceH = gameParameters.getItem("playerWeaponTargetingDistance").Value.Float;
		longRangeDistanceV = gameParameters.getItem("playerWeaponTargetingHeight").Value.Float;
		smoothLag          = gameParameters.getItem("playerTargettingSmooth").Value.Float;
		maxSpeed           = gameParameters.getItem("playerTargettingMaxSpeed").Value.Float;
		aimConeAngle       = gameParameters.getItem("playerTargetingConeAngle").Value.Float;
		// Starting the timer at the cooldown length means the kill camera can fire as soon as the
		// timer exceeds it, with no initial wait.
		killCameraTimer = killCameraTime  = gameParameters.getItem("killCameraTime").Value.Float;
		killCameraDistance = gameParameters.getItem("killCameraDistance").Value.Float;
		
		String fightAnimationName = gameParameters.getItem("playerStandardAnims.fight").Value.String;
		fightIdle                 = animation[fightAnimationName];
		fightIdle.AddMixingTransform(midSpine);
		fightIdle.layer           = 8; 
		fightIdle.wrapMode        = WrapMode.Loop;
		fightIdle.weight          = 1;
		fightIdle.normalizedSpeed = gameParameters.getItem("playerStandardAnims.fight.param").Value.Float;
		fightIdle.normalizedTime  = 0;
		
		String attackAnimationName = gameParameters.getItem("playerStandardAnims.melee").Value.String;
		meleeAttack                = animation[attackAnimationName];
		meleeAttack.layer          = 9; 
		// ClampForever holds the last pose once the clip ends, so normalizedTime can pass 1, and
		// UpdateMeleeAttack uses that to end the attack.
		meleeAttack.wrapMode       = WrapMode.ClampForever;
		meleeAttack.normalizedSpeed = gameParameters.getItem("playerStandardAnims.melee.param").Value.Float;
		meleeHitTime                = gameParameters.getItem("playerStandardAnims.melee.hit").Value.Float;
		meleeTrailStartTime         = gameParameters.getItem("playerStandardAnims.melee.trailStart").Value.Float;
		meleeTrailEndTime           = gameParameters.getItem("playerStandardAnims.melee.trailEnd").Value.Float;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Targeting runs first so the aiming decision below sees this frame's target.
		RefreshTargets(0.2f);
		UpdateHitReaction();
		
		// Aiming also stops while any laser is hitting the player (hitByLaserCounter above zero).
		bool targetValid = controller.isEnabled && enableAiming && currentTarget != null && hitByLaserCounter == 0;
		if (targetValid && !aiming)
		{
			aiming = true;
		}
		else if (!targetValid && aiming)
		{
			aiming = false;
			StopArmAnimations();
		}
		
		UpdateRateOfFire();
		UpdateLaserDamageAudio();
		
		// Re-classes the range every frame, because the player and the target move between the
		// throttled refreshes.
		UpdateCurrentTargetRange();
	}
	
	void UpdateRateOfFire()
	{
		if (!canFire)
		{
			currentFireTimer += Time.deltaTime;
			if (currentFireTimer >= RateOfFire)
			{
				canFire = true;
				currentFireTimer = 0.0f;
			}
		}
	}
	
	void LateUpdate()
	{
		// LateUpdate runs after animation is applied, so the spine LookAt at the end overrides the
		// animated spine pose.
		UpdateArmsByRange();
		UpdateProjectileQueue();
		killCameraTimer += Time.deltaTime;
		
		// A melee attack in progress takes priority over firing, so no shots can start until it
		// ends.
		if (meleeAttacking)
		{
			UpdateMeleeAttack();
		}
		else if (aiming)
		{
			UpdateFiring();
		}
		
		if (aiming && currentTarget != null)
		{
			ApplyAimPositionDamping(currentTarget.BodyAimPosition, false);
		}
		else 
		{
			// With no target the aim point snaps straight back, and the damping velocity keeps its
			// last value.
			ApplyAimPositionDamping(defaultAimPoint.position, true);
		}
		
		midSpine.LookAt(aimPosition);
	}
	
	private void StartHitReaction()
	{
		// Further hits while a reaction is already playing don't restart it from zero.
		if (!hitReacting)
		{
			hitReacting = true;
			hitReaction.normalizedTime = 0;
		}
	}
	
	private void UpdateHitReaction()
	{
		if (!hitReacting)
			return;
		
		// The cross-fade is requested every frame until the clip's normalized time passes 1, and
		// then the reaction stops.
		hitReaction.wrapMode = WrapMode.ClampForever;
		animation.CrossFade(hitReaction.name);
		if (hitReaction.normalizedTime > 1.0f)
		{
			animation.Stop(hitReaction.name);
			hitReacting = false;
		}
	}
	
	private void StopArmAnimations()
	{
		animation.Stop(fightIdle.name);
		fightIdle.normalizedTime = 0;
	}
	
	private void UpdateArmsByRange()
	{
		switch (range)
		{
		// Out leaves whatever arm animation is already playing unchanged.
		case Range.Out:
			break;
			
		case Range.Short:
			StopArmAnimations();
			break;
			
		case Range.Long:
			animation.CrossFade(fightIdle.name);
			break;
			
		}
	}
	
	private void FireProjectile(HeroItem weapon, Transform hand, float distance)
	{
		// The weapon's projectile is taken from the item and then placed on the layer for shots
		// from this object's layer.
		Projectile projectile = weapon.projectile;
		projectile.gameObject.layer = ProjectileInf.GetProjectileLayerFromSource(gameObject.layer);
		projectile.Init(hand.position, distance);
		projectile.transform.rotation = transform.rotation;
		// Aims from the hand at the current target's body in full 3D, so the caller needs a
		// non-null currentTarget.
		projectile.rigidbody.velocity = GetBodyXYZAimDirectionFrom(hand) * projectile.projectileSpeed;
		// The shot is queued before the kill-camera check, so the prediction includes this
		// projectile.
		projectileQueue.Enqueue(projectile);
		
		if (IsTimeToTriggerKillCamera)
			TriggerKillCam(projectile);
	}
	
	private void UpdateProjectileQueue()
	{
		// Destroyed projectiles compare equal to null in Unity, so this removes spent shots from
		// the front of the queue. It stops at the first live one.
		while (projectileQueue.Count > 0 && projectileQueue.Peek() == null)
			projectileQueue.Dequeue();
	}
	
	public void logKill()
	{
	}
	

	
	private bool IsTimeToTriggerKillCamera
	{
		get 
		{
			// All must hold: exactly one kill-cam target in view, the cooldown has passed, and the
			// queued shots bring the target's predicted health to zero or below.
			if (killCamTargetsInRange == 1 && killCameraTimer > killCameraTime && 
			    currentTarget != null && currentTarget.canTriggerKillCam && 
			    currentTarget.Shootable != null && currentTarget.Shootable.HealthAfterProjectileHits(projectileQueue.ToArray()) <= 0.0f)
			{
				Vector3 toTarget = currentTarget.BodyAimPosition - midSpine.position;
				toTarget.y = 0;
				
				float distance = toTarget.magnitude;
				
				// Triggers only when the target is farther than killCameraDistance horizontally.
				// Reading this property resets the cooldown whenever it returns true.
				if (distance > killCameraDistance) 
				{
					killCameraTimer = 0.0f;
					return true;
				}
			}
			
			return false;
		}
	}
	
	void StartMeleeAttack()
	{
		// A target with no Hittable can't take melee hits, although UpdateCurrentTargetRange never
		// classes such targets as Short.
		if (currentTarget.Hittable == null)
			return;
		
		meleeAttack.normalizedTime = 0.0f;
		// Attack speed grows with the Attack stat; Attack 40 gives 0.6 + 0.4 = 1.0.
		meleeAttack.speed = 0.6f + shortRangedHeroItem.stats.Attack / 100.0f;
		meleeHit = false;
		meleeAttacking = true;
		meleeTarget = currentTarget;
		
		// Locking the target and disabling the controller keep the melee target and the player's
		// position fixed until the attack ends.
		lockTarget = true;
		controller.DisableController("melee");
	}
	
	void UpdateMeleeAttack()
	{
		// The time is read before this frame's cross-fade, so every check below uses last frame's
		// playback position.
		float previousTime = meleeAttack.normalizedTime;
		meleeAttack.wrapMode = WrapMode.ClampForever;
		animation.CrossFade(meleeAttack.name);
		
		TrailRenderer trail = shortRangedHeroItem.getMeleeTrail();
		if (trail != null)
		{
			// The trail shows only while the swing's time lies between the trail start and end
			// times.
			trail.gameObject.active = previousTime >= meleeTrailStartTime && previousTime <= meleeTrailEndTime;
		}
		
		// The hit lands once per attack, on the first frame whose time reaches meleeHitTime.
		if (!meleeHit && previousTime >= meleeHitTime && currentTarget != null)
		{
			meleeHit = true;
			// No damage is dealt if the current target has changed since the swing began.
			if (currentTarget == meleeTarget)
			{
				// With a Damage stat of 5 the hit deals 6 × 5 = 30.
				float damage = kMeleeAttackMultiplier * shortRangedHeroItem.stats.Damage;
				AttackItem attackItem = shortRangedHeroItem.currentAttack;
				
				if (attackItem != null)
				{
					GameObject impactObject = attackItem.impactObject(shortRangedHeroItem.state.level);
					if (impactObject != null)
					{
						impactObject.transform.position = currentTarget.BodyAimPosition;
						impactObject.transform.rotation = currentTarget.transform.rotation;
					}
				}
				
				// The hit direction is the follow camera's forward vector.
				currentTarget.Hittable.HitByMeleeAttack(new MeleeAttackInfo(damage, controller.followCamera.ForwardVector));
			}
		}
		else if (previousTime >= 1.0f || currentTarget == null)
		{
			meleeAttacking = false;
			if (trail != null)
				trail.gameObject.active = false;
			meleeTarget = null;
			lockTarget = false;
			controller.EnableController();
			animation.Stop(meleeAttack.name);
		}
	}
	
	void UpdateFiring()
	{
		if (!controller.isEnabled)
			return;
		
		if (Input.GetButtonDown("Fire1"))
		{
			switch (range)
			{
			case Range.Out:
				break; 
				
			case Range.Short:
				StartMeleeAttack();
				break;
				
			case Range.Long:
				// A shot ignored here is lost, because GetButtonDown is true only on the frame the
				// button is pressed.
				if (!canFire)
					return;
				FireProjectile(longRangedHeroItem, rightHand, longRangeDistanceH);
				
				String firingSound = armsBearerInterface.longRangedHeroItem.currentAttack.muzzleFlareItem.getFiringSound();
				if (!String.IsNullOrEmpty(firingSound))
				{
					FacadeManager.audioFacade.setSFXClipOn(GetLongMuzzleSource(), firingSound);
				}
				
				// turn on the muzzle flash
				armsBearerInterface.muzzleFlashWaitFrames = 1;
				Vector3 localScale = longRangedHeroItem.currentAttack.muzzleFlareItem[longRangedHeroItem.state.level].scale;
				// Scales the flash by a random factor between 0.8 and 1.2 and spins it to a random
				// roll, so flashes vary from shot to shot.
				localScale *= (UnityEngine.Random.value * 0.4f + 0.8f);
				armsBearerInterface.longRangedMuzzleFlash.transform.localScale = localScale;
				FacadeManager.setActiveOnGameObejctAndChildren(armsBearerInterface.longRangedMuzzleFlash, true);
				Vector3 eulerAngles = armsBearerInterface.longRangedMuzzleFlash.transform.eulerAngles;
				eulerAngles.z = UnityEngine.Random.value * 360;
				armsBearerInterface.longRangedMuzzleFlash.transform.eulerAngles = eulerAngles;
				
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("shotsFired", 1);
				
				canFire = false;
				break;
				
			}
		}
	}

	public void TriggerKillCam(Projectile projectile)
	{
		GameItemReference reference = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager");
		if (reference == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("Could not find camera manager");
			return;
		}
		// The projectile homes on the current target before the kill camera follows it.
		GameItem_CameraManager cameraManager = reference.Value.GameItem as GameItem_CameraManager;
		projectile.homingTarget = currentTarget;
		cameraManager.TriggerKillCam(projectile);
	}
	
	private AudioSource GetLongMuzzleSource()
	{
		// Creates the AudioSource on the muzzle flash's parent the first time it is needed. The
		// same source plays shot sounds and the laser damage loop.
		AudioSource source = armsBearerInterface.longRangedMuzzleFlash.transform.parent.gameObject.GetComponent(typeof(AudioSource)) as AudioSource;
		if (source == null)
		{
			source = armsBearerInterface.longRangedMuzzleFlash.transform.parent.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		}
		
		return source;
	}
	
	void UpdateLaserDamageAudio()
	{
		// crude emulation of a trigger which stops triggering if 
		// no lasers have fired for a frame loop.
		if (hitByLaserCounter > prevHitByLaserCounter)
		{
			// The loop starts only on the first frame of a laser streak. For example, counts 0
			// then 2 start it, and 2 then 3 keep it playing.
			if (prevHitByLaserCounter == 0 && damageClip != null)
			{
				AudioSource source = GetLongMuzzleSource();
				
				source.clip = damageClip;
				source.loop = true;
				source.volume = 4.0f; // HACK!
				source.Play();
			}
		}
		else
		{
			// The counter didn't rise this frame, so the streak is over: the loop stops and the
			// source goes back to the normal SFX volume.
			if (prevHitByLaserCounter > 0 && damageClip != null)
			{
				AudioSource source = GetLongMuzzleSource();

				source.Stop();
				source.clip = null;
				source.loop = false;
				source.volume = FacadeManager.audioFacade.sfxVolume;
			}
			
			// Resetting here makes the next laser hit count as a rise from zero.
			hitByLaserCounter = 0;
		}
		
		prevHitByLaserCounter = hitByLaserCounter;
	}
	
	public void ApplyAimPositionDamping(Vector3 target, bool snap)
	{
		if (snap)
		{
			aimPosition = target;
		}
		else
		{
			Vector3 result;
			// Each axis is damped on its own with its own component of aimVelocity, taking about
			// smoothLag seconds and moving no faster than maxSpeed.
			result.x = Mathf.SmoothDamp(aimPosition.x, target.x, ref aimVelocity.x, smoothLag, maxSpeed);
			result.z = Mathf.SmoothDamp(aimPosition.z, target.z, ref aimVelocity.z, smoothLag, maxSpeed);
			result.y = Mathf.SmoothDamp(aimPosition.y, target.y, ref aimVelocity.y, smoothLag, maxSpeed);
			aimPosition = result;
		}
	}
	
	public void RefreshTargetsList()
	{
		// Scans the whole scene. It runs at Start and on every targeting refresh that passes the
		// camera-manager check.
		targets = FindObjectsOfType(typeof(Targetable)) as Targetable[];
		numPossibleTargets = (targets == null ? 0 : targets.Length);
	}
	
	public bool CurrentTargetIs(Targetable target)
	{
		return (currentTarget == target);
	}
	
	public bool LockTarget
	{
		get
		{
			return lockTarget;
		}
		set
		{
			lockTarget = value;
		}
	}
	
	public Vector3 GetBodyAimDirectionXZ()
	{
		// These aim helpers read currentTarget without a null check, so callers must make sure a
		// target exists.
		Vector3 result = currentTarget.BodyAimPosition - transform.position;
		result.y = 0;
		result = result.normalized;
		return result;
	}
	
	public Vector3 GetBodyXZAimDirectionFrom(Transform origin, out float distance)
	{
		Vector3 direction = currentTarget.BodyAimPosition - origin.position;
		direction.y = 0.0f;
		distance = direction.magnitude;
		return direction.normalized;
	}
	
	public Vector3 GetBodyXYZAimDirectionFrom(Transform origin)
	{
		Vector3 result = currentTarget.BodyAimPosition - origin.position;
		return result.normalized;
	}
	
	public Vector3 GetBodyXYZAimDirectionFrom(Transform origin, Vector3 offset)
	{
		Vector3 result = currentTarget.BodyAimPosition + offset - origin.position;
		return result.normalized;
	}
	
	public Vector3 GetBodyXYZAimDirectionFrom(Transform origin, out float distance)
	{
		Vector3 result = currentTarget.BodyAimPosition - origin.position;
		distance = result.magnitude;
		return result.normalized;
	}
	
	public Vector3 GetHeadAimDirectionXZ()
	{
		Vector3 result = currentTarget.HeadAimPosition - transform.position;
		result.y = 0;
		result = result.normalized;
		return result;
	}
	
	public Vector3 GetHeadXYZAimDirectionFrom(Transform origin)
	{
		Vector3 result = currentTarget.HeadAimPosition - origin.position;
		return result.normalized;
	}
	
	public void ForceTarget(Targetable target)
	{
		// Clearing the timer makes the refresh below run at once with the forced target.
		forcedTarget = target;
		targetTimer = 0.0f;
		RefreshTargets(0.2f);
	}
	
	private void RefreshTargets(float waitTime)
	{
		if (lockTarget)
			return;
		
		// The full scan below runs at most once every waitTime seconds.
		targetTimer -= Time.deltaTime;
		if (targetTimer < 0.0f)
		{
			PlayerSightline sightline = PlayerSightline.None;
			Targetable previousTarget = currentTarget;
			
			targetTimer = waitTime;
			
			
			validTargets.Clear();
			targetRays.Clear();
			killCamTargetsInRange = 0;
			
			if (enableAiming && controller.isEnabled)
			{	
				GameItemReference reference = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager");
				if (reference == null)
				{
					if (Debug.isDebugBuild)
						Debug.LogWarning("Could not find camera manager");
					// Returning here leaves currentTarget and the target messages as they were,
					// even though validTargets has been cleared.
					return;
				}
				GameItem_CameraManager cameraManager = reference.Value.GameItem as GameItem_CameraManager;
				
				
				RefreshTargetsList();
				// Squared distances let the range tests skip square roots.
				float aimingRange = GunRange * GunRange;
				
				float meleeRange  = shortRangeDistance * shortRangeDistance;
				
				// With aimConeAngle 30 this is −1 + cos(−75°) ≈ −0.741. Because the direction is
				// negated below, a target passes when its direction's dot with forward exceeds
				// 0.741, within about 42° of forward.
				float dotThreshold = -1.0f + Mathf.Cos(Mathf.Deg2Rad * (aimConeAngle - 180.0f) * 0.5f);
				
				Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(cameraManager.GetSelectedCamera());
				
				foreach (Targetable target in targets)
				{
					sightline = PlayerSightline.None;
					bool forceTarget = false;
					if (forcedTarget != null)
					{
						// We only care about the target when it is forced.
						if (forcedTarget != target)
						{
							continue;
						}
						forceTarget = true;
					}
					
					
					// The player's own Targetable gets no sightline and is never a candidate.
					if (target.gameObject == gameObject)
					{
						sightline = PlayerSightline.None;
					}
					else if (forceTarget || target.isActiveTarget)
					{
						Vector3 playerToTarget = target.BodyAimPosition - midSpine.position;
						Vector3 flatPlayerToTarget = playerToTarget;
						flatPlayerToTarget.y = 0;
						
						bool targetIsPotential = true;
						float distanceSqr = playerToTarget.sqrMagnitude;
						float flatDistanceSqr = flatPlayerToTarget.sqrMagnitude;
						float verticalDistance = playerToTarget.y;
						
						targetRay.origin = midSpine.position;
						targetRay.direction = playerToTarget.normalized;
						
						// debug
						TargetRay debugRay = new TargetRay();
						debugRay.ray = targetRay;
						debugRay.distance = Mathf.Sqrt(distanceSqr);
						debugRay.obstruction = TargetRay.Obstruction.Okay;
						
						// Any includeMask collider between the mid spine and the target blocks it,
						// and forced targets skip this test.
						if (!forceTarget && Physics.Raycast(targetRay, Mathf.Sqrt(distanceSqr), includeMask))
						{
							targetIsPotential = false;
							debugRay.obstruction = TargetRay.Obstruction.PhysicsHit;
						}
						else
						{
							// An unblocked ray is reported to the target as the target being able
							// to see the player.
							sightline |= PlayerSightline.TargetCanSeePlayer;
						}
						
						// The target must also be inside the selected camera's view frustum.
						if (forceTarget || (targetIsPotential && GeometryUtility.TestPlanesAABB(cameraPlanes, target.bounds)))
						{
							sightline |= PlayerSightline.PlayerCanSeeTarget;
						}
						else
						{
							if (targetIsPotential)
								debugRay.obstruction = TargetRay.Obstruction.NotInFrame;
							targetIsPotential = false;
						}
						
						targetRays.Add(debugRay);
						
						// Kill-cam targets count only when in view, whether or not they are in
						// range; IsTimeToTriggerKillCamera needs this count to be exactly 1.
						if (target.canTriggerKillCam && 
						    (sightline & PlayerSightline.PlayerCanSeeTarget) == PlayerSightline.PlayerCanSeeTarget)
						{
							killCamTargetsInRange++;
						}
						
						// Ranged targets must be within GunRange horizontally, and melee-only ones
						// within shortRangeDistance. Both must be less than longRangeDistanceV
						// above the spine, and a forced target skips the distance limits.
						if (targetIsPotential && 
							(
								(forceTarget || (!target.isMeleeOnly && flatDistanceSqr < aimingRange && verticalDistance < longRangeDistanceV)) ||
						    	(target.isMeleeOnly  && flatDistanceSqr < meleeRange  && verticalDistance < longRangeDistanceV)
							)
						   )
						{
							playerToTarget.y = 0;
							playerToTarget = -playerToTarget.normalized;
							
							Vector3 playerDirection = transform.TransformDirection(Vector3.forward);
							playerDirection.y = 0;
							playerDirection = playerDirection.normalized;
							
							// The cone test still applies to a forced target.
							if (Vector3.Dot(playerToTarget, playerDirection) < dotThreshold)
							{
								validTargets.Add(target);
							}
						}
					}
					
					// Every scanned target is told its sightline, including None, so targets that
					// drop out of sight are updated.
					target.NotifySightline(gameObject, sightline);
				}
			}
			
			numValidTargets = validTargets.Count;
			if (validTargets.Count > 0)
			{
				// Sorts by ascending priority, doubling the current target's priority in the
				// comparison.
				validTargets.Sort(
					delegate(Targetable t1, Targetable t2) 
					{ 
						int p1 = t1.priority;
						int p2 = t2.priority;
						
						if (t1 == currentTarget)
						{
							p1 *= 2;
						}
						else if (t2 == currentTarget)
						{
							p2 *= 2;
						}
						
						return p1 - p2; 
					}
				);
				
				// This distance sort runs last, so the nearest target by whole squared distance
				// ends up first.
				validTargets.Sort(
					delegate(Targetable t1, Targetable t2) 
					{ 
						Vector3 target1ToPlayer = t1.BodyAimPosition - midSpine.position;
						Vector3 target2ToPlayer = t2.BodyAimPosition - midSpine.position;
						
						return (int)target1ToPlayer.sqrMagnitude - (int)target2ToPlayer.sqrMagnitude; 
					}
				);
				
				
				
				currentTarget = validTargets[0];
			}
			else
			{
				currentTarget = null;
			}
			
			// Losing the target sets range to Out, which stops melee and firing input until a new
			// target is acquired.
			if (haveTarget && currentTarget == null)
			{
				range = Range.Out;
				SendMessage("TargetLost", SendMessageOptions.DontRequireReceiver);
				haveTarget = false;
			}
			
			// Acquiring a target, or switching to a different one, sets its range before listeners
			// receive TargetAcquired.
			if ( (!haveTarget && currentTarget != null) ||
				 (haveTarget  && previousTarget != currentTarget) )
			{
				UpdateCurrentTargetRange();
				SendMessage("TargetAcquired", currentTarget, SendMessageOptions.DontRequireReceiver);
				haveTarget = true;
			}
		}
	}
	
	public void clearAllTargets()
	{
		// TargetLost is sent only if a target had been announced.
		if (haveTarget)
		{
			SendMessage("TargetLost", SendMessageOptions.DontRequireReceiver);
		}

		range = Range.Out;
		currentTarget = null;
		validTargets.Clear();
		killCamTargetsInRange = 0;
		
		haveTarget = false;
	}
	
	private void UpdateCurrentTargetRange()
	{
		if (currentTarget == null)
			return;
		
		// A target that can't be hit in melee is always treated as Long range.
		if (currentTarget.Hittable == null)
		{
			range = Range.Long;
			return;
		}
		
		Vector3 flatToTarget = currentTarget.BodyAimPosition - midSpine.position;
		flatToTarget.y = 0;
		float distanceToTarget = flatToTarget.magnitude;
		
		// With shortRangeDistance 5, a target 4 units away horizontally is Short and one 6 units
		// away is Long.
		if (distanceToTarget <= shortRangeDistance)
		{
			range = Range.Short;
		}
		else
		{
			range = Range.Long;
		}
	}
	
	/* Gizmos */
	void OnDrawGizmos()
	{
		if (!Application.isPlaying)
			return;
		
		Gizmos.color = Color.red;
		// The red circle shows GunRange around the player, and the rays from the last refresh are
		// green (clear), yellow (out of frame) or red (blocked).
		GizmosPlus.DrawArc(transform.position, transform.forward, 360.0f, GunRange);
		
		if (showTargetRays)
		{
			foreach (TargetRay rayInfo in targetRays)
			{
				switch (rayInfo.obstruction)
				{
				case TargetRay.Obstruction.Okay:
					Gizmos.color = Color.green;
					break;
					
				case TargetRay.Obstruction.NotInFrame:
					Gizmos.color = Color.yellow;
					break;
					
				case TargetRay.Obstruction.PhysicsHit:
					Gizmos.color = Color.red;
					break;
				}
				
				Gizmos.DrawLine(rayInfo.ray.origin, rayInfo.ray.origin + rayInfo.ray.direction * rayInfo.distance);
				
			}
		}
	}
	
	/* Damage */
	
	public void HitByProjectile(ProjectileInfo info)
	{
		// Projectile damage uses the same scaling and death handling as other damage.
		HitByDamage(info.damage);
	}
	
	public float HealthAfterProjectileHit( Projectile projectile )
	{
		if (controller.Dead)
			return 0;
		
		// Predicts health after one hit with the same 0.73 scaling that HitByDamage applies.
		return FacadeManager.gameSceneFacade.gameStatsFacade.Health - GetDamage(projectile.info.damage);
	}
	
	public float HealthAfterProjectileHits( Projectile[] projectiles )
	{
		if (controller.Dead)
			return 0;
		
		float result = FacadeManager.gameSceneFacade.gameStatsFacade.Health;
		foreach (Projectile projectile in projectiles)
		{
			// Subtracts each projectile's unscaled damage, unlike the single-projectile version
			// above.
			result -= projectile.info.damage;
		}
		return result;
	}
	
	public void HitByDamage(float damage)
	{
		if (controller.Dead)
			return;
		
		// removeHealth returning true sends the player-death event; otherwise a hit reaction
		// starts.
		if (FacadeManager.gameSceneFacade.gameStatsFacade.removeHealth( GetDamage( damage ) ))
		{
			TreeItem playerDeathEvent = FacadeManager.Instance.getItem("events.CommonGame.playerDeath");
			FacadeManager.Instance.publicDispatchEvent(playerDeathEvent);
		}
		else
		{
			StartHitReaction();
		}
	}
	
	private float GetDamage( float damage )
	{
		// Incoming damage is reduced to 73%: 10 damage removes 7.3 health.
		return damage * 0.73f;
	}
	
	public void OnLaserDamage(float damage)
	{
		hitByLaserCounter++;
		HitByDamage(damage);
		// A random start point makes repeated laser hits look different, and the counter feeds the
		// damage audio loop.
		hitReaction.normalizedTime = UnityEngine.Random.value;
	}
	
	public void OnExplosionDamage(float damage)
	{
		HitByDamage(damage);
		hitReaction.normalizedTime = UnityEngine.Random.value;
	}
	
	public int GetCurrentTargetPriority()
	{
		// Returns −10 when there is no target.
		if (currentTarget == null)
			return -10;
		return currentTarget.priority;
	}
	
	public Targetable CurrentTarget
	{
		get
		{
			return currentTarget;
		}
	}
}
