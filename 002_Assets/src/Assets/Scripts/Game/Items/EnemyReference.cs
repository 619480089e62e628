/*
 * Creates an enemy from its prefab, copies the AI mode, patrol path, idle patrol and on-death
 * targets onto its GameItem_Enemy, sets the wrap mode on its follower's PathFollower, and
 * registers it with the scene facade as "Enemy". In edit mode it builds a preview as the base
 * class does and draws a green marker figure when none can be built.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Editor/Enemy Prefab Reference")]
public class EnemyReference : PrefabReference {
	
	//general
	public string enemyType = "Henchman";
	public AIMode mode = AIMode.Attack;
		
	//path & patrol
	public GameItem_Path patrolPath;
	public bool patrolWhenIdle = true;
	public AIWrapMode pathWrapMode;
	
	//on death target list
	public List<SceneEventTarget> onDeathTargetList = new List<SceneEventTarget>();
	
	public override GameObject Create(){
		base.Create();
		if(instance != null){
			GameItem_Enemy instanceEnemy = (GameItem_Enemy) instance.GetComponent(typeof(GameItem_Enemy));
			instanceEnemy.enemyType = enemyType;
			instanceEnemy.mode = mode;
			instanceEnemy.patrolPath = patrolPath;
			instanceEnemy.patrolWhenIdle = patrolWhenIdle;
			// The list object itself is assigned, so the reference and the instance share it, and
			// later edits to one show in the other.
			instanceEnemy.onDeathTargetList = onDeathTargetList;
			// Needs a direct child named "follower" that carries a PathFollower.
			PathFollower brain = instanceEnemy.transform.FindChild("follower").GetComponent(typeof(PathFollower)) as PathFollower;
			brain.AIwrapMode = pathWrapMode;
			FacadeManager.gameSceneFacade.parseObject(instance, "Enemy");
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
			if(editorPrefab==null){
				Gizmos.DrawSphere(transform.position, 0.05f);
				
				// The figure has legs from 1 unit up to half a unit either side at the base, arms
				// from the 2-unit mark down to either side at 1 unit, and a diamond from 2 to 2.5
				// units up along transform.up.
				Vector3 rectCenter = new Vector3(transform.position.x, transform.position.y+1, transform.position.z);
				Vector3 arrowTop = new Vector3(transform.position.x, transform.position.y+2, transform.position.z);
				Vector3 rectSideR = transform.position - (transform.right/2);
				Vector3 rectSideL = transform.position + (transform.right/2);
				Vector3 rectCenterSideR = rectCenter - (transform.right/2);
				Vector3 rectCenterSideL = rectCenter + (transform.right/2);
				Vector3 arrowSideL = arrowTop + (transform.up/4) - (transform.right/4);
				Vector3 arrowSideR = arrowTop + (transform.up/4) + (transform.right/4);
				Vector3 arrowNode = arrowTop + (transform.up/2);
	
				Gizmos.color = Color.green;
				Gizmos.DrawLine(rectCenter, arrowTop);
				Gizmos.DrawLine(rectCenter, rectSideR);
				Gizmos.DrawLine(rectCenter, rectSideL);
				Gizmos.DrawLine(arrowTop, rectCenterSideR);
				Gizmos.DrawLine(arrowTop, rectCenterSideL);
				Gizmos.DrawLine(arrowTop, arrowSideL);
				Gizmos.DrawLine(arrowTop, arrowSideR);
				Gizmos.DrawLine(arrowSideL, arrowNode);
				Gizmos.DrawLine(arrowSideR, arrowNode);
			}
		}
	}
}
