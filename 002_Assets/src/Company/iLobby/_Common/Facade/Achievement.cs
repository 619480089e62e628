/*
 * Evaluates one achievement stored as a tree item. init reads its rule, threshold, localised text
 * and a '|'-separated list of stat expressions, and the achieved flag is kept in the item's own
 * value. The expressions are resolved into RelatedStat objects against the mission's statistics
 * the first time the achievement is checked, so the statistics facade must be initialised by then.
 * Each check applies the rule to every expression and needs all of them to pass. An achievement
 * that newly passes is written back and an unlock event is dispatched; the statistics facade
 * triggers these checks through the achievements facade when a related stat changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/*
* Simple Achievement class, supports only a single initalisation
*/
public class Achievement
{
	private static bool DO_DEBUG = false;
	/// <summary>
	/// Reading this property runs a full check, so it can change the stored flag and dispatch the
	/// unlock event as a side effect.
	/// </summary>
	public bool isAchieved {
				get {
						return hasBeenAchieved ();
				}
		}

	// Hidden achievements will only appear once unlocked
	public bool isHidden {
		get {
			return isHiddenItem == null ? false : isHiddenItem.Value.Bool;
		}
	}
	
	private string iconSkinName;
	private GUISkin cachedIconSkin;

	public GUISkin iconSkin {
		get {
			return getGUISkin ();
		}
	}

	//Edge case, All statKeys ref'd should exist at the point of achievement initialisation
	//If they don't and they are created later its not going to work
	//Achievement has runtime stats, rather than use name store a reference which will be populated on first lookup(s)
	private string[] relatedStatNames;
	private int missionNumber;
	/// <summary>
	/// Holds one entry per '|' part of the stats string; stays null until the first check or
	/// relation test, and stays null when no names were given.
	/// </summary>
	private RelatedStat[] relatedStats;	
	/// <summary>
	/// Stays at 0 when the item has no threshold child.
	/// </summary>
	private float threshold;
	
	public string localisedName = string.Empty;
	public string localisedDescription = string.Empty;

	private TreeItem localisationItem;
	private TreeItem achievementItem;
	private TreeItem isHiddenItem;
	private MissionStatisticsFacade mSF;
	private string rule = "-";
	/// <summary>
	/// Must run before any other member, since they all read achievementItem; missionNumber is the
	/// statistics slot to use, 0 for general game stats and 1 upward for missions.
	/// </summary>
	public void init (TreeItem achievementItem, int missionNumber)
	{
		this.achievementItem = achievementItem;
		this.missionNumber = missionNumber;
		isHiddenItem = achievementItem.getItem ("isHidden");
		mSF = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats;
		// The localised texts stay empty when no localisation entry exists for this achievement's
		// id.
		localisationItem = FacadeManager.Instance.getItem ("localisation.achievementLocalisations." + achievementItem.getId ());
		if (localisationItem != null) {
						this.localisedName = localisationItem.getItem ("name").Value.String;
						this.localisedDescription = localisationItem.getItem ("description").Value.String;
				}

		TreeItem relatedStatsTree = achievementItem.getItem ("stats");
		if (relatedStatsTree != null) {
			// For example "kills|headshots+assists" gives two expressions, and each must meet the
			// rule on its own.
			relatedStatNames = relatedStatsTree.Value.String.Split('|');
		}else{
			relatedStatNames = new string[]{};
		}
		TreeItem relatedRule = achievementItem.getItem ("rule");
		if (relatedRule != null) {
			this.rule = relatedRule.Value.String;
		}
		
		TreeItem thresholdItem = achievementItem.getItem ("threshold");
		if (thresholdItem != null) {
			this.threshold =  thresholdItem.Value.Float;
		}

		if (DO_DEBUG && Debug.isDebugBuild)
						Debug.Log ("Achievement created. Local Name: " + this.localisedName + ", with local description: " + this.localisedDescription);
	}

	public TreeItem getLocalisationItem ()
	{
		return localisationItem;
	}

	/// <summary>
	/// Compares the key with every statistic in every expression, building the expressions first if
	/// needed; with no stat names it returns false.
	/// </summary>
	public bool isRelatedToStatistic(string statName){
		if(relatedStats == null){
			getRelatedStats();
		} 
		if(relatedStats == null){
			return false;
		}
		foreach(RelatedStat rStat in relatedStats){
			foreach (Statistic stat in rStat.relatedStats) {
				if(statName == stat.StatKey){
					return true;		
				}	
			}
		}
		return false;
	}

