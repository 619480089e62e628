/*
 * Shows the details of the hero item currently hovered on the research screen: its name, level
 * pips, two animated stat bars, research time, cost, buy-now price and a location image. init
 * builds the child labels and bars and then loads the item named by rdScreen.itemOverId. update
 * calls updateItemInfo again whenever that id changes, and while the item sits in a research slot
 * it refreshes the remaining time and buy-now price every frame. lastHeroItemId is the shared
 * state: updateItemInfo sets it, and update, updateResearchFields and onGUI use it to look the
 * item up again through the hero item facade. onGUI draws the item image and the location texture
 * straight with GUI calls.
 */
using UnityEngine;

public class RD_ItemInfo_ComponentGroup : AnimatedComponentGroup
{
	
	// STATICS
	static float MAX_BAR_WIDTH = 181;
	/// <summary>
	/// Speed passed to every bar move call, both when the bars collapse to zero and when they grow
	/// to their new widths.
	/// </summary>
	static float BAR_MOVE_SPEED = 5;
	
	
	static Rect ITEM_IMAGE_BOX = new Rect(16f, 39f, 200f, 101f);
	static string ITEM_IMAGE_BOX_DEFAULT_STYLE = "itemInfoBG";
	static string ITEM_IMAGE_BOX_BLUEPRINT_STYLE = "bpInfoBG";
	static string ITEM_IMAGE_BOX_FRIEND_LOCKED_STYLE = "friendInfoLockedBG";
	static string ITEM_IMAGE_BOX_LOCKED_STYLE = "itemInfoBoxBlueprint";
	/// <summary>
	/// A square as tall as the image box, centred across it: x = 16 + (200 - 101) / 2 = 65.5, y =
	/// 39, size 101 by 101.
	/// </summary>
	static Rect ITEM_IMAGE = new Rect(ITEM_IMAGE_BOX.x + (ITEM_IMAGE_BOX.width - ITEM_IMAGE_BOX.height ) / 2, ITEM_IMAGE_BOX.y,ITEM_IMAGE_BOX.height,ITEM_IMAGE_BOX.height);
	
	static Rect LOCATION_IMAGE_BOX = new Rect(16f, 312f, 200f, 110f);
	/// <summary>
	/// The location texture is wider than its 200-wide box, so onGUI shifts it left by (300 - 200)
	/// / 2 = 50 to centre it and lets the group clip the sides.
	/// </summary>
	static Vector2 LOCATION_IMAGE_TEXTURE_SIZE = new Vector2(300,200);	
	
	
	//--------------- CLASS VARS -------------------
	ResearchAndDevelopmentScreen rdScreen;
	
	
	// ------ TEXT FIELDS -------
	TextFieldSuperclass itemNameLbl;
	TextFieldSuperclass itemCostTopLbl;
	TextFieldSuperclass itemLblTIME_VALUE;
	TextFieldSuperclass itemLblCOST_VALUE;
	TextFieldSuperclass itemLblLOCATION_VALUE;
	
	TextFieldSuperclass itemLblBUYNOW;
	TextFieldSuperclass itemLblBUYNOW_VALUE;
	
	TextFieldSuperclass itemLblDMG;
	TextFieldSuperclass itemLblATK;
	TextFieldSuperclass itemLblRNG;
	TextFieldSuperclass itemLblAMR;
	TextFieldSuperclass itemLblAGL;
	
	// c/s for bars
	Rect bar1BGRect = new Rect(24f, 195f, 185f, 11f);
	/// <summary>
	/// Each bar starts at width 0, inset 2 pixels inside its background (26 against 24, 197 against
	/// 195) and 7 high inside the 11-high background; updateItemInfo changes only the width.
	/// </summary>
	Rect bar1Rect 	= new Rect(26f, 197f, 0f, 7f);
	
	Rect bar2BGRect = new Rect(24f, 219f, 185f, 11f);
	Rect bar2Rect 	= new Rect(26f, 221f, 0f, 7f);
	
	/// <summary>
	/// Id of the item now shown; update compares it with rdScreen.itemOverId to spot a change, and
	/// onGUI draws nothing while it is null or empty.
	/// </summary>
	string lastHeroItemId;
	
