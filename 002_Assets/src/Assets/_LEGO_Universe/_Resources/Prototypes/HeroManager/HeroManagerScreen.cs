/*
 * Runs the hero manager screen, where the player picks a connector node on the hero and changes
 * the part fitted there. It builds sliding panels, reads the focused node's part, colour slot and
 * rotation from the current avatar, and works out which hero items and which of six rotations are
 * allowed on that node. A "nodesToOptions" event sets nodeFocus and slides the option panels in.
 * The "changeHeroItem" special action then checks the rotation and dispatches a change event for
 * the current skeleton. Buttons store a navigation code before sliding everything out, and the
 * navigate callback acts on it. Each update refreshes the points label and item info, and forwards
 * mouse raycasts to node objects.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class HeroManagerScreen : ScreenSuperclass {
	/// <summary>
	/// Colour slot of the part on the focused node, copied from the node's "colorSlot" value and
	/// sent back unchanged in the change event.
	/// </summary>
	public int colorSlotFocus;
	/// <summary>
	/// Two-digit node id: "CON_" is prefixed for avatar lookups and events, and int.Parse reads it
	/// for the valid-item query ("03" becomes 3).
	/// </summary>
	public string nodeFocus;
	public string currentHeroItemID;
	public TreeItem heroItemFocus;
	public string rotationFocus;
	/// <summary>
	/// Index into ALL_ROTATIONS of the focused part's rotation, or -1 after
	/// updateAllNodeBasedVariables finds the part invalid for the node.
	/// </summary>
	public int rotationIdxFocus;
	/// <summary>
	/// Where to go once the slide-out finishes: "HS", "RND", "HF", or empty to stay on this screen;
	/// navigate reads it.
	/// </summary>
	private string navigation;
	public TreeItem nodeTreeItemFocus;

	public List<TreeItem> currentValidItems;
	public List<HeroItem> currentValidItemsSorted;
	
	public List<Vector3> currentValidRotations;
	public List<int> currentValidRotationIdxs;
	
	/// <summary>
	/// Indexed by the ItemOptionsMiniPanelStates values cast to int, so those values must lie in 0
	/// to 2.
	/// </summary>
	public EScreenState[] miniPanelStates = new EScreenState[3];
	public EScreenState currentState;
	

	private ComponentGroup			bottomBarGrp;
	private bool					isScreenLocked;

	private bool					optionsAreVisible;
	
	//Mini panel componenetGroups
	private HM_CharacterStats_ComponentGroup itemSelectGrp;
	
	private HM_ItemSelect_ComponentGroup	itemSelectGrp2;

	private AnimatedComponentGroup	itemOptionsGrp;
	private HM_RotationSelect_ComponentGroup rotateOptionsGrp;
	private HM_ColourOptionSelect_ComponentGroup colourOptionsGrp;
	private HM_ItemInfo_ComponentGroup itemInfoGrp;
	
	//option buttons in itemOptionsGrp
	private ButtonSuperclass		colourOptBtn;
	private ButtonSuperclass		rotateOptBtn;
	private ButtonSuperclass 		upgradeOptBtn;
	
	
	private HeroItemFacade			hiFacade;
	public  PlayerDataFacade		pdf;
	
	private ComponentGroup 			pointsBarGrp;
	
	private TextFieldSuperclass		currentPointsDisplay;

	/// <summary>
	/// Which options sub-panel swapBox slides in next, as an ItemOptionsMiniPanelStates value; -1
	/// means none is pending.
	/// </summary>
	private int						nextBoxIdx;
	
	private static Vector3 LEFT_UP = new Vector3(0,90,0);
	private static Vector3 LEFT_DOWN = new Vector3(0,90,180);
	private static Vector3 MIDDLE_UP = new Vector3(0,0,0);
	private static Vector3 MIDDLE_DOWN = new Vector3(0,0,180);
	private static Vector3 RIGHT_UP = new Vector3(0,-90,0);
	private static Vector3 RIGHT_DOWN = new Vector3(0,-90,180);
	
	/// <summary>
	/// Parallel to ALL_ROTATION_IDENTIFIERS: index i in both arrays names the same Euler rotation,
	/// and the indices stored in currentValidRotationIdxs and rotationIdxFocus point into both.
	/// </summary>
	public static Vector3[] ALL_ROTATIONS = new Vector3[]{
		LEFT_UP,
		LEFT_DOWN,
		MIDDLE_UP,
		MIDDLE_DOWN,
		RIGHT_UP,
		RIGHT_DOWN
	};
	/// <summary>
	/// Names matched against the comma list inside a node's brackets in "validCON"; a listed name
	/// removes that rotation for the node.
	/// </summary>
	private static string[] ALL_ROTATION_IDENTIFIERS = new string[]{
		"LEFT_UP",
		"LEFT_DOWN",
		"MIDDLE_UP",
		"MIDDLE_DOWN",
		"RIGHT_UP",
		"RIGHT_DOWN"
	};
	
	#region Move box bounds
	private static string SCREEN_NAME =				"heroManager";
	private static string SKIN_PATH = 				"prototypes.screens.heroManager.heroSkin";
	
	private static float panelMoveSpeed =			16;
	
	private static float optionsMoveSpeed = 		16;

	/// <summary>
	/// The bottom bar is created at this rect and never moved, so it stays put while the other
	/// panels slide.
	/// </summary>
	private Rect bottomBar_ONSCREEN =				new Rect(0, 453, 750, 47);
	
	/// <summary>
	/// Each ONSCREEN/OFFSCREEN pair differs only in x, so panels slide sideways, for example from x
	/// -300 to x 2 on the left.
	/// </summary>
	private static Rect itemSelectGrp_OFFSCREEN =	new Rect(-300, 11, 231, 248);
	private static Rect itemSelectGrp_ONSCREEN =	new Rect(2, 11, 231, 248);
	
	private static Rect optionsGrps_OFFSCREEN = 	new Rect(-300, 255, 231, 197);
	private static Rect optionsGrps_ONSCREEN = 		new Rect(2, 255, 231, 197);
	
	private static Rect itemInfoGrp_OFFSCREEN =		new Rect(850, 46, 231, 407);
	private static Rect itemInfoGrp_ONSCREEN =		new Rect(516, 46, 231, 407);
	
	private static Rect pointsBarGrp_OFFSCREEN =	new Rect(800, 11, 250, 24);
	private static Rect pointsBarGrp_ONSCREEN =		new Rect(500, 11, 250, 24);
	#endregion
	


	public HeroManagerScreen(EScreenType name) : base(name){}

	/// <summary>
	/// The data lookups and updateAllNodeBasedVariables have to run before the groups are built,
	/// because the node variables need hiFacade and pdf. The raycast handler reuses fakeEvent, so
	/// it must exist before the first update.
	/// </summary>
	public override void init() {
		//Standard screen setup
		this.skinPath = SKIN_PATH;
		this.screenName = SCREEN_NAME;
		
		this.nodeFocus = "03";
		this.isVisible = false;
		this.componentGroups = new List<ComponentGroup>();

		//The box to move the lhs panels (anims and text) to ^_^.
		nextBoxIdx = -1;
		navigation = string.Empty;
		currentState = EScreenState.OUT;
		
		miniPanelStates[(int)ItemOptionsMiniPanelStates.ITEM_OPTIONS]		= EScreenState.OUT;
		miniPanelStates[(int)ItemOptionsMiniPanelStates.ITEM_COLOURS]		= EScreenState.OUT;
		miniPanelStates[(int)ItemOptionsMiniPanelStates.ITEM_ROTATIONS]		= EScreenState.OUT;

		// One shared event tree whose "event" child is rewritten to "Over", "Click" or "Exit"
		// before each forward to a node.
		fakeEvent = TreeItem.createTreeItem("fakeEvent");
		fakeEvent.addItem(TreeItem.createTreeItem("event"));

		hiFacade = (HeroItemFacade)FacadeManager.Instance.getItem("facades.dataFacade.heroItemFacade");
		pdf = (PlayerDataFacade)FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade");
		updateAllNodeBasedVariables();
		// Starting itemOverId equal to currentHeroItemID keeps item info tied to the fitted part
		// until hover changes it.
		itemOverId = currentHeroItemID;




		//#####################################//
		//#####################################//
		//####  Componentgroups should be defined after these lines...
		//#####################################//
		//#####################################//
		pointsBarGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		pointsBarGrp.init("topBarGrp", this, pointsBarGrp_OFFSCREEN, string.Empty, SKIN_PATH, "topPointsBar");
		addComponentGroup(pointsBarGrp);
		
		currentPointsDisplay = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		currentPointsDisplay.init("currentPointsDisplay", "pointsBarGrp", SCREEN_NAME, new Rect(30, 8, 178, 14), "XXXXXX", SKIN_PATH, "rightAlignWhiteLbl");
		pointsBarGrp.addTextfield(currentPointsDisplay);
		

		itemSelectGrp2 = (HM_ItemSelect_ComponentGroup)ScriptableObject.CreateInstance(typeof(HM_ItemSelect_ComponentGroup));
		itemSelectGrp2.init("itemSelectGrp", this, itemSelectGrp_OFFSCREEN, string.Empty, SKIN_PATH, "blankStyle", 30);
		itemSelectGrp2.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0,0,2310,1984), "itemSelectHMSS", 80);
		addAnimatedComponentGroup(itemSelectGrp2);

		itemOptionsGrp = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		itemOptionsGrp.init("itemOptionsGrp", this, optionsGrps_OFFSCREEN, string.Empty, SKIN_PATH, "itemOptionsPanelStyle", 30);
		itemOptionsGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0,0,3927,985), "itemOptionsSS", 80);
		addAnimatedComponentGroup(itemOptionsGrp);

		TextFieldSuperclass itemOptionsTitleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		itemOptionsTitleLbl.init("itemOptionsTitleLbl", "itemOptionsGrp", SCREEN_NAME, new Rect(10, 12, 200, 20), string.Empty, SKIN_PATH, "whiteLbl14");
		itemOptionsGrp.addTextfield(itemOptionsTitleLbl);
		
		colourOptBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		colourOptBtn.init("colourOptBtn", "itemOptionsGrp", SCREEN_NAME, new Rect(15, 40, 204, 45), string.Empty, SKIN_PATH, "colourOptionsBtn", onButtonPress);
		itemOptionsGrp.addButton(colourOptBtn);
		
		rotateOptBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		rotateOptBtn.init("rotateOptBtn", "itemOptionsGrp", SCREEN_NAME, new Rect(15, 80, 204, 45), string.Empty, SKIN_PATH, "rotateOptionsBtn", onButtonPress);
		itemOptionsGrp.addButton(rotateOptBtn);
		
		upgradeOptBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		upgradeOptBtn.init("upgradeOptBtn", "itemOptionsGrp", SCREEN_NAME, new Rect(15, 120, 204, 45), string.Empty, SKIN_PATH, "upgradeOptionsBtn", onButtonPress);
		itemOptionsGrp.addButton(upgradeOptBtn);
		
		rotateOptionsGrp = (HM_RotationSelect_ComponentGroup)ScriptableObject.CreateInstance(typeof(HM_RotationSelect_ComponentGroup));
		rotateOptionsGrp.init("rotateOptionsGrp", this, optionsGrps_OFFSCREEN, string.Empty, SKIN_PATH, "itemOptionsPanelStyle", 30);
		rotateOptionsGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0,0,3927,985), "itemOptionsSS", 80);
		addAnimatedComponentGroup(rotateOptionsGrp);
		
		TextFieldSuperclass itemRotateTitleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		itemRotateTitleLbl.init("itemRotateTitleLbl", "rotateOptionsGrp", SCREEN_NAME, new Rect(10, 10, 100, 20), string.Empty, SKIN_PATH, "whiteLbl14");
		rotateOptionsGrp.addTextfield(itemRotateTitleLbl);
		
		colourOptionsGrp = (HM_ColourOptionSelect_ComponentGroup)ScriptableObject.CreateInstance(typeof(HM_ColourOptionSelect_ComponentGroup));
		colourOptionsGrp.init("colourOptionsGrp", this, optionsGrps_OFFSCREEN, string.Empty, SKIN_PATH, "colourPalettePanel", 30);
		colourOptionsGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0,0,3927,985), "itemOptionsSS", 80);
		addAnimatedComponentGroup(colourOptionsGrp);
		
		TextFieldSuperclass itemColourTitleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		itemColourTitleLbl.init("itemColourTitleLbl", "colourOptionsGrp", SCREEN_NAME, new Rect(10, 10, 100, 20), string.Empty, SKIN_PATH, "whiteLbl14");
		colourOptionsGrp.addTextfield(itemColourTitleLbl);
		
		itemInfoGrp = (HM_ItemInfo_ComponentGroup)ScriptableObject.CreateInstance(typeof(HM_ItemInfo_ComponentGroup));
		itemInfoGrp.init("itemInfoGrp", this, itemInfoGrp_OFFSCREEN, " ", SKIN_PATH, "itemInfoPanelStyle", 30);
		itemInfoGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 2310, 3256), "rndInfoPanelSS", 80);
		addAnimatedComponentGroup(itemInfoGrp);

		
		
		// Both bottom buttons send their presses to onButtonPress, which tells them apart by the
		// names given here.
		bottomBarGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		bottomBarGrp.init("bottomBarGrp", this, bottomBar_ONSCREEN, string.Empty, SKIN_PATH, "bottomBarStyle");
		addComponentGroup(bottomBarGrp);
		
		
		ButtonSuperclass manHeroBackBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		manHeroBackBtn.init("managerToHeroSelectBtn", bottomBarGrp.name, SCREEN_NAME, new Rect(10, 5, 215, 38), string.Empty, SKIN_PATH, "backBtn", onButtonPress);
		bottomBarGrp.addButton(manHeroBackBtn);
		
		ButtonSuperclass manHeroContinueBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		manHeroContinueBtn.init("managerToLaunchBtn", bottomBarGrp.name, SCREEN_NAME, new Rect(525, 5, 215, 38), string.Empty, SKIN_PATH, "contBtn", onButtonPress);
		bottomBarGrp.addButton(manHeroContinueBtn);
		
		itemSelectGrp = (HM_CharacterStats_ComponentGroup)ScriptableObject.CreateInstance(typeof(HM_CharacterStats_ComponentGroup));
		itemSelectGrp.init("charStatsGrp", this, HF_CharacterStats_ComponentGroup.OFFSCREEN, string.Empty, SKIN_PATH, "charStatsWindow");
		addComponentGroup(itemSelectGrp);
		
		
		// The base class and showNodeScreen lock and emphasise these through forwardBtn and
		// backwardBtn, so init must run before any show.
		this.forwardBtn = manHeroContinueBtn;
		this.backwardBtn = manHeroBackBtn;
		

		
		optionsAreVisible = false;
	}

	/// <summary>
	/// Rebuilds every per-node field from the avatar's "CON_"+nodeFocus entry. Valid items are
	/// collected first and the fitted part is located among them. Its allowed rotation indices are
	/// computed next, and the stored "rotationEuler" string is matched against them. For example,
	/// "0,90,180" parses to (0,90,180), which is LEFT_DOWN, so rotationIdxFocus becomes 1 if index
	/// 1 is allowed.
	/// </summary>
	private void updateAllNodeBasedVariables(){
		currentValidItems = new List<TreeItem>();
		currentValidRotations = new List<Vector3>();
		currentValidRotationIdxs = new List<int>();

		nodeTreeItemFocus = avatarData.getItem("CON_"+nodeFocus);
		currentHeroItemID = nodeTreeItemFocus.getItem("heroItemId").Value.String;
		colorSlotFocus = nodeTreeItemFocus.getItem("colorSlot").Value.Int;
		rotationFocus = nodeTreeItemFocus.getItem("rotationEuler").Value.String;
		
		string[] splitString = rotationFocus.Split(new char[]{','});
		Vector3 vectorRotationFocus = new Vector3(float.Parse(splitString[0]),float.Parse(splitString[1]),float.Parse(splitString[2]));
		
		workOutValidPeicesForCurrentNode();
		
		//Get the actual heroItem object
		heroItemFocus = null; //reset
		for(int i = 0; i < currentValidItems.Count; i++){
			if(currentValidItems[i].IdEquals(currentHeroItemID)){
				heroItemFocus = currentValidItems[i];
				break;
			}
		}
		// If the fitted part is not among the valid items, the lists and rotationFocus are cleared
		// and the index is set to -1. heroItemFocus then stays null, so changeHeroItem returns
		// early until a later refresh finds a valid part.
		if(heroItemFocus == null){
			if(Debug.isDebugBuild) Debug.LogError("Hero item [" + currentHeroItemID + "] currently on node [" + nodeFocus + "] is not valid at this location!");
			this.currentValidItems = null;
			this.rotationFocus = null;
			splitString = null;
			this.rotationIdxFocus = -1;
			return;
		}
		
		workOutValidRotationsForCurrentPeice();
		
		rotationIdxFocus = -1; //set to nothing
		foreach(int rotationIdx in currentValidRotationIdxs){
			if(ALL_ROTATIONS[rotationIdx] == vectorRotationFocus){
				rotationIdxFocus = rotationIdx;
			}
		}
		
		// A stored rotation that matches no allowed index falls back to index 0, LEFT_UP, whether
		// or not index 0 is in the allowed list.
		if(rotationIdxFocus == -1){
			if(Debug.isDebugBuild) Debug.LogError("Hero item [" + currentHeroItemID + "] currently on node [" + nodeFocus + "] with rotation [" + vectorRotationFocus + "], is currently at a rotation that is not valid at this location!");
			rotationIdxFocus = 0;
		}
	}
	
	/// <summary>
	/// Converts each HeroItem the facade reports for the current hero and node into its TreeItem
	/// component, appending to currentValidItems, which the caller has just emptied.
	/// </summary>
	private void workOutValidPeicesForCurrentNode(){
		List<HeroItem> validItems = hiFacade.getValidHeroItems(pdf.CurrentHero, int.Parse(nodeFocus));
		foreach(HeroItem i in validItems){
			currentValidItems.Add((TreeItem)i.component);
		}
	}
	
	private bool isValidPeice(TreeItem peiceToTest){
		HeroItem item = hiFacade[peiceToTest.getId()];
		if(item == null || item.state.blueprintLocked == true || (item.isArmourItem || item.isGunItem || item.isMeleeItem) == false){
			return false;
		}
		TreeItem item2 = peiceToTest.getItem("validCON");
		TreeItem item3 = peiceToTest.getItem("btnGridRef");
		if(item2 == null || item3 == null) return false;
		
		
		string[] nodes = peiceToTest.getItem("validCON").Value.String.Split(new char[]{'|'});
		foreach(string s in nodes){
			int openBracketIdx = s.IndexOf('(');
			if(openBracketIdx == -1) continue;
			string nodeID =  s.Substring(0,openBracketIdx);
			if(nodeID == nodeFocus) return true;
		}
		return false;
	}

	/// <summary>
	/// Appends the Euler vector for each allowed index, so currentValidRotations and
	/// currentValidRotationIdxs stay in matching order.
	/// </summary>
	private void workOutValidRotationsForCurrentPeice(){
		currentValidRotationIdxs = getRotationForHeroItemOnNodeID(heroItemFocus, nodeFocus); 
		foreach(int i in currentValidRotationIdxs){
			currentValidRotations.Add(ALL_ROTATIONS[i]);
		}
		
	}
	
	/// <summary>
	/// Parses the part's "validCON" value, entries split by '|', each shaped like id(restrictions).
	/// It takes the first entry containing nodeID. Empty brackets allow all six rotations;
	/// otherwise each name listed is excluded. Example: "02()|03(LEFT_UP,RIGHT_DOWN)" with node
	/// "03" gives inner text "LEFT_UP,RIGHT_DOWN", which removes indices 0 and 5 and returns
	/// [1,2,3,4]. With no matching entry or malformed brackets the list comes back empty.
	/// </summary>
	private List<int> getRotationForHeroItemOnNodeID(TreeItem heroItem, string nodeID){
		List<int> toReturn = new List<int>();
		
		string fullNodeString = string.Empty;
		string[] validNodes = heroItem.getItem("validCON").Value.String.Split(new char[]{'|'});
		foreach(string s in validNodes){
			if(s.IndexOf(nodeID) != -1){
				fullNodeString = s;
				break;
			}
		}
		if(fullNodeString == string.Empty) return toReturn;//Should not get here
		
		int openBracketIdx = fullNodeString.IndexOf('(');
		int closeBracketIdx = fullNodeString.IndexOf(')');
		if(openBracketIdx == -1 || closeBracketIdx == -1 || closeBracketIdx < openBracketIdx) return toReturn;
		
		
		string splitRotationString = fullNodeString.Substring(openBracketIdx+1,closeBracketIdx-openBracketIdx-1);
		
		if(splitRotationString.Length == 0){
			//All rotations are valid
			for(int i = 0; i < ALL_ROTATIONS.Length; i++){
				toReturn.Add(i);
			}
			return toReturn;
		}
			
		//This node is not 'unrestricted'
		string[] splitRotationRestrictionString = splitRotationString.Split(new char[]{','});
			
			
		for(int i = 0; i < ALL_ROTATIONS.Length; i++){
			bool thisElementIsValid = true;
			foreach(string s in splitRotationRestrictionString){
				if(s == ALL_ROTATION_IDENTIFIERS[i]){
					thisElementIsValid = false;
				}
			}
			if(thisElementIsValid == true) toReturn.Add(i);
		}
		
		return toReturn;
	}

	/// <summary>
	/// Dispatches on the "event" child of the incoming tree. In the tutorial, each step unlocks and
	/// emphasises one option button while the other option buttons stay locked. The last step
	/// unlocks the forward button and clears the tutorial flags.
	/// </summary>
	public override void receiveEvent(TreeItem eventTreeItem){
		switch(eventTreeItem.getItem("event").Value.String)
		{
		case("optionsToNodes"):
			this.navigation = string.Empty;
			this.moveOut();
			this.optionsAreVisible = false;
			break;
		case("nodesToOptions"):
			this.nodeFocus = eventTreeItem.getItem("node").Value.String;
			
			
			
			
			
			
			//Tutorial crap ^_^
			if(!pdf.IsPlayerDoingTutorial){
				// Outside the tutorial the item list runs in normal mode. In the tutorial, the
				// panels slide in first and then the help dispatch, tutorial display mode and
				// option-button locks are applied.
				itemSelectGrp2.DisplayMode = HM_ItemSelect_ComponentGroup.TutorialDisplayMode.Normal;
				nodesToOptions(true);
			}else{
				nodesToOptions(true);
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showItemSelectHelp");
				itemSelectGrp2.DisplayMode = HM_ItemSelect_ComponentGroup.TutorialDisplayMode.Tutorial_part1;
				
				colourOptBtn.setLock(true);
				rotateOptBtn.removeEmphasis();
				rotateOptBtn.setLock(true);
				rotateOptBtn.removeEmphasis();
				upgradeOptBtn.setLock(true);
			}
			
			break;
		case("updateHeroStats"):
			refreshHeroStats();
			break;
		case "tutorial_emphasiseColor":
			itemSelectGrp2.DisplayMode = HM_ItemSelect_ComponentGroup.TutorialDisplayMode.Tutorial_part2;
			colourOptBtn.setLock(false);
			colourOptBtn.addEmphasis();
			rotateOptBtn.setLock(true);
			rotateOptBtn.removeEmphasis();
			upgradeOptBtn.setLock(true);
			break;
		case "tutorial_emphasiseRotate":
			colourOptBtn.setLock(true);
			colourOptBtn.removeEmphasis();
			rotateOptBtn.setLock(false);
			rotateOptBtn.addEmphasis();
			upgradeOptBtn.setLock(true);
			break;
		case "tutorial_emphasiseUseHero":
			colourOptBtn.setLock(true);
			colourOptBtn.removeEmphasis();
			rotateOptBtn.setLock(true);
			rotateOptBtn.removeEmphasis();
			upgradeOptBtn.setLock(true);
			forwardBtn.setLock(false);
			forwardBtn.addEmphasis();
			
			//API stuff... server doesn't know we've completed things ^_^... 
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.HasCompletedTutorials = true;
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial = false;
			
			break;
		}
	}
	
	
	/// <summary>
	/// With reset true the node variables, item info and stats are rebuilt from the current
	/// nodeFocus. showScreenWithOptions passes false to keep the existing selection and just slide
	/// the panels back in.
	/// </summary>
	private void nodesToOptions(bool reset) {
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		if(reset == true){
			this.resetAllItemOptions();
			itemOverId = currentHeroItemID;
			itemInfoGrp.updateItemInfo(currentHeroItemID);
			refreshHeroStats();
		}
		itemSelectGrp2.itemToAddEmphasisTo = string.Empty;
		itemSelectGrp2.updateButtonList();
		moveIn();
		optionsAreVisible = true;
	}
	
	private void resetAllItemOptions(){
		updateAllNodeBasedVariables();
		itemSelectGrp2.updateButtonList();
		rotateOptionsGrp.updateButtonList();
	}
	
	/// <summary>
	/// "changeHeroItem" checks the current rotation against the focused part's allowed list. If it
	/// is not allowed, the first allowed rotation is used and rotationFocus is rebuilt as "x,y,z",
	/// so index 4 becomes "0,-90,0". The skeleton-specific change event is then filled and
	/// dispatched, and local state and stats are refreshed from the avatar. An empty allowed list
	/// stops the action before anything is sent.
	/// </summary>
	public override void specialAction(string specialAction) {
		switch(specialAction){
		case "changeHeroItem":
			if(heroItemFocus == null){
				return;
			}
			List<int> possibleRotations = getRotationForHeroItemOnNodeID(heroItemFocus, nodeFocus);
			bool valid = false;
			foreach(int i in possibleRotations){
				if(ALL_ROTATIONS[i] == ALL_ROTATIONS[rotationIdxFocus]){
					valid = true;
				}
			}
			
			if(possibleRotations.Count == 0){
				return; //stop ^_^
			}
			if(!valid){
				rotationIdxFocus = possibleRotations[0];
				rotationFocus = ""+ALL_ROTATIONS[rotationIdxFocus].x+","+ALL_ROTATIONS[rotationIdxFocus].y+","+ALL_ROTATIONS[rotationIdxFocus].z;
			}
			
			TreeItem realScreenEvent = FacadeManager.Instance.getItem("events.HeroManager.heroItemChange" + pdf.CurrentSkeleton);
			realScreenEvent.getItem("connectorName").Value.String = "CON_" + nodeFocus;
			realScreenEvent.getItem("rotationEuler").Value.String = rotationFocus;
			realScreenEvent.getItem("colorSlot").Value.Int = colorSlotFocus;
			realScreenEvent.getItem("heroItemLookUp").Value.String = heroItemFocus.getId();
			FacadeManager.Instance.publicDispatchEvent(realScreenEvent);
			
			this.resetAllItemOptions();
			pdf.CurrentAvatar.RefreshStats();

			itemInfoGrp.updateItemInfo();
			refreshHeroStats();
			break;
		case "upgrade":
			//Publish event
			FacadeManager.Instance.publicDispatchEvent("HeroManager.nodePress");
			navigation = "RND";
			moveOut();
			break;
		default:
			if(Debug.isDebugBuild) Debug.Log("No Special action [" + specialAction + "] for screen [" + name + "]");
			break;
		}
	}

	/// <summary>
	/// The options panel slides off with swapBox as its callback, and nextBoxIdx tells swapBox to
	/// bring the colour panel in.
	/// </summary>
	public void colourOptionButton(){
		colourOptionsGrp.refresh();
		nextBoxIdx = (int)ItemOptionsMiniPanelStates.ITEM_COLOURS;
		itemOptionsGrp.move(optionsGrps_OFFSCREEN, optionsMoveSpeed, swapBox);
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
	}

	public override void onButtonPress(ButtonSuperclass btnPressed) {
		// Presses are dropped while the screen is locked after an upgrade press, while the button
		// is locked or moving, or while a help dialog is open.
		if(isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing()) return;

		switch(btnPressed.name) {
			case("managerToHeroSelectBtn"):
				// With the options panels up, "back" only returns to the node view: navigation is
				// empty, so navigate does nothing and the screen stays shown. Otherwise it heads
				// to hero select.
				if(optionsAreVisible){
					showNodeScreen();
					navigation = string.Empty;
					moveOut();
				}else{
					FacadeManager.Instance.publicDispatchEvent("HeroManager.nodePress");
					//navigate to hero select ^_^
					navigation = "HS";
					moveOut();
				}
				break;	
			case("managerToLaunchBtn"):
				if(!optionsAreVisible){
					FacadeManager.Instance.publicDispatchEvent("HeroManager.nodePress");
				}
				//move off using next ^_^
				navigation = "HF";
				moveOut();
				break;
			case "colourOptBtn":
				colourOptionButton();
				break;
			case "colourBackBtn":
				nextBoxIdx = (int)ItemOptionsMiniPanelStates.ITEM_OPTIONS;
				colourOptionsGrp.move(optionsGrps_OFFSCREEN, optionsMoveSpeed, swapBox);
				FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
				if(pdf.IsPlayerDoingTutorial){
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.showItemSelectRotateHelp");
				}
				break;
			case "rotateOptBtn":
				rotateOptionsGrp.refresh();
				nextBoxIdx = (int)ItemOptionsMiniPanelStates.ITEM_ROTATIONS;
				itemOptionsGrp.move(optionsGrps_OFFSCREEN, optionsMoveSpeed, swapBox);
				FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
				break;
			case "rotateBackBtn":
				nextBoxIdx = (int)ItemOptionsMiniPanelStates.ITEM_OPTIONS;
				rotateOptionsGrp.move(optionsGrps_OFFSCREEN, optionsMoveSpeed, swapBox);
				FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
				break;
			case "upgradeOptBtn":
				//Publish event
				FacadeManager.Instance.publicDispatchEvent("HeroManager.nodePress");
				
				// Stores the focused part id on player data before leaving for the "RND"
				// destination. The screen stays locked until showScreen or showScreenWithOptions
				// clears isScreenLocked.
				pdf.getItem("heroItemFocus").Value.String = currentHeroItemID;
				navigation = "RND";
				moveOut();
				isScreenLocked = true;
				break;
		}
	}

	// #####################################// #####################################
	// ####           Control of Screen
	// #####################################// #####################################
	public override void showScreen() {
		showNodeScreen();
		base.showScreen();
		isScreenLocked = false;
		
		// Set after base.showScreen so the screen opens in node view with no options panels
		// counted as visible.
		this.optionsAreVisible = false;
	}

	public void showScreenWithOptions(){
		nodesToOptions(false);
		base.showScreen();
		isScreenLocked = false;
	}
	
	/// <summary>
	/// Sets button locks and emphasis for tutorial or normal play and dispatches the matching
	/// character-press event. It then refreshes both button lists and the stats so the panels
	/// reflect the focused node.
	/// </summary>
	private void showNodeScreen(){
		if(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial){
			if(Debug.isDebugBuild) Debug.Log ("Hero Manager screen: tutorial");
			forwardBtn.setLock(true);
			backwardBtn.setLock(true);
			FacadeManager.Instance.publicDispatchEvent("HeroManager.characterPress_tut");
		}else{
			forwardBtn.setLock(false);
			backwardBtn.setLock(false);
			forwardBtn.removeEmphasis();
			backwardBtn.removeEmphasis();
			
			colourOptBtn.setLock(false);
			colourOptBtn.removeEmphasis();
			rotateOptBtn.setLock(false);
			rotateOptBtn.removeEmphasis();
			upgradeOptBtn.setLock(false);
			upgradeOptBtn.removeEmphasis();
			FacadeManager.Instance.publicDispatchEvent("HeroManager.characterPress");
		}
		FacadeManager.audioFacade.PlaySFX("hero_item_section_selector");
		itemSelectGrp2.updateButtonList(); //this will make it 'select' the button on the currently selected node ^_^
		rotateOptionsGrp.updateButtonList();
		refreshHeroStats();
	}
	
	private void refreshHeroStats(){
		itemSelectGrp.refreshStats();
	}

	/// <summary>
	/// Snaps the listed groups straight to their off-screen rects without animating, so the next
	/// moveIn slides them from off-screen. Clearing nextBoxIdx makes any pending swapBox callback
	/// do nothing.
	/// </summary>
	public override void hideScreen() {
		//call standard method first.
		base.hideScreen();
		//Put the componentGroups somewhere sensible.
		pointsBarGrp.containingBox = pointsBarGrp_OFFSCREEN;
		itemSelectGrp2.containingBox = itemSelectGrp_OFFSCREEN;
		itemOptionsGrp.containingBox = optionsGrps_OFFSCREEN;
		itemInfoGrp.containingBox = itemInfoGrp_OFFSCREEN;
		itemSelectGrp.containingBox = HF_CharacterStats_ComponentGroup.OFFSCREEN;
		
		nextBoxIdx = -1;
	}

	/// <summary>
	/// Slides the points bar, item list, options menu, info panel and stats in together and marks
	/// only the options menu mini panel as moving in.
	/// </summary>
	public override void moveIn() {
		pointsBarGrp.move(					pointsBarGrp_ONSCREEN,		panelMoveSpeed, 			null);
		
		
		
		itemSelectGrp2.move(					itemSelectGrp_ONSCREEN,		panelMoveSpeed, 			null);
		itemOptionsGrp.move(					optionsGrps_ONSCREEN, 		optionsMoveSpeed,			null);
		itemInfoGrp.move(					itemInfoGrp_ONSCREEN, 		panelMoveSpeed,				null);
		itemSelectGrp.move(					HF_CharacterStats_ComponentGroup.ONSCREEN,		panelMoveSpeed, 			null);
		
		
		currentState = EScreenState.MOVING_IN;
		
		miniPanelStates[(int)ItemOptionsMiniPanelStates.ITEM_OPTIONS] = EScreenState.MOVING_IN;
		
		this.optionsAreVisible = true;
	}

	/// <summary>
	/// Only the item list's slide carries the navigate callback, so navigation is handled once per
	/// slide-out rather than once for each panel. Mini panels not already OUT are marked
	/// MOVING_OUT.
	/// </summary>
	public override void moveOut() {
		pointsBarGrp.move(					pointsBarGrp_OFFSCREEN,										panelMoveSpeed, 			null);
		itemSelectGrp2.move(					itemSelectGrp_OFFSCREEN,									panelMoveSpeed, 			navigate);
		itemOptionsGrp.move(				optionsGrps_OFFSCREEN, 										panelMoveSpeed,				null);
		rotateOptionsGrp.move(				optionsGrps_OFFSCREEN, 										panelMoveSpeed,				null);
		colourOptionsGrp.move(				optionsGrps_OFFSCREEN, 										panelMoveSpeed,				null);
		itemInfoGrp.move(					itemInfoGrp_OFFSCREEN,										panelMoveSpeed,				null);
		itemSelectGrp.move(					HF_CharacterStats_ComponentGroup.OFFSCREEN,				panelMoveSpeed, 			null);
		currentState = EScreenState.MOVING_OUT;
		
		for(int i = 0; i < miniPanelStates.Length; i++){
			if(miniPanelStates[i] != EScreenState.OUT){
				miniPanelStates[i] = EScreenState.MOVING_OUT;
			
			}
		}
		
		optionsAreVisible = false;
	}

	/// <summary>
	/// The callback given to move when an options sub-panel slides off. It slides in the panel
	/// named by nextBoxIdx and then clears it, so a second callback does nothing.
	/// </summary>
	private void swapBox() {
		if(nextBoxIdx == -1){
			return;
		}
		
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		
		switch(nextBoxIdx){
			case (int)ItemOptionsMiniPanelStates.ITEM_OPTIONS:
				itemOptionsGrp.move(optionsGrps_ONSCREEN, optionsMoveSpeed, null);
				break;
			case (int)ItemOptionsMiniPanelStates.ITEM_COLOURS:
				colourOptionsGrp.move(optionsGrps_ONSCREEN, optionsMoveSpeed, null);
				break;
			case (int)ItemOptionsMiniPanelStates.ITEM_ROTATIONS:
				rotateOptionsGrp.move(optionsGrps_ONSCREEN, optionsMoveSpeed, null);
				break;
		}
		nextBoxIdx = -1;
	}

	/// <summary>
	/// An empty code means the slide-out only returned to node view. Otherwise the screen is hidden
	/// before dispatching so it stays hidden until shown again. "HF" also saves the game and plays
	/// the exit cut scene.
	/// </summary>
	private void navigate() {
		
		if(navigation.Length == 0) {
			return;
		}
		//Kill screen (this ensures it won't show until show is called [which happens post navigation]).
		hideScreen();

		//else, go where you need!
		switch(navigation) {
			case("HS"):
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showHeroSelect");
				break;
			case("RND"):
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.btnRd_pressed");
				break;
			case("HF"):
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.hideAll");
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.showHeroFactoryHud");
			//save ^_^
			CutSceneFacade cutSceneFacade = (CutSceneFacade)FacadeManager.Instance.getItem("facades.cutSceneFacade");
			LegoAPI.Instance.SaveGame(FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), null, null);
			cutSceneFacade.Play("ExitCarosel");
				break;
		}
	}
	
	const int OPTION_SELECT_PANEL_IDX = 0;
	const int ROTATION_SELECT_PANEL_IDX = 1;
	const int COLOUR_SELECT_PANEL_IDX = 2;

	public string itemOverId;
	private string lastItemOverId;
	/// <summary>
	/// Each visible frame updates the colour panel and rewrites the hero points label. Item info
	/// and stats are rebuilt only when itemOverId changes; an empty id falls back to the fitted
	/// part.
	/// </summary>
	public override void update(int elapsedTime) {
		if(!isVisible){
			return;
		}
		
		base.update(elapsedTime);
		colourOptionsGrp.update();
		currentPointsDisplay.labelText = ""+FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints + string.Empty;
		if(itemOverId != lastItemOverId){
			itemInfoGrp.updateItemInfo(itemOverId.Length == 0 ? this.currentHeroItemID : itemOverId);
			refreshHeroStats();
			lastItemOverId = itemOverId;
		}
		
		horribleRayCastHackToMakeNodesWorkAgain();
	}
	
	private GameItem_node lastThingHorribleRayCastHackHit;
	private TreeItem fakeEvent;
	
	/**
	 * THIS CODE IS HORIBLE BUT ITS THE ONLY WAY I COULD MAKE THE @%_!!@% NODES WORK AGAIN ^_^
	 * 
	 */
	private void horribleRayCastHackToMakeNodesWorkAgain(){
		RaycastHit hit;
		Camera activeCamera = FacadeManager.gameSceneFacade.findMainCamera();
		
		// A ray from the main camera through the mouse position finds the object under the cursor;
		// only hits carrying a GameItem_node count as nodes.
		if(Physics.Raycast(activeCamera.ScreenPointToRay(Input.mousePosition), out hit)){
			GameObject thingHit = hit.collider.gameObject;
			GameItem_node node = thingHit.GetComponent<GameItem_node>();
			
			if(node != null){ //We hit a node!?... hackily send it the right commands!
				// On moving from one node to another, the previous node gets "Exit" before the new
				// one gets any event.
				if(lastThingHorribleRayCastHackHit != node){
					this.onMouseOut();
				}
				
				// The node under the cursor gets "Over" every frame and "Click" on the frame the
				// left button is released.
				if(Input.GetMouseButtonUp(0)){
					fakeEvent.getItem("event").Value.String = "Click";
				}else{
					fakeEvent.getItem("event").Value.String = "Over";
				}
				
				lastThingHorribleRayCastHackHit = node;
				lastThingHorribleRayCastHackHit.receiveEvent(fakeEvent);
				return; //FINISHED
			}
		}
		
		//No node :( treat accordingly
		this.onMouseOut();
	}
	
	/**
	 * THIS CODE IS HORIBLE BUT ITS THE ONLY WAY I COULD MAKE THE @%_!!@% NODES WORK AGAIN ^_^
	 * 
	 */
	private void onMouseOut(){
		// Sends "Exit" once to the last hovered node and forgets it, so repeated calls with
		// nothing under the cursor send nothing more.
		if(lastThingHorribleRayCastHackHit == null) return;
		fakeEvent.getItem("event").Value.String = "Exit";
		lastThingHorribleRayCastHackHit.receiveEvent(fakeEvent);
		lastThingHorribleRayCastHackHit = null;
	}
	
	/// <summary>
	/// Read on each access from player data, so node lookups always use whichever avatar is current
	/// at that moment.
	/// </summary>
	public Avatar avatarData{
		get{return FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentAvatar;}
	}
}
