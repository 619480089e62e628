using UnityEngine;
using System;
using System.Linq;

[AddComponentMenu("Hero Factory/Statistics Screen")]
public class GameItem_StatisticsScreen : GameItem, IHeroFactoryArea
{
	public KickStart kS;
	
	public GameObject playerObject;

	private GameItem_HeroFactoryArea area;

	private bool isEnabled;
	
	public float	rotateTime = 1.0f;
	
	private TreeItem screenShowStatisticsEvent;
	
	#region GameItem Implementation
	public override void init(TreeItem treeItemReference) {
		this.treeItemReference = treeItemReference;
		
		kS = FacadeManager.kickStart;
	}
	#endregion
	
	#region Unity callbacks
		
	// Use this for initialization
	void Start ()
	{
		// The event tree is cached here, so activate must not run before Start, or it dispatches
		// null.
		screenShowStatisticsEvent 	= FacadeManager.Instance.getItem("events.HeroFactory.showStatisticsScreen");
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	#endregion
	
	#region IHeroFactoryArea

	// callback from deactivation
	public void setArea(GameItem_HeroFactoryArea _area) {
		
		area	=	_area;
	}
	
	public void setPlayer(GameObject player) {
	}
	
	public void activeUpdate() {
		if(!isEnabled) return;
	}
	#endregion

	public void activate() {
		isEnabled = true;

		treeItemReference.dispatchEvent(screenShowStatisticsEvent);
		
		// resets flags that might be set from loading level
		ResetState();

	}
	
	public void deactivate() {
		isEnabled = false;
		ResetState();
	}

	private void ResetState() {
		// Input axes are cleared on every state change so a held key or axis does not carry over
		// into the newly shown screen.
		Input.ResetInputAxes();
	}

	public void onTriggerEnter(GameObject objectCollidedWith) {
		//	Process collision
		playerObject		=	objectCollidedWith;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.showStatisticsScreenEntryBar");
	}
	
	// this is only a callback from the area class when the user is moving between game items
	public void onTriggerExit() {
		
		// Hides the entry bar first, then releases and deactivates the area that this item was set
		// into.
		FacadeManager.Instance.dispatchEvent("HeroFactory.hideStatisticsScreenEntryBar");
		
		area.triggerActive = false;
		area.deactivate();
	}

	
	public override void receiveEvent (TreeItem treeItem)
	{
		string eventName	=	treeItem.getItem("event").Value.String;
		switch (eventName) {
		case "disableStatisticsScreen":
			isEnabled = false;
			ResetState();
			break;
		case "enableStatisticsScreen":
			isEnabled = true;
			ResetState();
			break;
		case "StatisticsScreenBtn":		
			// do nothing if player collides with me
			if (area.setPlayer(playerObject)) {
				area.activate();
			}			
			break;
		default:
			break;
		}
	}
}
