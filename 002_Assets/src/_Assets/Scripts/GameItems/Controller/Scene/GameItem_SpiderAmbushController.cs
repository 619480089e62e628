/*
 * Scene item that keeps an array of spider spawners and reads the "event" value of incoming tree
 * items, matching startAmbush and stopAmbush.
 */
using System;

public class GameItem_SpiderAmbushController : GameItem
{
	public PrefabReferenceSpawner[] spiderSpawners;
	
	public override void init(TreeItem treeItemReference)
	{
		base.init(treeItemReference);
	}

	public void Update()
	{
	}
	
	public override void receiveEvent(TreeItem treeItem)
	{
		switch(treeItem.getItem("event").Value.String)
		{
			case "startAmbush":
				break;
			case "stopAmbush":
				break;
		}
	}
}
