using UnityEngine;


/// <summary>
/// clips are entries that are used by tweeners to play out events, they are made of time, which is how long into the 
/// animation till the event is called, and other various events
/// </summary>
public class Clip : TreeItem
{
	protected TreeItem clipTimeItem;
	TreeItem clipActionItem;
	TreeItem eventNameItem;

	public float ClipTime
	{
		get { return clipTimeItem.Value.Float; }
	}

	/// <summary>
	/// "time" must exist for ClipTime to be read. "actionType" and "event" are optional.
	/// </summary>
	public override void init()
	{
		clipTimeItem = getItem("time");
		clipActionItem = getItem("actionType");
		eventNameItem = getItem("event");
	}


    /// Dispatches the clip's event
	public virtual bool activateClip()
	{
		// Any actionType value, or none at all, dispatches the event.
		if (clipActionItem == null)
		{
			dispatchEvent(eventNameItem);
			return true;
		}

		switch (clipActionItem.Value.String)
		{
			case "event": 
                dispatchEvent(eventNameItem); 
                break;
			default: 
                dispatchEvent(eventNameItem); 
                break;
		}
		return true;
	}

    //Emits the dispatch Event, sending it to the protoType database
	void dispatchEvent(TreeItem eventItem)
	{
		// A missing or empty event name does nothing.
		if (eventItem == null || string.IsNullOrEmpty(eventItem.Value.String))
        {
            return;
        }
		FacadeManager.Instance.publicDispatchEvent(eventItem.Value.String);
	}
}
