/*
 * Resolves an event name against the current scene and dispatches the matching tree item through
 * the FacadeManager singleton.
 */
using UnityEngine;
using System;

public class EventManager : TreeItem
{
	public EventManager()
	{
	}
	
	public void triggerEvent(string lookup)
	{
		// Scene "intro" with lookup "start" gives "events.intro.start".
		string eventLookUp = "events." + FacadeManager.gameSceneFacade.currentSceneId + "." + lookup ;
		
		TreeItem treeItem = FacadeManager.Instance.getItem(eventLookUp);
		
		if(treeItem == null)
		{
			throw new Exception("event " + eventLookUp + " not found");
		}

		triggerEvent(treeItem);
	}
	
    public void triggerEvent(TreeItem treeItem)
    {
		FacadeManager.Instance.publicDispatchEvent(treeItem);
    }
}
