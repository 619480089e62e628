/*
 * Scrollable list of one mission's achievements. changeMission reads the entries from the
 * achievements facade and drops hidden ones not yet achieved. It sorts the rest by name, moves
 * achieved ones ahead of the others, and gives each row its y position. onGUI draws the rows in a
 * vertical scroll view. On each pass it leaves the description of the row under the mouse in
 * barText, or an empty string when no row is hovered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchEntry{
	public string name;
	public string desc;
	public Rect bar;
	
	public string backgroundStyle;
	public string leftStyle;
	public string rightStyle;
	
	public bool isAchieved;
	
	public AchEntry(){}
	
	public void init(string name, string desc, string backgroundStyle, string leftStyle, bool isAchieved){
		
		this.name = name;
		this.desc = desc;
		this.backgroundStyle = backgroundStyle;
		this.leftStyle = leftStyle;
		this.isAchieved = isAchieved;
	}
	
	/// <summary>
	/// The name is drawn 30 px right and 10 px down inside the bar. The description is not drawn
	/// here; it only reaches the screen through barText.
	/// </summary>
	public void onGUI(){
		GUI.Label(bar,string.Empty,backgroundStyle);
		GUI.Label(new Rect(bar.x+30,bar.y+10,bar.width,bar.height),name,leftStyle);
	}
}

public class SS_Ach_CompGrp : ComponentGroup {
			
	/// <summary>
	/// The row pitch is 28 + 3 = 31 px, so row i sits at y 31*i; row 3, for example, is at y 93.
	/// </summary>
	private static Vector2 BAR_DIEMENSIONS = new Vector2(273f, 28f);
	private static float BAR_GAP = 3.0f;
			
	private static string STYLE_BACKGROUND_ON = "achGotRow";
	private static string STYLE_BACKGROUND_OFF = "achNotRow";
	
	private static string STYLE_LEFT_ON = "blueLbl";
	private static string STYLE_LEFT_OFF = "greyedOutLbl";
	
	public string barText;
	
	private AchEntry[] achs;

	private AchievementsFacade aF;

	private Vector2 scrollHeight = Vector2.zero;
			
	public SS_Ach_CompGrp()
	{
		achs = new AchEntry[0];
	}

	public override void init(string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName)
	{	
		barText = string.Empty;
		
		base.init (name, parentScreen, box, labelText, skinPath, guiStyleName);

		aF = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionAchievements;
	}

	public void changeMission(int missionNumber){
		scrollHeight = Vector2.zero;
		
		Dictionary<string, Achievement> achEntries = aF.getEntries( missionNumber );
		// The array is sized for every entry, then trimmed after the loop. For example, 10 entries
		// with 2 hidden and unachieved leave 8.
		achs = new AchEntry[achEntries.Count];
		
		int achsIndex = 0;
		foreach(KeyValuePair<string,Achievement> kvp in achEntries)
		{
			// A hidden achievement is listed once it has been achieved.
			if( kvp.Value.isHidden == true && kvp.Value.isAchieved == false){
				
			}else{
				achs[achsIndex] = new AchEntry();

				string x = kvp.Value.localisedName;
				string y = kvp.Value.localisedDescription;

				achs[achsIndex].init(x, y, kvp.Value.isAchieved? STYLE_BACKGROUND_ON : STYLE_BACKGROUND_OFF, kvp.Value.isAchieved? STYLE_LEFT_ON : STYLE_LEFT_OFF, kvp.Value.isAchieved);
				achsIndex++;
			}
		}
		
		if(achsIndex < achs.Length)
			Array.Resize(ref achs, achsIndex);
		
		bool sorted;
		AchEntry temp;
		// Bubble sort by name using string.Compare, ascending. It repeats until a full pass makes
		// no swap.
		do{
			sorted = true;
			
			for(int i=0; i<achs.Length-1; i++){
				if(string.Compare(achs[i].name, achs[i+1].name)>0){
					sorted = false;
					
					temp = achs[i];
					achs[i] = achs[i+1];
					achs[i+1] = temp;

				}
			}
			
		}while(!sorted);
		
		// This pass swaps only an unachieved row that sits before an achieved one. That groups
		// achieved rows first and keeps the name order inside each group.
		do{
			sorted = true;
			
			for(int i=0; i<achs.Length-1; i++){
				if(!achs[i].isAchieved && achs[i+1].isAchieved){
					sorted = false;
					
					temp = achs[i];
					achs[i] = achs[i+1];
					achs[i+1] = temp;

				}
			}
			
		}while(!sorted);
		
		
		// The positions are assigned after both sorts, so y follows the final order.
		for(int i=0; i<achs.Length; i++){
			achs[i].bar = new Rect(0, i*(BAR_GAP+BAR_DIEMENSIONS.y), BAR_DIEMENSIONS.x, BAR_DIEMENSIONS.y);
		}
	}

	public override void onGUI()
	{
		if(!isVisible)
			return;
		
		// barText is cleared at the start of each GUI pass, so it only reflects rows hit during
		// this pass.
		barText = string.Empty;
		
		GUI.skin = (GUISkin) FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
		GUI.BeginGroup(containingBox);
				
		// The hit test works in screen coordinates. Bar rects are in scroll-content space, so they
		// are shifted by StatisticsScreen.statsBGGrpRect, this group's box and the scroll offset.
		Vector2 offsetPosition = new Vector2(StatisticsScreen.statsBGGrpRect.x + containingBox.x,StatisticsScreen.statsBGGrpRect.y + containingBox.y);
		
		Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		// The content is 22 px narrower than the box, leaving room for the always-shown vertical
		// scrollbar. Its height is at least the box height; for example, 12 rows make 372 px of
		// content.
		scrollHeight = GUI.BeginScrollView(
			new Rect(0,0,containingBox.width,containingBox.height),
			scrollHeight,
			new Rect(0,0,containingBox.width-22,Mathf.Max(achs.Length * (BAR_GAP+BAR_DIEMENSIONS.y), containingBox.height)),
			false,
			true);
		
		foreach(AchEntry sE in achs){
			
			sE.onGUI();			
			// Rows do not overlap, so at most one bar matches the mouse.
			if( new Rect(offsetPosition.x+sE.bar.x, offsetPosition.y + (sE.bar.y - scrollHeight.y), sE.bar.width, sE.bar.height).Contains(mousePosition)){
				barText = sE.desc;
			}
		}
		
		GUI.EndScrollView();
			
		GUI.EndGroup();				
	}
}
