using UnityEngine;

/**
 *  Description:
 *
 *  This script acts as a MainCamera controller and contains especially
 *  behaviours when our character is not moving or running at an angle to the camera.
 *
 */

[AddComponentMenu ("Characters/Cameras/Spring Follow Camera")]
public class SpringFollowCamera : MonoBehaviour, ICameraScript {

	private const float downRadius = 1f;
	private const float collisionRadius = 0.5f;

	public Transform target;
	public Vector3 lastOffset;
	private float idleCamSpeed;
	public bool teleporting;

	private GameObject collisionHaloHolder;
	private GameObject[] collisionHalo;
	private Vector3[] haloDiff;
	private bool[] hasCollided;

	private ThirdPersonController controller;
	private CharacterController charController;

	private float snapAngleVelocity;
	private float snapDistanceVelocity;
	private float targetDistanceVel;
	private float extraHeight;
	private bool adjustedLineOfSight;
	private float collisionVelocity;

	private bool transitioning;
	private float transitionTime;
	private float transitionTimer;
	private string postTransitionCamera;
	private CameraSettings startCam;
	private CameraSettings endCam;
	private Camera movingEndCam;
	private bool doRotation;
	private bool disablePosRotTrans;

	private Vector3 forwardVector;
	private bool idleCamEnabled;
	private float extraLookAngle;
	private bool wasPaused;

	public float distance = 2.5f;
	public float facingDistance = 8f;
	public float height = 0.5f;
	public float headHeight = 0.5f;
	public float smoothLag = 0.2f;
	public float maxSpeed = 10f;
	public float snapLag = 0.3f;
	public float behindLag = 2f;
	public float clampHeadPositionScreenSpace = 0.75f;
	public LayerMask lineOfSightMask_UP = 0;
	public LayerMask lineOfSightMask_DOWN = 0;
	public float collisionDistance = 1f;
	public float collisionHeight_UP = 3f;
	public float collisionHeight_DOWN = 1.5f;
	public float combatTransitionDelay = 2f;
	public float rotationDamp = 0.2f;
	public float combatRotationDamp = 0.02f;
	public float combatLookScreenThresholdX = 0.45f;
	public float combatLookScreenThresholdY = 0.45f;
	public float idleCamMaxSpeed = 0.5f;
	public float idleCamAcc = 0.1f;

	private float smoothLagStart = 0.2f;
	private float maxSpeedStart = 10f;
	private Vector3 headOffset = Vector3.zero;
	private Vector3 centerOffset = Vector3.zero;
	public Vector3 desiredPosition = Vector3.zero;
	private Vector3 velocity = Vector3.zero;
	private Vector3 behindSnapVelocity = Vector3.zero;
	private float targetHeight = 100000f;
	private float targetDistance = 4f;
	private bool enableControl = true;
	private float idleCamDistance = 2.5f;
	private float idleCamHeight = 0.35f;

	private static int NUMBER_OF_COLLISION_HALO_POINTS = 6;
	private static float HALO_DEGREES_OF_SEPERATION = 360f / NUMBER_OF_COLLISION_HALO_POINTS;
	private static float HALO_DISTANCE = 1.2f;
	private static float MAX_HALO_OFFSET = 0.1f;

	private struct CameraSettings {
		public float fov;
		public Quaternion rotation;
		public Vector3 position;
	}

	/// <summary>
	/// The target must carry a ThirdPersonController. The camera update methods use controller
	/// without a null check, and the debug log reads its name.
	/// </summary>
	public void SetTarget(Transform _target){
		target = _target;
		controller = target.GetComponent<ThirdPersonController> ();
		if (Debug.isDebugBuild) {
			Debug.Log ("Setting target to " +controller.name);	
		}
	}
	
	public Vector3 ForwardVector {
		get {
			return forwardVector;
		}
	}
	
	/**
	 * a simple stop function to stop camera movement when target is not visible
	 **/
	public void Stop(){
		velocity = Vector3.zero;
	}
	
	/**
	 *Enable or disable camera control (say during cutscenes)
	 **/
	public void SetEnableControl(bool enable){
		enableControl = enable;
		transitioning = false; // Cancel any automated transitions
	}
	
