using UnityEngine;
using System;
using System.Collections.Generic;

//invloved in moving between areas
[AddComponentMenu("Hero Factory/HF Controller")]
public class GameItem_HeroFactoryController : GameItem
{
	//An area is a scene entry area that, when triggered, will change the axis of the scene so you can perform 
	//input in the correct area. This allows us to use the one android for every input component whilst only 
	//having to worry about toggling it active or not when we need 
	
	
	private List<GameItem_HeroFactoryArea> areaList = new List<GameItem_HeroFactoryArea>();
	
	public GameObject heroSelectArea;
	public GameObject levelSelectArea;
	public GameObject statisticsScreenArea;
	public GameObject redeemCodeScreenArea;
	public GameObject logInConsoleArea;
	
	public GameItem_HeroFactoryArea rndArea;
	
	public Light characterLight;
	
	private GameItem_HeroFactoryArea currentHFArea;
	
	
	// Use this for initialization
	void Start ()
	{
		GameItem_HeroFactoryArea area;
		
		if(heroSelectArea != null)
		{
			area = heroSelectArea.GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea;
			// Each assigned area object is paired with the handler component found in its
			// children. An unassigned field skips that area entirely.
			area.SetupHeroFactoryArea( this, heroSelectArea.GetComponentInChildren(typeof(GameItem_CharacterCarousel)) as IHeroFactoryArea );
			areaList.Add(area);
		}
		
		if(levelSelectArea != null)
		{
			area = levelSelectArea.GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea;
			area.SetupHeroFactoryArea( this, levelSelectArea.GetComponentInChildren(typeof(GameItem_LevelSelect)) as IHeroFactoryArea );
			areaList.Add(area);
		}
		if(redeemCodeScreenArea != null)
		{
			area = redeemCodeScreenArea.GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea;
			area.SetupHeroFactoryArea( this, redeemCodeScreenArea.GetComponentInChildren(typeof(GameItem_HFRedeemConsole)) as IHeroFactoryArea );
			areaList.Add(area);
		}
		
		if(logInConsoleArea != null)
		{
			area = logInConsoleArea.GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea;
			area.SetupHeroFactoryArea( this, logInConsoleArea.GetComponentInChildren(typeof(GameItem_HFLogInConsole)) as IHeroFactoryArea );
			areaList.Add(area);
		}
		
		if(statisticsScreenArea != null)
		{
			area = statisticsScreenArea.GetComponentInChildren(typeof(GameItem_HeroFactoryArea)) as GameItem_HeroFactoryArea;
			area.SetupHeroFactoryArea( this, statisticsScreenArea.GetComponentInChildren(typeof(GameItem_StatisticsScreen)) as IHeroFactoryArea );
			areaList.Add(area);
		}
		
		if(rndArea != null)
		{
			// rndArea is already the area component, so no child lookup is needed for it.
			rndArea.SetupHeroFactoryArea(this, rndArea.GetComponentInChildren(typeof(GameItem_RnD)) as GameItem_RnD);
			areaList.Add(rndArea);
		}
		
		currentHFArea = null;
		
		if(characterLight != null)
		{
			// The character light starts switched off.
			characterLight.enabled = false;
		}
		
		// Destroys the scene object named "FMV" when this controller starts.
		Destroy(GameObject.Find("FMV"));
	}
	
	// Update is called once per frame
	void Update () {
		
		// Only the current area gets activeUpdate each frame. With none set, nothing is forwarded.
		if ( currentHFArea != null )
		{
			IHeroFactoryArea HFArea = currentHFArea.GetAreaClass();
			if( HFArea != null )
				HFArea.activeUpdate();
		}
	}
	
	public void SetCurrentPlayer( GameObject player )
	{
		// The current area is skipped. Only the other areas are told about the new player.
		foreach( GameItem_HeroFactoryArea area in areaList )
		{
			if( area != null && currentHFArea != area )
				area.NotifyPlayerChanged( player );
		}
	}
	
	public void SetCurrentArea( GameItem_HeroFactoryArea area )
	{
		currentHFArea = area;
	}
	
	public override void receiveEvent(TreeItem treeItem) {
		string evt = treeItem.getItem("event").Value.String;
		
		switch(evt) {
			case "deactivateArea":
				if(currentHFArea != null) {
					// Deactivates first, then clears currentHFArea, so Update stops forwarding to
					// it.
					currentHFArea.deactivate();
					currentHFArea = null;
				}
				break;
		}
	}
}
