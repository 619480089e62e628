/*
 * Shows the research and development screen's hero items as a scrollable grid, grouped by item
 * type. Each item is drawn as a clickable button or a disabled label depending on its lock state,
 * with a research progress wheel, level pips and an optional emphasis highlight layered on top.
 * updateButtonList builds the groups and must run before onGUI, because onGUI reads itemgroups
 * without checking it. Clicking an item picks a research slot and dispatches a pop-up event.
 * setVisiblity links the emphasised item to the "heroItemFocus" player-data value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RD_ItemSelect_ComponentGroup : AnimatedComponentGroup
{
  /// <summary>
  /// Hero item id to highlight and scroll to; empty means none. It is set from heroItemFocus in
  /// setVisiblity or by addRemoveEmphasisOn.
  /// </summary>
  public string itemToAddEmphasisTo = string.Empty;

  /// <summary>
  /// Custom style names looked up in the panel skin; getGUISkin builds the disabled variants from
  /// them.
  /// </summary>
  private const string NORMAL_BUTTON_STYLE = "itemBoxLarge";
  private const string BLUEPRINT_BUTTON_STYLE = "bpBoxLarge";
  private const string FRIEND_LOCKED_BUTTON_STYLE = "friendBoxLarge";
  private const string LOCKED_BUTTON_STYLE = "blueprintBoxLarge";
	private const string MINI_UPGRADE_PROGRESS_STYLE_NAME = "progWheelMedium";

  /// <summary>
  /// When true, onGUI fakes research state, friend lock and level from each item's index j instead
  /// of reading the item.
  /// </summary>
  private static bool		TEST_DISPLAY_MODE						= false;
	/// <summary>
	/// The progress sheet is 820 by 820 with 10 columns of 82-pixel frames, giving a 10 by 10 grid
	/// indexed by animInt.
	/// </summary>
	private static float	MINI_UPGRADE_PROGRESS_ANIM_COLOUMS		= 10f;
	private static Vector2	MINI_UPGRADE_PROGRESS_ANIM_SPRITESHEET_SIZE= new Vector2(820f, 820f);

  private static Rect   SCROLLABLE_AREA			= new Rect(15, 40, 270, 328);
  private static float  VIEW_RECT_WIDTH			= 238;
  private static Vector2 BUTTON_SIZE					= new Vector2(82f, 82f);
  private static Rect   EMPHASIS_SIZE				= new Rect(0f, 0f, 82f, 82f);
	private static int		EMPHASIS_NUM_FRAMES		  = 19;
	private static int		EMPHASIS_NUM_COLOUMS		  = 5;
	/// <summary>
	/// Ceil(19 / 5) gives 4 rows, so the strip is 410 by 328.
	/// </summary>
	private static int		EMPHASIS_NUM_ROWS						= Mathf.CeilToInt((float)EMPHASIS_NUM_FRAMES / (float)EMPHASIS_NUM_COLOUMS);
	private static Rect   EMPHASIS_STRIP_RECT	    = new Rect(0f, 0f, EMPHASIS_SIZE.width*EMPHASIS_NUM_COLOUMS, EMPHASIS_SIZE.height*EMPHASIS_NUM_ROWS);
	private static float 	PADDING 						      = 5f;
	private static Rect   PIP_RECT				        = new Rect(-2, -2, 32, 32);
	private static Rect   PIP_SHEET_RECT			    = new Rect(0, 0, 96, 128);
 	/// <summary>
 	/// Floor(96 / 32) gives 3 columns; the 128-pixel height holds 4 rows, so 12 cells.
 	/// </summary>
 	private static int 		PIP_COLOUMS						= Mathf.FloorToInt(PIP_SHEET_RECT.width / PIP_RECT.width);

  /// <summary>
  /// Filled once by getGUISkin; while it is null, onGUI draws nothing.
  /// </summary>
  private GUISkin skin;

  /// <summary>
  /// Id of the item under the cursor in the current frame, or empty. onGUI compares it with the
  /// previous frame's value to play the rollover sound once per change.
  /// </summary>
  private string mouseOver;

  /// <summary>
  /// Copies of the button styles whose normal background is taken from the active background, used
  /// to draw non-clickable items. The locked style is the skin's own style, not a copy.
  /// </summary>
  private GUIStyle	disabledNormalButtonStyle;
  private GUIStyle	disabledBlueprintButtonStyle;
  private GUIStyle	disabledFriendButtonStyle;
  private GUIStyle	disabledLockedButtonStyle;

  private List< ResearchItemGroup > itemgroups;
  private Vector2 scrollPosition = Vector2.zero;

  private ResearchAndDevelopmentScreen       rdScreen;
  private ResearchAndDevelopmentFacade       rdFacade;
  private HeroItemFacade hiFacade;
  private PlayerDataFacade pdf;

  /// <summary>
  /// Resolved when the instance is created, not in init; updateButtonList and getItemTypeIndex read
  /// this field.
  /// </summary>
  private HeroItemFacade hIF = FacadeManager.dataFacade.heroItemFacade;

  private bool hasAddedEmphasis;
  /// <summary>
  /// Animated highlight that onGUI draws inside the group of each item marked hasEmphasis.
  /// </summary>
  private AnimatedComponentGroup emphasis;

  private static Dictionary<string, int> ds;
  private static Dictionary<string, int> dt;

  public override void init(string name, 
                            ScreenSuperclass parentScreen, 
                            Rect frameSize, 
                            string labelText, 
                            string skinPath, 
                            string staticGuiStyleName, 
                            int fPS)
  {
    base.init(name, parentScreen, frameSize, labelText, skinPath, staticGuiStyleName, fPS);
    // The cast throws unless parentScreen is a ResearchAndDevelopmentScreen.
    rdScreen = (ResearchAndDevelopmentScreen)parentScreen;
    
    rdFacade = (ResearchAndDevelopmentFacade)FacadeManager.Instance.getItem("facades.dataFacade.researchAndDevelopmentFacade");

    hiFacade = FacadeManager.dataFacade.heroItemFacade;
    pdf = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;

    // Title label starting with empty text; onGUI draws it in its textFields loop.
    TextFieldSuperclass theTitle = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
    theTitle.init("itemSelectTitleLbl",
                  name,
                  parentScreen.screenName,
                  new Rect(20, 13, 200, 20),
                  string.Empty,
                  skinPath,
                  "whiteLbl14");
    addTextfield(theTitle);

    emphasis = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
    // Sized like one button at 0,0 so it covers an item box when drawn inside that item's group;
    // the 19 frames play at 25 fps.
    emphasis.init("empahsis", parentScreen, EMPHASIS_SIZE, string.Empty, skinPath, "blankStyle", 25);
    emphasis.addAnimation(EAnimationState.MAIN_LOOP, EMPHASIS_STRIP_RECT, "itemEmphasisStyle", EMPHASIS_NUM_FRAMES);

    addAnimatedComponentGroup(emphasis);

    // Stays hidden until updateButtonList finds an emphasis target.
    emphasis.setVisiblity(false);
  }

  /// <summary>
  /// Rebuilds every group from scratch on each call, so emphasis flags set earlier are lost.
  /// </summary>
  public void updateButtonList()
  {
    itemgroups = new List < ResearchItemGroup >();
    IEnumerable < TreeItem > legoPieces = FacadeManager.Instance.getItem("prototypes.heroItems").items;
		List < TreeItem > validPeices = new List <TreeItem>();
    foreach(TreeItem legoPiece in legoPieces)
    {
      if(isValidPeice(legoPiece)) validPeices.Add(legoPiece);
    }
    // One group per entry in itemTypes, skipping "invalid" and "accessory".
    for (int i = 0; i < hIF.itemTypes.Count; i++) {
      if(hIF.itemTypes[i] == "invalid" || hIF.itemTypes[i] == "accessory") continue;
      itemgroups.Add(new ResearchItemGroup(hIF.itemTypes[i], name, parentScreen.screenName, skinPath, BUTTON_SIZE, SCROLLABLE_AREA.width));
    }
    
    foreach (TreeItem validPeice in validPeices)
    {
			// Each valid piece goes into the itemgroups entry at its item's typeIndex, or 0 when
			// the item is not found.
			itemgroups[getItemTypeIndex(validPeice)].addItem(validPeice.getId());
    }


    // itemOverId comes into play here
		rdScreen.itemOverId = "evoGun";
    if(itemToAddEmphasisTo.Length != 0)
    {
      // Repeats onGUI's vertical layout: PADDING, then for each group its title height and
      // PADDING, its buttons, and PADDING again.
      float yHeight = PADDING;
      for(int i=0; i<itemgroups.Count; i++) 
      {
        // yHeight now points at the top of this group's buttons.
        yHeight += itemgroups[i].groupTitle.containingBox.height + PADDING;
        for(int j=0; j<itemgroups[i].researchItems.Count; j++) 
        {
          // Every match is flagged, but the scroll target comes from the last match.
          if(itemgroups[i].researchItems[j].heroItemId == (itemToAddEmphasisTo)) 
          {
            itemgroups[i].researchItems[j].hasEmphasis = true;
            scrollPosition = new Vector2(0, yHeight + itemgroups[i].researchItems[j].boxCoOrds.y);
            // Centres the item: 328 / 2 minus 82 / 2 is 123. For example, a 20-pixel title and an
            // item at y 174 give 5 + 20 + 5 + 174 = 204, then 204 − 123 = 81.
            scrollPosition.y -= (SCROLLABLE_AREA.height/2f - BUTTON_SIZE.y/2f);
          }
        }
        yHeight += itemgroups[i].totalButtonHeight + PADDING;
      }
    
      // Made visible even when no item matched, but it is only drawn inside flagged items.
      emphasis.setVisiblity(true);
			rdScreen.itemOverId = itemToAddEmphasisTo;

			// After the loop yHeight is the full content height. The scroll is clamped to between
			// 0 and content minus 328; content shorter than the view gives 0.
			scrollPosition = new Vector2(0, Mathf.Max(0f, Mathf.Min(yHeight - SCROLLABLE_AREA.height, scrollPosition.y)));
    }
    else
    {
      emphasis.setVisiblity(false);
    }
  }

	/// <summary>
	/// Returns the item's typeIndex, or 0 with a debug-build warning when hIF has no item for the
	/// id.
	/// </summary>
	private int getItemTypeIndex(TreeItem legoPiece)
	{
		HeroItem item = hIF[legoPiece.getId()];
		if(item == null) 
		{
			if(Debug.isDebugBuild) Debug.LogWarning("Hero Item has no type: " + legoPiece.getId());
			return 0;
		}
		return item.typeIndex;
	}
	
  /// <summary>
  /// A piece counts only if it has a "validCON" child and maps to a hero item that is not
  /// "noHeroItem", is a player item, and is a melee, gun or armour item.
  /// </summary>
  private bool isValidPeice(TreeItem legoPeice)
  {
    TreeItem temp = legoPeice.getItem("validCON");
    if (temp == null) return false;
    
    HeroItemFacade heroItemFacade = (HeroItemFacade)FacadeManager.Instance.getItem("facades.dataFacade.heroItemFacade");
    if (heroItemFacade == null) return false;
    
    HeroItem heroItem = heroItemFacade[legoPeice.getId()];
    if (heroItem == null) return false;
  
    if (heroItem.name == "noHeroItem") return false;

    if (!heroItem.isPlayerItem) return false;

    if (!heroItem.isMeleeItem && !heroItem.isGunItem && !heroItem.isArmourItem) return false;

    return true;
  }

  /// <summary>
  /// Loads the skin once and builds the disabled styles in the same pass. Any style name missing
  /// from the skin leaves its disabled field null.
  /// </summary>
  private bool getGUISkin()
  {
    if (skin != null)
      return true;
    skin = FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
    if (skin == null)
      return false;

    foreach (GUIStyle style in skin.customStyles)
    {
      switch (style.name)
      {
        case NORMAL_BUTTON_STYLE:
          disabledNormalButtonStyle = new GUIStyle(style);
          disabledNormalButtonStyle.normal.background = style.active.background;
          break;
        case FRIEND_LOCKED_BUTTON_STYLE:
          disabledFriendButtonStyle = new GUIStyle(style);
          disabledFriendButtonStyle.normal.background = style.active.background;
          break;
        case BLUEPRINT_BUTTON_STYLE:
          disabledBlueprintButtonStyle = new GUIStyle(style);
          disabledBlueprintButtonStyle.normal.background = style.active.background;
          break;
        case LOCKED_BUTTON_STYLE:
          disabledLockedButtonStyle = style;
          break;
      }
    }

    return true;
  }

  public override void onGUI()
  {
    if (!isVisible)
      return;

    if (!getGUISkin())
      return;

    // Kept so the rollover sound plays only when the hovered id changes.
    string previousMouseOver = mouseOver;
    mouseOver = string.Empty;
    GUI.BeginGroup(containingBox);

    // An empty group drawn with the panel style acts as the background strip.
    GUI.BeginGroup(stripBox, " ", guiStyleName);
    GUI.EndGroup();

    float yHeight = PADDING;

    // Total content height, the same sum updateButtonList clamps against.
    for(int i=0; i<itemgroups.Count; i++) yHeight += itemgroups[i].totalButtonHeight + itemgroups[i].groupTitle.containingBox.height + PADDING * 2;

    Rect actualOuterViewRect = new Rect(containingBox.x + SCROLLABLE_AREA.x, containingBox.y + SCROLLABLE_AREA.y, SCROLLABLE_AREA.width, SCROLLABLE_AREA.height);
    // Input.mousePosition has its origin at the bottom left, so y is flipped into GUI coordinates.
    Vector2 mousePoint = new Vector2(Input.mousePosition.x, Screen.height-Input.mousePosition.y);
    // Per-item hover tests run only while the cursor is inside the scroll area offset by
    // containingBox, so items scrolled out of view can't be hovered.
    bool checkMouseOvers = actualOuterViewRect.Contains(mousePoint) ? true : false;

		if(!rdScreen.isLockedForPopUp)
		{
      // Content height is at least the view height. The vertical scrollbar is always shown.
      scrollPosition = GUI.BeginScrollView(SCROLLABLE_AREA, 
                                           scrollPosition, 
                                           new Rect(0, 0, VIEW_RECT_WIDTH, Mathf.Max(yHeight, SCROLLABLE_AREA.height)), 
                                           false, 
                                           true);

		} else {
			
			// While a pop-up locks the screen, a plain group replaces the scroll view. The list is
			// then drawn unscrolled from the top and scrollPosition is left unchanged; the closing
			// call further down must take the same branch.
			GUI.BeginGroup(SCROLLABLE_AREA);
		}

    // Reset so the second pass places titles and buttons with the same sums as the height pass.
    yHeight = PADDING;
    for(int i=0; i<itemgroups.Count; i++)
    {
      GUI.SetNextControlName(itemgroups[i].groupTitle.name);
      // Each title's y is rewritten every frame from the running total.
      itemgroups[i].groupTitle.containingBox.y = yHeight;
      GUI.Label(itemgroups[i].groupTitle.containingBox, 
                itemgroups[i].groupTitle.labelText,
                itemgroups[i].groupTitle.guiStyleName);
      yHeight += itemgroups[i].groupTitle.containingBox.height + PADDING;
      GUI.BeginGroup(new Rect(0f, 
                              yHeight, 
                              SCROLLABLE_AREA.width, 
                              itemgroups[i].totalButtonHeight));
      for(int j=0; j < itemgroups[i].researchItems.Count; j++)
      {
        HeroItem hItem = itemgroups[i].researchItems[j].heroItem;

        // Each item gets its own group, so every overlay below draws at local 0,0 and is clipped
        // to the item box.
        GUI.BeginGroup(itemgroups[i].researchItems[j].boxCoOrds);

        GUI.SetNextControlName(itemgroups[i].id + "_" + j);

				bool isUnderResearch = TEST_DISPLAY_MODE ? (j == 3) : findOutIfHeroItemIsUnderResearch(hItem);
        bool isLocked = hItem.state.blueprintLocked;
        bool isFriendLocked = TEST_DISPLAY_MODE ? (j % 6 == 0) : hItem.state.friendLocked;
        int curLVL = TEST_DISPLAY_MODE ? j % 4 : hItem.state.level;
        Rect boxRect = new Rect(0f,0f,itemgroups[i].researchItems[j].boxCoOrds.width,itemgroups[i].researchItems[j].boxCoOrds.height);
        // Only items that are real, not blueprint-locked, and not under a pop-up lock can be
        // clicked.
        if(hItem.name != "noHeroItem" && !isLocked && !rdScreen.isLockedForPopUp) 
        { 
          // During the tutorial with an emphasis target, every other item is drawn disabled,
          // leaving only the emphasised one clickable.
          if(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial && itemToAddEmphasisTo.Length != 0 && itemgroups[i].researchItems[j].hasEmphasis == false)
          {
            // ignore the button for doing the tutorial research version
            GUI.Label(boxRect, 
                      string.Empty,
                      (isFriendLocked) ? disabledFriendButtonStyle : hItem.isBlueprintItem ? disabledBlueprintButtonStyle : disabledNormalButtonStyle);
          }
          else
          {
            // normal button assignment
            if(GUI.Button(boxRect, 
                          string.Empty, 
                          (isFriendLocked) ? FRIEND_LOCKED_BUTTON_STYLE : hItem.isBlueprintItem ? BLUEPRINT_BUTTON_STYLE : NORMAL_BUTTON_STYLE))
            {
              // Clicks on an item whose level equals numRnDLevels do nothing.
              if(curLVL != hItem.numRnDLevels)
              {
                researchButtonPress(itemgroups[i].researchItems[j].heroItemId);
              }
            }
          }
        }
        else
        {
          // Disabled style priority: blueprint-locked, then friend-locked, then blueprint item,
          // then normal.
          GUI.Label(boxRect, 
                    string.Empty,
                    (isLocked) ? disabledLockedButtonStyle : (isFriendLocked) ? disabledFriendButtonStyle : hItem.isBlueprintItem ? disabledBlueprintButtonStyle : disabledNormalButtonStyle);
        }

        if(!rdScreen.isLockedForPopUp)
        {
          if(checkMouseOvers)
          {
            Rect actualBoxRect = new Rect(0f, 0f, itemgroups[i].researchItems[j].boxCoOrds.width, itemgroups[i].researchItems[j].boxCoOrds.height);
            actualBoxRect.x = containingBox.x + SCROLLABLE_AREA.x + itemgroups[i].researchItems[j].boxCoOrds.x;
            // Converts the item box into mousePoint space: panel origin, plus scroll-area offset,
            // plus the group's top minus the scroll, plus the box offset. When boxes overlap, the
            // last one drawn wins.
            actualBoxRect.y = containingBox.y + SCROLLABLE_AREA.y + (yHeight - scrollPosition.y) + itemgroups[i].researchItems[j].boxCoOrds.y;
            if(actualBoxRect.Contains(mousePoint))
            {
              mouseOver = itemgroups[i].researchItems[j].heroItemId;
            }
          }
        }

        if(!isLocked)
        {
          // The item's own skin is swapped in so the empty label uses that skin's label style,
          // then the panel skin is restored.
          GUI.skin = hItem.hIGUISkin;
          GUI.Label(new Rect(0f, 0f, itemgroups[i].researchItems[j].boxCoOrds.width, itemgroups[i].researchItems[j].boxCoOrds.height), string.Empty);
          GUI.skin = skin;
        }

        if(isUnderResearch)
        {
					int curSlot = rdFacade.getResearchSlot(hItem);
          // Frame index is 100 minus the completed percent. For example, 0.37 gives 63, which is
          // column 3, row 6, an offset of (−246, −492).
          int	animInt = TEST_DISPLAY_MODE ? 30 : 100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(curSlot) * 100f);
          // Negative offsets shift the sheet so the chosen frame lines up with the item group,
          // which clips the rest.
          GUI.BeginGroup(new Rect(((animInt % MINI_UPGRADE_PROGRESS_ANIM_COLOUMS) * -BUTTON_SIZE.x), 
                                   (Mathf.FloorToInt(animInt / MINI_UPGRADE_PROGRESS_ANIM_COLOUMS) * -BUTTON_SIZE.y), 
                                   MINI_UPGRADE_PROGRESS_ANIM_SPRITESHEET_SIZE.x, 
                                   MINI_UPGRADE_PROGRESS_ANIM_SPRITESHEET_SIZE.y), 
																	 string.Empty, 
                                   MINI_UPGRADE_PROGRESS_STYLE_NAME);

          GUI.EndGroup();
        }

        if(itemgroups[i].researchItems[j].hasEmphasis) emphasis.onGUI();

				if(!hItem.state.blueprintLocked)
				{
					// Level 0 is drawn with the 11th pip. For example, level 0 gives index 10,
					// which is column 1, row 3, an offset of (−32, −96); level 5 gives index 4,
					// which is column 1, row 1.
					int lvlToDraw = hItem.state.level == 0 ? 11 : hItem.state.level;
					int animInt = (lvlToDraw-1) % PIP_COLOUMS;
					int yOffsetInt = Mathf.FloorToInt ((float)((lvlToDraw-1) / PIP_COLOUMS));

					// The outer group clips to one 32 by 32 cell; the inner group shifts the pip
					// sheet under it.
					GUI.BeginGroup(PIP_RECT); // clipper
					GUI.BeginGroup(new Rect((animInt * -PIP_RECT.width), yOffsetInt*(-PIP_RECT.height), PIP_SHEET_RECT.width, PIP_SHEET_RECT.height), string.Empty, "itemLvlIconsSmall");
					GUI.EndGroup(); // actual
					GUI.EndGroup(); // clip
				}
        GUI.EndGroup();
      }
      GUI.EndGroup();
      yHeight += itemgroups[i].totalButtonHeight + PADDING;
    }

		// Closes whichever container the earlier branch opened.
		if(!rdScreen.isLockedForPopUp)
    {
      GUI.EndScrollView();
    } else {
      GUI.EndGroup();
    }

    // Draws the title and any other text fields on top, each with its own skin.
    foreach(TextFieldSuperclass txtField in textFields)
    {
      if(!txtField.isVisible) continue;
      GUI.skin = FacadeManager.Instance.getItem(txtField.skinPath).Value.GUISkin;
      GUI.SetNextControlName(txtField.name);
      GUI.Label(txtField.containingBox,
                txtField.labelText,
                txtField.guiStyleName);
    }
    GUI.EndGroup();


    // Handle moving on mouseover function sound
    if(mouseOver.Length != 0)
    {
      // itemOverId changes only while an item is hovered; otherwise it keeps its last value.
      rdScreen.itemOverId = mouseOver;
      if(previousMouseOver != mouseOver)
      {
        // Plays on any change of hovered id, including moving from empty space onto an item.
        FacadeManager.audioFacade.PlaySFX("button_rollover");
      }
    }
  }

  /// <summary>
  /// Hiding clears heroItemFocus in player data before the base call. Showing with a non-empty
  /// focus makes it the emphasis target and rebuilds the list.
  /// </summary>
  public override void setVisiblity(bool isShowing)
  {
    if(!isShowing)
    {
      if(Debug.isDebugBuild) Debug.Log("RnD ItemSelect heroItemFocus reset.");
      pdf.getItem("heroItemFocus").Value.String = string.Empty;
    }
    else
    {
      if(!string.IsNullOrEmpty(pdf.getItem("heroItemFocus").Value.String))
      {
        if(Debug.isDebugBuild) Debug.Log("Adding Emphasis to : " + pdf.getItem("heroItemFocus").Value.String);
        itemToAddEmphasisTo = pdf.getItem("heroItemFocus").Value.String;
        updateButtonList();
      }
    }
    base.setVisiblity(isShowing);

    // After hiding, all emphasis flags are cleared and the target is emptied; this needs
    // itemgroups to exist.
    if(!isShowing && itemToAddEmphasisTo.Length != 0)
    {
      // reset all the emphasis
      for(int i=0; i<itemgroups.Count; i++)
        for(int j=0; j<itemgroups[i].researchItems.Count; j++)
          itemgroups[i].researchItems[j].hasEmphasis = false;

      itemToAddEmphasisTo = string.Empty;
      if(Debug.isDebugBuild) Debug.Log("Item to add emphasis to reset.");
    }
  }

  /// <summary>
  /// Returns a new ButtonSuperclass named with the hovered item id, or null when nothing is
  /// hovered; no drawn control is returned.
  /// </summary>
  public override ButtonSuperclass getButtonOver(Vector2 absPos)
  {
    if(string.IsNullOrEmpty(mouseOver)) return null;
    ButtonSuperclass button = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
    button.name = mouseOver;
    return button;
  }

  /// <summary>
  /// Ignored while a pop-up or help dialog is showing. An item that already has a slot reopens that
  /// slot; otherwise the first of slots 0 to 2 that is not researching is used. When all three
  /// slots are busy, nothing happens.
  /// </summary>
  private void researchButtonPress(string heroItemSelected)
  {
    if(rdScreen.isLockedForPopUp || FacadeManager.screenFacade.isHelpDialogShowing()) return;
    int slot = rdFacade.getResearchSlot(hiFacade[heroItemSelected]);
    if(slot != -1)
    {
      FacadeManager.audioFacade.PlaySFX("button_click");
      TreeItem emptySlotChosen = FacadeManager.Instance.getItem("events.RD.showPopUp");
      // Slot and item id are written into the event item before it is dispatched. The screen then
      // gets the lock event.
      emptySlotChosen.getItem("slot").Value.Int = slot;
      emptySlotChosen.getItem("heroItemId").Value.String = heroItemSelected;
      FacadeManager.Instance.publicDispatchEvent(emptySlotChosen);
      rdScreen.receiveEvent(FacadeManager.Instance.getItem("events.RD.lock"));
      
      return;
    }
    for(int i=0; i<3; i++)
    {
      if(!rdFacade.slotIsResearching(i))
      {
        FacadeManager.audioFacade.PlaySFX("button_click");
        TreeItem emptySlotChosen = FacadeManager.Instance.getItem("events.RD.showPopUp");
        emptySlotChosen.getItem("slot").Value.Int = i;
        emptySlotChosen.getItem("heroItemId").Value.String = heroItemSelected;
        FacadeManager.Instance.publicDispatchEvent(emptySlotChosen);
        rdScreen.receiveEvent(FacadeManager.Instance.getItem("events.RD.lock"));
        
        return;
      }
    }
  }

  private bool findOutIfHeroItemIsUnderResearch(HeroItem heroItemToTest)
  {
    // An item counts as under research whenever rdFacade returns a slot other than −1.
    return (rdFacade.getResearchSlot(heroItemToTest) == -1)
             ? false
             : true;
  }

  /// <summary>
  /// Only a single-element path with doAdd set passes an emphasis target on, popping it. Otherwise
  /// only the target string is cleared, without rebuilding the list or resetting flags.
  /// </summary>
  public override void addRemoveEmphasisOn(Stack<string> path, bool doAdd)
  {
    if(path.Count != 1 || !doAdd)
    {
      itemToAddEmphasisTo = string.Empty;
    }
    else
    {
      addRemoveEmphasisOn(path.Pop(), doAdd);
    }
  }

  public void addRemoveEmphasisOn(string itemName, bool doAdd)
  {
    // Needs the scene's player to carry a GameItem_PlayerSkeleton component.
    GameItem_PlayerSkeleton playerSkeleton = FacadeManager.gameSceneFacade.findPlayer().gameObject.GetComponent(typeof(GameItem_PlayerSkeleton)) as GameItem_PlayerSkeleton;

    // "Gun" and "Boot" resolve to the names of the player's long-range and left-foot hero items;
    // any other value is used as the item id as given.
    switch (itemName) {
		case "Gun":
			itemToAddEmphasisTo = playerSkeleton.longRangedHeroItem.name;
			break;
		case "Boot":
			itemToAddEmphasisTo = playerSkeleton.leftFootHeroItem.name;
			break;
		default :
			itemToAddEmphasisTo = itemName;
			break;
    }
    // Rebuilds the list so the new target is flagged, scrolled to and highlighted.
    updateButtonList ();
  }

}