	ComponentGroup barBG1;
	ComponentGroup bar1;
	ComponentGroup bar1Increase;
	
	ComponentGroup barBG2;
	ComponentGroup bar2Increase;
	ComponentGroup bar2;
	
	AnimatedComponentGroup lvlPips;
	
	ComponentGroup itemBG;
	
	ResearchAndDevelopmentFacade rdFacade;
	HeroItemFacade hIFacade;
	
	// --------- INIT ---------
	public override void init (string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName, int fPS)
	{
		base.init (name, parentScreen, box, labelText, skinPath, guiStyleName, fPS);
		
		// The cast throws if the parent screen is of any other type, because this group reads
		// itemOverId from it.
		rdScreen = (ResearchAndDevelopmentScreen)parentScreen;
		rdFacade = FacadeManager.dataFacade.rndFacade;
		hIFacade = FacadeManager.dataFacade.heroItemFacade;
		
		// --------- TEXT FIELDS -----------
			// top
		TextFieldSuperclass itemNameField = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemNameField.init("itemNameLbl", name, parentScreen.screenName, new Rect(25,13,185,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemNameField);
		
		itemBG = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		itemBG.init("itemCostBG", parentScreen, ITEM_IMAGE_BOX, string.Empty, skinPath, ITEM_IMAGE_BOX_DEFAULT_STYLE);
		addComponentGroup(itemBG);
		
		itemCostTopLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemCostTopLbl.init("itemCostTopLbl", name, parentScreen.screenName, new Rect(106f,44f,100,20),string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemCostTopLbl);
		
		itemNameLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		// Although registered under the key itemLblLVL, this label receives the item name in
		// updateItemInfo.
		itemNameLbl.init("itemLblLVL",name,parentScreen.screenName,new Rect(24f, 146f, 190f, 20f), string.Empty, skinPath, "blueLbl");
		addTextfield(itemNameLbl);
		
		lvlPips = ScriptableObject.CreateInstance(typeof( AnimatedComponentGroup )) as AnimatedComponentGroup;
		// lvlPips is not passed to addComponentGroup, so setVisiblity and onGUI forward visibility
		// and drawing to it by hand.
		lvlPips.init("lvlPips", parentScreen, new Rect(0f,0f,42f,42f), string.Empty, skinPath, "blankStyle", 1);
		
		// The strip has 11 frames; updateItemInfo stops on frame lvl, or on frame 11 when the
		// level is 0.
		lvlPips.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0f,0f,126f,168f), "itemLvlIcons", 11);
		
		
		
		// DAMAGE BAR
		barBG1 = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		barBG1.init("bar1BG", parentScreen, bar1BGRect, string.Empty, skinPath, "statBarBG");
		addComponentGroup(barBG1);
		
		bar1Increase = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		// Each increase bar is added before its plain bar and starts from the same rect, so the
		// two overlap; the increase bar is sized to the next-level value and the plain bar to the
		// current value.
		bar1Increase.init("dmgBar1Increase", parentScreen, bar1Rect, string.Empty, skinPath, "positiveItemStatBar");
		addComponentGroup(bar1Increase);
		
		bar1 = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		bar1.init("dmgBar1", parentScreen, bar1Rect, string.Empty, skinPath, "statBar");
		addComponentGroup(bar1);
		
		// ATTACK BAR
		barBG2 = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		barBG2.init("bar2BG", parentScreen, bar2BGRect, string.Empty, skinPath, "statBarBG");
		addComponentGroup(barBG2);
		
		bar2Increase = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		bar2Increase.init("dmgBar2Increase", parentScreen, bar2Rect, string.Empty, skinPath, "positiveItemStatBar");
		addComponentGroup(bar2Increase);
		
		bar2 = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		bar2.init("dmgBar2", parentScreen, bar2Rect, string.Empty, skinPath, "statBar");
		addComponentGroup(bar2);
		
		// more labels
		
