/*
 * Builds per-mission dictionaries of Achievement objects from this tree. Slot 0 holds the general
 * game achievements, and slots 1 to N hold the missions, where N is the number of mission
 * settings. Each mission then gets its own copy of every general mission achievement and of its
 * specific achievements. These copies are stored as children under its MissionNN node, so their
 * state is kept per mission. Statistic changes arrive through checkAchievementsRelatingToStat,
 * which re-evaluates only the affected achievements of that mission.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVITIA;
using UnityEngine;

/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Implementation of the facade pattern to allow easy access of the game data. Is contained within the DataFacade.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class AchievementsFacade : TreeItem
{
	private Dictionary<string, Achievement>[] achievements;
	private MissionDataFacade missionDataFacade;


	public override void init ()
	{
		base.init ();
		missionDataFacade = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade;
		int missions = missionDataFacade.getItem ("missionSettingsDataFacade").numItems;
		achievements = new Dictionary<string,Achievement>[missions + 1];
		for (int countBack = 0; countBack < missions+1; countBack++) {
			achievements [countBack] = new Dictionary<string, Achievement> ();
			// Mission nodes use a two-digit number, so mission 3 reads "Mission03" and mission 12
			// reads "Mission12".
			TreeItem missionStatItem = countBack == 0 ? getItem ("generalGameAchievements") : getItem ("Mission" + (countBack < 10 ? "0" : "") + countBack);
			if (missionStatItem == null) {
				continue;
			} else {
				foreach (TreeItem achievementItem in missionStatItem.items) {
					Achievement newAch = new Achievement ();
					newAch.init (achievementItem, countBack);
					achievements [countBack].Add (achievementItem.getId (), newAch);
				}
			}
		}
		//Add in the local/global achievements
		//For each *overlapping local* achievement, create a local copy
		TreeItem wholeMissionStats = missionDataFacade.getItem ("generalMissionAchievements");
		IEnumerable<TreeItem> wholeCopies = wholeMissionStats.items;
		TreeItem missionSettings = missionDataFacade.getItem ("missionSettingsDataFacade");
		for (int missionNo = 1; missionNo < missions+1; missionNo++) {	
			string missionKey = "Mission"+ (missionNo < 10 ? "0" : "") + missionNo;
			TreeItem specificMissionStats = missionSettings.getItem (missionKey + ".specificMissionAchievements");
			// A mission without this node is skipped entirely, so it also gets no copies of the
			// general mission achievements.
			if (specificMissionStats == null ) {
				if (Debug.isDebugBuild)Debug.LogWarning ("Unable to find mission achievements: " + missionKey + ".specificMissionAchievements");
				continue;
            }
			IEnumerable<TreeItem> specialCopies = specificMissionStats.items;
			TreeItem specificStatItems = getItem (missionKey, TreeItem.CreationMode.CreateIfNotExist);
			foreach (TreeItem copyItem in wholeCopies) {
				string  id = copyItem.getId ();
				// Ids already loaded from the mission's own node in the first loop keep that
				// entry, and the template is not applied again.
				if (achievements [missionNo].ContainsKey (id)) {
					continue;
				} 
				// Reuses an existing child with this id, otherwise clones the template and adds
				// the clone under the mission node.
				TreeItem newItem = specificStatItems.getItem (id) ?? specificStatItems.addItem(copyItem.getClone());
				Achievement newAch = new Achievement ();
				newAch.init (newItem, missionNo);
				achievements [missionNo].Add (id, newAch);
			}
			foreach (TreeItem specialCopyItem in specialCopies) {
				string  id = specialCopyItem.getId ();
				if (achievements [missionNo].ContainsKey (id)) {
					continue;
				} 
				TreeItem newItem = specificStatItems.getItem (id) ?? specificStatItems.addItem(specialCopyItem.getClone());
				Achievement newAch = new Achievement ();
				newAch.init (newItem, missionNo);
				achievements [missionNo].Add (id, newAch);
			}
		}
	}

	/// <summary>
	/// The index must lie between 0 and the mission count, since slot 0 holds the general
	/// achievements and missions start at 1.
	/// </summary>
	public Dictionary<string,Achievement> getEntries (int missionNumber)
	{
		return achievements [missionNumber];
	}

	public TreeItem getLocalisationItem (string key, int missionNumber)
	{
		// Returns null for an id the given mission does not have.
		if(!achievements[missionNumber].ContainsKey(key))
			return null;
		
		return (achievements [missionNumber])[key].getLocalisationItem ();
	}

	/// <summary>
	/// Only achievements in the given mission's dictionary are checked, so a change to a mission
	/// stat does not re-check the general achievements in slot 0.
	/// </summary>
	public void checkAchievementsRelatingToStat(int mission, string key){
		foreach(KeyValuePair<string, Achievement> ach in achievements[mission]){
			if(ach.Value.isRelatedToStatistic(key)){
				ach.Value.updateAch();
			}
		}
	}

}
