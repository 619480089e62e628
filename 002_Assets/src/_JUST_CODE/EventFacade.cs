/*
 * Passes event triggers, given as a lookup string or a tree item, to the eventManager child that
 * init fetches, so init must run first.
 */
using UnityEngine;

public class EventFacade : TreeItem
{
	private EventManager eventManager;
	
	public EventFacade()
	{
	}

	/// <summary>
	/// Sets up view item.
	/// </summary>
	public override void init()
	{
        eventManager = (EventManager)getItem("eventManager");
        base.init();
    }

	public void triggerEvent(string lookup)
	{
		eventManager.triggerEvent(lookup);
	}
	
    public void triggerEvent(TreeItem treeItem)
    {
        eventManager.triggerEvent(treeItem);
    }
}
