/// <summary>
/// Research and development facade. A facade to manage game progression for research and development.
/// </summary>
using UnityEngine;
using System;

/// <summary>
/// Runs up to three research slots. Each slot upgrades one hero item for one character. Each tree
/// child's Int value gives its slot number.
/// </summary>
public class ResearchAndDevelopmentFacade : TreeItem, IResearchAndDevelopment {
	private const int SLEEP_TIME = 1000;
	private const int NUM_SLOTS = 3;
	
	private ResearchSlot[] researchSlots = new ResearchSlot[NUM_SLOTS];
	/// <summary>
	/// The active slot with the least time remaining, or -1 when no slot is active; set by
	/// updateCurrentSlot.
	/// </summary>
	private int currentSlot = -1;
	private HeroItemFacade heroItemFacade;

	private bool researchSystemActive;
	
	private DateTime currentTime;
	/// <summary>
	/// While frozen, getCurrentTime returns the cached time, so several remaining-time reads see
	/// the same instant.
	/// </summary>
	private bool timeFrozen;

	private int sleepTimer;

	public override void init()
	{
		heroItemFacade = FacadeManager.dataFacade.getItem("heroItemFacade") as HeroItemFacade;

		foreach (TreeItem i in items)
		{
			int slot = i.Value.Int;
			if (slot >= 0 && slot < researchSlots.Length) {
				// A child whose slot number is out of range is logged and left out.
				researchSlots[slot] = new ResearchSlot(i, heroItemFacade);
			}
			else {
				if(Debug.isDebugBuild) Debug.LogError("research slot '" + slot + "' out of range");
			}
		}

		// We need some measurement of time to determine completion timing
		getCurrentTime();

		// Kick off system if R&D Slots had already been set in the save game file
		startResearchAndDevelopmentSystem();
	}
	
	private DateTime getCurrentTime() 
    {
		return getCurrentTime(false);
	}
	
	private DateTime getCurrentTime(bool force) 
	{
		// force refreshes the cached time even while frozen.
		if (!timeFrozen || force)
			currentTime = System.DateTime.Now;
		return currentTime;
	}
	
	public void freezeTime() {
		getCurrentTime(true);
		timeFrozen = true;
	}
	public void unfreezeTime() {
		timeFrozen = false;
	}

	public bool slotIsResearching(int slot) {
		if (slot < 0 || slot >= NUM_SLOTS)
			return false;
		return researchSlots[slot].active;
	}

	public float getSlotResearchSecondsRemaining(int slot) {
		if (slot < 0 || slot >= NUM_SLOTS || !researchSlots[slot].active)
			return 0;
		
		DateTime time = getCurrentTime();
		// Time elapsed since this slot's research started.
		TimeSpan diff = time - researchSlots[slot].startTime;
		// A start time in the future returns 0, which isResearchComplete then treats as finished.
		if (diff.TotalSeconds < 0) {
			if(Debug.isDebugBuild) Debug.LogError("R&D Error! Start time of research item '" + researchSlots[slot].heroItem.name + "' is in the future!");
			return 0;
		}
		int curLevel = researchSlots[slot].heroItem.state.getLevelFor(researchSlots[slot].heroIdx);
		// rndTime is indexed by the character's current level and multiplied by 60 to get seconds.
		// Example: rndTime = 2 and 90 s elapsed gives 120 - 90 = 30 s.
		float secDif = ((float) researchSlots[slot].heroItem.rndTime[curLevel])*60 - (float)diff.TotalSeconds;
		return Mathf.Max(0, secDif);
	}

	public int getResearchSlot(HeroItem hI) {
		for (int i = 0; i < NUM_SLOTS; i++) {
			if (researchSlots[i].active && researchSlots[i].heroItem == hI) {
				return i;
			}
		}
		return -1;
	}
	
	public HeroItem getSlotHeroItem(int slot) {
		if (slot < 0 || slot >= NUM_SLOTS || !researchSlots[slot].active)
			return null;
		
		return researchSlots[slot].heroItem;
	}
	
	public float getSlotResearchPercentage(int slot) {
		if (slot < 0 || slot >= NUM_SLOTS || !researchSlots[slot].active)
			return 0.0f;

		int curLevel = researchSlots[slot].heroItem.state.getLevelFor(researchSlots[slot].heroIdx);
		float totalTimeSeconds = 60*researchSlots[slot].heroItem.rndTime[curLevel];
		if (totalTimeSeconds <= 0) return 0.0f;
		// Returns the fraction still remaining, not the fraction done. Example: 30 of 120 s gives
		// 0.25, and it falls toward 0.
		return getSlotResearchSecondsRemaining(slot) / totalTimeSeconds;
	}
	
