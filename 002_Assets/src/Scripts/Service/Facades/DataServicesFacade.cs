/*
 * A thin wrapper over its own tree node: getData and addData pass straight to item lookup and
 * insertion, and init caches the player preferences child.
 */
using UnityEngine;

public  class DataServicesFacade : TreeItem
{
	public PlayerPreferencesFacade	playerPreferencesFacade;
	
	public DataServicesFacade()
	{		
	}

	public override void init()
	{
		playerPreferencesFacade = (PlayerPreferencesFacade)getItem("playerPreferencesFacade");
	}
	
	public TreeItem getData(string path)
	{
		return getItem(path);
	}
	
	public void addData(TreeItem newData)
	{
		addItem(newData);
	}
	
}
