/*
 * Forwards a click on this object to receiver as a message, counting the click in the mission
 * stats and playing a sound. Fifteen clicks inside three seconds start a crazy mode, in which
 * Update resends the message every frame for five seconds while the smoke plume emits. Every
 * hundredth counted click flings a score pickup out from the receiver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Triggers/Mouse Trigger")]
public class GameItem_CanMachine : MonoBehaviour
{
	private const int CRAZY_CLICK_THRESHOLD = 15;
	public string eventNameToSend = "Spawn";
	public GameObject receiver;
	private bool isEnabled = true;
	public string clickSound = "button_click";
	public GameObject smokePlume;
	private ParticleEmitter emitter;
	
	private Queue<System.DateTime> lastClicks = new Queue<System.DateTime>( CRAZY_CLICK_THRESHOLD );
	private bool doGoCrazy;
	private float currentCrazyTime;
	private static float CRAZY_TIME = 5.0f;
	private static float CRAZY_TIME_THRESHOLD = 3.0f;
	
	public void Start()
	{
		if ( smokePlume != null )
		{
			emitter = smokePlume.GetComponent<ParticleEmitter>();
			if ( emitter != null )
			{
				emitter.emit = false;
			}
		}
	}
	
	public void OnMouseUp()
	{
		if ( !isEnabled || receiver == null || string.IsNullOrEmpty( eventNameToSend ) )
		{
			return;
		}
		
		FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("canMachineClicks", 1, 0 );
		
		receiver.SendMessage( eventNameToSend, null, SendMessageOptions.DontRequireReceiver );
		
		if ( !string.IsNullOrEmpty( clickSound))
		{
			FacadeManager.audioFacade.PlaySFX(clickSound);
		}
		
		lastClicks.Enqueue( System.DateTime.Now );
		// Once 15 timestamps are held, the oldest is dropped and compared with now. If the clicks
		// were too slow, the queue stays at 14, so each later click is measured against the click
		// 14 before it: clicks 2 to 16 within 2.9 seconds start crazy mode.
		if ( lastClicks.Count == CRAZY_CLICK_THRESHOLD )
		{
			System.DateTime firstClick = lastClicks.Dequeue();
			System.TimeSpan deltaTime = System.DateTime.Now - firstClick;
			if ( deltaTime.TotalSeconds < CRAZY_TIME_THRESHOLD )
			{
				doGoCrazy = true;
				if ( emitter != null )
				{
					emitter.emit = true;
				}
				lastClicks.Clear();
			}
		}
		
		if(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getItem("generalGameStats.canMachineClicks").Value.Int % 100 == 0)
		{
			
			PrefabReferenceSpawner prefabRef = receiver.GetComponent<PrefabReferenceSpawner>();
			GameObject pickup = FacadeManager.dataFacade.pickupsFacade.spawnPickup("smallScore", receiver.transform.position );
			Rigidbody rigid = pickup.GetComponent<Rigidbody>();
			rigid.useGravity = true;
			rigid.velocity = prefabRef.FlingVelocity;
		}
	}
	
	public void Update()
	{
		// This runs once per frame, so the number of sends depends on frame rate, about 300 over
		// five seconds at 60 frames per second. isEnabled is not checked here, so deactivating the
		// machine does not stop a run already in progress.
		if ( doGoCrazy )
		{
			currentCrazyTime += Time.deltaTime;
			receiver.SendMessage( eventNameToSend, null, SendMessageOptions.DontRequireReceiver );
			if ( currentCrazyTime >= CRAZY_TIME )
			{
				doGoCrazy = false;
				currentCrazyTime = 0.0f;
				if ( emitter != null )
				{
					emitter.emit = false;
				}
			}
		}
	}
	
	public void OnSceneEvent( GameSceneEvent gameSceneEvent )
	{
		switch( gameSceneEvent.eventType )
		{
		case "Activate":
			isEnabled = true;
			break;
		case "Deactivate":
		case "Dectivate":
			isEnabled = false;
			break;
		}
	}
}
