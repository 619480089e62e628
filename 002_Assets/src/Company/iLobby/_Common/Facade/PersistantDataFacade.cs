using UnityEngine;
using ZALVITIA;

/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Implementation of the facade pattern to allow easy access of the game data. Is contained within the DataFacade.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class PersistantDataFacade : TreeItem
{
	public PlayerDataFacade playerDataFacade;
	public MissionDataFacade missionDataFacade;

	public override void init()
	{
		playerDataFacade = (PlayerDataFacade) getItem("playerDataFacade");
		missionDataFacade = (MissionDataFacade)getItem("missionDataFacade");

		
		// Mission data is initialised before player data so it is ready when player data refers to
		// it. Later calls to missionDataFacade.init return early once missions are loaded.
		missionDataFacade.init();
		playerDataFacade.init();
	}
}
