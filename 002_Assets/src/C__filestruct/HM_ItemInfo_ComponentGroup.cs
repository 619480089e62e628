/*
 * Shows the details of one hero item in a Hero Manager panel: its name, level pips, preview image,
 * two animated stat bars, R&D time and cost figures, and a location picture. init builds every
 * child widget and must run before anything else. updateItemInfo then fills them for an item id
 * and stores it in lastHeroItemId, which onGUI and updateResearchFields read back. The stat bars
 * compare the shown item against the item whose id the HeroManagerScreen parent holds as current.
 * The level pips are kept out of the child lists, so their visibility and drawing are passed to
 * them by hand.
 */
using UnityEngine;
using ZALVITIA;
using System;

public class HM_ItemInfo_ComponentGroup : AnimatedComponentGroup{

	/// <summary>
	/// Full bar width for a stat equal to the facade's highest value. The background rects are 185
	/// wide from x 24 and the bars start at x 26, so 185 - 4 = 181 leaves a 2 pixel margin on each
	/// side, as the 11 versus 7 heights do vertically.
	/// </summary>
	private static float MAX_BAR_WIDTH = 181.0f;
	private static float BAR_MOVE_SPEED = 5.0f;
	
	/// <summary>
	/// Each stat uses three overlapping bars. The neutral one covers the shared part, and the
	/// positive and negative ones cover any gain or loss against the current item (see setBar).
	/// </summary>
	private static string BAR_STYLE = "statBar";
	private static string BAR_STYLE_POSITIVE = "positiveItemStatBar";
	private static string BAR_STYLE_NEGATIVE = "negativeItemStatBar";
	
	private static Rect ITEM_IMAGE_BOX = new Rect(  16, 39, 200, 101);
	private static string ITEM_IMAGE_BOX_DEFAULT_STYLE = "itemInfoBG";
	private static string ITEM_IMAGE_BOX_BLUEPRINT_STYLE = "bpInfoBG";
	private static string ITEM_IMAGE_BOX_FRIEND_LOCKED_STYLE = "friendInfoLockedBG";
	
	private static Rect LOCATION_IMAGE_BOX = new Rect( 16, 312, 200, 110);
	/// <summary>
	/// Size the location texture is drawn at. It is wider than LOCATION_IMAGE_BOX, so onGUI centres
	/// it and the group clips the overflow.
	/// </summary>
	private static Vector2 LOCATION_IMAGE_TEXTURE_SIZE = new Vector2( 300, 200 );
	
	/// <summary>
	/// A square whose side is the box height, centred horizontally: x = 16 + (200 - 101) / 2 =
	/// 65.5, y 39, 101 by 101. onGUI adds containingBox to it before drawing.
	/// </summary>
	private static Rect ITEM_IMAGE = new Rect( ITEM_IMAGE_BOX.x + ( ITEM_IMAGE_BOX.width - ITEM_IMAGE_BOX.height ) / 2.0f, ITEM_IMAGE_BOX.y, ITEM_IMAGE_BOX.height, ITEM_IMAGE_BOX.height );
	
	private TextFieldSuperclass itemNameLbl;
	private TextFieldSuperclass itemCostTopLbl;
	private TextFieldSuperclass itemLblTIME_VALUE;
	private TextFieldSuperclass itemLblCOST_VALUE;
	private TextFieldSuperclass itemLblBUYNOW_VALUE;
	private TextFieldSuperclass itemLblLOCATION_VALUE;
	private TextFieldSuperclass itemLblDMG;
	private TextFieldSuperclass itemLblATK;
	private TextFieldSuperclass itemLblRNG;
	private TextFieldSuperclass itemLblAMR;
	private TextFieldSuperclass itemLblAGL;
	
	/// <summary>
	/// Source of currentHeroItemID, the item each stat bar is compared against.
	/// </summary>
	private HeroManagerScreen hmScreen;
	private string itemOver;
	/// <summary>
	/// Id passed to the latest updateItemInfo call, and read by updateItemInfo(),
	/// updateResearchFields and onGUI. It is null until the first update, and onGUI skips drawing
	/// while it is null or empty.
	/// </summary>
	private string lastHeroItemId;
	