	public void SetPostTransitionCamera(string name) {
		postTransitionCamera = name;
	}
	
	/** Whether we are in transition or not */
	public bool IsTransitioning() {
		return transitioning;
	}
	
	/** Setup a transition to the given camera, used for doing an automated idle camera swerve
	 * with the standard follow cam realigning back to the usual position */
	public void TransitionToMovingCamera(Camera toCamera, bool positionOnly, float time) {
		if(enableControl && Debug.isDebugBuild) {
			Debug.LogWarning("Control is enabled, won't transition until control is disabled");
		}
		if(toCamera == null && Debug.isDebugBuild) {
			Debug.LogError("Cannot transition to a null camera!");
		}
		// endCam is not filled here. UpdateTransition reads movingEndCam's transform and fov every
		// frame, so the camera follows the end camera while it moves.
		movingEndCam = toCamera;
		disablePosRotTrans = false;
		doRotation = ! positionOnly; // The idle camera doesn't rotate, only translates
		startCam.fov = camera.fieldOfView;
		startCam.rotation = camera.transform.rotation;
		startCam.position = camera.transform.position;
		
		transitionTime = time;
		// Start the process
		transitionTimer = 0;
		transitioning = true;
		postTransitionCamera = null;		
	}
	
	/** Setup a transition to the given camera */
	public void TransitionTo(Camera toCamera, bool positionOnly, float time) {
		if(enableControl && Debug.isDebugBuild) {
			Debug.LogWarning("Control is enabled, won't transition until control is disabled");
		}
		if(toCamera == null && Debug.isDebugBuild) {
			Debug.LogError("Cannot transition to a null camera!");
		}
		movingEndCam = null;
		doRotation = ! positionOnly; // The idle camera doesn't rotate, only translates
		startCam.fov = camera.fieldOfView;
		startCam.rotation = camera.transform.rotation;
		startCam.position = camera.transform.position;
		
		endCam.fov = toCamera.fieldOfView;
		endCam.rotation = toCamera.transform.rotation;
		endCam.position = toCamera.transform.position;
		
		transitionTime = time;
		// Start the process
		transitionTimer = 0;
		transitioning = true;
		disablePosRotTrans = false;
		postTransitionCamera = null;		
	}
	
	/** This method sets up a transition from the camera's current
	 * position and direction to a new point, which then defaults back to
	 * normal running behaviour at the end */
	public void TransitionTo(Vector3 position, Vector3 target, float time) {
		if(enableControl && Debug.isDebugBuild) {
			Debug.LogWarning("Control is enabled, won't transition until control is disabled");
		}
		
		movingEndCam = null;
		doRotation = true;
		startCam.fov = camera.fieldOfView;
		startCam.rotation = camera.transform.rotation;
		startCam.position = camera.transform.position;
		
		endCam.fov = camera.fieldOfView;
		endCam.rotation = Quaternion.LookRotation((target - position).normalized);
		endCam.position = position;
		
		transitionTime = time;
		// Start the process
		transitionTimer = 0;
		transitioning = true;
		disablePosRotTrans = false;
		postTransitionCamera = null;	
	}
	
	/** Setup a transition to the given point, only doing positional update */
	public void TransitionTo(Vector3 position, float time) {
		if(enableControl && Debug.isDebugBuild) {
			Debug.LogWarning("Control is enabled, won't transition until control is disabled");
		}
		// The rotation in startCam and endCam is left unchanged because doRotation is false and
		// the rotation is never interpolated.
		movingEndCam = null;
		doRotation = false;
		startCam.fov = camera.fieldOfView;
		startCam.position = camera.transform.position;
		
		endCam.fov = camera.fieldOfView;
		endCam.position = position;
		
		transitionTime = time;
		// Start the process
		transitionTimer = 0;
		transitioning = true;
		disablePosRotTrans = false;
		postTransitionCamera = null;
	}
	
