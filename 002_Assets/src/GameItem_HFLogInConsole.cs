/*
 * Runs the login console area: activation reads the loggedIn player preference and dispatches
 * either the logged-in or the not-logged-in screen event. Entering the trigger keeps the colliding
 * object and shows the entry bar; LogInBtn offers it to the area, which activates only if
 * setPlayer accepts, and leaving deactivates the area and hides the bar.
 */
using UnityEngine;
using System;

[AddComponentMenu("Hero Factory/Log In Console")]
public class GameItem_HFLogInConsole : GameItem, IHeroFactoryArea
{
	//Main access
	public KickStart kS = null;
	private GameItem_HeroFactoryArea area;
	public GameObject playerObject;
		
	private bool isEnabled = false;
	public float rotateTime = 1.0f;
	/// <summary>
	/// Player-preference key read in activate.
	/// </summary>
	public static string LOGGED_IN = "loggedIn";
	
	private TreeItem screenShowNotLoggedInEvent;
	private TreeItem screenShowLoggedInEvent;
	
	
	public override void init(TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;
		kS = FacadeManager.kickStart;
	}
	
	// Use this for initialization
	void Start ()
	{	
		// Events are cached here, so activate relies on Start having run.
		screenShowNotLoggedInEvent = FacadeManager.Instance.getItem("events.CodeEntry.NotLoggedInScreen");
		screenShowLoggedInEvent = FacadeManager.Instance.getItem("events.HeroFactory.showLogInScreen");
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public void setArea(GameItem_HeroFactoryArea _area)
	{
		area = _area;
	}
	
	public void setPlayer(GameObject player)
	{
	}
	
	public void activeUpdate()
	{
		if( !isEnabled )
		{
			return;
		}
	}
	
	public void activate()
	{
		isEnabled = true;
		
		string loggedIn = FacadeManager.dataFacade.dataServicesFacade.playerPreferencesFacade.getFromPlayerPrefs( LOGGED_IN );
		// Only the exact text "True" counts as logged in; any other value, null included, shows
		// the not-logged-in screen.
		bool llcBool = loggedIn == "True";
		if (llcBool)
		{	
			treeItemReference.dispatchEvent(screenShowLoggedInEvent);
		}
		else
		{
			treeItemReference.dispatchEvent(screenShowNotLoggedInEvent);
		}
		
		ResetState();
	}
	
	public void deactivate()
	{
		isEnabled = false;
		
		ResetState();
	}
	
	void ResetState()
	{
		// Zeroes all input axes so held input doesn't carry across the switch.
		Input.ResetInputAxes();	
	}
	
	public void onTriggerEnter( GameObject  objectCollidedWith )
	{
		
		playerObject = objectCollidedWith;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.showLogInEntryBar");	
	}
	
	public void onTriggerExit()
	{
		this.area.deactivate();
		
		area.triggerActive = false;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.hideLogInEntryBar");	
		
	}
	
	
	public override void receiveEvent(TreeItem treeItem)
	{
		
		string evt = treeItem.getItem("event").Value.String;
		
		switch(evt) 
		{
			case "disableStatisticsScreen":
				isEnabled = false;
				ResetState();
			break;
			
			case "enableStatisticsScreen":
				isEnabled = true;
                ResetState();
			break;
			
			case "LogInBtn":
				//Check to see if the player has been set up yet
				if (area.setPlayer(playerObject))
				{
					area.activate();
				}
				
				break;
		}
	}
}
