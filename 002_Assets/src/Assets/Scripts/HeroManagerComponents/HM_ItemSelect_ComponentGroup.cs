/*
 * Draws a scrollable three-column grid of hero item buttons for the hero manager screen and turns
 * clicks on them into screen actions. updateButtonList copies the screen's valid items into a
 * sorted list kept on the HeroManagerScreen. onGUI reads that list every frame and draws each
 * button with its item skin, level pip, research progress overlay and emphasis animation. State is
 * shared through the screen: this group writes currentValidItemsSorted, heroItemFocus,
 * colorSlotFocus and itemOverId, then calls specialAction. updateButtonList must run before onGUI,
 * since hmScreen is only assigned there.
 */
using System.Collections.Generic;
using UnityEngine;


public class HM_ItemSelect_ComponentGroup : AnimatedComponentGroup
{
	
	
	private const string NORMAL_BUTTON_STYLE   = "itemBox";
	private const string BLUEPRINT_BUTTON_STYLE= "bpBox";
	private const string FRIEND_LOCKED_BUTTON_STYLE = "friendBoxSmall";	// Small version - LUF-5
	
	
	private HeroManagerScreen				hmScreen;
	/// <summary>
	/// Scroll offset handed back and forth with GUI.BeginScrollView each frame; its y is also
	/// subtracted when hit-testing the hovered item.
	/// </summary>
	private Vector2							scrollPosition = Vector2.zero;
	private ResearchAndDevelopmentFacade	rdFacade;
	private HeroItemFacade					hiFacade;
	
	/// <summary>
	/// Id compared with each item's component id in Tutorial_part1; onGUI clears it every frame in
	/// the other display modes.
	/// </summary>
	public string							itemToAddEmphasisTo		= string.Empty;
	private AnimatedComponentGroup			emphasis;
	
	private GUISkin							skin;
	/// <summary>
	/// Copies of the skin's button styles whose normal background is replaced by the active one,
	/// built once in getGUISkin.
	/// </summary>
	private GUIStyle						disabledNormalButtonStyle;
	private GUIStyle						disabledBlueprintButtonStyle;
	private GUIStyle						disabledFriendButtonStyle;
	
	private TutorialDisplayMode				displayMode;

	public enum TutorialDisplayMode
	{
		Normal,
		Tutorial_part1,
		Tutorial_part2
	};

	public TutorialDisplayMode DisplayMode {
		set {displayMode = value;}
		get {return displayMode;}
	}

	
	/// <summary>
	/// When true, research state, level and progress are faked from the item index instead of read
	/// from the facades.
	/// </summary>
	private static bool TEST_DISPLAY_MODE = false;
	
	private static string MINI_UPGRADE_PROGRESS_STYLE_NAME		= "progWheelSmall";
	private static int MINI_UPGRADE_PROGRESS_ANIM_COLOUMS 		= 10;
	/// <summary>
	/// A 600 by 600 sheet of 60 by 60 frames in 10 columns, so frame n sits at column n % 10, row n
	/// / 10.
	/// </summary>
	private static Vector2 MINI_UPGRADE_PROGRESS_ANIM_SPRITESHEET_SIZE = new Vector2(600, 600);
		
	
	private static Rect SCROLLABLE_AREA							= new Rect(15, 40, 200, 174);
	private static Rect BUTTON_SIZE								= new Rect(0, 0, 60, 60);
	/// <summary>
	/// 200 / 60 floors to 3 columns.
	/// </summary>
	private static int NUM_COLOUMS								= Mathf.FloorToInt(SCROLLABLE_AREA.width / BUTTON_SIZE.width);
	private static Rect EMPHASIS_SIZE							= new Rect(2, 2, 59, 59);
	
	private static int EMPHASIS_NUM_FRAMES						= 19;
	private static int EMPHASIS_NUM_COLOUMS						= 5;
	/// <summary>
	/// 19 frames over 5 columns need ceil(3.8) = 4 rows, so the strip is 295 by 236.
	/// </summary>
	private static int EMPHASIS_NUM_ROWS						= Mathf.CeilToInt((float)EMPHASIS_NUM_FRAMES/(float)EMPHASIS_NUM_COLOUMS);
	private static Rect EMPHASIS_STRIP_RECT						= new Rect(0, 0, 59 * EMPHASIS_NUM_COLOUMS, 59 * EMPHASIS_NUM_ROWS);
	