	/** This method sets up a transition from the camera's current
	 * position and direction back to the pre-transition conditions */
	public void TransitionBack(float time) {
		// All we have to do is swap the a and b positions
		// This will result in the camera returning back to the old position
		// It does assume that neither the camera nor the target moves between the start
		// transition call and this call to the transition back method
		CameraSettings tmp;
		tmp.fov = startCam.fov;
		tmp.position = startCam.position;
		tmp.rotation = startCam.rotation;	
		
		startCam.fov = endCam.fov;
		startCam.position = endCam.position;
		startCam.rotation = endCam.rotation;	
		
		endCam.fov = tmp.fov;
		endCam.position = tmp.position;
		endCam.rotation = tmp.rotation;			
		
		transitionTime = time;
		// Start the process
		transitionTimer = 0;
		transitioning = true;
		disablePosRotTrans = true; // No position/rotation transition back, only fov is transitioned
	}

	// Use this for initialization
	public void Start () {
		// headOffset ends headHeight above the top of the controller bounds. That point is what
		// SetUpRotation frames.
		CharacterController character = target.collider as CharacterController;
		
		// Initialize our desired position
		desiredPosition = transform.position;
		if (character) {
			centerOffset = character.bounds.center - target.position;
			headOffset = centerOffset;
			headOffset.y = character.bounds.max.y - target.position.y + headHeight;
		}
		if (target) {
			controller = target.GetComponent<ThirdPersonController>();
		}
		forwardVector = transform.forward;
		
		collisionHalo = new GameObject[NUMBER_OF_COLLISION_HALO_POINTS];
		hasCollided = new bool[NUMBER_OF_COLLISION_HALO_POINTS];
		haloDiff = new Vector3[NUMBER_OF_COLLISION_HALO_POINTS];
		
		collisionHaloHolder = new GameObject();
		collisionHaloHolder.transform.position = camera.transform.position;
		collisionHaloHolder.transform.rotation = camera.transform.rotation;
		collisionHaloHolder.transform.parent = camera.transform;
		
		// The halo points sit HALO_DISTANCE (1.2) in front of the camera and are spread
		// HALO_DEGREES_OF_SEPERATION apart, which is 60 degrees for 6 points. haloDiff keeps each
		// point's offset back to the camera.
		for (int i = 0; i < NUMBER_OF_COLLISION_HALO_POINTS; i++) {			
			collisionHalo[i] = new GameObject();		
			collisionHalo[i].transform.position = camera.transform.position;
			collisionHalo[i].transform.rotation = camera.transform.rotation;
			collisionHalo[i].transform.parent = collisionHaloHolder.transform;
			collisionHalo[i].name = "HaloPoint" + i;
			
			Vector3 angles = collisionHalo[i].transform.localEulerAngles;
			angles.y += 90;
			angles.z -= 90;
			angles.x -= (90 - (i * HALO_DEGREES_OF_SEPERATION));
			collisionHalo[i].transform.localEulerAngles = angles;
			
			collisionHalo[i].transform.position += collisionHalo[i].transform.TransformDirection(Vector3.forward) * HALO_DISTANCE;					
			
			hasCollided[i] = false;
			haloDiff[i] = camera.transform.position - collisionHalo[i].transform.position;
		}
		
		// The camera moves through its own CharacterController, so Move slides it along colliders
		// instead of passing through them.
		charController = gameObject.AddComponent (typeof(CharacterController)) as CharacterController;
		charController.height = 1.0f;
		charController.radius = 1.0f;
		
		idleCamEnabled = false;
		
		// These record the inspector values so SetCameraSpeedupFactor scales from them each call
		// instead of compounding.
		maxSpeedStart = maxSpeed;
		smoothLagStart = smoothLag;
	}
	
