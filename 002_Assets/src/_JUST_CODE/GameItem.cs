/*
 * Base MonoBehaviour that links a scene object to its tree item and receives tree events, which
 * subclasses handle by overriding receiveEvent. Its static helpers search a hierarchy by name and
 * fetch a registered GameItem through the game scene facade's item references.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameItem : MonoBehaviour {
	
	public TreeItem treeItemReference;
	
	public virtual void init(TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;
	}
	
	public virtual void receiveEvent(TreeItem eventTreeItem)
	{
	}
	
	/// <summary>
	/// Returns all levels of children whose names contain the parameter string
	/// </summary>
	/// <param name='parentToSearch'>
	/// What to search
	/// </param>
	/// <param name='stringToSearch'>
	/// The string to search for
	/// </param>
	public static List<GameObject> findAllChildrenWhosNameIncludes(GameObject parentToSearch, string stringToSearch)
	{
		List<GameObject> childrenWithName = new List<GameObject>();
		
		for(int i = 0; i < parentToSearch.transform.childCount; i++ )
		{
			GameObject child = parentToSearch.transform.GetChild(i).gameObject;
			
			// Substring match, case-sensitive. An empty search string matches every descendant.
			// Each child is listed before its own matching descendants.
			if(child.name.IndexOf(stringToSearch) != -1)
			{
				childrenWithName.Add(child);
			}
			
			List<GameObject> grandChildrenWithName = findAllChildrenWhosNameIncludes(child, stringToSearch);

			if(grandChildrenWithName.Count != 0)
			{
				childrenWithName.AddRange(grandChildrenWithName);
			}
		}
		
		return childrenWithName;
	}
	
	
	public static GameItem RetrieveInstance(string name)
	{
        GameItemReference reference = FacadeManager.gameSceneFacade.getGameItemReference(name);

		if(reference == null) 
		{
			if(Debug.isDebugBuild)
            	Debug.LogError("Could not find " + name);
			return null;
		}
		
		// A reference without a GameItem only warns, and only in debug builds; null is still
		// returned.
		if(reference.Value.GameItem == null && Debug.isDebugBuild)
		{
			Debug.LogWarning("Game Item Reference " + name + " is a null reference");
		}
		
		return reference.Value.GameItem;
	}
}