	public TextFieldSuperclass value1Lbl;
	public TextFieldSuperclass value2Lbl;
	
	private ComponentGroup barBG1;
	private ComponentGroup bar1;
	private ComponentGroup bar1Positive;
	private ComponentGroup bar1Negative;
	private ComponentGroup barBG2;
	private ComponentGroup bar2;
	private ComponentGroup bar2Positive;
	private ComponentGroup bar2Negative;
	
	/// <summary>
	/// Not registered through addComponentGroup, so setVisiblity and onGUI drive it directly.
	/// </summary>
	private AnimatedComponentGroup lvlPips;
	private ComponentGroup itemBG;
	
	private ResearchAndDevelopmentFacade rdFacade;
	private HeroItemFacade hIFacade;
	
	/// <summary>
	/// Bars start with zero width and grow only through the move calls in updateItemInfo and
	/// setBar.
	/// </summary>
	private Rect  bar1BGRect = new Rect(24,195,185,11);
	private Rect bar1Rect = new Rect(26,197,0, 7);
	
	private Rect  bar2BGRect = new Rect(24,219,185,11);
	private Rect bar2Rect = new Rect(26,221,0, 7);
	
	
	/// <summary>
	/// Builds every child label and bar with ScriptableObject.CreateInstance followed by its own
	/// init, and registers most of them through addTextfield or addComponentGroup. parentScreen
	/// must be a HeroManagerScreen, or the cast below throws. All labels start empty, and both
	/// facades are cached here for later updates.
	/// </summary>
	public override void init( string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName , int FPS){
    	 
		base.init(name, parentScreen, box, labelText, skinPath, guiStyleName, FPS);		
		
		this.hmScreen = (HeroManagerScreen)parentScreen;
		
		rdFacade = FacadeManager.dataFacade.rndFacade;
		hIFacade = FacadeManager.dataFacade.heroItemFacade;
		
		TextFieldSuperclass itemName = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemName.init("itemNameLbl", name, parentScreen.screenName, new Rect(25,13,185,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemName);
		
		itemBG = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		itemBG.init( "itemCostBG", parentScreen, ITEM_IMAGE_BOX, string.Empty, skinPath, ITEM_IMAGE_BOX_DEFAULT_STYLE );
		addComponentGroup( itemBG );
		
		itemCostTopLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemCostTopLbl.init("itemCostTopLbl", name, parentScreen.screenName, new Rect(96,42,100,20), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemCostTopLbl);
		
		itemNameLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemNameLbl.init("itemLblLVL", name, parentScreen.screenName, new Rect(24,146,190,20), string.Empty, skinPath, "blueLbl");
		addTextfield(itemNameLbl);
		
		lvlPips = (AnimatedComponentGroup)ScriptableObject.CreateInstance( typeof( AnimatedComponentGroup ) );
		lvlPips.init( "lvlPips", parentScreen, new Rect(  0, 0, 42, 42 ), string.Empty, skinPath, "blankStyle",1 );
		// A single main-loop strip from the itemLvlIcons style. updateItemInfo picks a frame with
		// goToAndStop rather than playing it.
		lvlPips.addAnimation( EAnimationState.MAIN_LOOP, new Rect(  0, 0, 126, 168 ), "itemLvlIcons", 11);
		
		barBG1 = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		barBG1.init( "bar1BG", parentScreen, bar1BGRect, string.Empty, skinPath, "statBarBG" );
		addComponentGroup( barBG1 );
		
		// The positive bar is created before the neutral bar and the negative one after it, and
		// all three share bar1Rect as their starting rect.
		bar1Positive = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		bar1Positive.init( "dmgBar", parentScreen, bar1Rect, string.Empty, skinPath, BAR_STYLE_POSITIVE );
		addComponentGroup( bar1Positive );
		
		bar1 = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		bar1.init( "dmgBar", parentScreen, bar1Rect, string.Empty, skinPath, BAR_STYLE );
		addComponentGroup( bar1 );
		
		bar1Negative = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		bar1Negative.init( "dmgBar", parentScreen, bar1Rect, string.Empty, skinPath, BAR_STYLE_NEGATIVE );
		addComponentGroup( bar1Negative );
		
		barBG2 = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		barBG2.init( "bar2BG", parentScreen, bar2BGRect, string.Empty, skinPath, "statBarBG" );
		addComponentGroup( barBG2 );
		
		bar2Positive = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		bar2Positive.init( "dmgBar", parentScreen, bar2Rect, string.Empty, skinPath, BAR_STYLE_POSITIVE );
		addComponentGroup( bar2Positive );
		
		bar2 = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		bar2.init( "dmgBar", parentScreen, bar2Rect, string.Empty, skinPath, BAR_STYLE );
		addComponentGroup( bar2 );
		
		bar2Negative = (ComponentGroup)ScriptableObject.CreateInstance( typeof( ComponentGroup ) );
		bar2Negative.init( "dmgBar", parentScreen, bar2Rect, string.Empty, skinPath, BAR_STYLE_NEGATIVE );
		addComponentGroup( bar2Negative );
		
		itemLblDMG = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblDMG.init("itemLblDMG", name, parentScreen.screenName, new Rect(24,184,100,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblDMG);
		
		itemLblATK = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblATK.init("itemLblATK", name, parentScreen.screenName, new Rect(24,208,100,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblATK);
		
		
		itemLblRNG = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblRNG.init("itemLblRNG", name, parentScreen.screenName, new Rect(24,208,100,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblRNG);
		
		
		itemLblAMR = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblAMR.init("itemLblAMR", name, parentScreen.screenName, new Rect(24,185,100,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblAMR);
		
		itemLblAGL = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblAGL.init("itemLblAGL", name, parentScreen.screenName, new Rect(24,209,100,20), string.Empty, skinPath, "whiteLbl");
		addTextfield(itemLblAGL);
		
		TextFieldSuperclass itemTIMELbl = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemTIMELbl.init("itemLblTIME", name, parentScreen.screenName, new Rect(24,252,100,20), string.Empty, skinPath, "blueLbl");
		addTextfield(itemTIMELbl);
		
		itemLblTIME_VALUE = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblTIME_VALUE.init("itemLblTIME_VALUE", name, parentScreen.screenName, new Rect(111,252,100,20), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemLblTIME_VALUE);
		
		
		TextFieldSuperclass itemCOSTLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemCOSTLbl.init("itemLblCOST", name, parentScreen.screenName, new Rect(24,268,100,20), string.Empty, skinPath, "blueLbl");
		addTextfield(itemCOSTLbl);
		
		itemLblCOST_VALUE = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblCOST_VALUE.init("itemLblCOST_VALUE", name, parentScreen.screenName, new Rect(111,268,100,20), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemLblCOST_VALUE);
		
		TextFieldSuperclass itemBUYNOWLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemBUYNOWLbl.init("itemLblBUYNOW", name, parentScreen.screenName, new Rect(24,284,100,20), string.Empty, skinPath, "blueLbl");
		addTextfield(itemBUYNOWLbl);
		
		itemLblBUYNOW_VALUE = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblBUYNOW_VALUE.init("itemLblBUYNOW_VALUE", name, parentScreen.screenName, new Rect(111,284,100,20), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(itemLblBUYNOW_VALUE);
		
		TextFieldSuperclass itemLocationLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLocationLbl.init("itemLblLOCATION", name, parentScreen.screenName, new Rect(24,304,100,20), string.Empty, skinPath, "blueLbl");
		addTextfield(itemLocationLbl);
		
		itemLblLOCATION_VALUE = (TextFieldSuperclass)ScriptableObject.CreateInstance( typeof( TextFieldSuperclass ) );
		itemLblLOCATION_VALUE.init("itemLblLOCATION_VALUE", name, parentScreen.screenName, new Rect(111,300,100,20), string.Empty, skinPath, "rightAlignWhiteLbl");
		
    }

	/// <summary>
	/// lvlPips was never registered as a child, so it gets the flag here.
	/// </summary>
	public override void setVisiblity(bool isShowing){
		base.setVisiblity(isShowing);
		lvlPips.setVisiblity(isShowing);
	}
	
	/// <summary>
	/// Overwrites the R&amp;D value labels for an item being researched: time left in its slot, the
	/// localised "paid" text for cost, and a buy-now price scaled by the slot's research
	/// percentage. It reads lastHeroItemId, so updateItemInfo sets that field before calling here.
	/// </summary>
	private void updateResearchFields(){
		int slot = rdFacade.getResearchSlot(hIFacade[lastHeroItemId]);
		
		itemLblTIME_VALUE.labelText = FacadeManager.dataFacade.getTimeText(rdFacade.getSlotResearchSecondsRemaining(slot), true);
		itemLblCOST_VALUE.labelText = localisationGroup.getItem("paid").Value.String;
		
		// Rounded up. rndCost 40 at percentage 0.26 gives 10.4, shown as 11, while 0.25 gives
		// exactly 10.
		int cost =  (int) Mathf.CeilToInt( hIFacade[lastHeroItemId].rndCost[hIFacade[lastHeroItemId].state.level] * rdFacade.getSlotResearchPercentage( slot ) );
		itemLblBUYNOW_VALUE.labelText = cost + "";
	}
	
	/// <summary>
	/// Repeats the last update using the stored id.
	/// </summary>
	public void updateItemInfo(){
		updateItemInfo( lastHeroItemId );
	}
	
	/// <summary>
	/// Resets all six bars to zero width and hides all five stat labels. Then, for a non-empty id,
	/// it reads the item's level and R&amp;D tables, picks the preview style and pips frame, and
	/// sets the two bars for its kind. An item of no listed kind leaves the bars shrinking to zero,
	/// and an empty id leaves every value label blank.
	/// </summary>
	public void  updateItemInfo ( string itemId){
		
		//reset bars
		bar1Positive.move( new Rect( bar1.containingBox.x, bar1.containingBox.y, 0, bar1.containingBox.height ), BAR_MOVE_SPEED);
		// Each target keeps the bar's x, y and height and drops only the width, so a later setBar
		// in this call retargets the same bar.
		bar1.move( new Rect( bar1.containingBox.x, bar1.containingBox.y, 0, bar1.containingBox.height ), BAR_MOVE_SPEED);
		bar1Negative.move( new Rect( bar1.containingBox.x, bar1.containingBox.y, 0, bar1.containingBox.height ), BAR_MOVE_SPEED);
		bar2Positive.move( new Rect( bar2.containingBox.x, bar2.containingBox.y, 0, bar2.containingBox.height ), BAR_MOVE_SPEED);
		bar2.move( new Rect( bar2.containingBox.x, bar2.containingBox.y, 0, bar2.containingBox.height ), BAR_MOVE_SPEED);
		bar2Negative.move( new Rect( bar2.containingBox.x, bar2.containingBox.y, 0, bar2.containingBox.height ), BAR_MOVE_SPEED);
		// Stat labels are shown again only for the kind matched below.
		itemLblDMG.setVisiblity(false);
		itemLblRNG.setVisiblity(false);
		itemLblATK.setVisiblity(false);
		itemLblAGL.setVisiblity(false);
		itemLblAMR.setVisiblity(false);

		string itemTxt = "";
		String itemTIMEValue ="";
		String itemCOSTValue = "";
		string itemBUYValue = "";
		
		if(itemId.Length > 0){
			HeroItem thisHero = hIFacade[itemId];
			
			itemTxt = thisHero.localisedName;
			int level =  thisHero.state.level;
			// A level equal to numRnDLevels has no further R&D step, so -1 marks it and the labels
			// below show "-".
			int cost =  level == thisHero.numRnDLevels ? -1 : thisHero.rndStartCost[ level ];
			float time =  level == thisHero.numRnDLevels ? -1f : thisHero.rndTime[ level ];
			
			// rndTime is scaled by 60 and floored before getTimeText, which updateResearchFields
			// also feeds a seconds count. For example, 2.5 becomes 150.
			itemTIMEValue = time == -1 ? "-" : FacadeManager.dataFacade.getTimeText(Mathf.FloorToInt( time * 60f), false);
			itemCOSTValue = cost == -1 ? "-" : cost + "";
			// The buy-now price is rndCost plus the start cost at the same level, so 30 and 20
			// give 50.
			itemBUYValue = cost == -1 ? "-" : (thisHero.rndCost[ level ] + cost) + "";
			
			if( thisHero.name != "noHeroItem" ){
				lvlPips.setVisiblity( true );
				// The frame is the level itself, except level 0, which uses frame 11.
				lvlPips.goToAndStop( EAnimationState.MAIN_LOOP, level == 0 ? 11 : level ) ;
			}
			else{
				lvlPips.setVisiblity( false );
			}
			
			//item preview
			itemBG.guiStyleName = thisHero.state.friendLocked ? ITEM_IMAGE_BOX_FRIEND_LOCKED_STYLE : thisHero.isBlueprintItem ? ITEM_IMAGE_BOX_BLUEPRINT_STYLE : ITEM_IMAGE_BOX_DEFAULT_STYLE;
			
			//item stats 
			HeroItem playerHero =  hIFacade[ hmScreen.currentHeroItemID ];
			// Kinds are tested in the order armour, melee, gun, so only the first match sets the
			// bars. Each bar compares this item with playerHero and is scaled against the facade's
			// highest value for that stat.
			if( thisHero.isArmourItem ){
				itemLblAMR.setVisiblity( true );
				itemLblAGL.setVisiblity( true );
				
				setBar( bar1, bar1Positive, bar1Negative, FacadeManager.dataFacade.heroItemFacade.highestArmour, thisHero.stats.Armour, playerHero.stats.Armour );
				setBar( bar2, bar2Positive, bar2Negative, FacadeManager.dataFacade.heroItemFacade.highestRepair, thisHero.stats.Repair, playerHero.stats.Repair );
			}
			else if( thisHero.isMeleeItem ){
				itemLblDMG.setVisiblity( true );
				itemLblATK.setVisiblity( true );
				
				setBar( bar1, bar1Positive, bar1Negative, FacadeManager.dataFacade.heroItemFacade.highestMeleeDamage, thisHero.stats.Damage, playerHero.stats.Damage );
				setBar( bar2, bar2Positive, bar2Negative, FacadeManager.dataFacade.heroItemFacade.highestMeleeAttack, thisHero.stats.Attack, playerHero.stats.Attack );

			}
			else if( thisHero.isGunItem ){
				itemLblDMG.setVisiblity( true );
				itemLblRNG.setVisiblity( true );
				setBar( bar1, bar1Positive, bar1Negative, FacadeManager.dataFacade.heroItemFacade.highestMeleeDamage, thisHero.stats.Damage, playerHero.stats.Damage );
				setBar( bar2, bar2Positive, bar2Negative, FacadeManager.dataFacade.heroItemFacade.highestMeleeAttack, thisHero.stats.Range, playerHero.stats.Range );
				
			}
		}
		
		itemNameLbl.labelText = itemTxt;
		itemCostTopLbl.labelText =itemCOSTValue;
		itemLblTIME_VALUE.labelText =itemTIMEValue;
		itemLblCOST_VALUE.labelText =itemCOSTValue;
		itemLblBUYNOW_VALUE.labelText =itemBUYValue;
		
		// Stored before the research check, because updateResearchFields reads the id from this
		// field.
		lastHeroItemId = itemId;
		// if R&D is happening then update the research fields
		if( rdFacade.getResearchSlot( hIFacade[ itemId ] ) != -1 ){
			// A slot other than -1 means the item is in research, and its live figures replace the
			// plain R&D values just written. itemCostTopLbl keeps the start cost.
			updateResearchFields();
		}
	}
	
	/// <summary>
	/// Splits one stat into three bars scaled to MAX_BAR_WIDTH. The neutral bar covers the shorter
	/// of the two lengths, the positive bar fills any surplus of the shown item past the current
	/// one, and the negative bar covers any shortfall. Example with max 100, shown 60, current 40:
	/// the lengths are 108.6 and 72.4, so neutral is 72.4, positive starts at x + 72.4 with width
	/// 36.2, and negative has width 0. Swapping 60 and 40 reverses positive and negative.
	/// maxLengthValue must be nonzero for the ratios.
	/// </summary>
	private void setBar( ComponentGroup bar, ComponentGroup barPositive, ComponentGroup barNegative, float maxLengthValue, float itemOverValue, float itemEquippedValue){
		float normalLength = 0;
		float equippedLength = 0;
		equippedLength = MAX_BAR_WIDTH * ( itemEquippedValue / maxLengthValue );
		normalLength = MAX_BAR_WIDTH * ( itemOverValue / maxLengthValue );
		
		// equippedLength - max(0, equippedLength - normalLength) equals the smaller of the two
		// lengths.
		bar.move( new Rect( bar.containingBox.x, bar.containingBox.y,   equippedLength - Mathf.Max( 0, equippedLength - normalLength ), bar.containingBox.height ), BAR_MOVE_SPEED);
		barPositive.move( new Rect( bar.containingBox.x + equippedLength,bar.containingBox.y, Mathf.Max( 0, normalLength - equippedLength ), bar.containingBox.height ), BAR_MOVE_SPEED);
		barNegative.move( new Rect( bar.containingBox.x + Mathf.Min( normalLength, equippedLength ),bar.containingBox.y, Mathf.Max( 0, equippedLength - normalLength ), bar.containingBox.height ), BAR_MOVE_SPEED);
	
	}
	
	/// <summary>
	/// Draws on top of the base output: the item's preview through its GUISkin, then the location
	/// texture cropped to its box, then the level pips over the preview.
	/// </summary>
	public override void onGUI(){
		base.onGUI();
		if(lastHeroItemId == null || lastHeroItemId.Length == 0)
			return;
		
		// The item is looked up by id on every call, so the drawing follows lastHeroItemId rather
		// than a cached item.
		HeroItem item = ((HeroItemFacade) FacadeManager.Instance.getItem("facades.dataFacade.heroItemFacade"))[lastHeroItemId];
		
		// ITEM_IMAGE is relative to this group, so containingBox is added to get the coordinates
		// GUI.Label uses here.
		Rect itemImageBoxRect = new Rect( ITEM_IMAGE.x + containingBox.x, ITEM_IMAGE.y + containingBox.y, ITEM_IMAGE.width, ITEM_IMAGE.height );
		
		// GUI.Label with empty text draws only what the skin's label style supplies, so the item's
		// skin provides the picture. The old skin is restored afterwards so later GUI calls keep
		// their look.
		GUISkin backupSkin = GUI.skin;
		GUI.skin =  item.hIGUISkin;
		GUI.Label( itemImageBoxRect, string.Empty );
		GUI.skin = backupSkin;
		
		itemImageBoxRect = LOCATION_IMAGE_BOX;
		itemImageBoxRect.x += containingBox.x;
		itemImageBoxRect.y += containingBox.y;
		
		
		// GUI.BeginGroup clips to the box and shifts its origin. Drawing the 300-wide texture at x
		// = -(300 - 200) / 2 = -50 therefore shows its middle 200 pixels and its top 110 rows.
		GUI.BeginGroup( itemImageBoxRect );
		GUI.Label(  new Rect( -( LOCATION_IMAGE_TEXTURE_SIZE.x - LOCATION_IMAGE_BOX.width ) / 2.0f, 0, LOCATION_IMAGE_TEXTURE_SIZE.x, LOCATION_IMAGE_TEXTURE_SIZE.y ), item.location.texture);
		GUI.EndGroup();
		
		// The pips sit 5 pixels up and left of ITEM_IMAGE_BOX's 16, 39 origin. This is set on
		// every call so they track containingBox.
		lvlPips.containingBox.x = containingBox.x + 16f - 5f;
		lvlPips.containingBox.y = containingBox.y + 39f - 5f;
		
		// Drawn last, so the pips appear over the preview image.
		lvlPips.onGUI();
		
	}
	
}
