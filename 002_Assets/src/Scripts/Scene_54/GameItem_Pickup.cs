/*
 * Controls a spawned collectible. init attaches an instance of the pickup's prefab and decides
 * whether the pickup expires. Timed pickups count milliseconds in Update. When the timeout passes
 * they flash for one second using two System.Timers timers whose callbacks only flip fields that
 * Update reads, and then Update destroys the object. A child trigger marks the pickup collected,
 * and the next Update applies score, health, hero points, and secret and blueprint unlocks,
 * reports analytics, plays the sound and destroys it. checkIfHasBeenFound removes secrets and
 * blueprints already recorded in mission stats.
 */
using System;
using System.Timers;
using UnityEngine;
using Playtomic;

public class GameItem_Pickup : GameItem
{
	public int secretID = -1;
	public string blueprintId = string.Empty;
	public int blueprintNumber = -1;

	//Chest Specific Parameters
	public GameObject scorePrefab;
	private const float MAX_WOBBLE_DEGREES = 45.0f;
	private const float MIN_WOBBLE_DEGREES = 15.0f;
	private const float MAX_WOBBLE_ROTATE_SPEED = 4.0f;
	private const float MIN_WOBBLE_ROTATE_SPEED = 1.0f;
	private const float MIN_BOUNCE_VELOCITY = .2f;
	private const float BOUNCE_HEIGHT = 3.0f;
	
	/// <summary>
	/// Set only by init. The property getters below read through it, so init must run before Update
	/// or Collect.
	/// </summary>
	private Pickup itemInfo;
	private bool isLegoBitsPickup;
	private float wobbleDegrees;
	
	private GameObject prefab
	{
		get{return itemInfo.prefab;}	
	}
	private int score
	{
		get{return itemInfo.score;}	
	}
	private int health
	{
		get{return itemInfo.health;}	
	}
	private int gamepoints
	{
		get{return itemInfo.gamepoints;}	
	}
	private int special
	{
		get{return itemInfo.special;}	
	}
	private int timeout
	{
		get{return itemInfo.timeout;}	
	}
	
    void OnDestroy ()
    {
    }

	private GameObject pickupPrefab = null;
	
	private bool isCollected = false;
	private bool timedOut = false;
	/// <summary>
	/// Holds elapsed milliseconds, so the item's timeout is in milliseconds too.
	/// </summary>
	private float timeoutTimer = 0.0f;
	private System.Timers.Timer flashingDurationTimer;
	private System.Timers.Timer flashTimer;
	private bool isVisible = true;
	/// <summary>
	/// Pausing stops only the countdown. A flash that has already started keeps running on its
	/// timers.
	/// </summary>
	public void PauseTimeout()
	{
		paused = true;
	}
	
	public void UnpauseTimeout()
	{
		paused = false;
	}

