using UnityEngine;
using System;
using System.Linq;

[AddComponentMenu("Hero Factory/Research and Development")]
public class GameItem_RnD : GameItem, IHeroFactoryArea
{
	public KickStart kS;
	
	public GameObject playerObject;

	private GameItem_HeroFactoryArea area;

	private bool isEnabled;
	
	private bool requestExit;
	
	private bool rotating;
	
	public float	rotateTime = 1.0f;
	
	private float	rotateTimer;
	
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
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(rotating)
		{
			rotateTimer += Time.deltaTime;
			if(rotateTimer > rotateTime)
			{
				FinishRotation();
			}
		}
	}
	#endregion
	
	#region IHeroFactoryArea

	// callback from deactivation
	public void setArea(GameItem_HeroFactoryArea _area) {
		
		area	=	_area;
	}
	
	public void setPlayer(GameObject player) {
	}
	
	/// <summary>
	/// A pending exit is acted on only while enabled and not rotating. The flag is cleared after
	/// dispatching, so the quit event fires once per request.
	/// </summary>
	public void activeUpdate() {
		if(!isEnabled) return;
		
		if(rotating) return;
		
		if(requestExit)
		{
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.quitCurrentScreen");
			requestExit = false;
		}
	}
	#endregion

	void FinishRotation()
	{
		rotating = false;
	}
	
	public void activate() {
		isEnabled = true;

		treeItemReference.dispatchEvent("HeroFactory.showRnD");
		
		// resets flags that might be set from loading level
		ResetState();

	}
	
	public void deactivate() {
		isEnabled = false;
		ResetState();
	}

	private void ResetState() {
		Input.ResetInputAxes();
		
		// Input axes and the exit flag are cleared so input or a request left from before does not
		// carry over into this activation.
		requestExit			=	false;
	}

	public void onTriggerEnter(GameObject objectCollidedWith) {
		// Process collision
		playerObject		=	objectCollidedWith;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.showRnDScreenEntryBar");
	}
	
	// this is only a callback from the area class when the user is moving between game items
	public void onTriggerExit() {
		
		// Hides the entry bar first, then clears the area's trigger flag and deactivates it.
		FacadeManager.Instance.dispatchEvent("HeroFactory.hideRnDScreenEntryBar");
		
		area.triggerActive = false;
		area.deactivate();
	}

	
	public override void receiveEvent (TreeItem treeItem)
	{
		string eventName	=	treeItem.getItem("event").Value.String;
		switch (eventName) {
		case "rndScreenBtn":		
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
