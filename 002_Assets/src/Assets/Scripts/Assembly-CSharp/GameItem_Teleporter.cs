/*
 * Moves the player from this pad to a linked pad through a timed state machine run in Update.
 * OnTriggerEnter only raises the teleport flag when the player touches an active pad that has a
 * destination. Update then snaps the player onto the pad, waits, moves player and camera to the
 * destination, opens that pad's door and returns control. The destination pad is deactivated at
 * departure and, through onArrival, reactivates only after postArrivalDelay, so the arriving
 * player does not set it off.
 */
using UnityEngine;


[AddComponentMenu("Items/Teleport Pad")]
public class GameItem_Teleporter : GameItem
{
	public float departureDelay = .2f; // time to wait after snapping before teleporting
	public float postArrivalDelay = 2f; // time before to wait before reseting the pad
	public float journeyTime = 1.0f; // time between leaving and arrivinh
	public float arrivalDelay; // time after arrival before the player regains control
	public bool doTransitionCamera = true;
	public float cameraDistance = 6.0f;
	
	
	public GameItem_Teleporter goToTeleporter; // where to bounce off
	public GameItem_Door door;
	
	private ThirdPersonController controller;
	private Vector3 snapStartposition;
	private Quaternion snapStartRotation;
	
	
		
	private bool teleport = false;
	private float timer = 0;
	/// <summary>
	/// Gate checked by OnTriggerEnter; cleared at departure and set again by reset(true).
	/// </summary>
	private bool isActive = true;
	
	private const float snapTime = 0.2f; // time required to snap player to pad
	private State state;
	private enum State
	{
		Waiting,
		Snapping,
		DepartWait,
		Teleporting,
		ArriveWait,
		PostArriveWait
	}
		
	public override void init(TreeItem treeItemReference)
	{
		base.init(treeItemReference);
	}
	
	void Start ()
	{
		controller = FacadeManager.gameSceneFacade.findPlayer();
		state = State.Waiting;
	}
	
	void Update()
	{
		switch(state){
		case State.Waiting:
			// The flag is cleared as the trip starts, so one entry gives one trip; the saved pose
			// is where the snap starts.
			if(teleport){
				timer = 0;
				snapStartposition = controller.transform.position;
				snapStartRotation = controller.transform.rotation;
				state = State.Snapping;
				controller.DisableController();
				controller.followCamera.SetEnableControl(false);
				// Disables the destination pad so the player landing on it cannot trigger it.
				goToTeleporter.reset(false);
				isActive = false;
				teleport = false;
			}
		break;
		case State.Snapping:
			timer += Time.deltaTime;
			if(updateSnapPlayer(transform))
			{
				timer = 0;
				state = State.DepartWait;
			}
		break;
		case State.DepartWait:
			timer += Time.deltaTime;
			if(timer > departureDelay)
			{
				timer = 0;
				state = State.Teleporting;
				// When doTransitionCamera is set, journeyTime is also the length of the camera
				// transition.
				teleportPlayerAndCamera();
			}
		break;
		case State.Teleporting:
			timer += Time.deltaTime;
			if(timer > journeyTime)
			{
				timer = 0;
				state = State.ArriveWait;
				goToTeleporter.openDoor();
			}
		break;
		case State.ArriveWait:
			timer += Time.deltaTime;
			if(timer > arrivalDelay)
			{
				timer = 0;
				// renable player controller
					controller.EnableController();
					reset(true);
					// tell other pad to reset (so when player arrives, the other pad "resets"
				goToTeleporter.onArrival();
			}
		break;
		case State.PostArriveWait:
			timer += Time.deltaTime;
			if(timer > postArrivalDelay)
			{
				timer = 0;
				reset(true);
			}
		break;
		}
	}
	
	/// <summary>
	/// Called by the departing pad; after postArrivalDelay this pad runs reset(true) and can be
	/// used again.
	/// </summary>
	public void onArrival()
	{
		timer = 0;
		state = State.PostArriveWait;
	}
	
	private void teleportPlayerAndCamera()
	{
		// The camera goal is cameraDistance units in front of the destination pad, at the follow
		// camera's target centre height plus its height.
		Vector3 camPos = goToTeleporter.transform.position + goToTeleporter.transform.TransformDirection(Vector3.forward)*cameraDistance;
		controller.Teleport(goToTeleporter.transform, false);
		Vector3 targetCenter = controller.followCamera.GetTargetCenter();
		camPos.y = targetCenter.y+controller.followCamera.height;
		if(doTransitionCamera)
		{
			controller.followCamera.TransitionTo(camPos,targetCenter,journeyTime);
		} else 
		{
			controller.followCamera.teleporting = true;
			// The two negations cancel, giving a point 1.8 camera distances in front of the
			// player, e.g. 7.2 units for a distance of 4.
			Vector3 camPosOffset = controller.transform.position + controller.transform.TransformDirection(-Vector3.forward)*-(controller.followCamera.distance*1.8f);
			camPosOffset = new Vector3(camPosOffset.x,controller.followCamera.GetTargetHeight(),camPosOffset.z);
			controller.followCamera.Teleport(camPosOffset,goToTeleporter.transform.rotation);
			Vector3 camFocus = controller.transform.position;
			camFocus.y++;
			controller.followCamera.transform.LookAt(camFocus);
			// Teleports again with the rotation LookAt just produced, aimed one unit above the
			// player's position.
			controller.followCamera.Teleport(camPosOffset,controller.followCamera.transform.rotation);
			controller.followCamera.Stop();
		}
	}
	
	public void reset(bool enable)
	{
		isActive = enable;
		state = State.Waiting;
	}
	
	public void openDoor() // open the door and wait here
	{
		if (door != null)
		{
			door.open(null);
		}
	}
	
	private bool updateSnapPlayer (Transform snapper)
	{
		// E.g. at timer 0.1 with snapTime 0.2 the ratio is 0.5 and SmoothStep gives 0.5, halfway
		// to the pad.
		float lerpValue = Mathf.SmoothStep(0.0f, 1.0f, timer / snapTime);
		Vector3 newPos = Vector3.Lerp(snapStartposition, snapper.position, lerpValue);
		Quaternion newRotation = Quaternion.Slerp(snapStartRotation, snapper.rotation, lerpValue);
		// Moves by the difference through CharacterController.Move, so collisions still apply.
		controller.GetCharacterController().Move(newPos - controller.transform.position);
		controller.transform.rotation = newRotation;
		
		if (timer > snapTime)
		{
			// make sure player is exactly in position
			Vector3 remaining = snapper.position - controller.transform.position;
			controller.GetCharacterController().Move(remaining);
			controller.transform.rotation = snapper.rotation;
			return true;
		}
		return false;
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if(other.gameObject != controller.gameObject)
			return;
		if (isActive)
		{
			if(goToTeleporter != null)
				teleport = true;
		}
	}
	
	
	public void OnTriggerExit()
	{
		// Camera control returns on exit if the pad is active or waiting after an arrival.
		if (isActive || state == State.PostArriveWait){
			controller.followCamera.SetEnableControl(true);
		}
	}
	
	void OnDrawGizmos() {
       	Gizmos.color = Color.green;
     	GizmosPlus.DrawArrow (transform.position, transform.forward,transform.right,.5f,0.75f,0.75f,1f);
    }
}
