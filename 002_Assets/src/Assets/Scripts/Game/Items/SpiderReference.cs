/*
 * Creates a spider from its prefab, copies mode, patrol path and idle patrol onto its
 * GameItem_Spider, sets the wrap mode on the PathFollower of its "follower" child, registers it
 * with the scene facade as "Spider", and forwards scene events to it; a failed creation logs a
 * warning in debug builds.
 */
using UnityEngine;

[AddComponentMenu("Editor/Spider Prefab Reference")]
public class SpiderReference : PrefabReference {
	
	//general
	public string enemyType = "Spider";
	public AIMode mode = AIMode.Attack;
	
	//path & patrol
	public GameItem_Path patrolPath;
	public bool patrolWhenIdle = true;
	public AIWrapMode pathWrapMode;
		
	public override GameObject Create(){
		base.Create();
		if(instance != null){
			GameItem_Spider instanceEnemy = (GameItem_Spider) instance.GetComponent(typeof(GameItem_Spider));
			instanceEnemy.enemyType = enemyType;
			instanceEnemy.mode = mode;
			instanceEnemy.patrolPath = patrolPath;
			instanceEnemy.patrolWhenIdle = patrolWhenIdle;
			PathFollower brain = instanceEnemy.transform.FindChild("follower").GetComponent(typeof(PathFollower)) as PathFollower;
			brain.AIwrapMode = pathWrapMode;
			FacadeManager.gameSceneFacade.parseObject(instance, "Spider");
		}else{
			if(Debug.isDebugBuild) Debug.LogWarning("Could not create spider "+gameObject.name);
		}
		return instance;
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		if(instance!=null){
			instance.SendMessage("OnSceneEvent", gameSceneEvent);
		}
	}
}
