/*
 * Keeps per-mission dictionaries of Statistic objects over this tree: slot 0 holds the general
 * game stats from "generalGameStats", and slots 1 to N hold the MissionNN nodes. Each mission also
 * gets its own copy of every general mission statistic and of its specific statistics. Every
 * setter writes into the tree and, when it writes, asks the achievements facade to re-check
 * achievements that use that key in the same mission. Overloads without a mission number use the
 * current mission index plus one, because the mission facade counts from 0 while slot 0 here is
 * the general stats. Achievements resolve their stats from these dictionaries on their first
 * check, so init must have run by then.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVITIA;
using UnityEngine;
/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Implementation of the facade pattern to allow easy access of the mission stats. Is contained within the DataFacade.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class MissionStatisticsFacade : TreeItem
{
	//Each of the elements holds the statistics for that mission. 0 = generic for everything
	private Dictionary<string, Statistic>[] statistics;
	private MissionDataFacade missionDataFacade;
	private TreeItem localistaionItem;
	private AchievementsFacade achFacade;

	public override void init ()
	{
		base.init ();

		// Localisation entries are looked up by stat key only, so a key uses the same text in
		// every mission.
		localistaionItem = FacadeManager.Instance.getItem ("localisation.statisticLocalisations");
		achFacade = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionAchievements;
		missionDataFacade = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade;
		// The number of mission settings fixes the array size, so valid mission indexes run from 0
		// to that count.
		int missions = missionDataFacade.getItem ("missionSettingsDataFacade").numItems;
		statistics = new Dictionary<string, Statistic>[missions+1];
		for (int countBack = 0; countBack < missions+1; countBack++) {
			statistics [countBack] = new Dictionary<string, Statistic> ();
			TreeItem missionStatItem = countBack == 0 ? getItem ("generalGameStats") : getItem ("Mission" + (countBack < 10 ? "0" : "") + countBack);
			if (missionStatItem == null) {
				continue;
			} else {
				foreach (TreeItem statItem in missionStatItem.items) {
					statistics [countBack].Add (statItem.getId (), new Statistic().init(statItem));
				}
			}
		}
		//Add in the local/global stats
		//For each *overlapping local* stat, create a local copy
		TreeItem wholeMissionStats = missionDataFacade.getItem ("generalMissionStatistics");
		IEnumerable<TreeItem> wholeCopies = wholeMissionStats.items;
		TreeItem missionSettings = missionDataFacade.getItem ("missionSettingsDataFacade");
		for (int missionNo = 1; missionNo < missions+1; missionNo++) {	
			// Uses two-digit naming, e.g. mission 7 reads "Mission07".
			string missionKey = "Mission"+ (missionNo < 10 ? "0" : "") + missionNo;
			IEnumerable<TreeItem> specialCopies = missionSettings.getItem (missionKey + ".specificMissionStatistics").items;
			TreeItem specificStatItems = getItem (missionKey, TreeItem.CreationMode.CreateIfNotExist);
			foreach (TreeItem copyItem in wholeCopies) {
				string  id = copyItem.getId ();
				// Statistics already loaded from the mission's own node keep their stored value;
				// the template is used only for ids that are missing.
				if (statistics [missionNo].ContainsKey (id)) {
					continue;
				} 
				// Reuses an existing child with this id or adds a clone of the template, so the
				// mission node ends up holding every statistic it uses.
				TreeItem newItem = specificStatItems.getItem (id) ?? specificStatItems.addItem(copyItem.getClone());
				statistics [missionNo].Add (id, new Statistic().init(newItem));
			}
			foreach (TreeItem specialCopyItem in specialCopies) {
				string  id = specialCopyItem.getId ();
				if (statistics [missionNo].ContainsKey (id)) {
					continue;
				} 
				TreeItem newItem = specificStatItems.getItem (id) ?? specificStatItems.addItem(specialCopyItem.getClone());
				statistics [missionNo].Add (id, new Statistic().init(newItem));
			}
		}
	}
		
	/// <summary>
	/// Returns an empty string for an unknown key instead of failing.
	/// </summary>
	public string getStatValue(string statKey)
	{
		return getStatValue (FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1, statKey);
	}

	public string getStatValue (int mission, string statKey)
	{
		//Return a blank string if its not found
		return statistics [mission].ContainsKey(statKey) ? statistics [mission] [statKey].Value.String : string.Empty;
	}

	/// <summary>
	/// Ignores the event item and performs the same reset.
	/// </summary>
	public void resetTransientStats(TreeItem eventItem){
		resetTransientStats ();
	}
	/// <summary>
	/// Sets every transient stat in every slot, including slot 0, back to "0"; this does not go
	/// through valueChanged, so no achievement check runs.
	/// </summary>
	public void resetTransientStats(){
		foreach(Dictionary<string, Statistic> mission in statistics){
			foreach(KeyValuePair<string, Statistic> stat in mission){
				if (stat.Value.IsTransient) {
					//Reset it
					stat.Value.Value.String = "0";
				}
				
			}
		}
	}

	public int numEntries (int missionNumber)
	{
		return statistics [missionNumber].Count;
	}

	public Dictionary<string,Statistic> getEntries (int missionNumber)
	{
		return statistics [missionNumber];
	}
	
	/// <summary>
	/// Falls back to the key itself when the stat is not in that mission or has no localisation
	/// entry.
	/// </summary>
	public string getLocalisedKey(int mission, string statKey){
		if (!statistics [mission].ContainsKey (statKey)) return statKey;
				TreeItem item = localistaionItem.getItem (statKey);
		return item == null ? statKey : item.Value.String;
	}

	public string getLocalisedValue (int mission, string statKey)
	{
				if (!statistics[mission].ContainsKey(statKey)) 
						return string.Empty;

				TreeItem item = localistaionItem.getItem (statKey);
				if (item == null) {
						//No localisation
						return statistics [mission] [statKey].Value.String;
				} else {
						//statistic exists, find the value
						TreeItem universal = item.getItem ("universal");
						// A per-value entry such as STAT_3 for a value of "3" takes precedence
						// over the universal text.
						TreeItem specific = item.getItem ("STAT_" + statistics [mission] [statKey].Value.String);
						if (universal == null && specific == null)
								//No universal translation, return the stat itself
								return statistics [mission] [statKey].Value.String;

						//Get the rule
						string umbrella = specific != null ? specific.Value.String : universal.Value.String;
						// Example: value "3", universal text " kills" and rule 'A' give "3 kills",
						// and 'P' would give " kills3". 'R' and unknown rules return the text
						// alone, and 'T' ignores the text and formats the float value as a time.
						// Statistics without a localRule child use 'R'.
						switch (statistics [mission] [statKey].LocalRule) {
						case 'A':
								return statistics [mission] [statKey].Value.String + umbrella;

						case 'P':
								return umbrella + statistics [mission] [statKey].Value.String;

						case 'R':
								return umbrella;

						case 'T':
								return DataFacade.getDigitalTime (statistics [mission] [statKey].Value.Float);

						default:
								return umbrella;
						}
				}
		}




	//Calls the achievements facade to update the relevant achievements
	public void setString (string key, string value){
		setString (key, value, FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1);
	}

	/// <summary>
	/// An unknown key is ignored with no notification; otherwise achievements are re-checked even
	/// when the value did not change.
	/// </summary>
	public void setString (string key, string value, int mission){
		if (!statistics [mission].ContainsKey (key)) 
			return;
		statistics [mission] [key].Value.String = value;
			valueChanged(mission, key);
	}


	//Calls the achievements facade to update the relevant achievements
	public void incrementFloat(string key, float value){
		incrementFloat (key, value, FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1);
	}

		public void incrementFloat (string key, float value, int mission)
		{
				if (!statistics [mission].ContainsKey (key)) 
						return;
				statistics [mission] [key].Value.Float += value;
				valueChanged(mission, key);
		}

	public void incrementInt(string key, int value){
		incrementInt (key, value, FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1);
	}

		public void incrementInt (string key, int value, int mission)
		{
				if (!statistics [mission].ContainsKey (key)) 
						return;
				statistics [mission] [key].Value.Int += value;
				valueChanged(mission, key);
		}

	//Calls the achievements facade to update the relevant achievements
	public void setIntIfBetter(string key, bool isHigherBetter, int value){
		setIntIfBetter (key, isHigherBetter, value, FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1);

	}

		/// <summary>
		/// Only a strictly better value is stored and reported, and an equal value does nothing; a
		/// lower-is-better stat stored as 0 can never be replaced by a positive value.
		/// </summary>
		public void setIntIfBetter (string key, bool isHigherBetter, int value, int mission)
		{
				if (!statistics [mission].ContainsKey (key)) 
						return;
				int existing = statistics [mission] [key].Value.Int;
				if ((isHigherBetter && value > existing) || (!isHigherBetter && value  < existing)) {
						statistics [mission] [key].Value.Int = value;
						valueChanged(mission, key);
				}
		}

	//Calls the achievements facade to update the relevant achievements
	public void setFloatIfBetter(string key, bool isHigherBetter, float value){
		setFloatIfBetter (key, isHigherBetter, value, FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission + 1);

		}

		public void setFloatIfBetter (string key, bool isHigherBetter, float value, int mission)
		{
				if (!statistics [mission].ContainsKey (key)) 
						return;
				float existing = statistics [mission] [key].Value.Float;
				// Unlike the int version, 0 counts as unset, so the first value is stored whatever
				// it is: a lower-is-better time of 0 becomes 42.5 on a first call with 42.5.
				if (existing == 0) {
						statistics [mission] [key].Value.Float = value;
						valueChanged(mission, key);
						return;
				}
				if ((isHigherBetter && value > existing) || (!isHigherBetter && value  < existing)) {
						statistics [mission] [key].Value.Float = value;
						valueChanged(mission, key);
				}
		}
	
	/// <summary>
	/// Shared hook for every setter that writes; achFacade must have been assigned by init before
	/// any write.
	/// </summary>
	private void valueChanged (int mission, string key)
	{
		achFacade.checkAchievementsRelatingToStat (mission, key);
	}
}