	public void updateAch(){
		hasBeenAchieved ();
	}


	/// <summary>
	/// Once the stored flag is true it returns at once, so an achievement never relocks and the
	/// unlock event is sent only on the check that first turns it true.
	/// </summary>
	private bool hasBeenAchieved ()
	{
		if (achievementItem.Value.Bool) {
						return true;
				} 
		if(relatedStats == null){
			getRelatedStats();
		} 
		if(DO_DEBUG && Debug.isDebugBuild)Debug.Log ("**** Checking Achievement [" + this.localisedName + "]");
		// With no related stats the stored flag is left as it was and no event is sent.
		if (relatedStats != null) {
			// Any rule not listed, including the default "-" used when the item has no rule child,
			// stores false.
			switch (rule) {
				case "==":
				achievementItem.Value.Bool = equality (true);
				break;
				case "!=":
				achievementItem.Value.Bool = equality (false);
				break;
				case "<":
				achievementItem.Value.Bool = greaterThan (false, false);
				break;
				case "<=":
				achievementItem.Value.Bool = greaterThan (false, true);
				break;
				case ">":
				achievementItem.Value.Bool = greaterThan (true, false);
				break;
				case ">=":
				achievementItem.Value.Bool = greaterThan (true, true);
				break;
				default:
				achievementItem.Value.Bool = specialCase (rule);
				break;
			}
		}
		if(DO_DEBUG && Debug.isDebugBuild)Debug.Log ("************ Acheivement unlocked? [" + achievementItem.Value.Bool + "]");
		if (achievementItem.Value.Bool) {
			// The event item's achievementId and missionNumber children are overwritten before
			// each dispatch.
			TreeItem clone = FacadeManager.Instance.getItem("events.Global.achievementUnlocked");
			clone.getItem("achievementId").Value.String = achievementItem.getId();
			clone.getItem("missionNumber").Value.String = missionNumber + string.Empty;
			FacadeManager.Instance.publicDispatchEvent(clone);
		}
		return achievementItem.Value.Bool;
	}

	private void getRelatedStats ()
	{
		if (relatedStatNames == null || relatedStatNames.Length == 0) {
			return;
		}
		relatedStats =  new RelatedStat[relatedStatNames.Length];
		// Uses this achievement's mission number, so a mission achievement only sees that
		// mission's statistics and not those in slot 0.
		Dictionary<string,Statistic> related = mSF.getEntries (missionNumber);
		for (int i =0; i < relatedStatNames.Length; i++) {			
			relatedStats[i]= new RelatedStat(relatedStatNames[i], related) ;
		}
	}

	private GUISkin getGUISkin ()
	{
		if (cachedIconSkin != null) {
			return cachedIconSkin;
		}

		TreeItem skinNameItem = achievementItem.getItem("iconSkin");
		if(skinNameItem != null)
		{
			iconSkinName = skinNameItem.Value.String;
			TreeItem skinLink = FacadeManager.Instance.getItem("lookUp." + iconSkinName);
			if(skinLink == null)
			{
				skinLink = FacadeManager.Instance.getItem("prototypes.additionalassets." + iconSkinName);
			}

		}
		return cachedIconSkin;
	}

	/// <summary>
	/// "==" needs every expression to equal the threshold exactly, and "!=" needs every expression
	/// to differ from it; floats are compared exactly.
	/// </summary>
	private bool equality (bool isEqual)
	{
		foreach(RelatedStat stat in relatedStats ){
			float statVal = stat.getValue();
			
			if ((isEqual && threshold != statVal) || (!isEqual && threshold == statVal)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// All expressions must pass. For "&gt;=" with threshold 10, a value of 10 passes and 9 fails;
	/// for "&lt;" with threshold 5, a value of 3 passes and 5 fails.
	/// </summary>
	private bool greaterThan (bool isGreater, bool allowEqual)
	{
		foreach(RelatedStat stat in relatedStats ){
			float statVal = stat.getValue();
			if(DO_DEBUG && Debug.isDebugBuild)Debug.Log("Checking Value [" + statVal + "], threshold [" + threshold + "], rule [" + this.rule + "]");
			if (!allowEqual && statVal == threshold) {
				return false;
			}
			if (isGreater && threshold > statVal) {
				return false;
			}
			if (!isGreater) {
				// A value of 0 always fails "<" and "<=", so with threshold 5 a stat still at 0
				// does not count as below it.
				if (threshold < statVal || statVal == 0) {
					return false;
				}
			}
		}
		return true;
	}

	private bool specialCase (string rule)
	{
		return false;
	}

}
