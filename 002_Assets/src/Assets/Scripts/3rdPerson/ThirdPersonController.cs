/*
 * Drives a player character through a CharacterController each frame. Input is rotated by
 * controlRotation and measured against one of several references: the follow camera, a
 * relative-movement transform, a held forward vector, a path axis or the melee target. From it
 * comes a smoothed move direction and speed, which is combined with gravity, underwater current
 * and knock-back before controller.Move. Update runs in a fixed order: death timer, scripted
 * animation, cuff throw, direction and speed, gravity, move, speed bookkeeping, facing, landing,
 * idle camera. It returns early while throwing cuffs, or while disabled and not script-moving.
 * Jumps, scripted moves, scripted animations, cuff throws and teleports set shared flags such as
 * jumping, scriptMovement, isSelfAnimating and isEnabled, which Update and the getters read back.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (CharacterController))]
[RequireComponent(typeof (ThirdPersonPlayerAnimation))]
[AddComponentMenu("Characters/Player/Third Person Player Controller")]
public class ThirdPersonController : MonoBehaviour, ICharacterMetrics, IController {
    /// <summary>
    /// Quarter-turn remappings of the raw input axes applied by GetControlAxis: R180 reverses both
    /// axes, while R90 and R270 swap them so the horizontal key drives forward or backward.
    /// </summary>
    public enum ControlRotation {
        None,
        R90,
        R180,
        R270,
    }

    public GameObject lightmapLightPrefab;
    private SpringFollowCamera _followCamera;
    /// <summary>
    /// Looked up lazily from the scene object named "Main Camera" and cached, so later reads reuse
    /// the component until the cache becomes null.
    /// </summary>
    public SpringFollowCamera followCamera {
        get {
            if(_followCamera == null) {
                GameObject followCameraObj = GameObject.Find("Main Camera");
                if(followCameraObj == null && Debug.isDebugBuild) {
                    Debug.LogError("Could not find Main Camera");
                }

                _followCamera = followCameraObj.GetComponent(typeof(SpringFollowCamera)) as SpringFollowCamera;
                if(_followCamera == null && Debug.isDebugBuild) {
                    Debug.LogError("Main Camera had no SpringFollowCamera component");
                }
            }

            return _followCamera;
        }
    }

    /// <summary>
    /// Searched on every read rather than cached; used as the mixing transform when the cuff throw
    /// plays underwater.
    /// </summary>
    public Transform MiddleSpine {
        get { return transform.Find("root/middleSpine"); }
    }

    /// <summary>
    /// These defaults stay in effect only when loadSettings finds no game parameter data; otherwise
    /// Start overwrites them.
    /// </summary>
    private float walkSpeed = 6f;
    private float runSpeed = 12;
    private float jumpHeight = 0.5f;
    private float landSpeedDamp = 0.2f;
    /// <summary>
    /// Active gravity: SetSwimMode switches it between landGravity and swimGravity, and the jump
    /// formulas read it, so the same jump height gives different speeds underwater.
    /// </summary>
    private float gravity = 20;
    private float landGravity = 20f;
    private float swimGravity = 5f;
    private float speedSmoothing = 10f;
    private float rotateSpeed = 500f;
    /// <summary>
    /// Seconds of continuous movement before walking turns into running, measured from
    /// walkTimeStart in UpdateSmoothedMovementDirection.
    /// </summary>
    private float runAfterSeconds = 3f;
    private float underwaterResistance = 1f;
    /// <summary>
    /// Window in seconds after the last grounded frame during which IsGroundedWithTimeout still
    /// reports grounded.
    /// </summary>
    private float groundedTimeout = 0.25f;
    /// <summary>
    /// Seconds into the player's throw animation at which the cuffs are detached from the hand and
    /// launched.
    /// </summary>
    public float releaseCuffsTime = 0.15f;
    public float cuffUpSpeed = 5f;

	/// <summary>
	/// Above this horizontal speed the excess times horizSpeedCamMul goes to the camera as a
	/// speed-up factor; e.g. speed 12 gives (12 - 3) * 10 = 90.
	/// </summary>
	public float horizSpeedCamLimit = 3f;
	public float horizSpeedCamMul = 10f;
    
    // the last collision flags returned from controller.Move
    private float deadTimer;
    /// <summary>
    /// Seconds a dead player waits before respawning, unless the death was for good.
    /// </summary>
    private const float deadTime = 2.25f;
	private float verticalSpeed;
	private float moveSpeed;
	/// <summary>
	/// IsGrounded tests the CollidedBelow bit of this value, so grounded state always reflects the
	/// previous Move.
	/// </summary>
	private CollisionFlags collisionFlags; 
    private bool jumping;
    private bool jumpingReachedApex;
    /// <summary>
    /// Unit facing and travel direction; it is rotated toward the input each frame and multiplied
    /// by moveSpeed in Update.
    /// </summary>
    private Vector3 moveDirection = Vector3.zero;
    
    /// <summary>
    /// While scriptMovement is set, Update lerps from startPos to targetPos over moveTime seconds
    /// even with input disabled. endScriptMovement then restores isEnabled from wasEnabledPrior and
    /// sets the moveComplete flag.
    /// </summary>
    private bool scriptMovement;
    private bool wasEnabledPrior;
    private float moveTime;
    private float currentMoveTime;
    private Vector3 startPos;
    private Vector3 targetPos;
    private Vector3 scriptEndTargetFacing;
    private bool doEndRotation;
    private bool rotateForMelee;
    private TreeItem moveComplete;

    /// <summary>
    /// While set, Update cross-fades scriptAnimName every frame until endAnimationByScript clears
    /// it.
    /// </summary>
    private bool scriptAnimation;
    private float animSpeedPrior;
    private string scriptAnimName;

    /// <summary>
    /// Knock-back velocity is added to every Move and decayed toward zero by SmoothDamp, with
    /// pushSmooth as the smooth time and pushAcc as the SmoothDamp velocity state.
    /// </summary>
    private Vector3 pushVelocity = Vector3.zero;
    private Vector3 pushAcc = Vector3.zero;
    public float pushSmooth = 0.4f;

    /// <summary>
    /// Chooses between None and R180 control rotation. It is recomputed each frame from the
    /// player-to-camera angle, but only when no relative override or held forward vector is active.
    /// </summary>
    public bool isFacingCamera = false;
    private bool wasFacingCameraBeforeRelative = false;
    private bool movingBack = false;
    private bool isMoving = false;
	private bool isControllable = true;
    public bool isEnabled = true;
	/// <summary>
	/// Time stamp the run timer counts from; it is reset to now whenever moveSpeed drops below 30%
	/// of walkSpeed.
	/// </summary>
	private float walkTimeStart = 0.0f;
    private float lastGroundedTime = 0.0f;
	/// <summary>
	/// -1, 0 or 1 for left, none or right, and only non-zero while strafing outside follow mode.
	/// </summary>
	private int strafeDirection = 0;
	private bool strafeing = false;
    private CharacterController _controller;
	
	// Camera follow mode (typically used for special 'on rails' sequences)
	public bool followMode = false;
	/// <summary>
	/// Path axis set by followPath; its forward and right replace the camera vectors while
	/// followMode is on.
	/// </summary>
	private Transform followAxis;

    // This flag is used when using animations to do scripted stuff in game scripts
    private bool isSelfAnimating = false;

	private ThirdPersonPlayerAnimation _animation;
	/* The third person player animation controller */
	public ThirdPersonPlayerAnimation animController {
		get {
			if(_animation != null) {
				return _animation;
			}
			// Lazy fallback for reads that happen before Start assigns the component.
			_animation = GetComponent(typeof(ThirdPersonPlayerAnimation)) as ThirdPersonPlayerAnimation;
            _animation.setControllerType("ThirdPersonController");
			return _animation;
		}
		set {
			_animation = value;
		}
	}
	
	private ThirdPersonPlayerAttack attack;
    private GameItem_PlayerSkeleton skeleton;
    private PathFollower pathFollower;
    // Keeps track of whether the player is dead or not
    private bool dead = false;
    private bool deadForGood = false;
    // distance to the active melee target
    private float meleeTargetSqrDistance;

    /// <summary>
    /// float.MaxValue keeps the idle camera effectively off until loadSettings supplies a real
    /// timeout.
    /// </summary>
    private float playerIdleTimeout = float.MaxValue;
    
