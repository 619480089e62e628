/*
 * A laser barrier is drawn as a two-point line from startPoint to endPoint, with a box collider
 * stretched along it. The active state, set by events, gates a flash state. While active, Update
 * switches that flash state between ON and OFF on onDuration and offDuration, firing the start or
 * stop scene event at each switch. Damage does not come from the collider: each frame Update tests
 * the player's position against the beam in the horizontal plane and sends OnLaserDamage. At the
 * end of each Update, visibility and the collider's trigger mode follow the flash state.
 */
using UnityEngine;

[RequireComponent (typeof (LineRenderer))]
[RequireComponent (typeof (BoxCollider))]
[AddComponentMenu("Items/Laser Barrier")]
public class GameItem_Laser : GameItem
{	
	public Transform startPoint;
	public Transform endPoint;
	public SceneEventTarget onLaserStart = new SceneEventTarget();
	public SceneEventTarget onLaserStop = new SceneEventTarget();
	public FlashState initFlashState;
	public ActiveState initActiveState;
	public float onDuration;
	public float offDuration;
	public float deactivateDelay;	
	public bool  ignore = false;
	
	private FlashState flashState = FlashState.UNSPECIFIED;
	private ActiveState activeState = ActiveState.UNSPECIFIED;
	private RaycastHit  hit;
	private float _laserLength;
	public float damageThresholdDistance = 0.65f;
	public float damageHeightThreshold = 4.0f;
	public float laserWidth = 0.5f;
	private float deactivateTime = 0.0f;
	private float lastLaserStateChangeTime = 0.0f;
	
	/// <summary>
	/// This reads renderer visibility, which the end of each Update sets from the flash state.
	/// </summary>
	public bool IsOn()
	{
		return renderer.enabled;
	}
	
	/// <summary>
	/// Unknown event strings fall through and change nothing.
	/// </summary>
	public override void receiveEvent(TreeItem treeItem)
	{
		switch(treeItem.getItem("event").Value.String)
		{
		case "activate":
			activate();
			break;
			
		case "deactivate":
			deactivate();
			break;
			
		case "toggle":
			toggleActive();
			break;
		}
	}
	
	// helper function that allows the laser pattern (static < - > flash)
	// to be easily swapped by devs.
	public void MakeConstant()
	{
		flashState = FlashState.ON;
		onDuration = 0.0f; // 0.0f is ignored for the two durations.
	}
	
	void Start()
	{	
		activeState = initActiveState;
		flashState = initFlashState;
		
		LineRenderer lineRenderer = (LineRenderer) GetComponent(typeof(LineRenderer));
		lineRenderer.SetVertexCount (2);
		// When ignore is true the collider is always a trigger, so the beam never blocks bodies
		// physically.
		collider.isTrigger = ignore;
		refreshShape();
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
		switch(gameSceneEvent.eventType)
		{
		case "Deactivate":
			deactivate();
			break;
			
		case "Activate":
			activate();
			break;
		}
	}
	
	public void activate()
	{		
		activeState = ActiveState.ACTIVE;		
	}
	