		itemLblDMG = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblDMG.init("itemLblDMG",name,parentScreen.screenName,new Rect(24f, 184f, 100f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblDMG);
		
		itemLblATK = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblATK.init("itemLblATK",name,parentScreen.screenName,new Rect(24f, 208f, 100f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblATK);
		
		itemLblRNG = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		// RNG sits at the same spot as ATK, and AMR and AGL sit almost on top of DMG and ATK;
		// updateItemInfo hides all five and shows only the pair that fits the item type.
		itemLblRNG.init("itemLblRNG",name,parentScreen.screenName,new Rect(24f, 208f, 100f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblRNG);
		
		itemLblAMR = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblAMR.init("itemLblAMR",name,parentScreen.screenName,new Rect(24f, 185f, 100f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblAMR);
		
		itemLblAGL = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblAGL.init("itemLblAGL",name,parentScreen.screenName,new Rect(24f, 209f, 100f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblAGL);
		
		// ---- BOTTOM ITEMS ------
		
		
		TextFieldSuperclass itemLblTIME = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblTIME.init("itemLblTIME",name,parentScreen.screenName,new Rect(24f, 252f, 100f, 20f), string.Empty, skinPath, "blueLbl");
		addTextfield(itemLblTIME);
		
		itemLblTIME_VALUE = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblTIME_VALUE.init("itemLblTIME_VALUE",name,parentScreen.screenName,new Rect(111f, 252f, 100f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemLblTIME_VALUE);
		
		
		TextFieldSuperclass itemLblCOST = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblCOST.init("itemLblCOST",name,parentScreen.screenName,new Rect(24f, 268f, 100f, 20f), string.Empty, skinPath, "blueLbl");
		addTextfield(itemLblCOST);
		
		itemLblCOST_VALUE = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblCOST_VALUE.init("itemLblCOST_VALUE",name,parentScreen.screenName,new Rect(111f, 268f, 100f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemLblCOST_VALUE);
		
		itemLblBUYNOW = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblBUYNOW.init("itemLblBUYNOW",name,parentScreen.screenName,new Rect(24f, 284f, 100f, 20f), string.Empty, skinPath, "blueLbl");
		addTextfield(itemLblBUYNOW);
		
		
		itemLblBUYNOW_VALUE = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblBUYNOW_VALUE.init("itemLblBUYNOW_VALUE",name,parentScreen.screenName,new Rect(111f, 284f, 100f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemLblBUYNOW_VALUE);
		
		
		TextFieldSuperclass itemLblLOCATION = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblLOCATION.init("itemLblLOCATION",name,parentScreen.screenName,new Rect(24f, 304f, 100f, 20f), string.Empty, skinPath, "blueLbl");
		addTextfield(itemLblLOCATION);
		
		itemLblLOCATION_VALUE = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		itemLblLOCATION_VALUE.init("itemLblLOCATION_VALUE",name,parentScreen.screenName,new Rect(111f, 300f, 100f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		
		// rdScreen.itemOverId must be non-null here, because updateItemInfo reads its Length.
		updateItemInfo( rdScreen.itemOverId );
	}
	
	// --------- UPDATE ---------
	
	public override void update ()
	{
		base.update ();
		
		if (lastHeroItemId != rdScreen.itemOverId)
		{
			// Ids that are "NotValid", null or empty are ignored, so when the hover ends the panel
			// keeps showing the last item.
			if (rdScreen.itemOverId != "NotValid" && rdScreen.itemOverId != null && rdScreen.itemOverId.Length > 0 )
			{
				updateItemInfo( rdScreen.itemOverId );
			}
		}
		
		if (lastHeroItemId != null && lastHeroItemId.Length > 0)
		{
			// getResearchSlot returns -1 when the item is not being researched; any other slot
			// means the live fields need refreshing this frame.
			int slot = rdFacade.getResearchSlot( hIFacade[lastHeroItemId] );
			
			if (slot != -1)
			{
				updateResearchFields();
			}
		}
	}
	
	/// <summary>
	/// Overwrites the time, cost and buy-now labels that updateItemInfo filled in, for an item that
	/// is being researched. Buy-now is ceil(rndCost[level] * slot percentage); for example rndCost
	/// 250 at 0.37 gives 92.5, which shows as 93.
	/// </summary>
	void updateResearchFields()
	{
		int slot = rdFacade.getResearchSlot( hIFacade[lastHeroItemId] );
		
		itemLblTIME_VALUE.labelText = FacadeManager.dataFacade.getTimeText( rdFacade.getSlotResearchSecondsRemaining(slot), true );
		// A running research has already been paid for, so the cost label shows the localised
		// "paid" text instead of a number.
		itemLblCOST_VALUE.labelText = localisationGroup.getItem("paid").Value.String;
		
		
		int lvl = hIFacade[lastHeroItemId].state.level;
		
		float totalCost = hIFacade[lastHeroItemId].rndCost[ lvl ];
		
		int cost = Mathf.CeilToInt( totalCost * rdFacade.getSlotResearchPercentage(slot));
		
		itemLblBUYNOW_VALUE.labelText = cost + "";
	}
	
	// --------- ON VISIBLITY ---------
	
	public override void setVisiblity (bool isShowing)
	{
		base.setVisiblity (isShowing);
		// lvlPips is not a registered child, so base.setVisiblity does not reach it.
		lvlPips.setVisiblity (isShowing);
		
		if (isShowing)
		{
			// Reloads on show so the panel matches the currently hovered item.
			updateItemInfo( rdScreen.itemOverId );
		}
	}
	
	public void updateItemInfo()
	{
		// Redraws the last item shown; lastHeroItemId must be non-null because the overload reads
		// its Length.
		updateItemInfo( lastHeroItemId );
	}
	
	// ---------- UPDATE ITEM INFO ---------
	
	public void updateItemInfo(string itemId)
	{
		// All four bars first animate back to zero width. They stay there when the item has no
		// stat type or a zero maximum, and the moves at the end of this method set new targets
		// otherwise.
		bar1.move(new Rect(bar1.containingBox.x, bar1.containingBox.y, 0, bar1.containingBox.height), BAR_MOVE_SPEED);
		bar1Increase.move(new Rect(bar1Increase.containingBox.x, bar1Increase.containingBox.y, 0, bar1Increase.containingBox.height), BAR_MOVE_SPEED);
		bar2.move(new Rect(bar2.containingBox.x, bar2.containingBox.y, 0, bar2.containingBox.height), BAR_MOVE_SPEED);
		bar2Increase.move(new Rect(bar2Increase.containingBox.x, bar2Increase.containingBox.y, 0, bar2Increase.containingBox.height), BAR_MOVE_SPEED);
		
		// All stat labels are hidden here, and the branch for the item type shows its own pair
		// again.
		itemLblDMG.setVisiblity(false);
		itemLblRNG.setVisiblity(false);
		itemLblATK.setVisiblity(false);
		itemLblAGL.setVisiblity(false);
		itemLblAMR.setVisiblity(false);
		
		string itemName 		= string.Empty;
		string researchTime		= string.Empty;
		string itemCostNow 		= string.Empty; 
		string itemCostBuyNow 	= string.Empty;
		
		// An empty id skips everything below, so the name, time and cost labels are cleared, while
		// the pips and background keep their last state.
		if (itemId.Length > 0)
		{
			// look up the localised item name
			TreeItem localeItem = FacadeManager.Instance.getItem("localisation.heroItems." + itemId);
			
			if (localeItem == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("No localisation for item [" + itemId + "]");
			}
			else
			{
				itemName = localeItem.getItem("name").Value.String;
			}
			
			
			// show the right name
			if (itemName.Length == 0)
			{
				// With no localised name, the id itself is passed to DeCamelString and shown
				// instead.
				itemName = ScreenFacade.DeCamelString( itemId );
			}
			
			
			HeroItem heroItem = hIFacade[itemId];
			
			if (heroItem == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("No heroItem for [" + itemId + "], unable to show info.");
				// Returning here leaves the labels and lastHeroItemId as they were, with the bars
				// already collapsing and the stat labels hidden.
				return;
			}
			
			int lvl = heroItem.state.level;
			
			// A level equal to numRnDLevels means nothing is left to research, and -1 marks this
			// so the labels show "-". Any lower level indexes the arrays, so they need at least
			// numRnDLevels entries.
			int cost = (lvl == heroItem.numRnDLevels) ? -1 : heroItem.rndStartCost[ lvl ];
			float time = (lvl == heroItem.numRnDLevels) ? -1 : heroItem.rndTime[ lvl ];
			
			// rndTime is multiplied by 60 before getTimeText; for example 2.5 gives 150.
			researchTime 	= (time == -1) ? "-" : FacadeManager.dataFacade.getTimeText( Mathf.FloorToInt(time * 60f), false );
			
			itemCostNow		= (cost == -1) ? "-" : cost + "";
			// Buy-now adds rndCost[lvl] to the start cost; for example 300 + 100 shows "400". The
			// ternary reads rndCost only when the item is below its top level.
			itemCostBuyNow	= (cost == -1) ? "-" : (heroItem.rndCost[ lvl ] + cost) + "";
			
			
			if (heroItem.name != "noHeroItem")
			{	
				lvlPips.setVisiblity(true);
				// Level 0 shows frame 11, and levels 1 and above show the frame of the same
				// number.
				lvlPips.goToAndStop(EAnimationState.MAIN_LOOP, (lvl == 0) ? 11 : lvl);
			}
			else
			{
				lvlPips.setVisiblity(false);
			}	
			
			
			// The checks run in order, so a blueprint lock wins over a friend lock, which wins
			// over the blueprint-item style; only an unlocked, non-blueprint item gets the default
			// background.
			itemBG.guiStyleName = (heroItem.state.blueprintLocked)  ? ITEM_IMAGE_BOX_LOCKED_STYLE : (heroItem.state.friendLocked) ? ITEM_IMAGE_BOX_FRIEND_LOCKED_STYLE : (heroItem.isBlueprintItem) ? ITEM_IMAGE_BOX_BLUEPRINT_STYLE : ITEM_IMAGE_BOX_DEFAULT_STYLE;
			
			
			// sort out the numbers
			float currentValue = 0;
			float incValue = 0;
			float highestVal1 = 0;
			
			float currentValue2 = 0;
			float incValue2 = 0;
			float highestVal2 = 0;
			
			// Armour items look up their increase values at lvl + 2, while melee and gun items use
			// lvl + 1.
			if (heroItem.isArmourItem)
			{
				itemLblAMR.setVisiblity(true);
				itemLblAGL.setVisiblity(true);
				
				currentValue = heroItem.stats.Armour;
				incValue = heroItem.stats.ArmourAtLevel(lvl + 2);
				highestVal1 = FacadeManager.dataFacade.heroItemFacade.highestArmour;
				
				currentValue2 = heroItem.stats.Repair;
				incValue2 = heroItem.stats.RepairAtLevel(lvl+2); 
				highestVal2 = FacadeManager.dataFacade.heroItemFacade.highestRepair;
			}
			else if (heroItem.isMeleeItem)
			{
				itemLblDMG.setVisiblity(true);
				itemLblATK.setVisiblity(true);
				
				currentValue = heroItem.stats.Damage;
				incValue = heroItem.stats.DamageAtLevel(lvl+1);
				highestVal1 = FacadeManager.dataFacade.heroItemFacade.highestMeleeDamage;
				
				currentValue2 = heroItem.stats.Attack;
				incValue2 = heroItem.stats.AttackAtLevel(lvl+1);
				highestVal2 = FacadeManager.dataFacade.heroItemFacade.highestMeleeAttack;
			}
			else if (heroItem.isGunItem)
			{
				itemLblDMG.setVisiblity(true);
				itemLblRNG.setVisiblity(true);
				
				currentValue = heroItem.stats.Damage;
				incValue = heroItem.stats.DamageAtLevel(lvl+1);
				highestVal1 = FacadeManager.dataFacade.heroItemFacade.highestGunDamage;
				
				currentValue2 = heroItem.stats.Range;
				incValue2 = heroItem.stats.RangeAtLevel(lvl+1);
				highestVal2 = FacadeManager.dataFacade.heroItemFacade.highestGunRange;
			}
			
			// Each width is MAX_BAR_WIDTH times the value over the highest value of its kind. For
			// example, damage 30, next-level damage 45 and a highest of 90 give widths of 60.3 and
			// 90.5. Both maximums must be non-zero to avoid dividing by zero; item types outside
			// the three branches keep zero maximums, so their bars stay collapsed.
			if (highestVal1 != 0 && highestVal2 != 0)
			{
				bar1Increase.move(new Rect(bar1Increase.containingBox.x, bar1Increase.containingBox.y, MAX_BAR_WIDTH * (incValue/highestVal1), bar1Increase.containingBox.height), BAR_MOVE_SPEED);
				bar1.move(new Rect(bar1.containingBox.x, bar1.containingBox.y, MAX_BAR_WIDTH * (currentValue/highestVal1), bar1.containingBox.height), BAR_MOVE_SPEED);
				
				bar2Increase.move(new Rect(bar2Increase.containingBox.x, bar2Increase.containingBox.y, MAX_BAR_WIDTH * (incValue2/highestVal2), bar2Increase.containingBox.height), BAR_MOVE_SPEED);
				bar2.move(new Rect(bar2.containingBox.x, bar2.containingBox.y, MAX_BAR_WIDTH * (currentValue2/highestVal2), bar2.containingBox.height), BAR_MOVE_SPEED);
			}
		}
		
		
		itemNameLbl.labelText = itemName;
		
		itemCostTopLbl.labelText = itemCostNow;
		itemLblTIME_VALUE.labelText = researchTime;
		itemLblCOST_VALUE.labelText = itemCostNow;
		itemLblBUYNOW_VALUE.labelText = itemCostBuyNow;
		
		// The id is stored even when it is empty, so update stops calling this method until
		// rdScreen.itemOverId changes.
		lastHeroItemId = itemId;
		
		// For an item being researched, the live time, "paid" text and remaining buy-now price
		// replace the static values set above.
		if (rdFacade.getResearchSlot( hIFacade[itemId] ) != -1)
		{
			updateResearchFields();
		}
	}
	
	
	public override void onGUI ()
	{
		base.onGUI ();
		// draw item
		
		if (lastHeroItemId == null || lastHeroItemId.Length == 0)
			return;
		
		// The facade is looked up here by its tree path, not read from the hIFacade field.
		HeroItemFacade heroItemFacade = (HeroItemFacade) FacadeManager.Instance.getItem("facades.dataFacade.heroItemFacade");
		
		HeroItem lastHeroItem = heroItemFacade[lastHeroItemId];
		
		
		// A blueprint-locked item draws no image; the locked background style chosen in
		// updateItemInfo fills that space.
		if (!lastHeroItem.state.blueprintLocked)
		{
			Rect r = new Rect(ITEM_IMAGE.x + containingBox.x, ITEM_IMAGE.y + containingBox.y, ITEM_IMAGE.height, ITEM_IMAGE.height);
			
			GUISkin prevSkin = GUI.skin;
			
			// The empty label draws whatever the item's own skin gives its label style. The
			// previous skin is restored straight after, so GUI drawn later is unaffected.
			GUI.skin = lastHeroItem.hIGUISkin;
			
			GUI.Label(r, "");
			
			GUI.skin = prevSkin;
		}
		
		
		
		// draw location
		Rect box = LOCATION_IMAGE_BOX;
		box.x += containingBox.x;
		box.y += containingBox.y;
		
		// The group clips the wider location texture to the box, and the label inside starts at x
		// = -50 so the texture is centred.
		GUI.BeginGroup(box);
		
		GUI.Label(new Rect(-(LOCATION_IMAGE_TEXTURE_SIZE.x - LOCATION_IMAGE_BOX.width)/2,0, LOCATION_IMAGE_TEXTURE_SIZE.x, LOCATION_IMAGE_TEXTURE_SIZE.y), lastHeroItem.location.texture);
		
		GUI.EndGroup();
		
		
		// lvlPips sits 5 pixels up and left of the image box origin (16, 39). It is moved every
		// frame so it follows this group's containingBox.
		lvlPips.containingBox.x = this.containingBox.x + 16 - 5;
		lvlPips.containingBox.y = this.containingBox.y + 39 - 5;
		lvlPips.onGUI();
	}
}