/*****************************************/
// MISSION BASED VARIABLES THAT NEED RESETTING AFTER A MISSION IS CANCELLED
/*****************************************/
    // Player controller can look at different positions relative to the current target
    private EnemyPositioning enemyPositioning;
    // Additional Transform for movement control relative to a specific object. This is for the on-foot relative controll,
    // and not the underwater current-flow system (that has its own method).
    private Transform relativeMovementOverride;
    // If the player goes out of their hover zone, temporarily force this object to be the forward direction
    // for movement until the player releases all control (no wasd pressed anymore).
    private Vector3? temporaryForwardControlUntilRelease;
/*****************/

    // Swim / Underwater Mode
    private bool swimMode;
    /// <summary>
    /// Current applied in Update; a null flow or a strength below float.Epsilon leaves movement
    /// unaffected.
    /// </summary>
    private UnderwaterCurrentFlow underwaterCurrentFlow;

    // Public accessor for camera and animation
    public float horizontalSpeed = 0;
    /// <summary>
    /// End-of-Update positions of the player and its parent; calculateSpeed compares against them
    /// to remove the parent's own motion.
    /// </summary>
    private Vector3 previousPosition;
    private Vector3 parentPrevious;
    private Transform rightHand;

    public ControlRotation controlRotation = ControlRotation.None;

    private CharacterController controller 
    {
        get
        {
            // Re-fetched when the cached controller belongs to a different game object.
            if(_controller == null || _controller.gameObject != gameObject) 
            {
                _controller = GetComponent(typeof(CharacterController)) as CharacterController;
            }
            return _controller;
        }
    }

    /*** MISSION-DURATION METHODS ***/
    public void logKill() {
        attack.logKill();
    }

    public void SetUnderwaterCurrent(UnderwaterCurrentFlow flow) {
        underwaterCurrentFlow = flow;
    }

    /// <summary>
    /// Sets the thing to move relative to. In-mission only. Setting this to null
    /// will return the controller to using the SpringFollowCamera.forwardVector to
    /// determine movement instead.
    /// </summary>
    /// <param name="t"></param>
    public void SetMovementRelativeTo(Transform t) {
        // Entering relative mode remembers the facing flag. Leaving it outside follow mode
        // restores the flag and, unless a sideways rotation is active, derives None or R180 from
        // it.
        if(t != null) {
            wasFacingCameraBeforeRelative = isFacingCamera;
        } else if(!followMode) {
            isFacingCamera = wasFacingCameraBeforeRelative;

            if(controlRotation != ControlRotation.R270
                    && controlRotation != ControlRotation.R90) {
                if(isFacingCamera) {
                    controlRotation = ControlRotation.R180;
                } else {
                    controlRotation = ControlRotation.None;
                }
            }
        }
    
        // A new reference keeps the previous forward, from the camera or the old override, until
        // the player releases every key, so a held key keeps moving the same way. Clearing the
        // reference drops the held vector at once.
        if(t == null) {
            temporaryForwardControlUntilRelease = null;
        } else if(relativeMovementOverride == null) {
            temporaryForwardControlUntilRelease = followCamera.ForwardVector;
        } else {
            temporaryForwardControlUntilRelease = relativeMovementOverride.forward;
        }

        relativeMovementOverride = t;
    }

	/// <summary>
	/// Swaps the animation set, gravity and armour fans together; Teleport calls it with the active
	/// mission's underwater flag.
	/// </summary>
	void SetSwimMode(bool enable) {
        swimMode = enable;
		if(swimMode) {
			animController.initFrom("gameParametersFacade.playerUnderwaterAnims");
			gravity = swimGravity;
		} else {
			animController.initFrom("gameParametersFacade.playerStandardAnims");
			gravity = landGravity;
		}
        skeleton.Armour.SetEnableUnderwaterFans(swimMode);
	}

    public bool Dead {
        get {
            return dead;
        }
    }

