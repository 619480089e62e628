/*
 * Scrollable list of one mission's statistics. changeMission builds a row for each statistic that
 * is not hidden, using the localised key and value from the mission statistics facade. It places
 * the rows 31 px apart in the order the facade returns them, then sorts them by name while keeping
 * each list index at its original y. onGUI draws the rows inside a vertical scroll view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatEntry{
	public string name;
	public string stat;
	public Rect bar;
	
	public string backgroundStyle;
	public string leftStyle;
	public string rightStyle;
	
	public StatEntry(){}
	
	public void init(string name, string stat, Rect bar, string backgroundStyle, string leftStyle, string rightStyle){
		this.name = name;
		this.stat = stat;
		this.bar = bar;
		
		this.backgroundStyle = backgroundStyle;
		this.leftStyle = leftStyle;
		this.rightStyle = rightStyle;
	}
	
	public void onGUI(){
		
		GUI.Label(bar,string.Empty,backgroundStyle);
		// The name and the value each span the full bar width, shifted 7 px right and 10 px left,
		// with separate styles.
		GUI.Label(new Rect(bar.x + 7,bar.y+10,bar.width,bar.height),name,leftStyle);
		GUI.Label(new Rect(bar.x - 10,bar.y+10,bar.width,bar.height),stat,rightStyle);
	}
}

public class SS_Stats_CompGrp : ComponentGroup {
	
	private static Vector2 BAR_DIEMENSIONS = new Vector2(273f, 28f);
	private static float BAR_GAP = 3.0f;
	
	private static string STYLE_BACKGROUND = "statsScreenTF";
	private static string STYLE_LEFT = "blueLbl";
	private static string STYLE_RIGHT = "rightAlignWhiteLbl";
	
	private MissionStatisticsFacade mSF;
	
	private List<StatEntry> stats;

	private Vector2 scrollHeight = Vector2.zero;

	
	public SS_Stats_CompGrp()
	{
		stats = new List<StatEntry>();
	}

	public override void init(string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName)
	{
		base.init (name, parentScreen, box, labelText, skinPath, guiStyleName);
		
		mSF = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats;
	}

	public void changeMission(int missionNumber){
		
		scrollHeight = Vector2.zero;
		
		Dictionary<string, Statistic> statEntries = mSF.getEntries( missionNumber );
		
		// A new list replaces the previous mission's rows, and the scroll position was reset
		// above.
		stats = new List<StatEntry>();
		
		int listLength = 0;
		
		StatEntry statEntry;
		foreach(KeyValuePair<string,Statistic> kvp in statEntries)
		{
			if(kvp.Value.IsHidden){
				continue;
			}
	
			statEntry = new StatEntry();
			stats.Add( statEntry );
			
			
			// barY counts only kept rows, so hidden statistics leave no gap. The third kept row
			// gets y 2 * 31 = 62.
			float barY = listLength * (BAR_GAP + BAR_DIEMENSIONS.y);
			
			string dKey = mSF.getLocalisedKey(missionNumber, kvp.Key);
			
			string dValue = mSF.getLocalisedValue(missionNumber, kvp.Key);
			
			statEntry.init(dKey, dValue, new Rect(0,barY,BAR_DIEMENSIONS.x,BAR_DIEMENSIONS.y), STYLE_BACKGROUND, STYLE_LEFT, STYLE_RIGHT);

			listLength++;
		}
		
		bool sorted;
		do{
			
			sorted = true;
			
			for(int i=0; i<(stats.Count)-1; i++){
			
				// Swapping entries would carry their bars with them. The bars are swapped back so
				// that after sorting, stats[i].bar.y is 31*i.
				if(string.Compare( stats[i].name, stats[i+1].name ) > 0){
					sorted = false;

					
					statEntry = stats[i];
					stats[i] = stats[i+1];
					stats[i+1] = statEntry;
					
					Rect temp;
					temp = stats[i].bar;
					stats[i].bar = stats[i+1].bar;
					stats[i+1].bar = temp;
				}
			}
			
		}while(!sorted);
	}

	public override void onGUI()
	{
		if(!isVisible)
			return;
		
		GUI.skin = (GUISkin) FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
		GUI.BeginGroup(containingBox);
		
		// The content height is the larger of rows times 31 and the box height; for example, 20
		// statistics give 620 px. The width is 22 px less than the box to leave room for the
		// always-shown vertical scrollbar.
		scrollHeight = GUI.BeginScrollView(
			new Rect(0,0,containingBox.width,containingBox.height),
			scrollHeight,
			new Rect(0,0,containingBox.width-22,Mathf.Max(stats.Count * (BAR_GAP+BAR_DIEMENSIONS.y), containingBox.height)),
			false,
			true);
		
		foreach(StatEntry sE in stats){
			if(sE!=null)
				sE.onGUI();
		}
		
		GUI.EndScrollView();
			
		GUI.EndGroup();				
	}
}
