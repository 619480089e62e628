/*
 * Runs the mission-select screen: a bottom bar with back and launch buttons and two carousel
 * button groups slide on and off, while a detail overlay shows the level named by a "selectLevel"
 * event. showScreen works out which missions the current hero may launch from the player's
 * completed-mission stats, and setLocksForLevel turns that into lock states for the launch button,
 * locked icon and carousel buttons. Button presses, the Return key and events only set a
 * navigation target and call moveOut. navigate is handed to the right carousel's slide-out move,
 * and it hides the screen and dispatches the matching Hero Factory events. isScreenLocked blocks
 * input from showScreen until onmoveIncomplete clears it, and again once moveOut starts.
 */
using UnityEngine;

public class SelectMissionScreen : ScreenSuperclass {
	
	private static string SCREEN_NAME = "missionSelect";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	
	
	
	public GUISkin gSkin;
	
	
	private ComponentGroup bottomBarGrp;
	private AnimatedComponentGroup leftCarouselBtnGrp;
	private AnimatedComponentGroup rightCarouselBtnGrp;
	private ComponentGroup lockedIcon;
	
	private ButtonSuperclass rightCarouselBtn;
	private ButtonSuperclass leftCarouselBtn;
	private ButtonSuperclass launchBtn;
	
	private TextFieldSuperclass lvlNameLbl;
	
	/// <summary>
	/// Indexed by mission position in mDF and rebuilt with mDF.Count entries on every showScreen,
	/// so an index is only valid against the mission list as it was at the last showing.
	/// </summary>
	private bool[] currentHeroHasAccessToLevel;
	/// <summary>
	/// True when the stats entry for the current hero's own mission is non-zero. It stays false if
	/// no mission in mDF belongs to the current hero, which leaves every level without access.
	/// </summary>
	private bool hasCurrentHeroDoneHisOwnLevel;
	
	/// <summary>
	/// Both carousel groups start at their off-screen rects in init, so the first moveIn slides
	/// them in from outside the 750-wide layout.
	/// </summary>
	private Rect leftCarouselBtn_Target = leftCarouselBtn_OFFSCREEN;
	private Rect rightCarouselBtn_Target = rightCarouselBtn_OFFSCREEN;
	/// <summary>
	/// The bottom bar sits at y 600 while hidden and slides up to y 453 when shown.
	/// </summary>
	private Rect bottomBar_OFFSCREEN = new Rect(0, 600, 750, 47);
	private Rect bottomBar_ONSCREEN = new Rect(0, 453, 750, 47);
	
	private static float panelAnimSpeed = 6.0f;
	
	private static Rect leftCarouselBtn_OFFSCREEN = new Rect(-200, 174, 108, 110);	
	private static Rect leftCarouselBtn_ONSCREEN = new Rect(16, 174, 108, 110);
	
	private static Rect lockedIconRect = new Rect(320, 174, 100, 100);
	
	private static Rect rightCarouselBtn_OFFSCREEN = new Rect(950, 174, 108, 110);
	private static Rect rightCarouselBtn_ONSCREEN = new Rect(625, 174, 108, 110);
	
	private static float panelMoveSpeed = 6.0f;
	
	/// <summary>
	/// Set while the panels slide in or out. onButtonPress and launch ignore all input while it is
	/// true.
	/// </summary>
	private bool isScreenLocked = false;
	
	private string currentScene = string.Empty;
	private int currentLevelAssetBundle = -1;
	/// <summary>
	/// Index into mDF of the level shown in the overlay, or -1 when none is selected or its name
	/// matched no mission. launch refuses to run while it is negative.
	/// </summary>
	private int currentLevel = -1;
	
	/// <summary>
	/// Tracks the help dialog's previous state and the launch button's lock from before the dialog
	/// opened, so update can restore that lock when the dialog closes.
	/// </summary>
	private bool wasHelpShowing = false;
	private bool wasLocked = false;
	
	/// <summary>
	/// Both facades are read once, when the screen object is constructed, and reused for every
	/// showing.
	/// </summary>
	private PlayerDataFacade pDF = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
	private MissionDataFacade mDF = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade;
	
	/// <summary>
	/// Empty means that finishing the slide-out does nothing. Otherwise it holds "HF",
	/// "missionBrief" or "missionBrief-tutorial", and navigate acts on it.
	/// </summary>
	private string navigation = string.Empty;
	public EScreenState currentState;
	
