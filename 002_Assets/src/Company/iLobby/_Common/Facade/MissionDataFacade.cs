using UnityEngine;
using System.Collections.Generic;
using ZALVITIA;
/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Implementation of the facade pattern to allow easy access of the game data. Is contained within the DataFacade.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class MissionDataFacade : TreeItem
{
	/**
* <p>
*		A class to hold all the information about a location.
* </p>
*/
	public class Location
	{
		public TreeItem item;
		public string name;
		public string scene;
		public int assetbundleIndex;
		public Texture2D texture;
		public Texture2D textureSmall;
		public string audio;
		public bool underwater;
	}

	/**
* <p>
*		A struct to hold all the information about a mission.
* </p>
*/
	public struct Mission
	{
		public string hero;
		public string villain;
		public Location location;
	}

	private int numMissions;
	private Mission[] missions;
	//A mission to retrun for those without active missions
	private Mission noMission;
	private bool missionActive;
	//Locations are kept in their own array as one location can belong to multiple missions
	private List<Location> locations = new List<Location>();
	/// <summary>
	/// This is a 0-based index into missions. Statistics and achievements use currentMission + 1
	/// because their slot 0 is general.
	/// </summary>
	public int currentMission;
	/// <summary>
	/// Mission is a struct, so this returns a copy, and changing its fields leaves the stored
	/// mission unchanged.
	/// </summary>
	public Mission this [int index]{
		get{
			return missions[index];
		}
	}
	public  int Count{
		get{
			return numMissions;
		}
	}
	public Mission Current{
		get{
			return missions[currentMission];
		}
	}

	public Dictionary<string,Statistic> CurrentMissionStats{
		get{
			//mission number is 1 indexed for external world
			return FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getEntries(currentMission+1);
		}
	}

	/// <summary>
	/// Wraps around: with 5 missions, Next from 4 gives 0 and Prev from 0 gives (0 + 5 - 1) % 5 =
	/// 4. With no missions, both divide by zero.
	/// </summary>
	public void Next(){
		currentMission = (currentMission+1) % numMissions;
	}
	public void Prev(){
		currentMission = (currentMission + numMissions - 1) % numMissions;

	}

	public Location FindLocation(string locationId)
	{
		foreach (Location location in locations)
		{
			if (location.item.IdEquals(locationId))
				return location;
		}
		return null;
	}

	/**
* <p>
*		Returns a description of the currently selected mission, or an empty mission if it is not active.
* </p>
*
*@return
*		Active mission or nothing.
*/
	public Mission GetActiveMission(){
		if (missionActive) {
			if (Debug.isDebugBuild)Debug.Log("Get Active Mission: mission is active ->" + Current.location.name);
			return Current;
		}else{
			if (Debug.isDebugBuild)Debug.Log("Get Active Mission: mission is NOT active");
			return noMission;
		}
	}

	//Makes any mission description given active, or inactive.
	public bool ActivateMission{
		get { 
			return missionActive;
		}
		set { 
			missionActive = value;
		}
	}

	/// <summary>
	/// A non-zero mission count means init has already run, so repeat calls return early. With zero
	/// missions it runs again on every call.
	/// </summary>
	public override void init ()
	{
		if(numMissions > 0)
			return;

		base.init ();

		//Set up the non-mission.
		noMission = new Mission();
		// Only underwater is set, and the other location fields keep their defaults.
		noMission.location = new Location();
		noMission.location.underwater = false;

		TreeItem locationDataFacade = getItem("locationDataFacade");
		TreeItem missionSettingsDataFacade = getItem("missionSettingsDataFacade");
		string tmpString = getItem("currentMission").Value.String;
		
		
		//Get the location data for the loading info
		numMissions = missionSettingsDataFacade.numItems;
		missions = new Mission[numMissions];

		//Now populate the location array
		foreach (TreeItem location in locationDataFacade.items) {
			Location newLoc = new Location();
			newLoc.item = location;			

			//Get the name
			TreeItem nameItem = FacadeManager.Instance.getItem("localisation.locationLocalisations." + location.getId() + ".Name");
			// Falls back to the location's own Name when there is no localised entry.
			newLoc.name = nameItem == null ? location.getItem("Name").Value.String : nameItem.Value.String;
			newLoc.scene = location.getItem("Scene").Value.String;
			newLoc.assetbundleIndex = location.getItem("AssetBundleIndex").Value.Int;;
			newLoc.audio = location.getItem("Audio").Value.String;
			newLoc.underwater = location.getItem("Underwater").Value.Bool;

			// The large texture is found by scene name, and the small one by SmallTextureName.
			TreeItem preloadedTex = FacadeManager.Instance.getItem("prototypes.additionalAssets." + newLoc.scene);
			if(preloadedTex != null)
			{
				newLoc.texture = preloadedTex.Value.Texture2D;
			}

			TreeItem preloadedTexSmall= FacadeManager.Instance.getItem("prototypes.additionalAssets." + location.getItem("SmallTextureName").Value.String);
			if(preloadedTexSmall != null)
			{
				newLoc.textureSmall = preloadedTexSmall.Value.Texture2D;
			}

			if(newLoc.texture == null && Debug.isDebugBuild)
			{
				Debug.LogError("Could not find texture for "+ newLoc.name);
			}

			locations.Add(newLoc);
		}
		//Now set up the missions
		int missionCounter = 0;
		foreach (TreeItem mission in missionSettingsDataFacade.items) {
			// If no mission id matches the stored "currentMission", currentMission keeps its
			// previous value.
			if(mission.IdEquals(tmpString)){
				currentMission = missionCounter;
			}

			missions[missionCounter].hero = mission.getItem("Hero").Value.String;
			missions[missionCounter].villain = mission.getItem("Villain").Value.String;
			// Several missions may share the same Location object.
			missions[missionCounter].location = FindLocation(mission.getItem("Location").Value.String);
			if(missions[missionCounter].location == null && Debug.isDebugBuild)
			{
				Debug.LogError(mission.getId() + " location not found!");
			}

			missionCounter++;
		}

	}
	
	//A function that will receive events sent by the FacadeManager;
	public override void  receiveEvent (TreeItem treeItem)
	{
		string eventType = treeItem.getItem("event").Value.String;
		if (Debug.isDebugBuild)Debug.Log("\"" + getId() + "\" recieved event: " + eventType);
		switch (eventType){
		case "select":
			int selection = treeItem.getItem("mission").Value.Int;
			// An out-of-range selection deactivates the mission but leaves currentMission
			// unchanged.
			if(selection < 0 || selection >= numMissions)
			{
				missionActive = false;
			}
			else
			{
				if (Debug.isDebugBuild)Debug.Log("Activating Mission " + selection);
				missionActive = true;
				currentMission = selection;
			}
			break;
		default:
			//Event does not exist for this facade so return
			break;
		}
	}


}