	void UpdateTransition() {
		// Move in transition towards the target
		// Smoothstep is nice because it gives us acceleration and deceleration for free
		float t = Mathf.SmoothStep(0,1, transitionTimer / transitionTime);
		// Set by TransitionBack. The normal follow logic keeps running and only the field of view
		// is interpolated.
		if(disablePosRotTrans) {
			// just a rotation (point back to target on fov finish (ideal for transitioning)
			UpdateControlledCamera ();
			
			camera.fieldOfView = Mathf.Lerp(startCam.fov, endCam.fov, t);
		} else if (movingEndCam != null) {
			camera.transform.position = Vector3.Lerp(
				startCam.position, 
				movingEndCam.transform.position, 
				t);
			if(doRotation) {
				camera.transform.rotation = Quaternion.Slerp(
					startCam.rotation, 
					movingEndCam.transform.rotation, 
					t);
			}
			
			camera.fieldOfView = Mathf.Lerp(
				startCam.fov, 
				movingEndCam.fieldOfView, 
				t);
		} else {
			camera.transform.position = Vector3.Lerp(
				startCam.position, 
				endCam.position, 
				t);
			if(doRotation) {
				camera.transform.rotation = Quaternion.Slerp(
					startCam.rotation, 
					endCam.rotation, 
					t);
			}
			
			camera.fieldOfView = Mathf.Lerp(
				startCam.fov, 
				endCam.fov, 
				t);
		}
		
		transitionTimer += Time.deltaTime;
		if (transitionTimer > transitionTime) {
			if(disablePosRotTrans == false) {
				if(movingEndCam == null) {
					camera.transform.position = endCam.position;
					if(doRotation) {
						camera.transform.rotation = endCam.rotation;
					}
					camera.fieldOfView = endCam.fov;
				} else {
					camera.transform.position = movingEndCam.transform.position;
					if(doRotation) {
						camera.transform.rotation = movingEndCam.transform.rotation;
					}
					camera.fieldOfView = movingEndCam.fieldOfView;
				}
			} else if(!movingEndCam) {
				//only revert back to positional not animated camera.
				camera.fieldOfView = endCam.fov;
			}
			// Syncing desiredPosition stops the follow smoothing from pulling the camera back to
			// where it was before the transition.
			desiredPosition = camera.transform.position;
			transitioning = false;
			// Handle transition to next camera if one is scheduled
			if(postTransitionCamera != null) {
				GameItem_CameraManager camManager = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager").Value.GameItem as GameItem_CameraManager;	
				if(camManager != null) {
					camManager.Select(postTransitionCamera);
				}			
			}
		}
		forwardVector = transform.forward;
	}
	
	public float GetTargetHeight() {
		Vector3 targetCenter = target.position + centerOffset;
		
		// While jumping, the height is held unless the new height drops below it or rises more
		// than 5 above it. For example, with a held height of 10, a new height of 12 keeps 10,
		// while 16 resets it. The reset leaves out extraHeight.
		if (controller.IsJumping()) {
			float newTargetHeight = targetCenter.y + height + extraHeight;
			if (newTargetHeight < targetHeight || newTargetHeight - targetHeight > 5) {
				targetHeight = targetCenter.y + height;
			}
		} else {
			targetHeight = targetCenter.y + height + extraHeight;
		}
		return targetHeight;
	}
	
	public float GetTargetDistanceXZ() {
		Vector3 targetCenter = target.position + centerOffset;
		Vector3 pos = desiredPosition; // Don't include camera height in distance
		Vector3 diff = pos - targetCenter;
		diff.y = 0;
		return diff.magnitude;
	}
	
	public Vector3 GetTargetCenter() {
		Vector3 targetCenter = target.position + centerOffset;
		return targetCenter;
	}
	
	public void SetIdleCam(bool enable){
		// The orbit speed resets only on an off-to-on change, so the idle swerve always
		// accelerates from rest.
		if (!idleCamEnabled && enable){
			idleCamSpeed = 0;
		}
		idleCamEnabled = enable;
	}
	
	void UpdateControlledCamera() {
		if (target == null) {
			return;
		}
		
		Vector3 targetCenter = target.position + centerOffset;
		Vector3 targetHead = target.position + headOffset;
		GetTargetHeight();
		
		float originalTargetAngle = target.eulerAngles.y;
		float currentAngle = transform.eulerAngles.y;
		
		// A yaw gap over 165 degrees means the character faces the camera. The distance then eases
		// toward facingDistance with a smoothing time of 2 seconds.
		if (AngleDistance (currentAngle, originalTargetAngle) > 165) {
			targetDistance = Mathf.SmoothDamp(targetDistance, facingDistance, ref targetDistanceVel, 2f);
		} else {
			targetDistance = Mathf.SmoothDamp(targetDistance, distance, ref targetDistanceVel, 2f);
		}
		
		UpdatePosition(targetCenter, targetHeight, currentAngle, originalTargetAngle);
		
		// Cast movement of contoller
		charController.Move(desiredPosition - transform.position);
		SetUpRotation(targetHead, (controller.IsStrafeing() || controller.IsTargeting()));
	}
	
