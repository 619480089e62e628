/*
 * Runs a level-select carousel over the mission data facade and fades a mesh that shows the
 * current level's texture. A skip starts a timed rotation: it clears the published level name,
 * steps the facade and fades the mesh out. Once Update sees the timer pass rotateTime,
 * FinishRotation publishes the new level's name, scene and asset bundle index, swaps the texture
 * and fades back in. activate and the carousel events first call ResetState, which moves to a
 * mission whose hero is the player's current hero.
 */
using UnityEngine;
using System;
using System.Linq;

[AddComponentMenu("Hero Factory/Level Select")]
public class GameItem_LevelSelect : GameItem, IHeroFactoryArea
{
	public GameObject cameraPivot;
	public KickStart kS;
	public MeshRenderer effectsMesh;

	private GameItem_HeroFactoryArea area;
	private FaceXY cameraPivotScript;
	private MissionDataFacade missionDataFacade;
	private PlayerDataFacade pDF;
	
	public GameObject playerObject;

	private bool isEnabled;
	private bool rotating;
	
	/// <summary>
	/// Seconds a skip takes before the new level is published.
	/// </summary>
	public float	rotateTime = 1.0f;
	private float	rotateTimer;
	
	private float targetEffectsAlpha;
	private float effectsAlpha;
	private float effectsVelocity;
	
	private TreeItem screenSelectLevelEvent;
	
	public override void init (TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;
		
		kS = FacadeManager.kickStart;
	}
	#region Unity callbacks
		
	// Use this for initialization
	void Start ()
	{
		// The mesh starts fully transparent, and activate raises the target alpha.
		targetEffectsAlpha = 0.0f;
		SetEffectsAlpha(targetEffectsAlpha);
		
		// setPlayer uses this cached script, so Start must have run before it is called.
		cameraPivotScript = cameraPivot.GetComponent( typeof(FaceXY) ) as FaceXY;
		
		screenSelectLevelEvent 		= FacadeManager.Instance.getItem("events.HF_Level_Select.selectLevel");
		missionDataFacade 			= FacadeManager.dataFacade.getItem( "persistantDataFacade.missionDataFacade" ) as MissionDataFacade;
		pDF 						= FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(rotating)
		{
			rotateTimer += Time.deltaTime;
			if(rotateTimer > rotateTime)
			{
				FinishRotation();
			}
		}
		
		 // Alpha eases toward the target through a 0.2-second SmoothDamp and snaps once it is
		 // within 0.01, so the fade ends at exactly 0 or 1.
		 if(Mathf.Abs(targetEffectsAlpha - effectsAlpha) > 0.01f)
		 {
			effectsAlpha = Mathf.SmoothDamp(effectsAlpha, targetEffectsAlpha, ref effectsVelocity, 0.2f);
		 }
		 else
		 {
			effectsAlpha = targetEffectsAlpha;
		 }
		 
		 SetEffectsAlpha(effectsAlpha);
	}
	#endregion
	void SetEffectsAlpha(float alpha)
	{
		if(effectsMesh != null)
		{
			// Color is a value type, so the changed copy must be written back to the material.
			Color c = effectsMesh.material.color;
			c.a = alpha;
			effectsMesh.material.color = c;
		}
	}
	
	/// <summary>
	/// Fills the selectLevel event with the current mission's location fields and publishes it.
	/// </summary>
	void SetCurrentLevelScreenName()
	{
		screenSelectLevelEvent.getItem( "level" 		).Value.String 	= missionDataFacade.Current.location.name;
		screenSelectLevelEvent.getItem( "scene" 		).Value.String 	= missionDataFacade.Current.location.scene;
		screenSelectLevelEvent.getItem( "assetbundleIndex" 	).Value.Int 	= missionDataFacade.Current.location.assetbundleIndex;
		
		FacadeManager.Instance.publicDispatchEvent( screenSelectLevelEvent );
		
	}
	
	
	void ClearLevelScreenName()
	{
		screenSelectLevelEvent.getItem( "level" 		).Value.String 	= string.Empty;
		
		FacadeManager.Instance.publicDispatchEvent( screenSelectLevelEvent );
		
	}
	
	// callback from deactivation
	public void setArea(GameItem_HeroFactoryArea _area) {
		
		area	=	_area;
	}
	
	public void setPlayer(GameObject player) {
		cameraPivotScript.target = player.transform;
	}

	private enum Direction {
		Next = 0,
		Previous = 1
	}
		
	public void activeUpdate() {
		
		if(!isEnabled) return;
	}
	
	public void SkipToNext()
	{
		// Skips are ignored while a rotation is running, so one press moves exactly one mission.
		if(rotating) return;
		rotating = true;
		rotateTimer = 0.0f;
		
		ClearLevelScreenName();
		
		missionDataFacade.Next();
		
		targetEffectsAlpha = 0.0f;

	}
	
	public void SkipToPrevious()
	{
		if(rotating) return;
		rotating = true;
		rotateTimer = 0.0f;
		
		ClearLevelScreenName();
		
		missionDataFacade.Prev();
		
		targetEffectsAlpha = 0.0f;
	}
	
	void SetCurrentLevelTexture()
	{
		if(effectsMesh != null)
		{
			effectsMesh.material.mainTexture = missionDataFacade.Current.location.texture;
		}
	}
	
	void FinishRotation()
	{
		rotating = false;
		SetCurrentLevelScreenName();
		SetCurrentLevelTexture();
		targetEffectsAlpha = 1.0f;
	}
	
	public void activate() {
		isEnabled = true;
		targetEffectsAlpha = 1.0f;
		treeItemReference.dispatchEvent("HeroFactory.showLevelSelect");
		
		// resets flags that might be set from loading level
		ResetState();
		// ResetState runs first so the published name and texture belong to the hero's mission.
		SetCurrentLevelScreenName();
		SetCurrentLevelTexture();
	}
	
	public void deactivate() {
		isEnabled = false;
		targetEffectsAlpha = 0.0f;
		ResetState();
	}

	private void ResetState() {
		Input.ResetInputAxes();
		
		// Ensure this starts at the current user's hero make
		MissionDataFacade.Mission mission;
		// Next is called before the first check, so a mission that already matches is stepped
		// past. The loop ends only when the current mission's hero equals the player's
		// CurrentHero.
		do
		{
			missionDataFacade.Next();
			mission = missionDataFacade.Current;
		} while (mission.hero != this.pDF.CurrentHero);	
	}


	public void onTriggerEnter(GameObject objectCollidedWith) {
		//	Process collision
		playerObject		=	objectCollidedWith;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.showLevelSelectEntryBar");
	}
	
	// this is only a callback from the area class when the user is moving between game items
	public void onTriggerExit() {
		
		area.triggerActive = false;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.hideLevelSelectEntryBar");
	}
	
	public override void receiveEvent (TreeItem treeItem)
	{
		string eventName	=	treeItem.getItem("event").Value.String;
		switch (eventName) {
		case "disableCarousel":
			isEnabled = false;
			ResetState();
			break;
		case "enableCarousel":
			isEnabled = true;
			ResetState();
			break;
		case "skipToNext":
			SkipToNext();
			break;
		case "skipToPrev":
			SkipToPrevious();
			break;
		case "LevelSelectBtn":		
			// do nothing if player collides with me
			if (area.setPlayer(playerObject)) {
				area.activate();
			}			
			break;
		default:
			break;
		}
	}	
}