	/// <summary>
	/// With a non-zero deactivateDelay this works in two phases. The first call only schedules
	/// deactivateTime. Once that time passes, Update calls it again, and the immediate branch sets
	/// INACTIVE and OFF and fires the stop event. Example: delay 2 called at t=10 switches off at
	/// the first Update with Time.time ≥ 12. activate does not clear a pending deactivateTime.
	/// </summary>
	public void deactivate()
	{	
		// Returning here keeps repeated calls from firing the stop event again.
		if( activeState == ActiveState.INACTIVE )
		{
			return ;
		}
		
		if( deactivateDelay == 0.0f || deactivateTime != 0.0f )
		{
			activeState = ActiveState.INACTIVE;
			flashState = FlashState.OFF;
			deactivateTime = 0.0f;
			FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, onLaserStop.eventToSend, onLaserStop.receivers);			
		}
		else
		{
			deactivateTime = Time.time + deactivateDelay;	
		}
	}
	
	/// <summary>
	/// Both UNSPECIFIED and INACTIVE count as not active here and lead to activate.
	/// </summary>
	void toggleActive()
	{
		if (activeState == ActiveState.ACTIVE)
		{
			deactivate();
		}
		else
		{
			activate();
		}
	}

	void Update()
	{
		// player collision, design requested lower collider
		ThirdPersonController player = FacadeManager.gameSceneFacade.findPlayer();
		// Without a player the whole Update returns early, so flashing and visibility also stay
		// unchanged that frame.
		if (player == null)
		{
			return;
		}
		
		Transform playerTransform = player.transform;
		if ( PointHitLaser(playerTransform.position) )
		{
			// This sends 0.3 damage on every frame the player stays inside the beam.
			playerTransform.gameObject.SendMessage("OnLaserDamage", 0.3f, SendMessageOptions.DontRequireReceiver);
			renderer.enabled = Random.value > 0.5f ? true : false;
		}

		if ( activeState == ActiveState.ACTIVE )
		{
			// A scheduled deactivation is checked only while the laser is active.
			if( deactivateTime != 0.0f && deactivateTime <= Time.time )
			{
				deactivate();
			}
			
			// OFF waits offDuration before turning on. ON or UNSPECIFIED waits onDuration, and
			// UNSPECIFIED becomes ON at the first switch.
			float flashDuration = ( flashState == FlashState.OFF ) ? offDuration : onDuration;			
			// A zero duration freezes the current flash state. Example: init ON with onDuration 1
			// and offDuration 2 turns off at t≥1, on at t≥3, off at t≥4.
			if( flashDuration != 0.0f && ( Time.time - lastLaserStateChangeTime ) >= flashDuration )	
			{				
				if( flashState == FlashState.ON )
				{
					flashState = FlashState.OFF;
					FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, onLaserStop.eventToSend, onLaserStop.receivers);					
				}
				else
				{
					FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, onLaserStart.eventToSend, onLaserStart.receivers);					
					flashState = FlashState.ON;			
				}
				
				lastLaserStateChangeTime = Time.time;
			}
		}
	
		// visibility
		if( flashState == FlashState.ON )
		{
			renderer.enabled = true;
			collider.isTrigger = ignore;
		}
		else
		{
			renderer.enabled = false;
			collider.isTrigger = true;
		}
	}

	
	/// <summary>
	/// Gets the distance from point to segment.
	/// </summary>
	/// <returns>
	/// The distance from point to segment.
	/// </returns>
	/// <param name='P'>
	/// Point to test the distance of from the segment
	/// </param>
	/// <param name='SP0'>
	/// Segment Point 0
	/// </param>
	/// <param name='SP1'>
	/// Segment Point 1
	/// </param>
	float GetDistanceFromPointToSegment(Vector3 P, Vector3 SP0, Vector3 SP1) 
	{
		// Projecting P onto the segment picks the nearest point. c1 ≤ 0 means it lies before SP0,
		// and c2 ≤ c1 means past SP1. Otherwise the foot sits at fraction b. Example: SP0=(0,0,0),
		// SP1=(4,0,0), P=(1,0,3) gives c1=4, c2=16, b=0.25, foot (1,0,0), distance 3. Equal
		// endpoints give c1=0, so there is no division.
		Vector3 v = SP1 - SP0;
		Vector3 w = P - SP0;
		
		float c1 = Vector3.Dot(w,v);
		if ( c1 <= 0 )
			return Vector3.Distance(P, SP0);
		
		float c2 = Vector3.Dot(v,v);
		if ( c2 <= c1 )
			return Vector3.Distance(P, SP1);
		
		float b = c1 / c2;
		Vector3 Pb = SP0 + b * v;
		return Vector3.Distance(P, Pb);
	}
	
	public bool PointHitLaser(Vector3 position)
	{
		//	only kill player when the laser is on
		if( activeState != ActiveState.ACTIVE )
		{
			return ( false );
		}
		if( flashState != FlashState.ON )
		{
			return ( false );
		}
		
		Vector3 lineStart	= startPoint.position;
		Vector3 lineEnd		= endPoint.position;
		
		// Height is measured from the lower endpoint. With that end at y=1 and a threshold of 4, a
		// player at y=6 is 5 away and is not hit.
		float fHeightDifference = Mathf.Abs(Mathf.Min(lineStart.y, lineEnd.y) - position.y);
		if ( fHeightDifference > damageHeightThreshold )
			return ( false );
		
		//	set height axis zero as we don't use it in the calculations.
		lineStart.y	= 0.0f;
		lineEnd.y	= 0.0f;
		
		Vector3 point		= position;
		point.y = 0.0f;
		
		float fDistance = GetDistanceFromPointToSegment(point, lineStart, lineEnd);
		// The comparison is strict, so exactly damageThresholdDistance away does not hit.
		return ( fDistance < damageThresholdDistance );
	}
	
	/// <summary>
	/// This moves the object to startPoint and turns it toward endPoint, so the collider's local z
	/// axis runs along the beam. Example: length 10 puts the centre at z=5 with depth 10, width
	/// laserWidth on y and 0.1 on x.
	/// </summary>
	private void refreshShape()
	{
		_laserLength = ( endPoint.position - startPoint.position ).magnitude;
		
		LineRenderer lineRenderer = (LineRenderer) GetComponent(typeof(LineRenderer));
		lineRenderer.useWorldSpace = true;

		lineRenderer.SetPosition(0, startPoint.position);
		lineRenderer.SetPosition(1, endPoint.position);
		lineRenderer.SetWidth(laserWidth, laserWidth);

		transform.position = startPoint.position;
		transform.LookAt(endPoint);
		
		BoxCollider boxCollider = (BoxCollider) GetComponent(typeof(BoxCollider));
		boxCollider.center = new Vector3(0.0f, 0.0f, 0.5f * _laserLength);
		boxCollider.size = new Vector3(0.1f, laserWidth, _laserLength);
	}
	
	/// <summary>
	/// Rebuilding here lets the line and collider follow moved endpoints in the editor.
	/// </summary>
	void OnDrawGizmos() 
	{
		refreshShape();
	}
	
	void OnMouseDown()
	{
	}
}