/*****************/

    // Initialization methods
	public void Awake () {
		// Starting from the spawn facing means the first frame has nothing to rotate.
		moveDirection = transform.TransformDirection(Vector3.forward);
	}

	public void Start () {
        // Components are fetched before loadSettings, which writes the CharacterController's step
        // offset, and before initFrom loads the standard animations.
        attack = GetComponent(typeof(ThirdPersonPlayerAttack)) as ThirdPersonPlayerAttack;
		animController = GetComponent(typeof(ThirdPersonPlayerAnimation)) as ThirdPersonPlayerAnimation;
        animController.setControllerType("ThirdPersonController");
 
        loadSettings();

        animController.initFrom("gameParametersFacade.playerStandardAnims");
        
        previousPosition = transform.position;
        parentPrevious = previousPosition;

		// set lightmap light
        if(lightmapLightPrefab != null) {
            GameObject lmlo = Instantiate(lightmapLightPrefab, transform.position, transform.rotation) as GameObject;
            if(lmlo != null) 
            {
                lmlo.transform.parent = transform;
            }
        }

        // Provide other objects with a reference to this player controller
        ControllerProvider cp = gameObject.AddComponent(typeof(ControllerProvider)) as ControllerProvider;
        cp.Controller = this;

        getPathFollower();

        // Hand bone that ThrowCuffs spawns the cuffs at and parents them to.
        rightHand = transform.Find("root/middleSpine/rightArm/rightElbow/rightWrist/rightHand");

        skeleton = GetComponent(typeof(GameItem_PlayerSkeleton)) as GameItem_PlayerSkeleton;


        // A high layer lets this dance animation override the movement animations while it plays.
        animation["raise_the_roof_dance"].layer = 100;
    }

    /// <summary>
    /// Caches the PathFollower on the child named "follower" and returns whether one is available,
    /// logging in debug builds when it is not.
    /// </summary>
    private bool getPathFollower() {
        if(pathFollower == null) {
            pathFollower = transform.Find("follower").GetComponent(typeof(PathFollower)) as PathFollower;
            if(pathFollower == null) {
                if(Debug.isDebugBuild)
                    Debug.LogError("This PC has no path follower: " + gameObject.name);
                return false;
            }
        }
        return true;
    }

    private void createEnemyPositioning(TreeItem item) {
        if(item == null){
            if(Debug.isDebugBuild)
                Debug.LogWarning("No enemy positioning data found!");
            return;
        }


        // The component is added by type name at runtime and given the follow camera's transform.
        enemyPositioning = gameObject.AddComponent("EnemyPositioning") as EnemyPositioning;
        enemyPositioning.angle = item.getItem("angle").Value.Float;
        enemyPositioning.cameraTransform = followCamera.transform;

        // Only children whose id matches the hash code of "ring" become rings, each built from its
        // distance, length and count; all other children are skipped.
        int ring = "ring".GetHashCode();
        foreach(TreeItem child in item.items) {
            if(!child.IdEquals(ring))
                continue;
            enemyPositioning.AddRing(
                child.getItem("distance").Value.Float,
                child.getItem("length").Value.Float,
                child.getItem("count").Value.Int
            );
        }
    }

    // Returns true if map settings were found, otherwise false
	bool loadSettings() {
		// Returns false without touching any field when the data facade or parameter tree is
		// absent, so the field defaults stay in use.
		if(FacadeManager.dataFacade == null) {
			return false;
		}

		TreeItem ar = FacadeManager.dataFacade.getItem("gameParametersFacade");
		if(ar == null) {
			return false;
		}

        walkSpeed = ar.getItem("playerWalkSpeed").Value.Float;
        runSpeed = ar.getItem("playerRunSpeed").Value.Float;
        jumpHeight = ar.getItem("playerJumpHeight").Value.Float;
        landSpeedDamp = ar.getItem("playerLandSpeedDamp").Value.Float;
        gravity = ar.getItem("playerGravity").Value.Float;
        landGravity = gravity;
        // Underwater gravity is a fraction of land gravity; e.g. gravity 20 and a percentage value
        // of 0.25 give 5.
        swimGravity = gravity * ar.getItem("underwaterGravityPercentage").Value.Float;
        speedSmoothing = ar.getItem("playerSpeedSmoothing").Value.Float;
        rotateSpeed = ar.getItem("playerRotateSpeed").Value.Float;
        runAfterSeconds = ar.getItem("playerWalkTime").Value.Float;
        // Step height goes straight to the CharacterController rather than to a field.
        controller.stepOffset = ar.getItem("playerStepHeight").Value.Float;
        playerIdleTimeout = ar.getItem("playerIdleTimeout").Value.Float;
        underwaterResistance = ar.getItem("underwaterResistance").Value.Float;

        // Enemy positioning is built from the same tree, so it only exists when settings load.
        createEnemyPositioning(ar.getItem("playerEnemyPositions"));

        return true;
    }

    /// <summary>
    /// Call this the first time into the main game scene when checkpoint system is active.
    /// </summary>
    /// <param name="pad"></param>
	public void Teleport(Transform pad) {
        // The single-argument form always moves the camera along with the player.
        Teleport(pad, true);
	}

    public void Teleport(Transform pad, bool teleportCamera) {

		// Clearing follow, jump, death, strafe, melee, scripted-animation and target state lets a
		// teleport act as a full reset of the player at the pad.
		followMode = false;
		followAxis = null;

        // Forcibly move the player.
        controller.detectCollisions = false;
        transform.position = pad.position;
        controller.detectCollisions = true;

        transform.rotation = pad.rotation;
        moveDirection = pad.TransformDirection(Vector3.forward);

        dead = false;
        deadForGood = false;
        isSelfAnimating = false;
        strafeRequested = false;
        rotateForMelee = false;

        // DidLand clears jumping and pushVelocity and damps moveSpeed.
        DidLand();

        endAnimationByScript();

        attack.clearAllTargets();
        if(getPathFollower())
            pathFollower.Unfollow();

        // Swim mode is re-derived from the active mission's location on every teleport.
        MissionDataFacade mdf = FacadeManager.dataFacade.getItem("persistantDataFacade.missionDataFacade") as MissionDataFacade;
        SetSwimMode(mdf.GetActiveMission().location.underwater);
        
        if(teleportCamera) {
            // The camera is placed followCamera.distance behind the player along its new facing,
            // at the camera's own target height, then stopped.
            followCamera.teleporting = true;
            Vector3 followTarget = transform.position + 
                           (transform.TransformDirection(Vector3.forward) * -followCamera.distance);
            followTarget = new Vector3(followTarget.x, followCamera.GetTargetHeight(), followTarget.z);
		    followCamera.Teleport(followTarget, pad.rotation);
		    followCamera.Stop();
        }
    }

    // Help for player input deactivation 
	public CharacterController GetCharacterController() {
		return controller;
	}

    /**
     * Deactivates the controller so it doesn't take input.
     */
    public void DisableController(string param) {
        // The "melee" parameter keeps input enabled and only turns the player toward the current
        // attack target; every other value disables fully.
        if(param == "melee") {
            rotateForMelee = true;
        } else {
            DisableController();
        }
    }
	/// <summary>
	/// Speeds are zeroed so re-enabling starts from rest, and the player stops being an active
	/// target.
	/// </summary>
	public void DisableController() {
		isControllable = false;
		moveSpeed = 0f;
		verticalSpeed = 0.0f;
		horizontalSpeed = 0.0f;
        isEnabled = false;
        ((Targetable) gameObject.GetComponent(typeof(Targetable))).isActiveTarget = false;
	}
    
    /**
     * Activates the character controller so it takes input.
     */
	public void EnableController() {
		// Also clears the melee rotation set by DisableController("melee").
		isControllable = true;
        isEnabled = true;
        rotateForMelee = false;
        ((Targetable) gameObject.GetComponent(typeof(Targetable))).isActiveTarget = true;
	}

	bool isSpecialMovement() {
		return followMode || jumping || scriptMovement;
	}
	
    /// <summary>
    /// Writes the raw axes rotated by controlRotation. E.g. under R90, pressing right (Horizontal
    /// 1) gives v = 1, moving forward, and pressing forward (Vertical 1) gives h = -1.
    /// </summary>
    private void GetControlAxis(ref float v, ref float h) {
        switch(controlRotation) {
        case ControlRotation.None:
            v = Input.GetAxisRaw("Vertical");
            h = Input.GetAxisRaw("Horizontal");
            break;
        case ControlRotation.R90:
            v = Input.GetAxisRaw("Horizontal");
            h = -Input.GetAxisRaw("Vertical");
            break;
        case ControlRotation.R180:
            v = -Input.GetAxisRaw("Vertical");
            h = -Input.GetAxisRaw("Horizontal");
            break;
        case ControlRotation.R270:
            v = -Input.GetAxisRaw("Horizontal");
            h = Input.GetAxisRaw("Vertical");
            break;
        }
    }
     
	// Make Character to move
	private void UpdateSmoothedMovementDirection () {
		// 'Mesh' movement
        bool grounded = IsGrounded();
        // Forward and right come from the path axis, the melee target, or the held vector,
        // override or camera; grounded reflects last frame's Move.
        Vector3 forward;
        Vector3 right;
        float v = 0;
        float h = 0;

		if(followMode) {
			// The player is being controlled via PathFollower, so take input relative to the vector of
			// the object they are being carried on for left and right and straight up and down for
			// acceleration.
            temporaryForwardControlUntilRelease = null;
			forward = followAxis.forward;
			right = followAxis.right;
		    v = Input.GetAxisRaw ("Vertical");
            h = Input.GetAxisRaw ("Horizontal");
            // Follow mode forces None or R180 from the facing flag, and GetControlAxis then reads
            // the axes again through that rotation.
            if(isFacingCamera) {
                controlRotation = ControlRotation.R180;
            } else {
                controlRotation = ControlRotation.None;
            }

            GetControlAxis(ref v, ref h);

			// Flattening to the XZ plane keeps sloped axes from slowing horizontal movement.
			forward.y = 0;
			forward = forward.normalized;
			right.y = 0;
			right = right.normalized;
		} else if(rotateForMelee && attack.CurrentTarget != null) {
            forward = attack.CurrentTarget.transform.position - transform.position;
            forward.y = 0;
            meleeTargetSqrDistance = forward.sqrMagnitude;
            forward = forward.normalized;
            // Right is forward turned 90 degrees clockwise seen from above; forward (0,0,1) gives
            // (1,0,0).
            right = new Vector3(forward.z, 0, -forward.x);
        } else {
		    v = Input.GetAxisRaw ("Vertical");
            h = Input.GetAxisRaw ("Horizontal");
            // Only an axis exactly at zero counts as released, since the tests compare against
            // float.Epsilon.
            bool vZero = v > -float.Epsilon && v < float.Epsilon;
            bool hNonZero = h > float.Epsilon || h < -float.Epsilon;
            bool controlsReleased = vZero && !hNonZero;

            // There is no reverse control. If there is backward input
            // force forward as long as there is lateral movement and movement from another
            // angle
            if(vZero && !hNonZero) {
                // Releasing every key drops any sideways or reversed rotation.
                controlRotation = ControlRotation.None;
            }
            // With both axes pressed while reversed and a held forward active, R270 maps the
            // vertical key to lateral motion and the horizontal key to reversed forward motion.
            if(!vZero && hNonZero && controlRotation == ControlRotation.R180 
                   && temporaryForwardControlUntilRelease.HasValue) {
                controlRotation = ControlRotation.R270;
            }

		    forward = Vector3.zero;

            GetControlAxis(ref v, ref h);

            // Take input relative to the 'forced' vector, otherwise use camera vector.
            if(temporaryForwardControlUntilRelease.HasValue) {
                // The held vector lasts until a frame with no input; after that the override or
                // camera forward applies again.
                if(controlsReleased) {
                    temporaryForwardControlUntilRelease = null;
                } else {
                    forward = temporaryForwardControlUntilRelease.Value;
                }
            }

            if(!temporaryForwardControlUntilRelease.HasValue) {
                if(relativeMovementOverride != null) {
                    forward = relativeMovementOverride.forward;
                } else {
			        forward = followCamera.ForwardVector;
                }
            }
            forward.y = 0;
			forward = forward.normalized;
			right = new Vector3(forward.z, 0, -forward.x);
		}
    
        // Handle facing forward or backward based on scene space.
        if(followMode) {
            // Do nothing when following a thing
        } else if(relativeMovementOverride == null
                && temporaryForwardControlUntilRelease == null) {
            // Update isFacingCamera flag based on angle difference.
            Vector3 forwardCam = followCamera.ForwardVector;
            // Atan2 of the player's forward against camera forward (y) and camera right (x) gives
            // -pi/2 when the player faces the camera. isFacingCamera is set for [-3pi/4, -pi/4),
            // i.e. within 45 degrees of facing the camera.
            Vector3 right2 = new Vector3(forwardCam.z, 0, -forwardCam.x);
            float dotThing = Vector3.Dot(right2, transform.forward);
            float dotThing2 = Vector3.Dot(forwardCam, transform.forward);
            float result2 = Mathf.Atan2(dotThing2, dotThing);
            isFacingCamera = result2 < -0.7854f
                && result2 >= -2.3562f;
        } else {
            isFacingCamera = false;
        }

        // Strafing comes from Left Shift outside melee rotation, or from a strafe request while a
        // target exists.
        strafeing = (!rotateForMelee && Input.GetKey(KeyCode.LeftShift))
             || (
                    attack.CurrentTarget != null
                 && strafeRequested
                );
        
        bool movingBackwardsOnPath = false;
        if(followMode) {
            strafeDirection = 0;
            strafeing = false;
            // Every frame with backward input on a path calls FacingFlip, negates moveDirection
            // and toggles isFacingCamera; targetDirection then uses that reversed moveDirection.
            if(v < -float.Epsilon) {
                movingBackwardsOnPath = true;
            }

            if(movingBackwardsOnPath) {
                pathFollower.FacingFlip();

                moveDirection = -moveDirection;
                isFacingCamera = !isFacingCamera;
            }

        } else if(strafeing) {
            // A dead zone of 0.2 on the horizontal axis decides the strafe direction.
            if(h < -0.2f) {
                strafeDirection = -1;
            } else if(h > 0.2f) {
                strafeDirection = 1;
            } else {
                strafeDirection = 0;
            }
        } else {
            strafeDirection = 0;
        }
    
        // Are we moving?
        bool wasMoving = isMoving;
        // Movement counts once either axis passes 0.1; a change in this state resets
        // lockCameraTimer below.
        isMoving = Mathf.Abs (h) > 0.1f || Mathf.Abs (v) > 0.1f;
        
        Vector3 targetDirection;
        if(followMode) {
            if(movingBackwardsOnPath) {
                // NOTE: This is the backward path control. This makes the character face backwards and
                // traverse a path backwards.
                // Override the direction so that we go back along the path we just traversed which is in moveDirection
                targetDirection = moveDirection;
            } else {
                targetDirection = v * forward;
            }
        } else {
            targetDirection = h * right + v * forward;
        }
    
        // Normalize the target direction, and cache it
        Vector3 targetDirectionNormalized = targetDirection.normalized;

        // If we're grounded and there is any movement input
        if(grounded || swimMode) 
        {
            // Counts how long the moving-or-still state has held while grounded or swimming;
            // jumping holds it at zero.
            lockCameraTimer += Time.deltaTime;
            if(isMoving != wasMoving){
                lockCameraTimer = 0.0f;
            }

            if (targetDirection != Vector3.zero)
            {

                float calculatedRotateSpeed = rotateSpeed;
                float rotateDelta = 0;
                
                // Turning speeds up when the target lies behind. With rotateSpeed 500 and a full
                // reversal (dot -1) the rate is 500 + 500 * 500 = 250500 degrees per second,
                // turning in one frame; targets within 90 degrees turn at the plain rate.
                float dot = Vector3.Dot(moveDirection, targetDirectionNormalized);
                if(dot < 0) {
                    rotateDelta = Mathf.Abs(dot) * rotateSpeed * 500;
                }
                // A near reversal sets walkTimeStart to 0, so the run test below then measures
                // from game start.
                if(dot < -0.9f) {
                    walkTimeStart = 0f;
                }
                
                // Target turn speed
                calculatedRotateSpeed += rotateDelta;
                moveDirection = Vector3.RotateTowards(
                        moveDirection, 
                        targetDirectionNormalized, 
                        calculatedRotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 
                        1000f);
                moveDirection = moveDirection.normalized;
            }

            // Lerp factor per frame; speedSmoothing 10 at 60 frames per second closes about 17% of
            // the gap to the target speed each frame.
            float smoothing = speedSmoothing * Time.deltaTime;

            // Smooth the speed based on the current target direction
            float curSmooth = Mathf.Min(targetDirection.magnitude, 1.0f);

            if(!followMode) {
                // moveBackRequested is rebuilt here each frame outside follow mode; it is set only
                // for backward input while strafing, and Update copies it into movingBack when no
                // push overrides.
                moveBackRequested = false;
            }
            if(strafeing) {
                curSmooth *= runSpeed * 0.5f; // 0.5 constrains strafe speed to be half that of running
                bool playerBackOffToStrafing = v < -float.Epsilon;
                if(playerBackOffToStrafing) {
                    moveBackRequested = true;
                }
            } else if(Time.time - runAfterSeconds > walkTimeStart) {
                // Moving for longer than runAfterSeconds, so run
                curSmooth *= runSpeed;
            } else {
                // Walking until runAfterSeconds have passed
                curSmooth *= walkSpeed;
            }

            if(swimMode) {
                // Underwater the target speed is further scaled by underwaterResistance.
                curSmooth *= underwaterResistance;
            }

            moveSpeed = Mathf.Lerp (moveSpeed, curSmooth, smoothing);
            // Near standstill, under 30% of walkSpeed (1.8 with the default 6), restarts the
            // walk-before-run timer.
            if(moveSpeed < walkSpeed * 0.3f)
                walkTimeStart = Time.time;
            
        } else if (jumping) {
            lockCameraTimer = 0.0f;
        }
    }
    
    private void ApplyGravity ()
    {
        // Gravity acts only while controllable or script-moving. A grounded frame zeroes vertical
        // speed; otherwise it falls by gravity per second, and ReachedApex fires on the frame it
        // crosses from positive to zero or below.
        if(isControllable || scriptMovement) {
            // Apply gravity
            
            if (IsGrounded ()) {
                verticalSpeed = 0;
            } else {
                float prevVerticalSpeed = verticalSpeed;
                verticalSpeed -= gravity * Time.deltaTime;
                if(prevVerticalSpeed > 0 && verticalSpeed <= 0) {
                    ReachedApex();
                }
            }
        }
    }
    
    private bool IsMoving ()
    {
        return ((isControllable && (Mathf.Abs(Input.GetAxisRaw("Vertical")) + Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.5f)) || scriptMovement);
    }
    
    /// <summary>
    /// From v squared = 2gh: height 0.5 and gravity 20 give sqrt(20), about 4.47 units per second
    /// upward.
    /// </summary>
    private float CalculateJumpVerticalSpeed (float targetJumpHeight)
    {
        // From the jump height and gravity we deduce the upwards speed 
        // for the character to reach at the apex.
        return Mathf.Sqrt (2 * targetJumpHeight * gravity);
    }

    /// <summary>
    /// Exposed through GetLockCameraTimer; updated only in UpdateSmoothedMovementDirection.
    /// </summary>
    private float lockCameraTimer = 0.0f;
    public float GetLockCameraTimer() {
        return lockCameraTimer;
    }

    /// <summary>
    /// Destroys any cuffs held or in flight, spawns the stunned effect and returns a new
    /// cuffs-on-boss instance at position, which this class does not keep.
    /// </summary>
    public GameObject CreateBossCuffs(Vector3 position) {
        // Check if there existing boss cuffs and self-destruct them if so.
        
        if(cuffInstance != null) {
            Destroy(cuffInstance);
        }

        GameObject selfStunnedFx = FacadeManager.Instance.getItem("prototypes.specialEffects.cuffedVillainFX").Value.GameObject;
        Instantiate(selfStunnedFx, position, Quaternion.identity);

        GameObject cuffs = FacadeManager.Instance.getItem("prototypes.specialEffects.CuffsOnBoss").Value.GameObject;
        return Instantiate(cuffs, position, Quaternion.identity) as GameObject;
    }

    public void KillFlyingCuffs() {
        if(cuffInstance != null) {
            Destroy(cuffInstance);
        }
    }

    public void ForceTarget(Targetable target) {
        attack.ForceTarget(target);
    }
    #region CuffsStuff

    public bool ThrowCuffs(Targetable bossTarget, ThrowCuffStyle throwCuffStyle)
    {
        // Start the sequence
        // turn off movement and rotation
        // bind to animation
        // tell cuffs to move
        // raycast/projectile
        if (throwingCuffs)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Already throwing cuffs!");
            }
            return false;
                
        }
        // The throw is refused while one is running or when the boss is not the current target;
        // otherwise the target is locked for the throw's duration.
        if (!attack.CurrentTargetIs(bossTarget))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Current Target Is Not Boss!");
            }
            return false;
        }
        attack.LockTarget = true;

        throwingCuffs = true;
        isSelfAnimating = true;

        // flag cuffs as not yet thrown
        cuffsThrown = false;
        
        // move and spawn cuff artefact
        GameObject cuffs = FacadeManager.Instance.getItem("prototypes.specialEffects.Cuffs").Value.GameObject;
        
        // Parenting to the hand makes the cuffs follow the throw animation until release.
        cuffInstance = Instantiate(cuffs, rightHand.position, Quaternion.identity) as GameObject;

        cuffInstance.transform.parent = rightHand;

        // player animation
        cuffAnimation = cuffInstance.transform.FindChild("Animation Root").animation;
        // On the cuffs the throw loop sits on layer 1 and the clench loop on layer 100, so the
        // clench overrides once it is cross-faded in after release.
        cuffAnimation[cuffAnim_throw].layer = 1;
        cuffAnimation[cuffAnim_throw].wrapMode = WrapMode.Loop;
        cuffAnimation[cuffAnim_inAir].layer = 100;
        cuffAnimation[cuffAnim_inAir].wrapMode = WrapMode.Loop;

        // Layer 101 puts the throw above the dance layer; ClampForever holds the last pose while
        // normalizedTime keeps rising past 1, which UpdateCuffThrowing uses to end the throw.
        animation[playerAnim_throwCuffAnim].layer = 101;
        animation[playerAnim_throwCuffAnim].wrapMode = WrapMode.ClampForever;
        animation[playerAnim_throwCuffAnim].normalizedTime = 0.0f;

        // Underwater the throw drives only MiddleSpine and its children, so the swim animation
        // keeps the lower body; mixingTransformAdded makes each add or remove happen once.
        if(swimMode){
            if(!mixingTransformAdded) {
                animation[playerAnim_throwCuffAnim].AddMixingTransform(MiddleSpine);
                mixingTransformAdded = true;
            }
        } else {
            if(mixingTransformAdded) {
                mixingTransformAdded = false;
                animation[playerAnim_throwCuffAnim].RemoveMixingTransform(MiddleSpine);
            }
        }
        
        // Play animation in slow motion.
        DisableController();        
        // DisableController zeroes all speeds, and the time scale of 0.5 slows the whole game
        // during the throw.
        Time.timeScale = 0.5f;
        return true;
    }

