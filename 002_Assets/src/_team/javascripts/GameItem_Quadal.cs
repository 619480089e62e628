/*
 * A game item that bobs its "root" child up and down every frame and can be moved, teleported or
 * animated by tree-item events. receiveEvent dispatches on the "event" string. A "move" records
 * start and target poses through moveByScript, and Update then steps the object toward the target
 * over moveTime seconds. During the move it either faces its direction of travel or blends its
 * rotation toward the target's. init must run before Update, since Update reads root.
 */
using UnityEngine;

public class GameItem_Quadal : GameItem {
	private Transform root;
	private float bobPulsarDegrees;
	/// <summary>
	/// Added to the sine argument once per frame, not per second, so the bob speed depends on frame
	/// rate. One full cycle takes about 2π/0.0625, roughly 100 frames.
	/// </summary>
	private static float bobSpeed = 0.0625f;
	/// <summary>
	/// Peak height of the bob above and below root's local origin.
	/// </summary>
	private static float bobVariance = 0.25f;
	
	//script controlled movement
	private bool scriptMovement;
	private bool doLookWhereYourGoing;
	private float moveTime;
	private float currentMoveTime;
	
	private Vector3 startPos;
	private Vector3 targetPos;
	private Vector3 movement = Vector3.zero;
	private Vector3 moveDirection = Vector3.zero;
	
	private bool doMatchTargetRotation;
	private Quaternion startRot;
	private Quaternion targetRot;


	// Use this for initialization
	public override void init(TreeItem treeItemReference) {
		base.init(treeItemReference);
		root = gameObject.transform.FindChild("root");
	}
	
	public override void receiveEvent(TreeItem treeItem){
		string eventStr = treeItem.getItem("event").Value.String;
		
		switch(eventStr){
			
			case "move":
				GameItem targetReference = treeItem.getItem("targetReference").Value.GameItem;
				// Starts as this transform, so a missing reference makes a move to the current
				// pose that still lasts moveTime.
				Transform target = transform;//default to this
				
				if(targetReference == null){
					if(Debug.isDebugBuild) Debug.Log("Unable to find target reference: "+treeItem.getItem("targetReference").Value.String);
				}
				else{
					target = targetReference.transform;
				}
				
				float mTime = treeItem.getItem("moveTime").Value.Float;
				
				TreeItem doLookItem = treeItem.getItem("doLook");
				// A missing doLook or doRotate entry counts as false.
				bool doLook = doLookItem != null && doLookItem.Value.Bool;
				
				TreeItem doMatchItem = treeItem.getItem("doRotate");
				bool doMatch = doMatchItem != null && doMatchItem.Value.Bool;
				
				this.moveByScript(target, mTime, doLook, doMatch);
				break;
			
			case "teleport":
				GameItem teleportTargetReference = treeItem.getItem("targetReference").Value.GameItem;
				// An unresolved teleport target is ignored without a log.
				if(teleportTargetReference == null) return;
				
				this.gameObject.transform.position = teleportTargetReference.gameObject.transform.position;
				this.gameObject.transform.rotation = teleportTargetReference.gameObject.transform.rotation;
				break;
				
			case "abortScriptMovement":
				endScriptMovement();
				break;
				
			case "playAnim":
				playAnimationByScript(treeItem.getItem("animId").Value.String);
				break;
			
			case "abortScriptedAnim":
				this.endAnimationByScript();
				break;
		}
	}
	
	public void endScriptMovement(){
		this.scriptMovement = false;
		this.currentMoveTime = 0f;
		this.moveTime = 0f;
		this.targetPos = Vector3.zero;
		this.startPos = Vector3.zero;
	}
	
	/// <summary>
	/// With a moveTime of zero, the first Update divides a positive time by zero. That gives
	/// infinity, which Min clamps to 1, so the object arrives in one step.
	/// </summary>
	public void moveByScript(Transform target, float moveTime, 
								bool doLook,
									bool doRotate){
		
		this.scriptMovement = true;
		
		this.doLookWhereYourGoing = doLook;
		this.doMatchTargetRotation = doRotate;
		
		this.moveTime = moveTime;
		this.currentMoveTime = 0;
		this.targetPos = target.position;
		this.targetRot = target.rotation;
		
		this.startPos = transform.position;
		this.startRot = transform.rotation;
	}
	
	public void playAnimationByScript(string scriptAnimName){
		this.playAnimationByScript(scriptAnimName, -1);
	}
	
	public void playAnimationByScript(string scriptAnimName, float animTime){
		this.animation.CrossFade(scriptAnimName);
	}
	
	public void endAnimationByScript(){
	}
	
	// Update is called once per frame
	public void Update () {
		bobPulsarDegrees += bobSpeed;
		Vector3 rootPos = root.localPosition;
		rootPos.y = Mathf.Sin(bobPulsarDegrees) * bobVariance;
		root.localPosition = rootPos;
		
		if(scriptMovement){
			// The movement applied here is the delta computed on the previous frame, so the object
			// trails the interpolated point by one frame.
			this.transform.position += movement;
			
			currentMoveTime += Time.deltaTime;
			// With moveTime 2, after 1 second lerp is 0.5 and the target point is the midpoint of
			// start and target.
			float lerp = Mathf.Min(currentMoveTime / moveTime, 1f);
			movement = Vector3.Lerp(startPos, targetPos, lerp) - transform.position;
		
			// The vertical part is dropped so the look rotation stays level. A zero direction is
			// skipped because it gives no usable rotation.
			moveDirection = new Vector3(movement.normalized.x,0, movement.normalized.z);
		
			if(this.doLookWhereYourGoing){
				if(moveDirection != Vector3.zero) transform.rotation = Quaternion.LookRotation(moveDirection);
			}
			else if(this.doMatchTargetRotation){
				transform.rotation = Quaternion.Lerp(startRot, targetRot, lerp);
			}
		} 
	}
}