	/// <summary>
	/// With usePhysics false, the rigidbody is removed after its velocity is set and the pickup
	/// never expires. On a null prefab the method returns before the expiry decision, so immortal
	/// keeps its default false.
	/// </summary>
	public void init(Pickup itemInfo, Vector3 pos, Vector3 vel, bool usePhysics)
	{
		this.itemInfo = itemInfo;
		transform.position = pos;
		rigidbody.velocity = vel;
		if(!usePhysics)
		{
			Destroy ( rigidbody );
		}
		if ( itemInfo.prefab == null )
		{
			if(UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.LogError(itemInfo.id+"("+itemInfo.type+"): cannot initialise pickup because the prefab is null");
			return;
		}
		
		pickupPrefab = (GameObject)Instantiate (itemInfo.prefab);
		pickupPrefab.transform.parent = gameObject.transform;
		pickupPrefab.transform.localPosition = new Vector3(0,0,0);
		
		// LEGO Bits get additional properties
		isLegoBitsPickup = itemInfo.prefabItemString.Length >= 14 ? itemInfo.prefabItemString.Substring(0,14) == "legoBitsPickup" : false;

		// set a destructor for the prefab in a set amount of time
		if( timeout != 0 && usePhysics )
		{
			// Only pickups with a non-zero timeout that also use physics expire.
			timeoutTimer = 0;
			flashing = false;
			immortal = false;
		}
		else
		{
			immortal = true;
		}

		if(isLegoBitsPickup)
		{
			// The tilt is chosen between 15 and 45 degrees: Random.value 0.5 gives 30, applied as
			// the x euler angle.
			wobbleDegrees = MIN_WOBBLE_DEGREES + UnityEngine.Random.value * (MAX_WOBBLE_DEGREES - MIN_WOBBLE_DEGREES);
			Vector3 Rot = gameObject.transform.eulerAngles;
			Rot.x = wobbleDegrees;
			gameObject.transform.eulerAngles = Rot;
		}

	}
	
	/// <summary>
	/// secretID takes precedence, so when both IDs are set only the secret stat is checked. If the
	/// stat is missing, the pickup is kept and an error is logged in debug builds.
	/// </summary>
	public void checkIfHasBeenFound()
	{
		if( secretID > 0 || blueprintNumber > 0) 
		{
			MissionStatisticsFacade missionStats = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats;
			int mission = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1;
			// The key uses the 1-based mission number with a leading zero for small values:
			// currentMission 2 gives "Mission03", and 11 gives "Mission12".
			TreeItem missionStat = missionStats.getItem("Mission" + (mission < 9 ? "0" + mission : "" + mission ) );
			// if we are checking a secret, if we've already got the secret we mustn't create it!
			if( secretID > 0)
			{
				TreeItem check = missionStat.getItem("secretItemCollected" + secretID);
                if (check != null)
				{
                    if (check.Value.Int == 1)
                    {
                        if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("QALOG:Secret pickup [" + secretID + "] has already been found. Destroying...");
                        Destroy(gameObject);
                    }
				}
				else if( UnityEngine.Debug.isDebugBuild ) UnityEngine.Debug.LogError("No Statistic tracking [secretItemCollected" + secretID + "], you need to create one!");
			}
			else
			{
				TreeItem check = missionStat.getItem("blueprintItemCollected" + blueprintNumber);
                if (check != null)
                {
                    if (check.Value.Int == 1)
                    {
                        if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("QALOG:Blueprint [" + blueprintId + "] pickup [" + blueprintNumber + "] has already been unlocked. Destroying...");
                        Destroy(gameObject);
                    }
                }
                else if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.LogError("No Statistic tracking [blueprintItemCollected" + blueprintNumber + "], you need to create one!");
			}
		}
		
	}

	/// <summary>
	/// Setting flashing stops Update from counting further, so this runs once.
	/// </summary>
	private void onTimeout()
	{
		fadeOut();
		flashing = true;
	}

	private bool paused = false;
	private bool flashing = false;
	private bool immortal = false;

	/// <summary>
	/// The 1000 ms timer ends the flash by setting timedOut. Meanwhile the 50 ms timer toggles
	/// isVisible, about 20 times.
	/// </summary>
	private void fadeOut()
	{
		flashingDurationTimer = new System.Timers.Timer (1000.0);
		flashingDurationTimer.Elapsed += new ElapsedEventHandler (onFlashingDurationTimeout);
		flashingDurationTimer.Enabled = true;
		
		startFlashing ();
	}

	private void startFlashing()
	{		
		flashTimer = new System.Timers.Timer (50.0);
		flashTimer.Elapsed += new ElapsedEventHandler (onFlash);
		flashTimer.Enabled = true;
	}
	
	private void onFlash(object source, ElapsedEventArgs e)
	{
		isVisible = !isVisible;
	}
	
	private void onFlashingDurationTimeout(object source, ElapsedEventArgs e)
	{
		timedOut = true;		
	}
	
	/// <summary>
	/// The trigger info is not inspected. Collection waits for the next Update.
	/// </summary>
	public void OnChildTriggerEnter(ChildTriggerInfo trigger)
	{
		isCollected = true;
	}	

	void Update ()
	{
		// This applies the visibility the flash timer toggles by deactivating the prefab child
		// during off phases.
		if(pickupPrefab != null)
			pickupPrefab.gameObject.active = isVisible;
		
		// time the pickup out
		if( !immortal && !paused )
		{
			if( !flashing )
			{
				timeoutTimer += Time.deltaTime * 1000;
				if( timeoutTimer > timeout )
				{
					onTimeout();
				}
			}
		}
		// Expiry is handled before collection within the same frame.
		if (timedOut)
			destroy();
		if (isCollected)
			Collect ();
	}

	/// <summary>
	/// The pickup counters and the score stat change only when score is positive. Marking a secret
	/// or blueprint stat with 1 is what checkIfHasBeenFound reads on later spawns. If blueprintId
	/// matches no hero item, no blueprint stats are recorded and no event is sent.
	/// </summary>
	private void Collect()
	{
		// add score to totalScoreTransient
		if( score > 0 )
		{
			MissionStatisticsFacade missionStats = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats;
			FacadeManager.gameSceneFacade.gameStatsFacade.addScore(score);
			missionStats.incrementInt("pickUpsCollected",1);
			missionStats.incrementInt("pickUpsCollected",1,0);
			missionStats.setIntIfBetter("totalScoreTransient", true, FacadeManager.gameSceneFacade.gameStatsFacade.Score);
		}
		
		// add health
		if ( health > 0 )
		{
			FacadeManager.gameSceneFacade.gameStatsFacade.addHealth(health);
		}

		// add gamepoints
		if ( gamepoints > 0 )
		{
			FacadeManager.dataFacade.heroPointsFacade.addHeroPointsEarnedThroughGamePlay(gamepoints);
		}
		
		// set true to show this item has found - only if is a secret
		if( secretID > 0)
		{
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter("secretItemCollected" + secretID, true, 1);
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("numSecretsFound", 1, 0);
			
			// Playtomic
			if( Debug.isDebugBuild ) Debug.Log("Analytics: Secret picked up " + secretID );
			Log.CustomMetric("Secret Pickup " + Analytics.Instance().MapName + " " + secretID, "Secrets");
			Log.CustomMetric("Secret Pickup"); // this will be needed for Playtomic levels
			UnityAnalytics.Instance.Custom("Secrets", "Secret Pickup " + Analytics.Instance().MapName + " " + secretID);			
		}
		
		// unlock blueprint
		if( blueprintNumber > 0)
		{
			HeroItem heroItem = FacadeManager.dataFacade.heroItemFacade[blueprintId];
			if( heroItem == null )
			{
				if( UnityEngine.Debug.isDebugBuild ) Debug.LogError("BlueprintId [" + blueprintId + "], [" + blueprintNumber + "] did not match any known heroItem.");
			}
			else
			{
				heroItem.state.blueprintLocked = false;					
				// invoke game scene event containing the bluePrintId
				TreeItem eventTreeItem = FacadeManager.Instance.getItem("events.CommonGame.blueprintUnlocked");

				// update the save stats
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter("blueprintItemCollected" + blueprintNumber, true, 1);
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("blueprintsCollected",1,0);
				
				// Playtomic
				if( Debug.isDebugBuild ) Debug.Log("Analytics: Blueprint picked up " + blueprintId );
				Log.CustomMetric("Blueprint Pickup " + Analytics.Instance().MapName + " " + blueprintId, "Blueprints");
				Log.CustomMetric("Blueprint Pickup"); // this will be needed for Playtomic levels
				UnityAnalytics.Instance.Custom("Blueprints", "Blueprint Pickup " + Analytics.Instance().MapName + " " + blueprintId);

				if ( eventTreeItem == null )
				{
					if( UnityEngine.Debug.isDebugBuild )
						Debug.LogError("Common game event [blueprintUnlocked] was null.");
				}
				else
				{
					// blueprintId is written into the shared event tree item before it is
					// dispatched.
					eventTreeItem.getItem("blueprintId").Value.String = blueprintId;
					FacadeManager.Instance.dispatchEvent(eventTreeItem);
				}
			}
		}
		
		// play sound
		FacadeManager.audioFacade.PlaySFX(itemInfo.pickupSFX);
		
		// destroy object
		destroy();
	}
	


	/// <summary>
	/// Disabling both timers stops their callbacks before the object is removed at once.
	/// </summary>
	private void destroy()
	{
		if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("Destroying pickup: " + gameObject.name);
		if( flashingDurationTimer != null ) flashingDurationTimer.Enabled = false;
		if( flashTimer != null ) flashTimer.Enabled = false;
		DestroyImmediate(gameObject);
	}
}
