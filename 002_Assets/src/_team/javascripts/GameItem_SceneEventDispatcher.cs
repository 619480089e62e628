/*
 * Forwards each received event, by its "event" name, to the scene facade as a scene event from
 * this object to every object in targetList.
 */
using UnityEngine;

public class GameItem_SceneEventDispatcher : GameItem 
{
	public GameObject[] targetList;
	
	public override void init(TreeItem treeItemReference){
		base.init(treeItemReference);
	}
	
	
	public override void receiveEvent(TreeItem treeItem){
		string eventName = treeItem.getItem("event").Value.String;
		
		if(Debug.isDebugBuild) Debug.Log(this.name+" replaying event "+eventName);
		FacadeManager.gameSceneFacade.triggerGameSceneEvent(this.gameObject, eventName, this.targetList);
	}
}