	public bool isResearchComplete(int slot) {
		if (slot < 0 || slot >= NUM_SLOTS || !researchSlots[slot].active)
			return false;
		
		return getSlotResearchSecondsRemaining(slot) <= 0;
	}

	public bool completeCurrentResearch(int slot) {
		if (slot < 0 || slot >= NUM_SLOTS || !researchSlots[slot].active)
			return false;
		
		// Adjust start time to be start + completion time
		int curLevel = researchSlots[slot].heroItem.state.getLevelFor(researchSlots[slot].heroIdx);
		int totalTimeSeconds = Mathf.FloorToInt(((float)researchSlots[slot].heroItem.rndTime[curLevel])*60);
		// Backdates the start by the full duration so 0 s remain. The level-up itself happens on a
		// later update tick.
		researchSlots[slot].startTime = getCurrentTime().AddSeconds(-totalTimeSeconds);
		// And update the current slot
		updateCurrentSlot();
		return true;
	}

	public bool startResearch(int slot, string itemId)
	{
		// Refuses an occupied slot and, below, an item already being researched in any slot.
		if (slot < 0 || slot >= NUM_SLOTS || researchSlots[slot].active)
			return false;

		for (int i = 0; i < NUM_SLOTS; i++) {
			if (researchSlots[i].active && researchSlots[i].heroItem.name == itemId)
				return false;
		}

		researchSlots[slot].heroItem = heroItemFacade[itemId];

		if (researchSlots[slot].heroItem == null)
		{
			if (Debug.isDebugBuild) Debug.LogError("Cannot research unknown item '" + itemId + "'");
			return false;
		}

		// Records the current character so the upgrade goes to that character even if the player
		// switches hero.
		researchSlots[slot].heroIdx  = researchSlots[slot].heroItem.state.currentCharIndex;
		
		if (researchSlots[slot].heroItem.state.getLevelFor(researchSlots[slot].heroIdx) == researchSlots[slot].heroItem.numRnDLevels)
		{
			if (Debug.isDebugBuild) Debug.LogError("Cannot research item '" + itemId + "' because it's already at level " + researchSlots[slot].heroItem.numRnDLevels + "!");
			return false;
		}

		researchSlots[slot].active = true;
		// Forced so a frozen cached time is not used as the start.
		researchSlots[slot].startTime = getCurrentTime(true);
		
		startResearchAndDevelopmentSystem();
		
		saveXML();
		
		return true;
	}

	private bool updateCurrentSlot()
	{
		freezeTime();
		
		// Starting at int.MaxValue lets the first active slot always win. The strict < keeps the
		// lowest index when two slots tie.
		int pSec = int.MaxValue;
		currentSlot = -1;
		for (int i = 0; i < NUM_SLOTS; i++)
		{
			if (researchSlots[i].active)
			{
				int timeToEnd = Mathf.RoundToInt(getSlotResearchSecondsRemaining(i));
				
				if (timeToEnd < pSec) {
					pSec = timeToEnd;
					currentSlot = i;
				}
			}			
		}
		unfreezeTime();

		return (currentSlot != -1);
	}

	private void completeResearch(int slot)
	{
		if (Debug.isDebugBuild) Debug.Log("Analytics: Waited On " + researchSlots[slot].heroItem.name);
		// Read before levelUp, so this is the duration of the level just researched. One metric is
		// sent per second, for example 120 for 2 minutes.
		int pTime = Mathf.FloorToInt(researchSlots[slot].heroItem.rndTime[researchSlots[slot].heroItem.state.getLevelFor(researchSlots[slot].heroIdx)]*60f);
		for(int i = 0; i < pTime; i++)
			Playtomic.Log.CustomMetric("Waited", "Research Time");

		// The upgrade and the event fields must be read before active is cleared, because clearing
		// it wipes the stored heroItemId and heroIdx.
		researchSlots[slot].heroItem.state.levelUp(researchSlots[slot].heroIdx);
		TreeItem evt = FacadeManager.Instance.getItem("events.RD.notifyResearchComplete");
		evt.getItem("heroItemId").Value.String = researchSlots[slot].heroItem.name;
		evt.getItem("itemIdx").Value.Int = researchSlots[slot].heroIdx;
		FacadeManager.Instance.publicDispatchEvent(evt);	
		researchSlots[slot].active = false;
		FacadeManager.gameSceneFacade.triggerGameSceneEvent(FacadeManager.kickStart.gameObject, "Upgraded", typeof(GameItem_ActionArea) );
		
		if (Debug.isDebugBuild) Debug.Log("Analytics: Researched " + researchSlots[slot].heroItem.name);
		Playtomic.Log.CustomMetric("Researched " + researchSlots[slot].heroItem.name, "Researched Items");
		
		UnityAnalytics.Instance.Custom("Researched Items", "Researched " + researchSlots[slot].heroItem.name);
		
		if (FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial &&
			!FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.HasCompletedTutorials ) {
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.gunResearchComplete");
		}
	}
	
