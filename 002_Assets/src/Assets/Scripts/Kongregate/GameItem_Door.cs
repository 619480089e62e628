/*
 * Slides two child doors, door1 up and door2 down, between positions captured at Start, and Update
 * moves them by speed each frame according to state. toggle, open and close only change state, and
 * open and close also send the onDoorOpen and onDoorClose scene events. Colliders entering and
 * leaving the trigger call open and close. The scene events Lock and Unlock set a flag, and while
 * it is set all three do nothing.
 */
using UnityEngine;

[AddComponentMenu("Items/Doors/Vertical Two Door")]
public class GameItem_Door : GameItem
{
	public EState state = EState.CLOSED;
	public bool locked;
	public float openHeight = 4.0f;
	public float speed = 0.2f;
	private Vector3 closedPos1, openPos1;
	private Vector3 closedPos2, openPos2;
	private GameObject door1, door2;
	
	public SceneEventTarget onDoorOpen = new SceneEventTarget();
	public SceneEventTarget onDoorClose = new SceneEventTarget();

	public override void receiveEvent( TreeItem treeItem )
	{
		string eventToSend = treeItem.getItem("event").Value.String;
		switch( eventToSend )
		{
			case "toggle":
				toggle();
				break;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		door1 = null;
		door2 = null;
		// door1 must exist, since later code uses it without a check; door2 is optional and every
		// method skips it when it is missing.
		for ( int i=0; i<transform.GetChildCount(); ++i )
		{
			GameObject child = (transform.GetChild(i) as Transform).gameObject as GameObject;
			if ( child.name == "door1" )
			{
				door1 = child;
			}
			else if ( child.name == "door2" )
			{
				door2 = child;
			}
		}
		setClosedPos();
		setOpenPos();
		// The placed layout is taken as closed. An OPENING or CLOSING start state puts the doors
		// at the end they move away from, and Update then carries on the move.
		switch ( state )
		{
			case EState.OPEN: gotoOpenPos(); break;
			case EState.CLOSED: gotoClosedPos(); break;
			case EState.OPENING: gotoClosedPos();break;
			case EState.CLOSING: gotoOpenPos(); break;
		}
	}
	
	public virtual void setClosedPos()
	{
		closedPos1 = new Vector3( door1.transform.position.x, door1.transform.position.y, door1.transform.position.z );
		if ( door2 != null )
			closedPos2 = new Vector3( door2.transform.position.x, door2.transform.position.y, door2.transform.position.z );
	}
	
	public virtual void setOpenPos()
	{
		openPos1 = new Vector3( door1.transform.position.x, door1.transform.position.y + openHeight, door1.transform.position.z );
		if ( door2 != null )
			openPos2 = new Vector3( door2.transform.position.x , door2.transform.position.y - openHeight, door2.transform.position.z );
	}
	
	public virtual void gotoOpenPos()
	{
		door1.transform.position = openPos1;
		if ( door2 != null )
			door2.transform.position = openPos2;
	}
	
	public virtual void gotoClosedPos()
	{
		door1.transform.position = closedPos1;
		if ( door2 != null )
			door2.transform.position = closedPos2;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// With speed 0.2 and openHeight 4, door1 needs about 20 frames to pass openPos1.y, and
		// then both doors snap to the exact open positions; only door1's height decides when the
		// move ends.
		if ( state == EState.OPENING )
		{
			door1.transform.Translate( 0f, speed, 0f );
			if ( door2 != null )
				door2.transform.Translate( 0f, -speed, 0f );
			
			if ( door1.transform.position.y > openPos1.y )
			{
				gotoOpenPos();
				state = EState.OPEN;
			}
		}
		if ( state == EState.CLOSING )
		{
			door1.transform.Translate( 0f, -speed, 0f );
			if ( door2 != null )
				door2.transform.Translate( 0f, speed, 0f );
			
			if ( door1.transform.position.y < closedPos1.y )
			{
				gotoClosedPos();
				state = EState.CLOSED;
			}
		}
	}
	
	public void toggle( TreeItem evt = null )
	{
		if ( locked )
		{
			return;
		}
		
		if ( state == EState.OPEN || state == EState.OPENING )
		{
			state = EState.CLOSING;
		}
		else
		{
			state = EState.OPENING;
		}
	}
	
	public void OnSceneEvent( GameSceneEvent gameSceneEvent )
	{
		switch( gameSceneEvent.eventType )
		{
		case "Lock":
			// close runs before the flag is set because close does nothing once the door is
			// locked.
			close();
			locked = true;
			break;
		case "Unlock":
			locked = false;
			break;
		}
	}
	
	public void open( TreeItem evt = null )
	{
		if ( !locked && state != EState.OPEN )
		{
			state = EState.OPENING;
			
			if ( Debug.isDebugBuild) { Debug.Log("State: Opening" );}
			
			FacadeManager.gameSceneFacade.triggerGameSceneEvent( gameObject, onDoorOpen.eventToSend, onDoorOpen.receivers ); 
		}
	}
	
	/// <summary>
	/// There is no state check here. Closing an already closed door moves it one step down in
	/// Update, which puts it below closedPos1.y so it snaps back to CLOSED, and onDoorClose is sent
	/// each time.
	/// </summary>
	public void close( TreeItem evt = null )
	{
		if ( !locked )
		{
			state = EState.CLOSING;
			if ( Debug.isDebugBuild) { Debug.Log("State: Closing" );}
			FacadeManager.gameSceneFacade.triggerGameSceneEvent( gameObject, onDoorClose.eventToSend, onDoorClose.receivers );
		}
	}
	
	void OnMouseDown()
	{
		toggle();
	}
	
	void OnTriggerEnter ( Collider other )
	{
		open();
	}
	
	void OnTriggerExit( Collider other )
	{
		close();
	}
}
