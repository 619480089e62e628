/*
 * On each trigger entry, dispatches every non-empty name in eventsToSend through the facade
 * manager. After timesCanBeTriggered entries it flags itself, so the next enabled Update destroys
 * the object.
 */
using UnityEngine;
using System;

[AddComponentMenu("Triggers/Hit Area Event Trigger")]
public class HitAreaEventTrigger : MonoBehaviour 
{
	public bool isEnabled = true;
	public int timesCanBeTriggered;
	public string[] eventsToSend;
	
	bool destroy = false;

	void Update()
	{
		if(!isEnabled)
			return;
		
	    if (destroy)
	    {
	        DestroyImmediate(this.gameObject);
	        destroy = false;
	    }
	}
	
	void OnTriggerEnter (Collider other)
	{
		if(!isEnabled)
			return;
		
		foreach( string eventName in eventsToSend )
		{
			if( !String.IsNullOrEmpty( eventName ) )
			{
				FacadeManager.Instance.publicDispatchEvent(eventName);	
			}
		}
		// The default count 0 goes to -1 and never hits 0, so it fires without limit.
		if(--timesCanBeTriggered == 0)
		{
			destroy = true;
		}
	}
	
	//GameSceneEvent behaviors
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
		switch(gameSceneEvent.eventType)
		{
            case "Activate":
               isEnabled = true;
               break;
            case "Dectivate":
            case "Deactivate":
               isEnabled = false;
               break;
		}
	}
}