private const string playerAnim_throwCuffAnim = "throw_cuffs_03";
    private const string cuffAnim_throw = "start_throw";
    private const string cuffAnim_inAir = "cuffs_clench";

    private GameObject cuffInstance;
    private bool cuffsThrown = false;
    private Animation cuffAnimation;
	private bool throwingCuffs = false;
    private bool mixingTransformAdded = false;

    void UpdateCuffThrowing() {
        // Cross-faded every frame to keep the throw pose dominant.
        animation.CrossFade(playerAnim_throwCuffAnim);

        // Release the cuffs
        if(!cuffsThrown && cuffInstance != null && animation[playerAnim_throwCuffAnim].time >= releaseCuffsTime) {
            cuffInstance.transform.parent = null;
            // Aim the cuffs according to the player's looking direction, but don't let the cuffs
            // go in the opposite direction the player is looking when the player is looking
            // close to opposite of the boss.
            Vector3 cuffAimAmount = attack.GetBodyXYZAimDirectionFrom(rightHand, transform.up * 50.0f + transform.right * 60.0f);
            Projectile proj = cuffInstance.GetComponent<Projectile>();
            proj.homingTarget = attack.CurrentTarget;

            proj.InitCuffs(cuffAimAmount.normalized);
            cuffsThrown = true;
            // Swap the cuffs for the in-game mid-air
            cuffAnimation.Stop(cuffAnim_throw);
            
            TreeItem eventItem = FacadeManager.Instance.getItem("events.CommonGame.releaseCuffs");
            eventItem.getItem("cuffs").Value.Transform = cuffInstance.transform;
		    FacadeManager.Instance.publicDispatchEvent(eventItem);
        }
        

        if(cuffInstance != null) {
            if(cuffsThrown) {
                cuffAnimation.CrossFade(cuffAnim_inAir);
            } else {
                cuffAnimation.CrossFade(cuffAnim_throw);
            }
        }

        // End of the throw clears the flags that made Update skip movement and unlocks the target.
        if(animation[playerAnim_throwCuffAnim].normalizedTime >= 1.0f) {
            throwingCuffs = false;
            isSelfAnimating = false;
            animation.Stop(playerAnim_throwCuffAnim);
            attack.LockTarget = false;
        }
    }

    #endregion

	public void Update () {
        // Death timing runs before any early return so a dead, disabled player still respawns.
        UpdateDeadPlayer();

        if(scriptAnimation) {
            animation.CrossFade(scriptAnimName);
        }

        // During a cuff throw nothing else in Update runs: no movement, gravity or facing.
        if(throwingCuffs) {
            UpdateCuffThrowing();
            return;
        }

        // Script movement overrides both disable flags, since moveByScript itself clears
        // isEnabled.
        if(!isEnabled && !scriptMovement) {
			return;
		}
		if(!isControllable && !scriptMovement) {
			return;
		}

		UpdateSmoothedMovementDirection();
		
		// Apply gravity
		ApplyGravity();
        
        Vector3 actualMotion = Vector3.zero;

        if(scriptMovement) {
            currentMoveTime += Time.deltaTime;
            // Fraction of the scripted move done, capped at 1; e.g. 0.5 s into a 2 s move gives
            // 0.25, and the motion is the gap between that lerp point and the current position.
            float percentageMoved = Mathf.Min((currentMoveTime / moveTime), 1);

            actualMotion = Vector3.Lerp(startPos, targetPos, percentageMoved) - 
                     transform.position;

            // The vertical part comes from verticalSpeed, and moveDirection follows the horizontal
            // step so facing matches the scripted path.
            actualMotion = new Vector3(actualMotion.x, verticalSpeed, actualMotion.z); 
            moveDirection = new Vector3(actualMotion.normalized.x, 0f, actualMotion.normalized.z);
        } else {
		    // Normal motion is direction times speed plus vertical speed, scaled to this frame.
		    actualMotion = (moveDirection * moveSpeed) + 
                     new Vector3 (0, verticalSpeed, 0);
            
            actualMotion *= Time.deltaTime;
        }


        // Currents are ignored while turning for melee.
        if(underwaterCurrentFlow == null || underwaterCurrentFlow.Strength < float.Epsilon || rotateForMelee) {
            // Move the controller            
            collisionFlags = controller.Move(actualMotion + pushVelocity);
        } else {
            // Calculate how much player's controlled motion is against the dominant flow direction, and
            // moderate it depending on how much they are going against. Going against the current completely
            // cancels any movement given to the player.
            float flowDot = Vector3.Dot(underwaterCurrentFlow.Normal, moveDirection);
            // Scale on player motion: flowDot of -0.7 or above gives 1, -0.85 gives 0.5 and -1,
            // straight against the current, gives 0.
            float flowPlayerResistance = (Mathf.Min(-0.7f, flowDot) + 1.0f) / 0.3f;
            actualMotion *= flowPlayerResistance;

            // Apply the current to the motion smoothly
            collisionFlags = controller.Move(actualMotion + underwaterCurrentFlow.Normal * underwaterCurrentFlow.Strength + pushVelocity);
        }

        // Apply pushing force to the move
        pushVelocity = Vector3.SmoothDamp(pushVelocity, Vector3.zero, ref pushAcc, pushSmooth);

        // Calculate if we're being pushed away backwards for animation purposes later.
        if(pushVelocity.magnitude > 0.1f && Vector3.Dot(
                pushVelocity.normalized, moveDirection
        ) < -0.2f) {
            // Being shoved against the facing direction counts as moving back for animation;
            // otherwise the strafe back request decides.
            movingBack = true;
        } else {
            movingBack = moveBackRequested;
        }
		
        // Must run after Move and before previousPosition is overwritten, since it measures the
        // step between them.
        calculateSpeed();
        
        previousPosition = transform.position;
        if(transform.parent != null) {
            parentPrevious = transform.parent.position;
        }

		// Facing rules in order: path direction in follow mode, the target's aim direction when
		// strafing with a target, moveDirection on the ground, horizontal motion in the air.
		if(followMode) {
			transform.rotation = Quaternion.LookRotation(moveDirection);
		}
		else if(strafeing) {
            // i.e. Follow the camera look direction
            if(attack.CurrentTarget != null) {
                transform.rotation = Quaternion.LookRotation(attack.GetBodyAimDirectionXZ());
            }
		} else if (IsGrounded ()) {
			transform.rotation = Quaternion.LookRotation (moveDirection);
		} else {
			// In the air the player turns only when horizontal motion exceeds about 0.03 units
			// this frame (squared 0.001), avoiding LookRotation on a near-zero vector.
			Vector3 xzMove = actualMotion;
			xzMove.y = 0;
			if (xzMove.sqrMagnitude > 0.001f) {
				transform.rotation = Quaternion.LookRotation (xzMove);
			}
		}
        
		// We were grounded but just landed on the previous frame
	    checkLanding ();
		
		// The idle camera switches on only after the animation idle timer passes playerIdleTimeout
		// while controllable and off any path.
		if(animController.IdleTimer > playerIdleTimeout  && followCamera.enabled
			&& isControllable && !followMode) {
			followCamera.SetIdleCam(true);
		} else  {
			followCamera.SetIdleCam(false);
		}

        // Ends the move in the Update where the elapsed time reaches moveTime, after that frame's
        // final step toward targetPos.
        if(scriptMovement && currentMoveTime >= moveTime) {
            endScriptMovement();
        }
	}

    /// <summary>
    /// Distance moved this frame minus the distance the parent moved, so riding a moving parent
    /// adds little or nothing to metersWalked. Divided by deltaTime it gives horizontalSpeed; a
    /// zero deltaTime, as when paused, reports zero and leaves the camera factor untouched.
    /// </summary>
    private void calculateSpeed() {
        float actualDistanceTravelled = 0;
        if(Time.deltaTime < float.Epsilon){
             actualDistanceTravelled = 0;
        } else if(transform.parent != null) {
            actualDistanceTravelled = (transform.position - 
                    previousPosition).magnitude - (transform.parent.position -
                    parentPrevious).magnitude;
        } else {
            actualDistanceTravelled = (transform.position - 
                    previousPosition).magnitude;
        }

        FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.
            missionStats.incrementFloat("metersWalked", actualDistanceTravelled);


        if(Time.deltaTime < float.Epsilon) {
            horizontalSpeed = 0;
        } else {
            horizontalSpeed = actualDistanceTravelled / Time.deltaTime;
		    followCamera.SetCameraSpeedupFactor(
				    Mathf.Max(0, horizontalSpeed - horizSpeedCamLimit) * horizSpeedCamMul
		    );
        }
    }

    void checkLanding()
    {
        // Stamps the last grounded time for IsGroundedWithTimeout and finishes an active jump on
        // the first grounded frame.
        if(IsGrounded()) {
			lastGroundedTime = Time.time;
            if(jumping) {
		        DidLand();
            }
        }
	}

    /// <summary>
    /// Restores the enabled state saved by moveByScript, resets the timing and targets, optionally
    /// turns to the target's facing and sets moveComplete to true.
    /// </summary>
    public void endScriptMovement() {
        scriptMovement = false;
        isEnabled = wasEnabledPrior;
        currentMoveTime = 0.0f;
        moveTime = 0.0f;
        targetPos = Vector3.zero;
        startPos = Vector3.zero;
        horizontalSpeed = 0;
        if(doEndRotation) {
            SetFacingDirection(scriptEndTargetFacing);
        }
        
        if(moveComplete != null) {
            moveComplete.Value.Bool = true;
        }
    }

    /// <summary>
    /// moveInfo must hold moveTime. moveComplete is optional: it is set false now and true by
    /// endScriptMovement, so script callers can poll it.
    /// </summary>
    public void moveByScript(Vector3 targetPos, TreeItem moveInfo) {
        scriptMovement = true;
        wasEnabledPrior = isEnabled;
        isEnabled = false;
        moveTime = moveInfo.getItem("moveTime").Value.Float;

        moveComplete = moveInfo.getItem("moveComplete");

        currentMoveTime = 0;
        this.targetPos = targetPos;
        startPos = transform.position;
        
        doEndRotation = false;
        
        if(moveComplete != null) {
            moveComplete.Value.Bool = false;
        }
    }

    /// <summary>
    /// This overload also turns the player to the target transform's forward when the move ends.
    /// </summary>
    public void moveByScript(Transform target, TreeItem moveInfo) {
        moveByScript(target.position, moveInfo);
        scriptEndTargetFacing = target.forward;
        doEndRotation = true;
    }

    public void playAnimationByScript(string scriptAnimName) {
        playAnimationByScript(scriptAnimName, -1f);
    }
    /// <summary>
    /// Saves and clears isEnabled and marks the player self-animating; Update keeps cross-fading
    /// the named clip until endAnimationByScript.
    /// </summary>
    public void playAnimationByScript(string scriptAnimName, float animTime) {
        wasEnabledPrior = isEnabled;
        isEnabled = false;
        isSelfAnimating = true;

        scriptAnimation = true;
        this.scriptAnimName = scriptAnimName;
        animation.CrossFade(scriptAnimName);
    }

    public void endAnimationByScript() {
        // Does nothing unless a scripted animation is active, which is why Teleport can call it
        // unconditionally.
        if(scriptAnimation) {
            isEnabled = wasEnabledPrior;
            isSelfAnimating = false;
            scriptAnimation = false;
            animation.Stop(scriptAnimName);
            scriptAnimName = String.Empty;
        }
    }

	public void OnControllerColliderHit (ControllerColliderHit hit)
	{
		if (hit.moveDirection.y > 0.01f) 
			return;
    }
    
    void DidLand() {
		jumping = false;
        // Landing keeps only a fraction of speed; e.g. landSpeedDamp 0.2 turns speed 10 into 2.
        moveSpeed *= landSpeedDamp;
        pushVelocity = Vector3.zero;
		animController.Land();
    }

    void ReachedApex() {
        jumpingReachedApex = true;
        animController.Apex();
    }

    public void PlayerVerticalJump(Vector3 targetPosition) {
        jumping = true;
        jumpingReachedApex = false;

        pushVelocity = Vector3.zero;

        // Jump speed is chosen to rise 0.5 above the height difference. With gravity 20, a target
        // 2 higher gives sqrt(2 * 2.5 * 20) = 10 and an air time of 2 * 10 / 20 = 1 s; horizontal
        // travel uses walkSpeed toward the target.
        Vector3 o = (targetPosition - transform.position);

        verticalSpeed = CalculateJumpVerticalSpeed(o.y + 0.5f);
        float totalAirTime = 2 * (verticalSpeed / gravity);
        
        // Ease horizontal speed
        o.y = 0;
        moveSpeed = walkSpeed;
        moveDirection = o.normalized;

        animController.Jump(JumpDirection.Vertical,
                totalAirTime);

        // Clearing the flags makes IsGrounded false, so the next ApplyGravity does not zero the
        // new vertical speed.
        collisionFlags = 0;
    }

    public void PlayerGapJump(Vector3 targetPosition) {
        jumping = true;
        jumpingReachedApex = false;

        // Fixed jumpHeight, with horizontal speed set to cover the flat distance within the air
        // time. E.g. distance 4, height 0.5 and gravity 20 give an air time of about 0.447 s and a
        // speed of about 8.94.
        verticalSpeed = CalculateJumpVerticalSpeed (jumpHeight);
        pushVelocity = Vector3.zero;

        Vector3 o = (targetPosition - transform.position);
        o.y = 0;

        float magnitude = o.magnitude;
        float totalAirTime = 2 * (verticalSpeed / gravity);
        moveSpeed = magnitude / totalAirTime;
        moveDirection = o.normalized;

        animController.Jump(JumpDirection.Horizontal, 
                totalAirTime);
        
        collisionFlags = 0;
    }

    public void PlayerKnockBack(Vector3 velocity) {
        if(Debug.isDebugBuild)
            Debug.Log("Player Knock Back " + velocity);
        // A new knock-back replaces any push still decaying rather than adding to it.
        pushVelocity = velocity;
    }

	public void Reset() {
		// Unity calls Reset when the component is added or reset in the editor, tagging the object
		// as the player.
		gameObject.tag = "Player";
	}

	public void SetFacingDirection(Vector3 facing) {
		// Flattened to the XZ plane so the player stays upright, and moveDirection is matched so
		// the next frame does not rotate back.
		facing.y = 0;
		facing = facing.normalized;
		moveDirection = facing;
		transform.rotation = Quaternion.LookRotation(facing);
	}
	
	public void followPath(Transform axis) {
        if(Debug.isDebugBuild)
            Debug.Log("Follow mode activated for " + name);
		// While followMode is set, input is read along axis and UpdateSmoothedMovementDirection
		// skips the camera-facing logic.
		followMode = true;
		followAxis = axis;
	}

	public void reachedEndOfPath(PathFollower follower) {
        if(Debug.isDebugBuild)
            Debug.Log("Follow mode de-activated for " + name);
		followMode = false;
        // Leaving a path holds the path's end vector as forward until input is released, so the
        // player keeps heading the same way.
        temporaryForwardControlUntilRelease = follower.EndVector;
		followAxis = null;
    }

    public void TargetLost() {
        followCamera.SendMessage("TargetLost", SendMessageOptions.DontRequireReceiver);
    }

    public void TargetAcquired(Targetable target) {
        followCamera.SendMessage("TargetAcquired", target, SendMessageOptions.DontRequireReceiver);
    }

	public float GetWalkSpeed() {
		return walkSpeed;
	}
	
	public float GetSpeed () {
		return horizontalSpeed;
	}
	
	public Vector3 GetDirection () {
		return moveDirection;
	}

	public int GetStrafeDirection() {
		return strafeDirection;
	}

    public bool IsMovingBackwards() {
        return movingBack;
    }


    public bool IsJumping () {
		return jumping;
	}
	
	public bool IsGrounded () {
		// Grounded means the last Move reported a collision below.
		return ((((int)collisionFlags) & ((int)CollisionFlags.CollidedBelow)) != 0);
	}

    public bool HasJumpReachedApex() {
        return jumpingReachedApex;
    }

    public bool IsGroundedWithTimeout() {
		return lastGroundedTime + groundedTimeout > Time.time;
	}
	
	/// <summary>
	/// Always false for this controller.
	/// </summary>
	public bool IsControlledDescent () {
        return false;
	}

	public bool IsTargeting () {
		return followMode;
	}
	
	public bool IsSelfAnimating() {
		return isSelfAnimating;
	}

	public bool IsFacingOpposite() {
		return isFacingCamera;
	}

    public bool IsDead() {
        return dead;
    }

    /// <summary>
    /// Always zero for this controller.
    /// </summary>
    public float GetOnTheSpotRotationalSpeed()
    {
        return 0.0f;
    }

    private bool strafeRequested = false;
    private bool moveBackRequested = false;

	public bool StrafeRequested {
		get {
			return strafeRequested;
		}
		set {
			strafeRequested = value;
		}
	}

	public bool IsStrafeing() {
		return strafeing;
	}


	public void SetSelfAnimating(bool value)
	{
		isSelfAnimating = value;
	}


    public void KillPlayer(bool forGood) {
		// Records the death and its position with the analytics services before changing any
		// player state.
		Playtomic.Log.Heatmap("Killed "+Analytics.Instance().MapName, "Killed Position", (long)this.transform.position.x + 500L, (long)this.transform.position.z + 300L);
		Playtomic.Log.CustomMetric("Died "+Analytics.Instance().MapName, "Died");
		UnityAnalytics.Instance.HeatMap("Killed "+Analytics.Instance().MapName,(long)this.transform.position.x + 500L, (double)((long)this.transform.position.z + 300L));
		UnityAnalytics.Instance.Custom("Died","Died "+Analytics.Instance().MapName);
        // Marks the player dead, disables input and removes 1000 health; UpdateDeadPlayer then
        // respawns after deadTime unless forGood.
        dead = true;
        deadTimer = 0;
        deadForGood = forGood;
        DisableController();
        FacadeManager.gameSceneFacade.gameStatsFacade.removeHealth(1000);
    }

    private void UpdateDeadPlayer() {

        // After deadTime, 2.25 s, this resets health, dispatches the respawn event and re-enables
        // input; a death for good stays dead while the timer keeps counting.
        if(dead) {
            deadTimer += Time.deltaTime;
            if(deadTimer > deadTime && !deadForGood) {
                // Reset timers and positions

                FacadeManager.gameSceneFacade.gameStatsFacade.resetHealth();

	            FacadeManager.Instance.publicDispatchEvent("CommonGame.respawnPlayer");
                dead = false;

                EnableController();
            }
        }
    }
}
