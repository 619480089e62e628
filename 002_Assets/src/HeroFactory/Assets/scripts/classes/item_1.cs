/*
 * Logs a fixed "stuff done" message in debug builds.
 */
using UnityEngine;

public class Item1 : TreeItem
{
	public Item1()
	{
	}
	
	public void doStuff()
	{
		if (Debug.isDebugBuild) Debug.Log("stuff done");	
	}
}