	void UpdatePosition(Vector3 targetCenter, float targetHeight, float currentAngle, float targetAngle) {
		if (controller.IsFacingOpposite ()) {
			targetAngle += 180;
		}
		
		currentAngle = Mathf.SmoothDampAngle (currentAngle, targetAngle, ref snapAngleVelocity, snapLag);
		
		bool snap = controller.IsStrafeing() || controller.IsTargeting();
		
		Vector3 newPosition;
		Vector3 currPos = desiredPosition;
		Vector3 diff = currPos - targetCenter;
		diff.y = 0;
		
		// The distance is smoothed from the current horizontal gap, not from the last smoothed
		// value.
		float currentDistance = Mathf.SmoothDamp(diff.magnitude, targetDistance, ref snapDistanceVelocity, snapLag);
		
		if (snap) {   //locked camera
			newPosition = targetCenter;
			newPosition += Quaternion.Euler (0, currentAngle, 0) * Vector3.back * currentDistance;
			newPosition.y = Mathf.SmoothDamp(currPos.y, targetCenter.y + height + extraHeight, ref velocity.y, smoothLag);
		} else { // follow cam behind the character when target is static or moving in a straight line
			// diffDir keeps the current direction around the target at targetDistance. It is then
			// pulled toward the point behind the target with behindLag (2 s), which is slower than
			// smoothLag, so the camera swings behind gradually.
			Vector3 diffDir = diff.normalized * targetDistance + targetCenter;
			Vector3 goodPosition = targetCenter + Quaternion.Euler (0, targetAngle, 0) * Vector3.back * currentDistance;
			diffDir.x = Mathf.SmoothDamp(diffDir.x, goodPosition.x, ref behindSnapVelocity.x, behindLag);
			diffDir.z = Mathf.SmoothDamp(diffDir.z, goodPosition.z, ref behindSnapVelocity.z, behindLag);
			newPosition.x = Mathf.SmoothDamp(currPos.x, diffDir.x, ref velocity.x, smoothLag);
			newPosition.z = Mathf.SmoothDamp(currPos.z, diffDir.z, ref velocity.z, smoothLag);
			newPosition.y = Mathf.SmoothDamp(currPos.y, targetHeight, ref velocity.y, smoothLag);
		}
		
		newPosition = AdjustLineOfSight (newPosition, targetCenter);
		desiredPosition = newPosition;
	}
	
	
	/** set various animation properties if requested */
	public void SetCameraSpeedupFactor(float t) {
		if (t < 0) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning ("SetCameraSpeedupFactor t is <0 : " + t);
			}
			return;
		}
		// t = 0 restores the start values, and t >= 1 drops smoothLag to 0. maxSpeed grows without
		// a cap, so t = 0.5 with a start of 10 gives 15.
		smoothLag = Mathf.Lerp(smoothLagStart, 0,Mathf.Min (1,t));
		maxSpeed = maxSpeedStart + maxSpeedStart*t;
	}
	
	public Vector3 AdjustLineOfSight (Vector3 newPosition, Vector3 target){
		adjustedLineOfSight = false;
		// This tests last frame's desiredPosition, not newPosition. The result only changes
		// extraHeight, which feeds the height on later frames, and newPosition is returned
		// unchanged.
		if (Physics.CheckSphere(desiredPosition, downRadius, lineOfSightMask_DOWN.value)){
			//its crouching... 
			extraHeight = Mathf.SmoothDamp(extraHeight, -collisionHeight_DOWN, ref collisionVelocity, smoothLag);
			adjustedLineOfSight = true;
		} else {
			extraHeight = Mathf.SmoothDamp(extraHeight, 0, ref collisionVelocity, smoothLag);
		}	

		return newPosition;
	}
	
	public void SetUpRotation(Vector3 centerPos, bool snapMode) {
		Vector3 cur = transform.position;
		// assume HeadPos & CenterPos are identical, since this camera doesnt have pitch.
		Vector3 desired = centerPos - cur;
		
		Vector3 newdir = new Vector3 (desired.x, 0, desired.z);
		
		// LookRotation needs a non-zero direction, so the rotation is left as is when the camera
		// is straight above or below the point.
		if (newdir == Vector3.zero || newdir.magnitude < float.Epsilon) {
			return;
		}
		
		Quaternion newRot = Quaternion.LookRotation (newdir);
		
		// With the defaults (2.5 forward, 0.5 down), this pitches the camera down about 11.3
		// degrees.
		Vector3 framingPos = Vector3.forward * targetDistance + Vector3.down * height;
		
		if (framingPos == Vector3.zero || framingPos.magnitude < float.Epsilon) {
			return;
		}
		
		Quaternion finalRotation = newRot * Quaternion.LookRotation (framingPos);
		
		float adjust = 0.0f;
		float t = 0.1f;
		
		if (snapMode) {
			// Snap to the desired rotation when target strafes or rotates momentarily
			transform.rotation = finalRotation;
		} else {
			// when automatically following behind a guy when he's walking straight fwd
			transform.rotation = Quaternion.Slerp(transform.rotation, finalRotation, rotationDamp);
		}
		
		// this calculates a pitch adjust so the center of the focal point is rendered on screen. Works good
		Ray originRay = camera.ViewportPointToRay(new Vector3(0.5f, 0.5f,  1));
		Ray headRay = camera.ViewportPointToRay(new Vector3(0.5f, clampHeadPositionScreenSpace,  1));
		
		Vector3 originRayPoint = originRay.GetPoint (targetDistance);
		
		Vector3 headRayPoint = headRay.GetPoint (targetDistance);
		float headRayAngle = Vector3.Angle (originRay.direction, headRay.direction);
		
		float fovPerRenderedLength = headRayAngle / (originRayPoint.y - headRayPoint.y);
		
		adjust = fovPerRenderedLength * (originRayPoint.y - centerPos.y);
		adjust -= headRayAngle;
		
		//smoothing
		t =0.9f;
		extraLookAngle = Mathf.Lerp(extraLookAngle, -adjust, t);
		
		//Apply some force for a little animation.
		transform.rotation *= Quaternion.Euler (extraLookAngle, 0, 0);
		
		// forwardVector is flattened to the horizontal plane for callers.
		forwardVector = transform.forward;
		forwardVector.y = 0;
		forwardVector = forwardVector.normalized;
	}
	
	public void UpdateIdleCamera () {
		// The speed ramps by idleCamAcc per second up to idleCamMaxSpeed. With the defaults it
		// reaches 0.5 after 5 s. It is applied as degrees per frame.
		idleCamSpeed += idleCamAcc*Time.deltaTime;
		idleCamSpeed = Mathf.Min (idleCamMaxSpeed, idleCamSpeed);
		Vector3 targetHead = target.position + headOffset;
		targetDistance = Mathf.SmoothDamp(targetDistance, idleCamDistance, ref targetDistanceVel, 2f);
		
		// idleCamHeight is used as a world height, not an offset from the target.
		targetHeight = idleCamHeight;
		Vector3 targetPos = new Vector3 (targetHead.x, targetHeight, targetHead.z);
		
		//Inverse of position will do
		Vector3 dir = transform.position - targetPos;
		
		//also rotate by current speed (isnt perfcect)
		dir = Quaternion.Euler (0, idleCamSpeed, 0) * dir;
		
		desiredPosition = targetPos + dir;
		
		charController.Move(desiredPosition - transform.position);
		SetUpRotation(targetHead, true);
	}

	float limitOffset (float valueToOffset, float offSet){
		// The offset applies only when its sign opposes the value, and the result is clamped to
		// MAX_HALO_OFFSET. For example, 0.3 and -0.5 give -0.1, and 0.3 and -0.1 give 0.2. A
		// same-sign offset is ignored.
		if (valueToOffset > 0 && offSet < 0) {
			return	Mathf.Max (-MAX_HALO_OFFSET, valueToOffset + offSet);
		} else if (valueToOffset < 0 && offSet > 0) {
			return	Mathf.Min (MAX_HALO_OFFSET, valueToOffset + offSet);
		}
		return valueToOffset;
	}
	
	Vector3 calculateCollisionOffset() {
		Vector3 collisionOffset = Vector3.zero;
		int collisionCount = 0;
		
		Vector3 targetCenter = GetTargetCenter();
		
		//Get Adjusted Collision Offset
		for (int i = 0; i < collisionHalo.Length; i++) {
			collisionHalo[i].transform.LookAt(targetCenter);
			Vector3 direction = collisionHalo[i].transform.TransformDirection(Vector3.back);
			// Each ray starts at the target centre and has length distance * 1.2, which is 3 with
			// the defaults.
			hasCollided[i] = Physics.Raycast(targetCenter, direction, distance * 1.2f, 15);
			
			if (hasCollided[i]) {
				collisionCount += 1;
				collisionOffset += haloDiff[i];
			}
		}
		// With no hits the offset stays zero, which avoids a divide by zero.
		if (collisionCount != 0)
			collisionOffset = collisionOffset / collisionCount;
		
		return collisionOffset;
	}
	
	public void TargetLost() {
	}
	
	public void TargetAcquired(Targetable target) {
	}
	
	public void LateUpdate () {
		
		// This will handle pausing, solves problems with resume
		if (Time.timeScale < float.Epsilon) {
			// Don't do any updates when paused
			wasPaused = true;
			return;	
		}
		
		if (wasPaused) {
			// We were paused, but now we're going again
			// This just means we should disregard the pause and
			// act as if time has stood still
			if (Debug.isDebugBuild) {
				Debug.Log ("Was paused so resetting main camera");
			}
			// Resetting here makes the camera resume from where it stands, without lurching toward
			// stale targets.
			desiredPosition = transform.position;
			extraHeight = 0;
			targetDistance = distance;
			wasPaused = false;
		}
		
		// Other bodies stop colliding with the camera's capsule during scripted moves.
		charController.detectCollisions = !transitioning && !teleporting;
		
		// Handle smoothing of the camera
		if (idleCamEnabled){
			UpdateIdleCamera();
		} else if (enableControl){
			UpdateControlledCamera();
		} else if (transitioning) {
			UpdateTransition();
		}
		
		// teleporting lasts one frame, so callers must set it again every frame they need it.
		teleporting = false;
	}
	
	public float AngleDistance (float a, float b) {
		// The result is in the range 0 to 180, so 350 and 10 give 20.
		a = Mathf.Repeat(a, 360);
		b = Mathf.Repeat(b, 360);
		
		return Mathf.Abs(Mathf.DeltaAngle(a, b));
	}
	
	public void Teleport(Vector3 position, Quaternion rotation) {
		// Syncing desiredPosition keeps the smoothing from dragging the camera back. This does not
		// set teleporting.
		desiredPosition = transform.position = position;
		transform.rotation = rotation;
		forwardVector = transform.forward;
		extraHeight = 0;
		targetDistance = distance;
	}
	
	void OnDrawGizmos () {
		if (target == null) {
			return;
		}
		
		Gizmos.color = adjustedLineOfSight ? Color.red : Color.green;
		Gizmos.DrawLine(transform.position, GetTargetCenter());
		Gizmos.DrawWireSphere(transform.position, downRadius);
		
		Gizmos.color = Color.cyan;
		Gizmos.DrawLine (desiredPosition, GetTargetCenter ());
		Gizmos.DrawSphere (desiredPosition, 0.1f);
	}
	
	void drawCollisionHalo () {
		for (int i = 0; i < collisionHalo.Length; i++) {			
			Gizmos.color = hasCollided[i] ? Color.red : Color.green;
			Gizmos.DrawLine(GetTargetCenter(), collisionHalo[i].transform.position);
		}
	}
}
