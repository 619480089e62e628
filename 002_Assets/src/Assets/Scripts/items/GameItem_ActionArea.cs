/*
 * Sets up an action point (climb, jump, shoot or melee) that only works once the player's matching
 * hero items reach itemLevelNeeded. init calls findPlayer, which calls initAbility; that checks
 * the levels, then either turns the blocking BoxCollider on or off, and spawns a "can" or "can't"
 * indicator through setGameObject. Each frame Update calls setAlphaAndPopUp, which sets
 * isWithinOuter and isWithinInner from the player's distance and fades the indicator. Update then
 * uses those flags to show a level pop-up, play a locked explanation, or mark a shoot/melee target
 * as active. Child trigger callbacks move the player, and scene events can deactivate, reactivate
 * or re-check the point after an upgrade.
 */
using UnityEngine;


	[RequireComponent(typeof (BoxCollider))]
	public class GameItem_ActionArea : GameItem {
		
		/// <summary>
		/// Outer radius on the XZ plane: inside it the indicator fades in, and leaving it lets the
		/// locked explanation play again.
		/// </summary>
		public float mainDetectionRadius = 7;
		/// <summary>
		/// Inner radius: inside it the indicator is fully visible, and a locked point shows its
		/// level pop-up; it is expected to be smaller than mainDetectionRadius, which the fade
		/// formula divides by the difference of the two.
		/// </summary>
		public float popUpDetectionRadius = 5;
		/// <summary>
		/// How far the player is sent, up for CLIMB or forward for JUMP; for CLIMB it also sets the
		/// indicator height.
		/// </summary>
		public float motionDistance = 6;
		public float colliderWidth = 2;
		public EActionType actionType;
		/// <summary>
		/// Also picks the pop-up texture cell through TEXTURE_OFFSET_BY_LEVEL[itemLevelNeeded-1],
		/// so it must be 1 to 9.
		/// </summary>
		public int itemLevelNeeded;
		/// <summary>
		/// When set, Start runs initAbility without a player, and the action counts as allowed.
		/// </summary>
		public bool debugMode;
		public Transform shootTarget;
		public GameObject cantJumpObject;
		public GameObject canJumpObject;
		public GameObject cantAttackObject;
		public GameObject canAttackObject;
		public GameObject cantClimbObject;
		public GameObject canClimbObject;
		public GameObject reqArms2;
		public GameObject reqArms3;
		public GameObject reqLegs2;
		public GameObject reqLegs3;
		public GameObject reqX;
		public GameObject visualIndicator;
		/// <summary>
		/// Only values above zero replace the computed indicator height, so -1 leaves it alone.
		/// </summary>
		public float visualIndicatorHeightOverride = -1;
		public Transform playerTransform;
		public Transform cameraTransform;
		private GameItem_PlayerSkeleton playerSkeletonScript;
		private Targetable shootTargetable;
		private ThirdPersonPlayerAttack tPPA;
		/// <summary>
		/// Vertical (and, for JUMP, depth) scale factor for the indicator; 1 means no rescale.
		/// </summary>
		private float heightOrLength = 1;
		public bool isActive = true;//used to get rid of the range indicators for your skills 
		public bool isAbleToAction;
		/// <summary>
		/// Both flags are written each frame by setAlphaAndPopUp and read by Update.
		/// </summary>
		public bool isWithinOuter;
		public bool isWithinInner;
	
		private CutSceneFacade cSF;

		/// <summary>
		/// Height of the blocking collider; with a centre at y 1 it spans y 0 to 2.
		/// </summary>
		private const float HEIGHT = 2;

		void Start(){
			if (debugMode){
				initAbility();	
			}
		}
		
		public override void init (TreeItem treeItemReference)
		{
			base.init (treeItemReference);
			findPlayer();
		}
	
		private void findPlayer(){
			ThirdPersonController playerTreeitem = FacadeManager.gameSceneFacade.findPlayer();
			playerSkeletonScript = playerTreeitem.gameObject.GetComponent<GameItem_PlayerSkeleton>();
			playerTransform = playerSkeletonScript.gameObject.transform;
			cameraTransform = playerTreeitem.followCamera.camera.transform;
			tPPA = playerTreeitem.gameObject.GetComponent<ThirdPersonPlayerAttack>();
			cSF = (CutSceneFacade) FacadeManager.Instance.getItem("facades.cutSceneFacade");
			initAbility();
		}
		
		/// <summary>
		/// JUMP and MELEE never block the player; CLIMB and SHOOT block only while the level is too
		/// low.
		/// </summary>
		private void initAbility(){
			determineifThePlayerCanDoThisAction();
			if (isAbleToAction || actionType == EActionType.JUMP || actionType == EActionType.MELEE){
				deactivateCollider();
			}
			else{
				refreshCollider();
			}

		}
	
		private void refreshCollider(){
			BoxCollider bc = (BoxCollider)GetComponent(typeof (BoxCollider));
			bc.enabled = true;
			
			// A thin wall, colliderWidth wide and 0.01 deep, that stops the player from passing a
			// locked point.
			bc.size = new Vector3(colliderWidth,HEIGHT,.01f);
			bc.center = new Vector3(0,1,0);
		}
		
		private void deactivateCollider(){
			BoxCollider bc = (BoxCollider)GetComponent(typeof (BoxCollider));
			bc.enabled = false;
			
			bc.size = new Vector3(colliderWidth,HEIGHT,.01f);
			// Besides being disabled, the box is moved below the point, from y -2 to 0.
			bc.center = new Vector3(0,-1,0);
		}
	
		private float defaultHeight = 1;
		
		
		void Update () {
			// Retries each frame until the scene's player is found; nothing else runs until then.
			if (playerTransform == null){
				findPlayer();
			}
			if (playerTransform == null){
				return;
			}
			setAlphaAndPopUp();
			
			// The locked explanation plays at most once per visit, only with no attack targets in
			// range, and never for a jump during the tutorial; leaving the outer radius re-arms
			// it.
			if (!doneZibMessageThisTime && isActive && !isAbleToAction && isWithinInner && tPPA.numValidTargets == 0 && !(actionType == EActionType.JUMP && FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial)){
				zibLockedExplanation();
			}
			
			if (actionType == EActionType.SHOOT || actionType == EActionType.MELEE){
				if (shootTargetable != null){
					// The target can only be aimed at while the player is inside the inner radius
					// and has the needed level.
					shootTargetable.isActiveTarget = isWithinInner && isAbleToAction;
				}
			}
			if (!isAbleToAction && !isWithinInner && livePopUp != null){
				GameObject.Destroy(livePopUp);
			}
			if (!isWithinOuter){
				doneZibMessageThisTime = false;
			}
		}
	
		private bool firstZibMessageDone = false;
		private bool doneZibMessageThisTime = false;
		
		/// <summary>
		/// Uses the pop-up's screen position, so it does nothing while the pop-up is off screen.
		/// The first explanation of this point plays a cutscene; later ones dispatch the matching
		/// message event with the item name and the level needed.
		/// </summary>
		private void zibLockedExplanation(){
			Vector3 pos2D = cameraTransform.gameObject.GetComponent<Camera>().WorldToScreenPoint(livePopUp.transform.position);
			if (pos2D.x < 0 || pos2D.x > Screen.width || pos2D.y < 0 || pos2D.y > Screen.height){
				return;
			}
			TreeItem hml = null;
			string cutScene = string.Empty;
			switch(actionType){
				case EActionType.JUMP:
					cutScene =  "LockedJumpCutScene";
					hml = FacadeManager.Instance.getItem("events.HeroFactory.lockedJumpMessage" );
					hml.getItem("itemId" ).Value.String = playerSkeletonScript.rightFootHeroItem.name;
					break;
				case EActionType.CLIMB:
					cutScene = "LockedClimbCutScene";
					hml = FacadeManager.Instance.getItem("events.HeroFactory.lockedClimbMessage" );			
					hml.getItem("itemId" ).Value.String = playerSkeletonScript.rightFootHeroItem.name;
					break;
				case EActionType.SHOOT:
					cutScene = "LockedShootCutScene";
					hml = FacadeManager.Instance.getItem("events.HeroFactory.lockedShootMessage" );					
					hml.getItem("itemId" ).Value.String = playerSkeletonScript.longRangedHeroItem.name;
					break;
				case EActionType.MELEE:
					cutScene = "LockedMeleeCutScene";
					hml = FacadeManager.Instance.getItem("events.HeroFactory.lockedMeleeMessage" );
					hml.getItem("itemId" ).Value.String = playerSkeletonScript.shortRangedHeroItem.name;
					break;
			}
			hml.getItem("level" ).Value.Int = itemLevelNeeded;
			doneZibMessageThisTime = true;
			if (!firstZibMessageDone){
				cSF.Play(cutScene);
				firstZibMessageDone = true;
			}
			else{
				FacadeManager.Instance.publicDispatchEvent(hml);
			}
		}
	
		private void setAlphaAndPopUp(){
			if (!isActive){
				return;
			}
			// Being more than 1 unit above or below the point cancels both zones, so points on
			// other floors stay hidden.
			float yDistance = Mathf.Abs(playerTransform.position.y - transform.position.y);
			if (yDistance > 1){
				isWithinOuter = false;
				isWithinInner = false;
				
				return;
			}
			float xDistance = Mathf.Abs(playerTransform.position.x - transform.position.x);
			float zDistance = Mathf.Abs(playerTransform.position.z - transform.position.z);
			// A cheap per-axis test runs first; only points inside that square pay for the square
			// root.
			if (xDistance > mainDetectionRadius || zDistance > mainDetectionRadius){
				isWithinOuter = false;
				isWithinInner = false;
				return;
			}
			float xzSquareSum = xDistance * xDistance + zDistance * zDistance;
			float distance = Mathf.Sqrt(xzSquareSum );
			
			// Example with radii 7 and 5: dx 4 and dz 4 pass the square test, the distance is
			// about 5.66, so the player is in the outer zone but not the inner one.
			isWithinOuter = distance < mainDetectionRadius;
			if (!isWithinOuter){
				isWithinInner = false;
				return;
			}
			
			isWithinInner = distance < popUpDetectionRadius;
	
			// Fades linearly between the radii: at distance 6 with radii 7 and 5, alpha is 1 - 1/2
			// = 0.5, and after MAX_ALPHA the indicator is drawn at 0.25.
			float alpha = isWithinInner ? 1 : 1-((distance - popUpDetectionRadius)/(mainDetectionRadius - popUpDetectionRadius));
			if (!isAbleToAction && isWithinInner && livePopUp == null){
				//draw pop up
				setPopUp();
			}
			if (placement !=null){
				FacadeManager.setAlphaOnAllChildernOf (placement.gameObject, alpha * MAX_ALPHA);
			}
		}
		private static float MAX_ALPHA = .5f;
		/// <summary>
		/// A 3 by 3 grid of texture offsets, read left to right and top to bottom, one cell per
		/// required level from 1 to 9.
		/// </summary>
		private static Vector2[] TEXTURE_OFFSET_BY_LEVEL = new Vector2[]{
			new Vector2(0,.75f), new Vector2(.3333f,.75f), new Vector2(.6666f,.75f),
			new Vector2(0,.5f), new Vector2(.3333f,.5f), new Vector2(.6666f,.5f),
			new Vector2(0,.25f), new Vector2(.3333f,.25f), new Vector2(.6666f,.25f)
		};
	
		/// <summary>
		/// actionDone lets the action fire only once until the player leaves the trigger.
		/// </summary>
		public void OnChildTriggerEnter(ChildTriggerInfo trigger){
			if (isAbleToAction && !actionDone && isActive){
				doAction();
			}
		}
		
		public void OnChildTriggerExit(){
			// Resets actionDone so the next entry can fire again.
			if (actionDone && isActive){
				undoAction();
				actionDone = false;
			}
		}
		
		
		private bool actionDone = false;
		private void doAction(){
			switch(actionType){
				case EActionType.CLIMB:
					// The target is motionDistance along the point's local up axis;
					// DontRequireReceiver avoids an error when the player has no handler.
					Vector3 topOfTheLadder = transform.position + transform.TransformDirection(Vector3.up) * motionDistance;
					playerTransform.gameObject.SendMessage("PlayerVerticalJump", topOfTheLadder,SendMessageOptions.DontRequireReceiver);
					break;
				case EActionType.JUMP:
					// The landing spot is motionDistance along the point's local forward axis.
					Vector3 endOfTheRamp = transform.position + transform.TransformDirection(Vector3.forward) * motionDistance;
					playerTransform.gameObject.SendMessage("PlayerGapJump", endOfTheRamp,SendMessageOptions.DontRequireReceiver);
					break;
				case EActionType.SHOOT:
					break;
				case EActionType.MELEE:
					break;
			}
			actionDone = true;
		}
		
		private void undoAction(){
			switch(actionType){
				case EActionType.CLIMB:
					break;
				case EActionType.JUMP:
					break;
				case EActionType.SHOOT:
					break;
			}
		}
		
		private void determineifThePlayerCanDoThisAction(){
			// Debug mode skips the level check and always allows the action.
			if (debugMode ){
				isAbleToAction = true;
				return;
			}
			// Before the player is found there is nothing to compare, so isAbleToAction keeps its
			// value and no indicator is built.
			if (playerSkeletonScript == null){
				return;
			}
			switch(actionType){
				case EActionType.CLIMB:
					// Climbing and jumping both need the left and the right foot at or above the
					// needed level.
					int leftUnlockLevel = playerSkeletonScript.leftFootHeroItem.state.level;
					int rightUnlockLevel = playerSkeletonScript.rightFootHeroItem.state.level;
					bool canClimbWithLeft = leftUnlockLevel >= itemLevelNeeded;
					bool canClimbWithRight = rightUnlockLevel >= itemLevelNeeded;
					
					isAbleToAction = canClimbWithLeft && canClimbWithRight;		
					break;
				case EActionType.JUMP:
					int LeftUnlockLevel = playerSkeletonScript.leftFootHeroItem.state.level;
					int RightUnlockLevel = playerSkeletonScript.rightFootHeroItem.state.level;
					bool CanClimbWithLeft = LeftUnlockLevel >= itemLevelNeeded;
					bool CanClimbWithRight = RightUnlockLevel >= itemLevelNeeded;
					
					isAbleToAction = CanClimbWithLeft && CanClimbWithRight;
					break;
				case EActionType.SHOOT:
					int shootLevel = playerSkeletonScript.longRangedHeroItem.state.level;
					isAbleToAction = shootLevel >= itemLevelNeeded;
					break;
				case EActionType.MELEE:
					int meleeLevel = playerSkeletonScript.shortRangedHeroItem.state.level;
					isAbleToAction = meleeLevel >= itemLevelNeeded;
					break;
			}
			
			// Rebuilds the indicator so it shows the can or can't prefab that matches the new
			// result.
			setGameObject();
			if (actionType == EActionType.MELEE && isAbleToAction){
				shootTargetable.isMeleeOnly = true;
			}
		}
	
	
		/// <summary>
		/// Builds the "requirement" pop-up under visualIndicator, sets its texture cell for the
		/// needed level, then places it per action type and turns it to face the camera.
		/// </summary>
		private void setPopUp(){
			if (debugMode){
				return;
			}
			livePopUp = (GameObject)Instantiate (reqX);
			livePopUp.transform.position = visualIndicator.transform.position;
			livePopUp.transform.rotation = visualIndicator.transform.rotation;
			livePopUp.transform.parent = visualIndicator.transform;
			livePopUp.transform.GetChild(0).renderer.material.mainTextureOffset = TEXTURE_OFFSET_BY_LEVEL[itemLevelNeeded-1];
			switch(actionType){
				case EActionType.CLIMB:
					livePopUp.transform.localEulerAngles = new Vector3(270,0,0);
					livePopUp.transform.localPosition = new Vector3(0,2.2f,.75f);
					break;
				case EActionType.JUMP:
					livePopUp.transform.localEulerAngles = new Vector3(0,0,0);
					livePopUp.transform.localPosition = new Vector3(0,2,1);
					break;
				case EActionType.SHOOT:
					livePopUp.transform.localEulerAngles = new Vector3(0,180,0);
					// For attacks, the pop-up sits one unit in front of the indicator object
					// instead of at a fixed local offset.
					livePopUp.transform.position = liveGameObject.transform.position + liveGameObject.transform.forward;
					break;
				case EActionType.MELEE:
					livePopUp.transform.localEulerAngles = new Vector3(0,180,0);
					livePopUp.transform.position =  liveGameObject.transform.position + liveGameObject.transform.forward;
					break;
			}	
			GameItem_FaceTargetScript gItem = livePopUp.AddComponent<GameItem_FaceTargetScript>();
			gItem.target = cameraTransform;	
		}
		
		private GameObject liveGameObject;
		private GameObject livePopUp;
		
		private Transform placement;
		/// <summary>
		/// Replaces any earlier indicator and picks the transform it hangs from (placement). It
		/// also prepares the Targetable for shoot and melee: the one on shootTarget when present,
		/// else one added to the indicator. The new indicator starts hidden at alpha 0.
		/// </summary>
		private void setGameObject(){
			if (liveGameObject != null){
				Destroy(liveGameObject);
			}
			GameItem_FaceTargetScript gItem = null;
			placement = null;
			switch(actionType){
				case EActionType.CLIMB:
					liveGameObject = (GameObject)Instantiate (isAbleToAction ? canClimbObject : cantClimbObject);

					placement = visualIndicator.transform;
					break;
				case EActionType.JUMP:
					liveGameObject = (GameObject)Instantiate (isAbleToAction ? canJumpObject : cantJumpObject);
					placement = visualIndicator.transform;
					break;
				case EActionType.SHOOT:
					if (shootTarget == null){
						placement = visualIndicator.transform;
					}
					else{
						placement = shootTarget;
					}
					
					liveGameObject = (GameObject)Instantiate (isAbleToAction ? canAttackObject : cantAttackObject);
					gItem = liveGameObject.AddComponent<GameItem_FaceTargetScript>();
					// Starts hidden and inactive; Update turns isActiveTarget on once the player
					// is close enough and has the needed level.
					shootTargetable = shootTarget != null ? shootTarget.gameObject.GetComponent<Targetable>() : null;
					if (shootTargetable == null)
						shootTargetable = liveGameObject.AddComponent<Targetable>();
					shootTargetable.isVisibleTarget = false;
					shootTargetable.isActiveTarget = false;
					gItem.target = cameraTransform;	
					break;
				case EActionType.MELEE:
					liveGameObject = (GameObject)Instantiate (isAbleToAction ? canAttackObject : cantAttackObject);
					gItem = liveGameObject.AddComponent<GameItem_FaceTargetScript>();
					shootTargetable = shootTarget != null ? shootTarget.gameObject.GetComponent<Targetable>() : null;
					if (shootTargetable == null)
						shootTargetable = liveGameObject.AddComponent<Targetable>();
					shootTargetable.isVisibleTarget = false;
					shootTargetable.isActiveTarget = false;
					gItem.target = cameraTransform;	
					placement = visualIndicator.transform;
					break;
			}
			
			if (actionType == EActionType.CLIMB){
				// Example: motionDistance 6 gives a height of 6 / 4.5 ≈ 1.33, so the ladder visual
				// matches the climb length of a 4.5-unit base mesh.
				heightOrLength = motionDistance/4.5f;
			}
			if (visualIndicatorHeightOverride > 0){
				 heightOrLength = visualIndicatorHeightOverride;
			}
			if (heightOrLength != defaultHeight){//DefaultIsOne
				Vector3 scale = liveGameObject.transform.localScale;
				if (actionType == EActionType.CLIMB || actionType == EActionType.JUMP ){
					scale.y = heightOrLength;
				}
				
				if (actionType == EActionType.JUMP){
					scale.z = heightOrLength;
				}
				
				liveGameObject.transform.localScale = scale;
	
				// Scaling the v coordinates by the same factor makes the texture repeat rather
				// than stretch; the UVs are written back to this instance's mesh.
				Mesh m = liveGameObject.GetComponent<MeshFilter>().mesh;
				Vector2[] uvs = new Vector2[m.vertices.Length];
				
				uvs = m.uv;
				for (int i = 0;i< uvs.Length; i++){
					uvs[i] = new Vector2( uvs[i].x,uvs[i].y * heightOrLength);
				}
				m.uv=uvs;
			}
			liveGameObject.transform.position = placement.position;
			
			liveGameObject.transform.rotation = placement.rotation;
			
			liveGameObject.transform.parent = placement;
			
			FacadeManager.setAlphaOnAllChildernOf (placement.gameObject, 0);
			
		}
	
	//GIZMO
		private void GizmoDrawRamp(float width, float rampLen, float length){
			Vector3 forward = visualIndicator.transform.TransformDirection(Vector3.forward);
			Vector3 right = visualIndicator.transform.TransformDirection(Vector3.right) * width/2;
			Vector3 up = visualIndicator.transform.TransformDirection(Vector3.up);
			Vector3 p = visualIndicator.transform.position;
			
			//parallel line
			Gizmos.DrawLine (p + right ,p - right );
			Gizmos.DrawLine (p + right - forward * length,p - right- forward * length );
			
			
			//connect them
			Gizmos.DrawLine (p + right,p + right - forward * length);
			Gizmos.DrawLine (p - right,p - right - forward * length);
			
			//ramp
			Gizmos.DrawLine (p+ right ,p+ right + forward * rampLen + up * rampLen);
			Gizmos.DrawLine (p- right ,p- right +forward * rampLen + up * rampLen);
			Gizmos.DrawLine (p+ right + forward * rampLen + up * rampLen,p + -right +forward * rampLen + up * rampLen);
		}
		private void GizmoDrawLadder(float width, float length){
			
			Vector3 up = visualIndicator.transform.TransformDirection(Vector3.up);
			Vector3 p = visualIndicator.transform.position;
			Vector3 right = visualIndicator.transform.TransformDirection(Vector3.right)  * width/2;
			
			
			//parallel line
			Gizmos.DrawLine (p + right ,p - right );
			Gizmos.DrawLine (p + right + up* length,p - right + up* length );
			
			
			//connect them
			Gizmos.DrawLine (p + right,p + right + up* length);
			Gizmos.DrawLine (p - right,p - right + up* length);

		}
		
		/// <summary>
		/// Draws the box of a child named "trigger" in blue, if that child and its collider exist.
		/// </summary>
		private void DrawTriggerCube (){
			Gizmos.color = Color.blue;
			Transform t = transform.FindChild ("trigger");
			if (t == null){
				return;
			}
			BoxCollider bc = (BoxCollider)t.gameObject.GetComponent (typeof (BoxCollider));
			
			if (bc == null){
				return;
			}

			GizmosPlus.DrawBoundingBox (transform.position + Vector3.Scale(transform.localScale,bc.center) ,transform.rotation, new Bounds(Vector3.zero, Vector3.Scale(transform.localScale,bc.size)));

		}
		
		private void DrawBlocker (){
			Gizmos.color = Color.red;
			BoxCollider bc = (BoxCollider)GetComponent (typeof (BoxCollider));
			
			GizmosPlus.DrawBoundingBox (transform.position + Vector3.Scale(transform.localScale,bc.center) ,transform.rotation, new Bounds(Vector3.zero, Vector3.Scale(transform.localScale,bc.size)));

			
		}
		/// <summary>
		/// Works out heightOrLength the same way setGameObject does, so the editor gizmos match the
		/// in-game indicator size.
		/// </summary>
		void OnDrawGizmos() {
			if (actionType == EActionType.CLIMB){
				heightOrLength = motionDistance/4.5f;
			}
			if (visualIndicatorHeightOverride > 0){
				 heightOrLength = visualIndicatorHeightOverride;
			}
			switch(actionType){
				case EActionType.CLIMB:
					Gizmos.color = Color.yellow;
					Gizmos.DrawSphere(transform.position, .2f);
					
					GizmosPlus.DrawArrow(transform.position, transform.up, transform.right, .6f, .9f, 1.2f, motionDistance  );
					// A ladder 4.5 × heightOrLength tall, which is motionDistance when there is no
					// override.
					GizmoDrawLadder(2,4.5f*heightOrLength);
					DrawTriggerCube ();
					DrawBlocker ();
					break;
				case EActionType.JUMP:
					Gizmos.color = Color.cyan;
					Gizmos.DrawSphere(transform.position, .2f);
					GizmosPlus.DrawArrow(transform.position, transform.forward, transform.right, .6f, .9f, 1.2f, motionDistance  );
					GizmoDrawRamp(2,.5f*heightOrLength,4*heightOrLength);
					
					DrawTriggerCube ();
					DrawBlocker ();
					break;
				case EActionType.MELEE:
					Gizmos.color = Color.red;
					Gizmos.DrawSphere(transform.position, .2f);
					break;
				case EActionType.SHOOT:
					Gizmos.color = Color.magenta;
					Gizmos.DrawSphere(transform.position, .2f);
					if (shootTarget != null){
						Gizmos.DrawLine(transform.position, shootTarget .position);	
					}
					break;
			}
			
			Gizmos.color = Color.red;
			// The red and yellow circles mark the outer fade radius and the inner pop-up radius.
			GizmosPlus.DrawArc( transform.position,transform.forward ,360,mainDetectionRadius); 
			
			Gizmos.color = Color.yellow;
			GizmosPlus.DrawArc( transform.position,transform.forward ,360,popUpDetectionRadius); 
		}
		

		public void OnSceneEvent(GameSceneEvent gameSceneEvent){
			switch (gameSceneEvent.eventType){
				case "Deactivate":
					if (placement != null){
						FacadeManager.setAlphaOnAllChildernOf (placement.gameObject, 0);
					}
					// Called before isActive is cleared, because OnChildTriggerExit only resets
					// actionDone while the point is still active.
					OnChildTriggerExit();
					isActive = false;
					break;
				case "Activate":
					isActive = true;
					break;
				case "Upgraded":
					// Re-checks the levels after an upgrade; an action that is now allowed drops
					// its collider and its pop-up.
					initAbility();
					if (isAbleToAction && livePopUp != null){
						GameObject.Destroy(livePopUp);
					}
					break;
			}
		}
	}
