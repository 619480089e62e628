/*
 * When the player touches the trigger, this item shows
 * it's zibHelpTextId, and then dispatches its event.
 * 
 * It's zibHelpTextId still has to be set to the zib data tree node
 * that contains the help text.
 * 
 * Example:
 *
 * "zibHelpTextId": "texts.missionHelp2" (strait from the htree file)
 * "eventId": "__lastEvent"
 *  
 */

using System;
using UnityEngine;


public class GameItem_HelpPopUpTutorialCondition : GameItem {

	public string zibHelpTextId;
	public string[] eventIds;
	bool messageSent =false;
	/// <summary>
	/// The field initializer reads the player data facade when the component is constructed, so
	/// that facade must already exist by then.
	/// </summary>
	private PlayerDataFacade pdf = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
	
	public GameItem_HelpPopUpTutorialCondition() {
	}
	
	public override void init(TreeItem treeItemReference){
		base.init(treeItemReference);
	}
	public void OnTriggerEnter (Collider other) {
		// Outside the tutorial the touch is ignored and messageSent stays false, so a later touch
		// during the tutorial can still fire.
		if(pdf.IsPlayerDoingTutorial){
			if(messageSent || other.gameObject.layer != FacadeManager.PLAYER_LAYER)
				return;
			
			if(!String.IsNullOrEmpty(zibHelpTextId)){
				TreeItem treeItem= FacadeManager.Instance.getItem("events.CommonGame.helpPopUp");
				if(treeItem==null)
				{
					if(Debug.isDebugBuild)Debug.LogError("Common help Popup is null.");
				}
				else
				{
					treeItem.getItem("helpId").Value.String = this.zibHelpTextId;
					FacadeManager.Instance.dispatchEvent(treeItem);
				}
			}
			// eventIds must not be null, because foreach throws on a null array. Every non-empty
			// id is dispatched in array order.
			foreach(string eventId in eventIds){
				if(!String.IsNullOrEmpty(eventId))
					FacadeManager.Instance.publicDispatchEvent(eventId);
			}
		
			messageSent = true;
		}
	}
}
