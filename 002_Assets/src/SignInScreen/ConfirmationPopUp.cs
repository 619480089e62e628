/*
 * Confirms either starting research on a hero item in a slot or paying to finish or upgrade it at
 * once. A "showPopUp" event stores the slot and item id. After the intro callback sets doUpdate,
 * update calls sortOutTextFields every frame. That method recomputes the name, time and costs,
 * locks the buttons by affordability and caches the costs. The research and buy-now buttons spend
 * those cached costs, then moveOut stops refreshing. The outro callback, navigate, then dispatches
 * a follow-up event. In tutorial mode all buttons start locked and are released by an
 * "activateResearchButton" event or when the player's tutorial flag clears.
 */
using UnityEngine;
using Lang = FacadeManager;

public class ConfirmationPopUp : ScreenSuperclass {
	// PUBLISHER VARIABLES
	public GUISkin gSkin;

	// TEXTURE
	private AnimatedComponentGroup popUpGrp;
	private ComponentGroup bottomBarGrp;
	
	// COMMON VARIABLES
	private static string SCREEN_NAME	= "confirmationPopUp";
	private static string SKIN_PATH		= "prototypes.screens.heroManager.heroSkin";
	private static Rect TABLE_RECT		= new Rect(78, 70, 462, 211);
			
	// TEXTFIELDS / LABELS
	private TextFieldSuperclass researchTimeLbl;
	private TextFieldSuperclass researchCostLbl;
	private TextFieldSuperclass buyNowTimeLbl;
	private TextFieldSuperclass buyNowCostLbl;
	private TextFieldSuperclass researchLbl;
	private TextFieldSuperclass buyNowLbl;
	private TextFieldSuperclass loginTitleLbl;
	private TextFieldSuperclass centralOrLbl;
	
	// OTHER VARIABLES
	public EScreenState currentState;

	private ResearchAndDevelopmentFacade rdFacade;
	private HeroItemFacade hIFacade;
	private ButtonSuperclass backBtn;
	private ButtonSuperclass researchBtn;
	private ButtonSuperclass buyNowBtn;
	private string navigation = string.Empty;
	/// <summary>
	/// Title text read once at init, still holding the "[HeroItem]" placeholder. Each refresh
	/// replaces the placeholder from this copy, never from text that was already replaced.
	/// </summary>
	private string unmodifiedInfoText;
	/// <summary>
	/// slot -1 with an empty heroItem means no item is selected. Both are cleared together on back
	/// and after the fast-track branch of navigate.
	/// </summary>
	private int slot;
	private string heroItem;
	/// <summary>
	/// Set only by sortOutTextFields. upgrade and startResearch spend these cached values, so they
	/// match the last refresh, not a fresh lookup.
	/// </summary>
	private int lastCost;
	private int lastStartCost;
	private bool isScreenLocked;
	private bool isTutorial;
	/// <summary>
	/// True only from the intro callback (startUpdate) until moveOut, hideScreen or showScreen
	/// clears it. It gates the per-frame label refresh.
	/// </summary>
	private bool doUpdate;	
	
	public ConfirmationPopUp (EScreenType name ) : base ( name ) {}

