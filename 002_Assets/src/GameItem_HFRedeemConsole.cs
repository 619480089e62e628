/*
 * Runs the code-redeem console area: activation dispatches the code-entry screen event cached in
 * Start. Entering the trigger, outside the tutorial, keeps the colliding object and shows the
 * entry bar; EnterCodeBtn offers it to the area, which activates if setPlayer accepts, and leaving
 * deactivates the area and hides the bar. colliderOn and colliderOff switch this object's
 * collider.
 */
using UnityEngine;
using System;

[AddComponentMenu("Hero Factory/Redeem Console")]
public class GameItem_HFRedeemConsole : GameItem, IHeroFactoryArea
{
	//Main access
	public KickStart kS = null;
	private GameItem_HeroFactoryArea area;
	public GameObject playerObject;
		
	private bool isEnabled = false;
	public float rotateTime = 1.0f;
	
	private TreeItem screenShowCodeEntryEvent;
	
	
	public override void init(TreeItem treeItemReference)
	{
		this.treeItemReference = treeItemReference;
		kS = FacadeManager.kickStart;
	}
	
	// Use this for initialization
	void Start ()
	{	
		screenShowCodeEntryEvent = FacadeManager.Instance.getItem("events.HeroFactory.showCodeEntryScreen");
		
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
		
		treeItemReference.dispatchEvent( screenShowCodeEntryEvent );
		
		ResetState();
	}
	
	public void deactivate()
	{
		isEnabled = false;
		
		ResetState();
	}
	
	void ResetState()
	{
		Input.ResetInputAxes();	
	}
	
	public void onTriggerEnter( GameObject  objectCollidedWith )
	{
		
		// During the tutorial the object isn't kept and no entry bar appears.
		if(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial)
		
		return;
		
		playerObject = objectCollidedWith;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.showEnterCodeEntryBar");	
	}
	
	public void onTriggerExit()
	{
		this.area.deactivate();
		
		area.triggerActive = false;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.hideEnterCodeEntryBar");	
		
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
			
			// A tutorial entry leaves playerObject at its prior value, which is what gets offered
			// here.
			case "EnterCodeBtn":
				//Check to see if the player has been set up yet
				if (area.setPlayer(playerObject))
				{
					area.activate();
				}
				
				break;
			case "colliderOff":
				collider.enabled = false;
				break;
			case "colliderOn":
				collider.enabled = true;
				break;
		}
	}
}