	private static Rect PIP_RECT								= new Rect(-2, -2, 32, 32);
	private static Rect PIP_SHEET_RECT							= new Rect(0, 0, 96, 128);
	/// <summary>
	/// 96 / 32 gives 3 pip columns; the 128-high sheet holds 4 rows of them.
	/// </summary>
	private static int PIP_COLOUMS								= Mathf.FloorToInt(PIP_SHEET_RECT.width/PIP_RECT.width);
	
		
	
	/// <summary>
	/// Name of the item under the cursor this frame, empty when none; read by getButtonOver and
	/// copied to hmScreen.itemOverId.
	/// </summary>
	private string mouseOver;
	private	bool	hasAddedEmphasis = false;
	
	public override void init(string name, ScreenSuperclass parentScreen, Rect frameSize, string labelText, string skinPath, string staticGuiStyleName, int fPS)
	{
		
		base.init(name, parentScreen, frameSize, labelText, skinPath, staticGuiStyleName, fPS);
		
		hiFacade				= FacadeManager.dataFacade.heroItemFacade;
		rdFacade				= (ResearchAndDevelopmentFacade)FacadeManager.Instance.getItem("facades.dataFacade.researchAndDevelopmentFacade");

		TextFieldSuperclass tfSuper 		= (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		tfSuper.init("itemSelectTitleLbl", name, parentScreen.screenName, new Rect(10,10,200,20), string.Empty, skinPath, "whiteLbl14");
		this.addTextfield(tfSuper);
		
		emphasis			= (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		emphasis.init("empahsis", parentScreen, EMPHASIS_SIZE, string.Empty, skinPath, "blankStyle", 25);
		emphasis.addAnimation(EAnimationState.MAIN_LOOP, EMPHASIS_STRIP_RECT, "itemEmphasisStyle", EMPHASIS_NUM_FRAMES);
		this.addAnimatedComponentGroup(emphasis);
		
		// Parked on frame 10 until updateButtonList starts it.
		emphasis.goToAndStop(EAnimationState.MAIN_LOOP, 10);
		
		
	}
	
	public void updateButtonList()
	{
		
		hmScreen = (HeroManagerScreen)parentScreen;

		// Each item is looked up again through the hero item facade by id, so the sorted list
		// holds the facade's entries.
		hmScreen.currentValidItemsSorted = new List<HeroItem>();
		for (int i = 0; i < hmScreen.currentValidItems.Count; i++) {
			hmScreen.currentValidItemsSorted.Add(hiFacade[hmScreen.currentValidItems[i].getId()]);
		}

		// Sort things alphabetically
		bool okay;
		HeroItem tempHeroItem;
		// Bubble sort by localised name, repeated until a pass makes no swap; an empty or
		// single-item list ends after one pass.
		do {
			okay = true;
			for (int i = 0; i < hmScreen.currentValidItemsSorted.Count - 1; i++) {
				if (string.Compare(hmScreen.currentValidItemsSorted[i].localisedName, hmScreen.currentValidItemsSorted[i + 1].localisedName) > 0) { 
					okay = false;
					tempHeroItem = hmScreen.currentValidItemsSorted[i];
					hmScreen.currentValidItemsSorted[i] = hmScreen.currentValidItemsSorted[i + 1];
					hmScreen.currentValidItemsSorted[i + 1] = tempHeroItem;
				}
			}
		}
		// Now sort things by level, highest first. Done in this crappy order so that the individual lists within each level are sorted alphabetically. (C# List.Sort is not guaranteed to be stable)
		while (!okay);
		do {
			okay = true;
			for (int i = 0; i < hmScreen.currentValidItemsSorted.Count - 1; i++) {
				if (hmScreen.currentValidItemsSorted[i].state.level < hmScreen.currentValidItemsSorted[i + 1].state.level) { 
					okay = false;
					tempHeroItem = hmScreen.currentValidItemsSorted[i];
					hmScreen.currentValidItemsSorted[i] = hmScreen.currentValidItemsSorted[i + 1];
					hmScreen.currentValidItemsSorted[i + 1] = tempHeroItem;
				}
			}
		}
		while (!okay);
				
						
		// A non-empty target marks that item as hovered on the screen and plays the emphasis from
		// frame 1; otherwise the animation is stopped on frame 10.
		if (itemToAddEmphasisTo.Length > 0)
		{
			hmScreen.itemOverId	= itemToAddEmphasisTo;
			emphasis.goToAndPlay(EAnimationState.MAIN_LOOP, 1);
		}
		else
		{
			emphasis.goToAndStop(EAnimationState.MAIN_LOOP, 10);	
		}
		
		
	}
	
	/// <summary>
	/// Caches the skin on first success and returns false while the facade yields no skin, so onGUI
	/// draws nothing until then; a disabled style stays null if the skin has no style of that name.
	/// </summary>
	private bool getGUISkin()
	{
		// do we have a skin?
		if (skin != null) return true;
		
		// get the skin
		skin					= FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
		
		// is the skin null? if so, crap out
		if (skin == null)
		{
			return false;
		}
		
		// get the skin styles
		foreach (GUIStyle st in skin.customStyles)
		{
			switch (st.name)
			{
				case NORMAL_BUTTON_STYLE: 
					disabledNormalButtonStyle			= new GUIStyle(st);
					disabledNormalButtonStyle.normal.background = st.active.background;
					break;
				case FRIEND_LOCKED_BUTTON_STYLE:
					disabledFriendButtonStyle			= new GUIStyle(st);
					disabledFriendButtonStyle.normal.background = st.active.background;
					break;
				case BLUEPRINT_BUTTON_STYLE:
					disabledBlueprintButtonStyle		= new GUIStyle(st);
					disabledBlueprintButtonStyle.normal.background = st.active.background;
					break;
			}
		}
		
		return true;
		
	}
	
	public override void onGUI()
	{
		
		if (!isVisible)
		{
			return;
		}
		
		if (!getGUISkin())
		{
			return;
		}
		
		string prevMouseOver	= mouseOver;
		mouseOver				= string.Empty;
		
		
		Rect thisScrollable 	= new Rect(containingBox.x + SCROLLABLE_AREA.x, containingBox.y + SCROLLABLE_AREA.y, SCROLLABLE_AREA.width, SCROLLABLE_AREA.height);
		// Input.mousePosition counts y up from the bottom of the screen; flipping it gives GUI
		// coordinates comparable with the rects below.
		Vector2 mousePos		= new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		
		// Runs before drawing, so in Normal and Tutorial_part2 an emphasis target set from outside
		// lasts only until the next frame.
		switch (displayMode) {
			case TutorialDisplayMode.Normal: itemToAddEmphasisTo = string.Empty;
			break;
			case TutorialDisplayMode.Tutorial_part1: break; // assume itemToAddEmphasisTo is set
			case TutorialDisplayMode.Tutorial_part2: itemToAddEmphasisTo = string.Empty; // just disable all things.
			break;
		}

		GUI.skin 			= FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
		
		
		GUI.BeginGroup(containingBox);
			

		// the element backing and strip
		GUI.BeginGroup(stripBox, " ", (GUIStyle)guiStyleName);
				
		GUI.EndGroup();
		
		
		// Block on HM screen not visible at the beginning
		if (hmScreen.heroItemFocus != null)
		{
			// Content height is rows of 60 but at least the 174 view height; 7 items give ceil(7 /
			// 3) = 3 rows, 180 high, leaving 6 pixels to scroll.
			scrollPosition = GUI.BeginScrollView (new Rect (15, 40, 200, 174), scrollPosition, new Rect(0, 0, 178, Mathf.Max(Mathf.Ceil(hmScreen.currentValidItemsSorted.Count/3f) * BUTTON_SIZE.height,174)), false, true);
			
			for (int i = 0; i < hmScreen.currentValidItemsSorted.Count; i++)
			{
				
				// Row-major placement: i = 4 gives column 1, row 1, so the box starts at (60, 60).
				Rect itemBox		= new Rect(((i % (NUM_COLOUMS)) * BUTTON_SIZE.width), (Mathf.Floor(i/NUM_COLOUMS) * BUTTON_SIZE.height), BUTTON_SIZE.width, BUTTON_SIZE.height);
				
				HeroItem targetItem	= hmScreen.currentValidItemsSorted[i];
				
				bool isUnderResearch	= TEST_DISPLAY_MODE ? (i == 3) : findOutIfHeroItemIsUnderResearch(targetItem);

				bool isFriendLocked   = (targetItem.state.friendLocked);
				int itemLevel				= (TEST_DISPLAY_MODE) ? (i%4) : targetItem.state.level;
				
				bool buttonDisabled;

				switch (displayMode) {
					case TutorialDisplayMode.Normal: 			buttonDisabled = false; break;
					// Only the item whose component id matches itemToAddEmphasisTo stays
					// pressable.
					case TutorialDisplayMode.Tutorial_part1: 	buttonDisabled = (itemToAddEmphasisTo != hmScreen.currentValidItemsSorted[i].component.getId()); break;
					case TutorialDisplayMode.Tutorial_part2: 	buttonDisabled = true; break;
					default: 									buttonDisabled = false; break;
				}

				GUI.BeginGroup(itemBox);
				
				// The style is chosen by category, friend-locked first, then blueprint, then
				// normal; a click is acted on only when the button is not disabled.
				if (
					GUI.Button(BUTTON_SIZE, string.Empty, 
						isFriendLocked ? 
							buttonDisabled ? 
								(GUIStyle)FRIEND_LOCKED_BUTTON_STYLE : 
								disabledFriendButtonStyle :
						targetItem.isBlueprintItem ? 
							buttonDisabled ?
								(GUIStyle)BLUEPRINT_BUTTON_STYLE :
								disabledBlueprintButtonStyle :
							buttonDisabled ?
								(GUIStyle)NORMAL_BUTTON_STYLE : 
								disabledNormalButtonStyle)
							
					&& 					
					!buttonDisabled)
				{
				
					// A levelled item becomes the focus, with the colour slot reset, and the
					// screen changes item; a level 0 item's name is stored in player data under
					// heroItemFocus and the screen runs the upgrade action.
					if (itemLevel != 0)
					{
												
						hmScreen.heroItemFocus		= hmScreen.currentValidItemsSorted[i].component;
						hmScreen.colorSlotFocus		= -1;
						
						parentScreen.specialAction("changeHeroItem");
					}
					else
					{
						hmScreen.pdf.getItem("heroItemFocus").Value.String = targetItem.name;
						hmScreen.specialAction("upgrade");
					}
					
					// The sound is triggered on click for UI sound requests; unified layer
					FacadeManager.audioFacade.PlaySFX("hero_item_apply_0"+Random.Range(1,5));
					
					if (displayMode == TutorialDisplayMode.Tutorial_part1) {
						FacadeManager.Instance.publicDispatchEvent("HeroFactory.showItemSelectColorHelp"); // dirty, but minimal change
					}
				}

				// Emphasis on top of item 
				if (!buttonDisabled && displayMode == TutorialDisplayMode.Tutorial_part1) {
					emphasis.onGUI();
				}
				
				
				// The item's own skin is swapped in only to draw its icon label, then restored so
				// later style names resolve from the screen skin.
				GUISkin prevSkin			= GUI.skin;
				
				GUI.skin					= targetItem.hIGUISkin;
				GUI.Label(new Rect(0, 0, itemBox.width, itemBox.height), string.Empty);
				
				GUI.skin					= prevSkin;
				
					
				
				if (!buttonDisabled)
				{

					if (isUnderResearch) // Grey overlay to say it's Unlocking / To Be Unlocked 
					{
						int slotId = rdFacade.getResearchSlot(targetItem);
						// The percentage counts what remains: progress 0.25 gives 100 - 25 = 75,
						// frame 75 is column 5, row 7, so the sheet is shifted by (-300, -420)
						// inside the 60 by 60 box.
						int percentage = TEST_DISPLAY_MODE ? 30 : (100-Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(slotId) * 100));
						
						GUI.BeginGroup(new Rect(
							((percentage % (MINI_UPGRADE_PROGRESS_ANIM_COLOUMS)) * -BUTTON_SIZE.width), 
							(Mathf.FloorToInt(percentage/MINI_UPGRADE_PROGRESS_ANIM_COLOUMS) * -BUTTON_SIZE.height), 
							MINI_UPGRADE_PROGRESS_ANIM_SPRITESHEET_SIZE.x, 
							MINI_UPGRADE_PROGRESS_ANIM_SPRITESHEET_SIZE.y), 
							string.Empty, 
							(GUIStyle)MINI_UPGRADE_PROGRESS_STYLE_NAME);
							
						GUI.EndGroup();
					}
					
					
					// Outside Tutorial_part1 the emphasis marks the item whose name equals
					// currentHeroItemID.
					if (displayMode != TutorialDisplayMode.Tutorial_part1 && hmScreen.currentHeroItemID == targetItem.name)
					{
						emphasis.onGUI();
						
					}	
				}
							
				
				if (targetItem.name != "noHeroItem")
				{
					// Level 0 or a disabled button shows pip 11. Level 5 gives index 4, column 1,
					// row 1, a shift of (-32, -32); pip 11 gives index 10, column 1, row 3.
					int itemNum					= targetItem.state.level == 0 || buttonDisabled ? 11 : targetItem.state.level;
			
					int pipX 					= (itemNum - 1) % (PIP_COLOUMS);
					int pipY 					= Mathf.FloorToInt((itemNum-1)/(PIP_COLOUMS));
					
					GUI.BeginGroup(PIP_RECT);
						GUI.BeginGroup(new Rect(pipX * -PIP_RECT.width, pipY * -PIP_RECT.height, PIP_SHEET_RECT.width, PIP_SHEET_RECT.height), string.Empty, (GUIStyle)"itemLvlIconsSmall");
						GUI.EndGroup();
					GUI.EndGroup();
				}
				
				
				GUI.EndGroup();
				
				if (!buttonDisabled)
				{
					
					// Rebuilds the item rect in screen coordinates, minus the scroll offset; also
					// requiring the mouse inside the visible scroll area stops rows scrolled out
					// of view from registering.
					Rect buttonOverRect		= new Rect(0, 0, itemBox.width, itemBox.height);
					buttonOverRect.x		= containingBox.x + SCROLLABLE_AREA.x + itemBox.x;
					buttonOverRect.y		= containingBox.y + SCROLLABLE_AREA.y - scrollPosition.y + itemBox.y;
					
					if (thisScrollable.Contains(mousePos) && buttonOverRect.Contains(mousePos))
					{
						mouseOver	= hmScreen.currentValidItemsSorted[i].name;
					}
				}
				
			}
			
			GUI.EndScrollView();

		}

		
		
		foreach (TextFieldSuperclass currentTf in textFields)
		{
			if (!currentTf.isVisible)
			{
				continue;
			}
			
			GUI.skin				= FacadeManager.Instance.getItem(currentTf.skinPath).Value.GUISkin;
			GUI.SetNextControlName(currentTf.name);
			GUI.Label(currentTf.containingBox, currentTf.labelText, (GUIStyle)currentTf.guiStyleName);
		}
		
		
		GUI.EndGroup();

		// The rollover sound plays only when the hover moves onto a different item, not on every
		// frame it stays there.
		hmScreen.itemOverId	= mouseOver;
		if (!string.IsNullOrEmpty(mouseOver) && prevMouseOver != mouseOver)
		{
			FacadeManager.audioFacade.PlaySFX("button_rollover");
		}
	}
	
	/// <summary>
	/// Reports the hovered item as a new ButtonSuperclass that carries only its name, or null when
	/// nothing is hovered.
	/// </summary>
	public override ButtonSuperclass getButtonOver(Vector2 absPos)
	{
		if (string.IsNullOrEmpty(mouseOver))
		{
			return null;
		}
		else
		{
			ButtonSuperclass tmpSc		= (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
			tmpSc.name					= mouseOver;
			
			return tmpSc;
		}
	}
	

	public bool findOutIfHeroItemIsUnderResearch(HeroItem heroItemToTest)
	{
		int slotFound	= rdFacade.getResearchSlot(heroItemToTest);
				
		// Any slot other than -1 counts as under research.
		if (slotFound == -1)
		{
			return false;
		}
		
		return true;
	}
	
	
	// We can control the state of the emphasis by calling ScreenPath. 
	public override void addRemoveEmphasisOn(Stack<string> path, bool doAdd)
	{
		
		// Only a one-element path with doAdd selects an item; every other case clears the target
		// without rebuilding the list or stopping the animation.
		if (path.Count != 1 || !doAdd)
		{
			itemToAddEmphasisTo	= string.Empty;
			return;
		}
		
		addRemoveEmphasisOn(path.Pop(), doAdd);
	}
	
	/// <summary>
	/// doAdd is ignored here; "CrescentWingGuard" is redirected to "furnoLeftForearm", and
	/// updateButtonList then restarts the emphasis animation.
	/// </summary>
	public void addRemoveEmphasisOn(string itemName, bool doAdd)
	{
		if (itemName == "CrescentWingGuard") {
			itemToAddEmphasisTo = "furnoLeftForearm";	
		}
		else {
			itemToAddEmphasisTo	= itemName;	
		}
		updateButtonList();
	}
	
}
