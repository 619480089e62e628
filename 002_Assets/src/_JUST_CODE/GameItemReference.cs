/*
 * Tree item forwarding received events to its attached GameItem, if any; init does nothing.
 */
using UnityEngine;

public class GameItemReference : TreeItem 
{
	public GameItemReference()
	{
	}
	
	public override void init()
	{
	}
	
	public override void receiveEvent(TreeItem eventTreeItem) 
	{
        if(Value.GameItem != null)
            Value.GameItem.receiveEvent(eventTreeItem);
	}
}
