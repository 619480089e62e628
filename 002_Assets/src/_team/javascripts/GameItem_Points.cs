/*
 * Shows a points number as floating text that moves from its spawn point toward a target while
 * fading over lifeTime seconds. init must be called first: it adds a TextMesh, takes the player's
 * follow camera and picks the target. That target is either a point floatToHeight above the start
 * or the first child of a "PointsTarget(Clone)" under the camera, which is created from
 * pointsTargetPrefab if none is found. Update then interpolates position and colour and keeps the
 * text facing the camera.
 */
using UnityEngine;

public class GameItem_Points : GameItem
{
	public float floatToHeight = 0.5f;
	public float lifeTime = .6f;
	public float characterSize = 1f;
	public Color startColour;
	public Color endColour;
	public GameObject pointsTargetPrefab;
	public Font fontToUse;
	
	private TextMesh textMesh;
	private int pointsToDisplay;
	private float currentLifeTime;
	private Camera mainCamera;
	private Transform targetTransform;
	private Vector3 targetCoOrdinates;
	private Vector3 startpos;
	private bool isReady;

	/// <summary>
	/// Static, so the choice of target applies to every points popup.
	/// </summary>
	private static bool doGoToHUD = true;
	
	public void init(int pointsToDisplay){
		this.startpos = transform.position;
		this.pointsToDisplay = pointsToDisplay;
		this.textMesh = gameObject.AddComponent("TextMesh") as TextMesh;
		this.textMesh.font = this.fontToUse;
		this.textMesh.characterSize = this.characterSize;
		this.mainCamera = FacadeManager.gameSceneFacade.findPlayer().followCamera.camera;
		
		if(!doGoToHUD){
			//Just let it fly off the top of the screen
			targetCoOrdinates = transform.position;
			targetCoOrdinates.y += this.floatToHeight;
		}
		else{
			// Without a camera, isReady is never set, so Update does nothing and the object is
			// never destroyed.
			if(this.mainCamera == null) return;
		
			for(int i=0;i<mainCamera.transform.childCount;i++){
				if(mainCamera.transform.GetChild(i).name == "PointsTarget(Clone)"){
					targetTransform = mainCamera.transform.GetChild(i).GetChild(0);//get pointsTarget's child (_target)
				}
			}
			
			// Reuses an existing target under the camera, so many popups share one prefab
			// instance.
			if(targetTransform == null && this.pointsTargetPrefab != null){
				GameObject targetPrefab = GameObject.Instantiate(this.pointsTargetPrefab) as GameObject;
				targetPrefab.transform.position = mainCamera.transform.position;
				targetPrefab.transform.rotation = mainCamera.transform.rotation;
				targetPrefab.transform.parent = mainCamera.transform;
				
				targetTransform = targetPrefab.transform.GetChild(0);//get pointsTarget's child (_target)
			}
		}
		
		this.currentLifeTime = lifeTime;
		this.isReady = true;
	}

	void Update(){
		if(!this.isReady) return;
	
		this.currentLifeTime -= Time.deltaTime;
		// t runs from 1 down to 0. With lifeTime 0.6, after 0.3 seconds t is 0.5, which puts the
		// text halfway to the target and halfway between the two colours.
		float t = currentLifeTime / this.lifeTime;
		
		if(t <= 0f){ 
			//fade out done
			Destroy(this.gameObject);
		}
		
		
		
		if(this.targetTransform != null){
			// Follows the target each frame, so the text tracks the camera as it moves.
			targetCoOrdinates = targetTransform.position;
		}
		
		//Fade out text
		if(textMesh!=null){
			textMesh.text = this.pointsToDisplay+string.Empty;
			FacadeManager.setColourOnAllChildernOf(this.gameObject, Color.Lerp(this.endColour, this.startColour, t));
		}
		
		//Set transform
		transform.position = Vector3.Lerp(targetCoOrdinates, startpos, t);
		transform.LookAt(mainCamera.transform);

		// LookAt points the forward axis at the camera. Adding 180 on y turns the text round to
		// face the camera, and negating x keeps the pitch consistent after the turn.
		Vector3 v = transform.eulerAngles;
		v.y += 180;
		v.x = -v.x;
		transform.eulerAngles = v;
		
	}
}