	public SelectMissionScreen(EScreenType name): base(name){}
	
	
	private TreeItem customZibMessageEventItem;
	private TreeItem customZibHelpTextItem;
	private AnimatedComponentGroup detailOverlay;
	
	public override void init(){
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		isVisible = false;
		navigation = string.Empty;
		currentState = EScreenState.OUT;
		
		customZibMessageEventItem = FacadeManager.Instance.getItem("events.Global.helpPopUpWithSpecificText");
		// The help popup event carries its text in this child item; writing its value before
		// dispatching the event changes what the popup says.
		customZibHelpTextItem = customZibMessageEventItem.getItem("zibText");
		
		ComponentGroup titleGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
			titleGrp.init("lvlSelectTitle", this, new Rect(0, 0, 750, 42), string.Empty, SKIN_PATH, "lvlSelectTitle");
		addComponentGroup(titleGrp);
		
		detailOverlay = (AnimatedComponentGroup) ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
        detailOverlay.init("lvlSelectOverlay", this, new Rect(71.0f, 0.0f, 608.0f, 362.0f), "XXXXXX", SKIN_PATH, "lvlSelectOverlay", 20);
        // onmoveIncomplete is given to the overlay's INTRO animation, and that is the only path in
        // this class that clears isScreenLocked after showScreen sets it.
        detailOverlay.addAnimation(EAnimationState.INTRO, new Rect(0.0f, 0.0f, 1824.0f, 1086.0f), "lvlSelOverlay_INTRO", 8, onmoveIncomplete);
        detailOverlay.addAnimation(EAnimationState.OUTRO, new Rect(0.0f, 0.0f, 1824.0f, 1086.0f), "lvlSelOverlay_INTRO", 8);
		addAnimatedComponentGroup(detailOverlay);
		
		lvlNameLbl = (TextFieldSuperclass) ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		lvlNameLbl.init("lvlNameLbl", "detailOverlay", SCREEN_NAME, new Rect(179, 20, 242, 30), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        detailOverlay.addTextfield(lvlNameLbl);
		
		leftCarouselBtnGrp = (AnimatedComponentGroup) ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		leftCarouselBtnGrp.init("leftCarouselBtnGrp", this, leftCarouselBtn_Target, string.Empty, SKIN_PATH, "blankStyle", 30);
		leftCarouselBtnGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 540, 440), "leftCarouselBtnGrp", 20);
		addAnimatedComponentGroup(leftCarouselBtnGrp);
		
			leftCarouselBtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
			leftCarouselBtn.init("leftCarouselBtn", leftCarouselBtnGrp.name, SCREEN_NAME, new Rect(18, 13, 72, 72), string.Empty, SKIN_PATH, "leftCarouselBtn", onButtonPress);
			leftCarouselBtn.ButtonPressAudioClip = "level_select_change_level";
			leftCarouselBtnGrp.addButton(leftCarouselBtn);
		
		
		lockedIcon = ScriptableObject.CreateInstance<ComponentGroup>();
		lockedIcon.init("lockedIcon", this, lockedIconRect, string.Empty, SKIN_PATH, "itemLockedLarge");
		addComponentGroup(lockedIcon);
		// Hidden until setLocksForLevel finds a selected level the current hero cannot access.
		lockedIcon.setVisiblity(false);
		
		
		rightCarouselBtnGrp = (AnimatedComponentGroup) ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		rightCarouselBtnGrp.init("rightCarouselBtnGrp", this, rightCarouselBtn_Target, string.Empty, SKIN_PATH, "blankStyle", 30);
		rightCarouselBtnGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 540, 440), "rightCarouselBtnGrp", 20);
		addAnimatedComponentGroup(rightCarouselBtnGrp);
		
			rightCarouselBtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
			rightCarouselBtn.init("rightCarouselBtn", rightCarouselBtnGrp.name, SCREEN_NAME, new Rect(18, 13, 72, 72), string.Empty, SKIN_PATH, "rightCarouselBtn", onButtonPress);
			rightCarouselBtn.ButtonPressAudioClip = "level_select_change_level";
			rightCarouselBtnGrp.addButton(rightCarouselBtn);
		
		
		bottomBarGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
		bottomBarGrp.init("bottomBarGrp", this, bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarStyle");
		addComponentGroup(bottomBarGrp);
		
			ButtonSuperclass backbtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
			backbtn.init("lvlSelectToFactory", bottomBarGrp.name, SCREEN_NAME, new Rect(10, 5, 215, 38), string.Empty, SKIN_PATH, "backBtn", onButtonPress);
			bottomBarGrp.addButton(backbtn);
			
			launchBtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
			launchBtn.init("lvlSelectLaunch", bottomBarGrp.name, SCREEN_NAME, new Rect(525, 5, 215, 38), string.Empty, SKIN_PATH, "contBtn", onButtonPress);
			bottomBarGrp.addButton(launchBtn);
	
		// These base-class fields are what hideScreen and the tutorial branch of showScreen lock
		// and unlock.
		backwardBtn = backbtn;
		leftBtn = leftCarouselBtn;
		rightBtn = rightCarouselBtn;
		// Return goes through launch directly, skipping onButtonPress, so launch repeats all the
		// guards itself.
		Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.Return, launch);
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed){
		
		// A locked button is ignored, except that during the tutorial a press on the locked back
		// button gets past this check; the back case below still does nothing while the tutorial
		// runs.
		if(isScreenLocked || ( (btnPressed.isLocked && (!pDF.IsPlayerDoingTutorial || btnPressed.name != backwardBtn.name) ) || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())){
			return;	
		}
		
		switch(btnPressed.name){
			case "lvlSelectToFactory":
				if(!pDF.IsPlayerDoingTutorial){
					navigation = "HF";
					moveOut();
				}
				break;
			
			case "lvlSelectLaunch":
				launch();
				break;
			
			case "rightCarouselBtn":
				// The carousel cases check the tutorial flag themselves because setLocksForLevel
				// can unlock these buttons during the tutorial.
				if(!pDF.IsPlayerDoingTutorial){
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.nextLevelSelect");
				}
				break;
			
			case "leftCarouselBtn":
				if(!pDF.IsPlayerDoingTutorial){
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.prevLevelSelect");
				}
				break;
			
		}
	}
	
	public void launch(){
		// currentLevel < 0 is tested before the array is indexed, so a level that matched no
		// mission can never be used as an index.
		if(launchBtn.isLocked || !isVisible || isScreenLocked || currentLevel < 0 || !currentHeroHasAccessToLevel[currentLevel] || FacadeManager.screenFacade.isHelpDialogShowing()){
			return;	
		}
		
		if(Debug.isDebugBuild){
			Debug.Log("Analytics: Viewed level "+currentScene);
		}
		
		Playtomic.Log.CustomMetric("Viewed "+currentScene, "Viewed Levels");
		UnityAnalytics.Instance.Custom("Viewed Levels", "Viewed "+currentScene);
		
		// A launch button with emphasis picks the tutorial variant, which navigate turns into
		// extra emphasis events around the mission brief.
		navigation = "missionBrief"+(launchBtn.hasEmphasis ? "-tutorial" : string.Empty);
		moveOut ();
	}
	
	public override void receiveEvent (TreeItem eventTreeItem){
		string theEvent = eventTreeItem.getItem("event").Value.String;
		
		if(Debug.isDebugBuild){
			Debug.Log("\""+this.name+"\" recieved event: "+theEvent);
		}
		
		switch(theEvent){
			case "quitScreen":
				if(!pDF.IsPlayerDoingTutorial){
					if(Debug.isDebugBuild){
						Debug.Log("Level Select Screen got event to quit -- going back to hero factory");
					}
					ExitToHeroFactory();
				}
				break;
			
			case "selectLevel":
				// The name is upper-cased here and compared with upper-cased mission location
				// names below, so the match ignores case.
				lvlNameLbl.labelText = eventTreeItem.getItem("level").Value.String.ToUpper();
				currentScene = eventTreeItem.getItem("scene").Value.String;
				currentLevelAssetBundle = eventTreeItem.getItem("assetbundleIndex").Value.Int;
				
				// Takes the first mission whose name matches and returns. For example, a "Harbor"
				// event matches a mission named "harbor" at index 3, which sets currentLevel to 3.
				for(int i = 0; i<mDF.Count; i++){
					if((mDF[i].location.name).ToUpper() == lvlNameLbl.labelText){
						setLocksForLevel(i);
						
						// When the hero lacks access, a popup names the level's owning hero, the
						// current hero and the level.
						if(!currentHeroHasAccessToLevel[currentLevel]){
							string zibMessage = FacadeManager.Instance.getItem("localisation.helpPopUp.notificationGrp.Level_Select_2").Value.String;
							zibMessage = zibMessage.Replace("[HERO_1]", mDF[currentLevel].hero);
							zibMessage = zibMessage.Replace("[HERO_2]", pDF.CurrentHero);
							zibMessage = zibMessage.Replace("[LEVEL_NAME]", mDF[currentLevel].location.name);
							
							customZibHelpTextItem.Value.String = zibMessage;
							FacadeManager.Instance.publicDispatchEvent(customZibMessageEventItem);
						}
						
						return;						
					}
				}
				// No mission matched, so the launch button is locked and the locked icon stays
				// hidden.
				setLocksForLevel(-1);
				break;
				
		}
	}
	
	/// <summary>
	/// Stores levelIndex as currentLevel, so launch and the next showScreen use the same level.
	/// </summary>
	private void setLocksForLevel(int levelIndex){
		
		currentLevel = levelIndex;
		
		if(levelIndex < 0){
			launchBtn.setLock(true);
			lockedIcon.setVisiblity(false);
			return;
		}
		
		lockedIcon.setVisiblity(!currentHeroHasAccessToLevel[levelIndex]);
		launchBtn.setLock(!currentHeroHasAccessToLevel[levelIndex]);
		// The carousel buttons stay locked until the current hero has finished his own mission,
		// whatever level is shown.
		leftCarouselBtn.setLock(!hasCurrentHeroDoneHisOwnLevel);
		rightCarouselBtn.setLock(!hasCurrentHeroDoneHisOwnLevel);
	}
	
	/// <summary>
	/// Clears every lock, including the tutorial locks, so the next showScreen starts from unlocked
	/// buttons and sets the locks again.
	/// </summary>
	public override void hideScreen(){
		base.hideScreen();
		launchBtn.setLock(false);
		backwardBtn.setLock(false);
		leftBtn.setLock(false);
		rightBtn.setLock(false);
	}
	
	public override void update(int elapsedTime){
		base.update(elapsedTime);
		
		if(!isVisible){
			return;	
		}
		
		// Acts only when the dialog opens or closes. For example, if launch was unlocked when the
		// dialog opened, it is locked for the duration and unlocked again when the dialog closes.
		if(wasHelpShowing != FacadeManager.screenFacade.isHelpDialogShowing()){
			if(FacadeManager.screenFacade.isHelpDialogShowing()){
				wasLocked = launchBtn.isLocked;
				launchBtn.setLock(true);
			}else{
				launchBtn.setLock(wasLocked);
			}
			wasHelpShowing = FacadeManager.screenFacade.isHelpDialogShowing();
		}
		
		
	}
	
	public override void showScreen(){
		navigation = string.Empty;
		
		base.showScreen();
		
		moveIn();
		
		// Input stays blocked until the overlay INTRO animation calls onmoveIncomplete.
		isScreenLocked = true;
		
		
		TreeItem missionStats = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getItem("generalGameStats");
		
		currentHeroHasAccessToLevel = new bool[mDF.Count];
		hasCurrentHeroDoneHisOwnLevel = false;
		
		for(int i = 0; i < mDF.Count; i++){
			if(mDF[i].hero == pDF.CurrentHero){
				// Stat keys are padded to two digits: index 0 reads "completedMission01" and index
				// 11 reads "completedMission12". Any non-zero value counts as completed.
				hasCurrentHeroDoneHisOwnLevel = !(missionStats.getItem("completedMission"+( (i+1 < 10) ? "0"+(i+1) : string.Empty+(i+1))).Value.Int == 0);
				
				if(Debug.isDebugBuild){
					Debug.Log("Checking ["+"completedMission"+((i+1 < 10) ? "0"+(i+1) : string.Empty+(i+1))+"] for ["+mDF[i].hero+"], result ["+hasCurrentHeroDoneHisOwnLevel+"]");
				}
				break;	
			}
		}
		
		for(int i = 0; i < mDF.Count; i++){
			bool levelComplete = !(missionStats.getItem("completedMission"+( (i+1 < 10) ? "0"+(i+1) : string.Empty+(i+1))).Value.Int == 0);
		
			// A hero can always launch his own mission, and can launch others only once his own
			// mission is done and that mission is complete. For example, if the own mission is
			// done, a completed mission is open and an incomplete one is shut.
			currentHeroHasAccessToLevel[i] = ( (hasCurrentHeroDoneHisOwnLevel && levelComplete) || mDF[i].hero == pDF.CurrentHero);
			
			if(Debug.isDebugBuild){
				Debug.Log("Level ["+mDF[i].location.name+"], complete? ["+levelComplete+"], is current hero level? ["+(mDF[i].hero == pDF.CurrentHero)+"], hasHeroDoneOwnLevel? ["+hasCurrentHeroDoneHisOwnLevel+"], endResult? ["+currentHeroHasAccessToLevel[i]+"]");
			}
		}
		if(pDF.IsPlayerDoingTutorial){
			if(Debug.isDebugBuild){
				Debug.Log("Mission select in tutorial mode.");
			}
			
			// The tutorial locks back and carousel navigation. The setLocksForLevel call below can
			// set the carousel locks again from hasCurrentHeroDoneHisOwnLevel.
			backwardBtn.setLock(true);
			leftBtn.setLock(true);
			rightBtn.setLock(true);
		}else if(!hasCurrentHeroDoneHisOwnLevel){
			string zibMessage = FacadeManager.Instance.getItem("localisation.helpPopUp.notificationGrp.Level_Select_1").Value.String;
			zibMessage = zibMessage.Replace("[HERO_1]", pDF.CurrentHero);
			customZibHelpTextItem.Value.String = zibMessage;
			FacadeManager.Instance.publicDispatchEvent(customZibMessageEventItem);
		}
		
		// Reapplies the locks for the previously selected level using the access table just built.
		if(currentLevel >= 0){
			setLocksForLevel(currentLevel);
		}
	}
	
	public override void moveIn(){
		bottomBarGrp.move(bottomBar_ONSCREEN, panelMoveSpeed, null);
		leftCarouselBtnGrp.move(leftCarouselBtn_ONSCREEN, panelAnimSpeed, null);
		rightCarouselBtnGrp.move(rightCarouselBtn_ONSCREEN, panelAnimSpeed, null);
		currentState = EScreenState.MOVING_IN;
		
		// The panels always start moving, but the slide sound plays only once the screen is
		// visible.
		if(!isVisible){
			return;	
		}
		
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
	}
	
	public void onmoveIncomplete(){
		isScreenLocked = false;
	}
	
	public override void moveOut(){
		detailOverlay.setVisiblity(false);
		bottomBarGrp.move(bottomBar_OFFSCREEN, panelMoveSpeed, null);
		leftCarouselBtnGrp.move(leftCarouselBtn_OFFSCREEN, panelAnimSpeed, null);
		// Only the right carousel's move gets a callback, so navigate is tied to that group's
		// slide-out.
		rightCarouselBtnGrp.move(rightCarouselBtn_OFFSCREEN, panelAnimSpeed, navigate);
		currentState = EScreenState.MOVING_OUT;
		isScreenLocked = true;
		
		if(!isVisible){
			return;	
		}
		
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
	}
	
	private void ExitToHeroFactory(){
		
		FacadeManager.Instance.publicDispatchEvent("HeroFactory.hideAll");
		FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
		
		moveOut();
	}
	
	private void navigate(){
		
		// Empty after the quitScreen path, which dispatches its own Hero Factory events before
		// moving out, so nothing more happens here.
		if(navigation.Length == 0){
			return;	
		}
		
		// Hides the screen and clears its button locks before any event is dispatched.
		hideScreen();
		
		switch(navigation){
			case "HF":
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.hideAll");
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
				break;
				
			case "missionBrief":
				// Stores the chosen scene and asset bundle index in the player's current-mission
				// data before the mission brief is shown.
				FacadeManager.Instance.getItem("facades.dataFacade.persistantDataFacade.playerDataFacade.currentMission").Value.String = currentScene;
				FacadeManager.Instance.getItem("facades.dataFacade.persistantDataFacade.playerDataFacade.currentMission.assetbundle").Value.Int = currentLevelAssetBundle;
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showMissionBrief");
				break;
			
			case "missionBrief-tutorial":
				FacadeManager.Instance.getItem("facades.dataFacade.persistantDataFacade.playerDataFacade.currentMission").Value.String = currentScene;
				FacadeManager.Instance.getItem("facades.dataFacade.persistantDataFacade.playerDataFacade.currentMission.assetbundle").Value.Int = currentLevelAssetBundle;
				
				// The tutorial variant dispatches the emphasis event both before and after
				// showMissionBrief, using dispatchEvent rather than publicDispatchEvent.
				FacadeManager.Instance.dispatchEvent("HeroFactory.addEmphasisOnMissionIntro");
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showMissionBrief");
				FacadeManager.Instance.dispatchEvent("HeroFactory.addEmphasisOnMissionIntro");
				break;
		}
	}
}
