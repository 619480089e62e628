/*
 * One point on a path. It stores its neighbours and a wait time for followers. Its trigger acts
 * only while the node is an end of the chain, so a PathFollower entering it is handed this node as
 * a starting point.
 */
using UnityEngine;

[AddComponentMenu("Items/Pathing/Node")]
public class GameItem_PathNode : GameItem, IPathNode
{	
	public float AIWaitTime;
	
	private IPathNode next;
	
	private IPathNode prev;

	private bool colliderEnabled = true;
	
	public IPathNode Next
	{
		get{return next;}
		set
		{
			next = value;
			// Both setters recompute the flag from both links, so the order of assignment does not
			// matter. A middle node with both links set ignores triggers, and an unlinked node
			// keeps the initial true.
			colliderEnabled = next == null || prev == null;
		}
	}
	
	
	public IPathNode Prev
	{
		get{return prev;}
		set
		{
			prev = value;
			colliderEnabled = next == null || prev == null;
		}
	}
	
	
	public string Name
	{
		get{return gameObject.name;}	
	}
	
	
	public Transform getTransform()
	{
		return transform;
	}
	
	public float getAIWaitTime()
	{
		return AIWaitTime;
	}
	
	void Awake()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	
	
	// Update is called once per frame
	void Update ()
	{
		
	}
		
	
	void OnDrawGizmos() 
	{ 
		Gizmos.color = Color.white;
		Gizmos.DrawSphere(transform.position,0.2f);
		
		if(next != null)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(next.getTransform().position, transform.position);
			
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(colliderEnabled)
		{
			PathFollower pathFollower = (PathFollower) other.gameObject.GetComponentInChildren(typeof(PathFollower));
			
			if( pathFollower != null )
			{
				// With the flag enabled, a set Prev means Next is null, so this is the tail. In
				// chain A-B-C, entering C passes true, while entering A or an unlinked node passes
				// false.
				bool arrivingFromPrev = !(prev == null);
				pathFollower.Follow(this, arrivingFromPrev);
			}		
		}
	}
}
