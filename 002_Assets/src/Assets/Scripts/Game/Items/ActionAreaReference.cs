/*
 * Places a prefab carrying a GameItem_ActionArea and copies this reference's action type, level,
 * detection radii, motion distance, collider width, indicator height and shoot target onto it. The
 * copy is made for the runtime instance from Create, which is then registered with the scene
 * facade as "ActionArea", and for the edit-mode preview on each gizmo pass.
 */
using UnityEngine;

[AddComponentMenu("Editor/Action Area Prefab Reference")]
public class ActionAreaReference : PrefabReference {
	
	//action area
	public EActionType actionType;
	public int itemLevelNeeded;
	public Transform shootTarget;
	public float mainDetectionRadius = 7.0f;
	public float popUpDetectionRadius = 5.0f;
	public float motionDistance = 6.0f;
	public float colliderWidth = 2.0f;
	public float visualIndicatorHeightOverride = -1;

	/// <summary>
	/// Runs on every edit-mode gizmo draw, so the preview tracks inspector edits; nothing happens
	/// until a preview exists.
	/// </summary>
	private void editorRefresh(){
		if(editorPrefab!=null){
			editActionArea((GameItem_ActionArea) editorPrefab.GetComponent(typeof(GameItem_ActionArea)));
		}
	}
	
	private void editActionArea(GameItem_ActionArea area){
		area.actionType = actionType;
		area.itemLevelNeeded = itemLevelNeeded;
		area.mainDetectionRadius = mainDetectionRadius;
		area.popUpDetectionRadius = popUpDetectionRadius;
		area.motionDistance = motionDistance;
		area.colliderWidth = colliderWidth;
		area.visualIndicatorHeightOverride = visualIndicatorHeightOverride;
		area.shootTarget = shootTarget;
	}
	
	public override GameObject Create(){
		base.Create();
		if(instance != null){
			editActionArea((GameItem_ActionArea) instance.GetComponent(typeof(GameItem_ActionArea)));
			FacadeManager.gameSceneFacade.parseObject(instance, "ActionArea");
		}
		return instance;
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		if(instance!=null){
			instance.SendMessage("OnSceneEvent", gameSceneEvent);
		}
	}
	
	void OnDrawGizmos() {
		if(!Application.isPlaying){
			createEditorPrefab();
			editorRefresh();
			if(editorPrefab==null){
				Gizmos.DrawSphere(transform.position, 0.05f);
			}
		}
	}
}