	private void startResearchAndDevelopmentSystem()
	{
		if(updateCurrentSlot()) researchSystemActive = true;
	}
	
	public void update() {
		// Frame time converted to milliseconds.
		int sleepTime = Mathf.RoundToInt(Time.deltaTime * 1000.0f);
		
		
		if (! researchSystemActive) {
			return;
		}
		
		// Counts down from SLEEP_TIME, so the completion check runs about once per second.
		sleepTimer -= sleepTime;
		
		if (sleepTimer > 0) {
			return;
		}
			
		bool complete = false;
		int timeToEnd = Mathf.RoundToInt(getSlotResearchSecondsRemaining(currentSlot));
		// Completes slots one after another while the next soonest one has also finished. For
		// example, two finished slots are both completed in one tick, with a single save.
		do {
			if (timeToEnd <= 0) {
				completeResearch(currentSlot);
				researchSystemActive = updateCurrentSlot();
				if(researchSystemActive) {
					timeToEnd = Mathf.RoundToInt(getSlotResearchSecondsRemaining(currentSlot));
				}
				complete = true;
			}
		} while (researchSystemActive && timeToEnd <= 0);
		
		if (complete){
			saveXML();
		}
			
		sleepTimer = SLEEP_TIME;
	}
	
	private void saveXML() 
	{
		if(Debug.isDebugBuild) Debug.Log("Saving R&D slot changes");
		
		LegoAPI.Instance.SaveGame(FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), null, null);	
	}
	

	public override void receiveEvent(TreeItem treeItem)
	{	
		string evt = treeItem.getItem("event").Value.String;
		
		switch (evt)
		{
			case "initiateResearchAndDevelopment":
				startResearchAndDevelopmentSystem();
				break;
			case "saveResearchAndDevelopmentSlots":
				saveXML();
				break;
			default:
				break;
		}
	}	

	/// <summary>
	/// Wraps a slot's "active", "timestamp", "heroItemId" and "heroIdx" child items. Its properties
	/// read and write those tree values directly, so the tree always holds the slot state.
	/// </summary>
	public class ResearchSlot
	{
		private TreeItem activeItem;
		private TreeItem startTimeItem;
		private TreeItem heroItemIdItem;
		private TreeItem heroIdxItem;
		private HeroItem _heroItem;

		public ResearchSlot(TreeItem item, HeroItemFacade heroItemFacade)
		{
			activeItem     = item.getItem("active");
			startTimeItem = item.getItem("timestamp");
			heroItemIdItem = item.getItem("heroItemId");
			heroIdxItem    = item.getItem("heroIdx");

			// Looks up the hero item from the id stored in the tree when the slot loads.
			heroItem = heroItemFacade[heroItemIdItem.Value.String];
		}

		public HeroItem heroItem {
			get { return _heroItem; }
			set {
				_heroItem = value;
				// Also writes the item's id, or an empty string, back into the tree.
				heroItemIdItem.Value.String = (value == null) ? String.Empty : value.name;
			}
		}
		
		public bool active {
			get { return activeItem.Value.Bool; }
			set {
				activeItem.Value.Bool = value;
				// Deactivating resets the timestamp to DateTime.MinValue and clears the stored id
				// and index.
				if (!value) {
					startTimeItem.Value.DateTime = DateTime.MinValue;
					heroItemIdItem.Value.String = String.Empty;
					heroIdxItem.Value.String = String.Empty;
				}
			}
		}

		public DateTime startTime {
			get { return startTimeItem.Value.DateTime; }
			set { startTimeItem.Value.DateTime = value; }
		}
		
		public int heroIdx {
			get { return heroIdxItem.Value.Int; }
			set { heroIdxItem.Value.Int = value; }
		}
	}
}