	public override void init() {
		skinPath		= SKIN_PATH;		// skin used for this screen
		screenName		= SCREEN_NAME;		// set screenname
		currentState	= EScreenState.OUT;	// screenstart position
		
		// BASE INIT
		rdFacade = (ResearchAndDevelopmentFacade)FacadeManager.Instance.getItem("facades.dataFacade.researchAndDevelopmentFacade");
		hIFacade = FacadeManager.dataFacade.heroItemFacade;
		
		slot = -1;
		heroItem = string.Empty;
		
		base.init();

		// TEXTURE
		popUpGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		popUpGrp.init("popUpGrp", this, new Rect(66, 26, 618, 392), string.Empty, SKIN_PATH, "blankStyle", 30);

		popUpGrp.addAnimation(EAnimationState.INTRO, new Rect(0, 0, 3708, 1568), "popUpIntro", 20, startUpdate);
		popUpGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 3708, 784), "popUpMainLoop", 10);
		popUpGrp.addAnimation(EAnimationState.OUTRO, new Rect(0, 0, 3708, 1568), "popUpOutro", 20, navigate);
		addAnimatedComponentGroup(popUpGrp);

		loginTitleLbl	= ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		loginTitleLbl.init("confirmationTitleLbl", "popUpGrp", SCREEN_NAME, new Rect(74, 40, 470, 20), string.Empty, SKIN_PATH, "whiteLbl14");
		popUpGrp.addTextfield(loginTitleLbl);
		// Captured right after the label is initialised, before any refresh overwrites labelText.
		unmodifiedInfoText = loginTitleLbl.labelText;

		ComponentGroup tableGrp = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		tableGrp.init("tableGrp", this, TABLE_RECT, string.Empty, SKIN_PATH, "confirmPopUpTable");
		popUpGrp.addComponentGroup(tableGrp);

		TextFieldSuperclass researchTimeHeader = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		researchTimeHeader.init("timeLbl", "popUpGrp", SCREEN_NAME, new Rect(339, -4, 100+15, 30), string.Empty, SKIN_PATH, "whiteLbl14Centered");
		tableGrp.addTextfield(researchTimeHeader);
		
		TextFieldSuperclass researchCostHeader = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		researchCostHeader.init("costLbl", "popUpGrp", SCREEN_NAME, new Rect(339, 118, 100+15, 30), string.Empty, SKIN_PATH, "whiteLbl14Centered");
		tableGrp.addTextfield(researchCostHeader);

		// LABELS	
		researchLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		researchLbl.init("researchLbl", "popUpGrp", SCREEN_NAME, new Rect(92, 9, 237, 30), string.Empty, SKIN_PATH, "whiteLbl14");
		tableGrp.addTextfield(researchLbl);
		
		buyNowLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		buyNowLbl.init("buyNowLbl", "popUpGrp", SCREEN_NAME, new Rect(92, 130, 237, 30), string.Empty, SKIN_PATH, "whiteLbl14");
		tableGrp.addTextfield(buyNowLbl);

		centralOrLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		centralOrLbl.init("centralOrLbl", "popUpGrp", SCREEN_NAME, new Rect(0, 89, 462, 33), string.Empty, SKIN_PATH, "whiteLbl14Centered");
		tableGrp.addTextfield(centralOrLbl);
	
		researchTimeLbl		= ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		researchTimeLbl.init("researchTimeLbl", "popUpGrp", SCREEN_NAME, new Rect(92, 34, 239, 44), string.Empty, SKIN_PATH, "blueLbl20Centered");
		tableGrp.addTextfield(researchTimeLbl);
		
		researchCostLbl		= ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		researchCostLbl.init("researchCostLbl", "popUpGrp", SCREEN_NAME, new Rect(339, 34, 100+15, 44), string.Empty, SKIN_PATH, "darkBlueLbl20Centered");
		tableGrp.addTextfield(researchCostLbl);
		
		buyNowTimeLbl		= ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		buyNowTimeLbl.init("buyNowTimeLbl", "popUpGrp", SCREEN_NAME, new Rect(92, 156, 239, 44), string.Empty, SKIN_PATH, "blueLbl20Centered");
		tableGrp.addTextfield(buyNowTimeLbl);
		
		buyNowCostLbl		= ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		buyNowCostLbl.init("buyNowCostLbl", "popUpGrp", SCREEN_NAME, new Rect(339, 156, 100+15, 44), string.Empty, SKIN_PATH, "darkBlueLbl20Centered");
		tableGrp.addTextfield(buyNowCostLbl);

		// BUTTONS
		backBtn	 = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		// The x value is 102 + 98 = 200 within popUpGrp.
		backBtn.init("backBtn", "popUpGrp", SCREEN_NAME, new Rect(102 + 98, 287, 225, 45), string.Empty, SKIN_PATH, "backBtn", onButtonPress);
		popUpGrp.addButton(backBtn);
		
		researchBtn	 = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		researchBtn.init("researchBtn", "popUpGrp", SCREEN_NAME, new Rect(339, 34, 100+15, 44), string.Empty, SKIN_PATH, "rndConfirmBtn", onButtonPress);
		tableGrp.addButton(researchBtn);
		
		buyNowBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		buyNowBtn.init("buyNowBtn", "popUpGrp", SCREEN_NAME, new Rect(339, 156, 100+15, 44), string.Empty, SKIN_PATH, "rndConfirmBtn", onButtonPress);
		tableGrp.addButton(buyNowBtn);
		
		doUpdate = false;

		// REPLACEMENT BTN
		backwardBtn	= backBtn;
		
		// Read here and again in every showScreen. update compares it with the live flag to detect
		// the tutorial ending while the pop-up is open.
		isTutorial = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial;
	}

	public override void receiveEvent(TreeItem eventTreeItem) {
		switch (eventTreeItem.getId()) {
			case "showPopUp":
				// These two values key every cost, time and name lookup in sortOutTextFields, so
				// they must arrive before the intro callback enables refreshing.
				slot = eventTreeItem.getItem("slot").Value.Int;
				heroItem = eventTreeItem.getItem("heroItemId").Value.String;
				break;
			case "activateResearchButton":
				// Unlocked here, but while doUpdate is true sortOutTextFields re-locks it each
				// frame when research can't be paid for or the help dialog is showing.
				researchBtn.setLock(false);
				researchBtn.addEmphasis();
				break;
		}
	}

	public override void onButtonPress(ButtonSuperclass btnPressed) {
		// isScreenLocked is set by moveOut and cleared by showScreen, so a second press during the
		// outro is ignored.
		if (isScreenLocked || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch (btnPressed.name) {
			case "buyNowBtn":
				// The pop-up closes only when upgrade succeeds. On failure it stays open for
				// another try.
				if (!upgrade())
					return;
				
				moveOut();
				break;
			case "researchBtn":
				// The pop-up closes even if startResearch could not spend the points and returned
				// early.
				startResearch();				
				moveOut();
				break;
			case "backBtn":
				moveOut();
				
				slot = -1;
				heroItem = string.Empty;
				break;
		}
	}
	
	private void startResearch() {
		// If the points can't be spent, nothing changes. Otherwise the same start cost is also
		// subtracted from the game stats' starting points before research starts.
		if (!FacadeManager.dataFacade.heroPointsFacade.spendHeroPoints(lastStartCost))
			return;
		
		FacadeManager.gameSceneFacade.gameStatsFacade.startingHeroPoints -= lastStartCost;		
		rdFacade.startResearch(slot, heroItem);
	}
	
	private bool upgrade() {
		// Points are spent first. A slot already researching then has its research completed.
		// Otherwise the item levels up directly, a research-complete event is sent and the game is
		// saved.
		if (!FacadeManager.dataFacade.heroPointsFacade.spendHeroPoints(lastCost)) {
					
			if (Debug.isDebugBuild)
				Debug.Log("Unable to spend hero points [" + lastCost + "], current hero points [" + FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints + "]");			
			
			return false;			
		}
		
		if (rdFacade.slotIsResearching(slot)) {
			if (!rdFacade.completeCurrentResearch(slot)) {
				if (Debug.isDebugBuild)
					Debug.Log("Unable to complete research in  slot [" + slot + "]");
				
				return false;
			}
		} else {
			// The event below reads currentCharIndex after levelUp, so it carries the index as it
			// stands once the level-up is done.
			hIFacade[heroItem].state.levelUp(hIFacade[heroItem].state.currentCharIndex);
		
			TreeItem eObject = FacadeManager.Instance.getItem("events.RD.notifyResearchComplete");
			
			eObject.getItem("heroItemId").Value.String	= heroItem;
			eObject.getItem("itemIdx").Value.Int		= hIFacade[heroItem].state.currentCharIndex;
			
			FacadeManager.Instance.publicDispatchEvent(eObject);
			
			LegoAPI.Instance.SaveGame(
					FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), 
					null, 
					null);
		}
		
		return true;
	}

	private void sortOutTextFields() {
		int startPoints	= hIFacade[heroItem].rndStartCost[hIFacade[heroItem].state.level];
		// Researching: rndCost at the current level times the slot's research percentage, rounded
		// up, e.g. 100 × 0.333 = 33.3 → 34. Not researching: rndCost plus the start cost, e.g. 100
		// + 20 = 120.
		int upgradeCost	= rdFacade.slotIsResearching(slot) ? Mathf.CeilToInt(hIFacade[heroItem].rndCost[hIFacade[heroItem].state.level]*rdFacade.getSlotResearchPercentage(slot)) : hIFacade[heroItem].rndCost[hIFacade[heroItem].state.level]+startPoints;
	
		bool canAfford			= FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints >= upgradeCost;
		// A slot that is already researching can't start research, so the research button stays
		// locked for it.
		bool canPayForResearch	= rdFacade.slotIsResearching(slot) ? false : FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints >= startPoints;
		
		// CONSTRUCT STRING
		string parsedName 	= string.Empty;
		TreeItem localiseData = FacadeManager.Instance.getItem("localisation.heroItems."+heroItem);
		if (localiseData != null)
			parsedName = localiseData.getItem("name").Value.String;
		
		// Falls back to the de-camel-cased item id when no localisation entry exists or its name
		// is empty.
		parsedName = (parsedName.Length == 0) ? ScreenFacade.DeCamelString(heroItem) : parsedName; 
		
		loginTitleLbl.labelText = unmodifiedInfoText.Replace("[HeroItem]", parsedName.ToUpper());
		
		bool isHelpVisible = FacadeManager.screenFacade.isHelpDialogShowing();

		// Both buttons are also locked while the help dialog shows, matching the help check in
		// onButtonPress.
		researchBtn.setLock(!canPayForResearch || isHelpVisible);
		buyNowBtn.setLock(!canAfford || isHelpVisible);
		
		// BLUE
		int secTime			= Mathf.FloorToInt(hIFacade[heroItem].rndTime[hIFacade[heroItem].state.level]*60f); // CONVERTING TO SECONDS
		
		// A researching slot shows its remaining seconds, otherwise the full duration is shown.
		// The researching state is passed for both flags.
		string format		= FacadeManager.dataFacade.getTimeText(rdFacade.slotIsResearching(slot) ? rdFacade.getSlotResearchSecondsRemaining(slot) : secTime,rdFacade.slotIsResearching(slot),rdFacade.slotIsResearching(slot));
		
		researchTimeLbl.labelText	= format;
		buyNowTimeLbl.labelText		= "-";
		// While researching, the start cost has no number to show, so the localised "paid" entry
		// under popUpGrp's name is displayed.
		researchCostLbl.labelText	= rdFacade.slotIsResearching(slot) ? localisationScreen.getItem(popUpGrp.name + ".paid").Value.String : (startPoints + string.Empty);
		buyNowCostLbl.labelText		= (upgradeCost + string.Empty);
		
		lastCost				= upgradeCost;
		lastStartCost			= startPoints;
	}

	public override void update(int elapsedTime) {
		base.update(elapsedTime);
		
		if (doUpdate)
			sortOutTextFields();
		
		// Runs once, when the tutorial ends while the pop-up is open. It drops the research
		// emphasis and unlocks back and buy now. The research button's lock is then set by the
		// refresh.
		if (isTutorial && !FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial) {
			researchBtn.removeEmphasis();
			
			backBtn.setLock(false);
			buyNowBtn.setLock(false);
			
			isTutorial = false;
		}
	}

	public void startUpdate() {
		doUpdate = true;
	}

	public override void hideScreen() {
		base.hideScreen();
		
		// Stops refreshing so a hidden pop-up no longer recomputes costs or changes button locks.
		doUpdate = false;
		
		researchBtn.removeEmphasis();
	}

	public override void showScreen() {
		base.showScreen();

		moveIn();
		
		isScreenLocked	= false;
		// Refreshing starts only at the intro callback, so labels and cached costs keep their
		// previous values until then.
		doUpdate		= false;
		
		isTutorial = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial;
		// In tutorial all three buttons are locked. Only "activateResearchButton" or the end of
		// the tutorial (seen in update) unlocks them.
		if (isTutorial) {
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.explainRnD");
			
			backBtn.setLock(true);
			researchBtn.setLock(true);
			buyNowBtn.setLock(true);
		}
	}

	public override void moveIn() {
		currentState = EScreenState.MOVING_IN;
		
		// AUDIO
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
	}

	public override void moveOut() {
		// AUDIO
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
		
		isScreenLocked = true;
		
		popUpGrp.setVisiblity(false);
		currentState = EScreenState.MOVING_OUT;
		// Freezes the cached costs and labels once a choice is made.
		doUpdate = false;
	}
	
	private void navigate() {
		// Runs as the outro callback. "FT" forwards the slot and item to the fast-track pop-up and
		// clears the selection. Any other value sends an unlock event, or a tutorial time
		// explanation while in tutorial. navigation is reset afterwards either way.
		switch (navigation) {
			case "FT" : 
				TreeItem eObject = FacadeManager.Instance.getItem("events.RD.fastTrackPopUp");
				
				eObject.getItem("slot").Value.Int			= slot;
				eObject.getItem("heroItemId").Value.String	= heroItem;
				
				FacadeManager.Instance.publicDispatchEvent(eObject);
				
				slot		= -1;
				heroItem	= string.Empty;
				break;
			default :
				if (!isTutorial)
					FacadeManager.Instance.publicDispatchEvent("RD.unlock");
				else
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.explainRnDTime");
				
				break;			
		}

		navigation	= string.Empty;
	}
}
