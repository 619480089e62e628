/*
 * Keeps an inspector-ordered list of path nodes and, on Start, links them into a doubly linked
 * chain through each node's Prev and Next. FirstNode and LastNode read the list ends directly and
 * return null only when the list is null or empty. In the editor it draws cyan lines between
 * consecutive nodes.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Items/Pathing/Path")]
public class GameItem_Path : GameItem
{
	public GameItem_Path ()
	{
	}
	
	public List<GameItem_PathNode> nodes = new List<GameItem_PathNode>();
	
	public IPathNode FirstNode
	{
		get{return nodes != null && nodes.Count > 0 ? nodes[0] : null;}	
	}
	
	
	
	public IPathNode LastNode
	{
		get{return nodes != null && nodes.Count > 0 ? nodes[nodes.Count - 1] : null;}	
	}
	
	
	
	void Start ()
	{
		buildNodeList();
	}
	
	/// <summary>
	/// Null entries are skipped, so a gap does not break the chain: for [A, null, B] this sets
	/// B.Prev = A and A.Next = B. A.Prev stays null and B.Next is never set here.
	/// </summary>
	void buildNodeList()
	{
		GameItem_PathNode prev = null;
		foreach(GameItem_PathNode node in nodes)
		{
			if( node != null )
			{
				node.Prev = prev;
				if( prev != null )
					prev.Next = node;
				
				prev = node;
			}
		}
		
	}
	
	void Update ()
	{
		
	}
	
	void OnDrawGizmos() 
	{ 
		Gizmos.color = Color.cyan;
		// If any entry is null, no line is drawn at all.
		for( int i = 0; i < nodes.Count; i++)
		{
		    if( nodes[i] == null )
				return;
		}
		
		for( int i = 0; i < nodes.Count - 1 ; i++)
		{
			if( nodes[i] != null && nodes[i+1] != null )
				Gizmos.DrawLine(nodes[i].gameObject.transform.position, nodes[i+1].gameObject.transform.position);
		}
	}
}


public interface IPathNode
{
	IPathNode Next{get;set;}
	IPathNode Prev{get;set;}
	string Name{get;}
	Transform getTransform();
	float getAIWaitTime();
}
