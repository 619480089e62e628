/*
 * Shows the briefing for the current mission in an animated pop-up holding the mission name, its
 * localised briefing text, and back and launch buttons. showScreen fills the labels, shows the
 * screen and locks input. onShow, registered as the INTRO animation's callback, unlocks it. A
 * button press records the destination in navigation and calls moveOut, which hides the pop-up
 * group and locks input again. navigate, registered as the OUTRO animation's callback, then hides
 * the screen and dispatches either the mission launch event or the event that returns to level
 * select.
 */
using UnityEngine;

public class MissionBriefingScreen : ScreenSuperclass {
	// TEXTURE
	private AnimatedComponentGroup popUpGrp;
	
	// COMMON VARIABLES
	private static string SCREEN_NAME	= "missionBriefing";
	private static string SKIN_PATH		= "prototypes.screens.heroManager.heroSkin";
	/// <summary>
	/// Path in the facade tree to the player's saved data; navigate reads the current mission from
	/// it when launching.
	/// </summary>
	private static string PLAYER_DATA	= "facades.dataFacade.persistantDataFacade.playerDataFacade";
	
	// OTHER VARIABLES
	private string navigation;
	private bool isScreenLocked;
	private ButtonSuperclass launchBtn;
	private TextFieldSuperclass missionNameLbl;
	private TextFieldSuperclass briefingLbl;
	
	public MissionBriefingScreen (EScreenType name ) : base ( name ) {}

	public override void init() {
		skinPath		= SKIN_PATH;
		screenName		= SCREEN_NAME;
		
		base.init();
		
		// TEXTURE
		popUpGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		popUpGrp.init("popUpGrp", this, new Rect(66, 26, 618, 392), string.Empty, SKIN_PATH, "blankStyle", 30);

		popUpGrp.addAnimation(EAnimationState.INTRO, new Rect(0, 0, 3708, 1568), "popUpIntro", 20, onShow);
		popUpGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 3708, 784), "popUpMainLoop", 10);
		popUpGrp.addAnimation(EAnimationState.OUTRO, new Rect(0, 0, 3708, 1568), "popUpOutro", 20, navigate);
		addAnimatedComponentGroup(popUpGrp);
		
		// LABELS
		TextFieldSuperclass titleLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		titleLbl.init("briefingTitleLbl", "popUpGrp", SCREEN_NAME, new Rect(70, 40, 478, 20), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		popUpGrp.addTextfield(titleLbl);
		
		missionNameLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		missionNameLbl.init("missionNameLbl", "popUpGrp", SCREEN_NAME, new Rect(70, 80, 478, 20), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		popUpGrp.addTextfield(missionNameLbl);
		
		briefingLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		briefingLbl.init("briefingLbl", "popUpGrp", SCREEN_NAME, new Rect(70, 120, 478, 160), string.Empty, SKIN_PATH, "whiteLbl");
		popUpGrp.addTextfield(briefingLbl);
		
		// BUTTONS
		ButtonSuperclass backBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		backBtn.init("missionBriefBackBtn", popUpGrp.name, SCREEN_NAME, new Rect(81, 302, 225, 45), string.Empty, SKIN_PATH, "backBtn", onButtonPress);
		popUpGrp.addButton(backBtn);
		
		launchBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		launchBtn.init("missionBriefLaunchBtn", popUpGrp.name, SCREEN_NAME, new Rect(323, 302, 224, 45), string.Empty, SKIN_PATH, "contBtn", onButtonPress);
		popUpGrp.addButton(launchBtn);
		
		// Hands the launch and back buttons to the base screen as its action and backward buttons.
		actionBtn = launchBtn;
		backwardBtn = backBtn;
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed) {
		// isScreenLocked ignores presses from showScreen until the intro has finished, and again
		// after a choice, so a second press cannot change navigation during the outro.
		if (isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch (btnPressed.name) {
			case "missionBriefLaunchBtn" :
				navigation = "LAUNCH";
				moveOut();
				break;
			case "missionBriefBackBtn" :
				// While the player is doing the tutorial the back button does nothing, so the only
				// way on is to launch.
				if (!FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial) {
					navigation = "BACK";
					moveOut();
				}
				break;
		}
	}
	
	public void onShow() {
		isScreenLocked = false;
	}

	public override void hideScreen() {
		base.hideScreen();
		launchBtn.removeEmphasis();
	}

	public override void showScreen() {
		// Cleared so that navigate does nothing unless a button has set a destination since the
		// screen was shown.
		navigation = string.Empty;
		
		// The mission chosen on the level select carousel
		MissionDataFacade.Mission mission = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.Current;
		missionNameLbl.labelText = mission.location.name.ToUpper();
		base.showScreen();
		
		// If there is no localisation screen or no briefing entry for the scene, the text is a
		// single space.
		TreeItem briefing = (localisationScreen == null) ? null : localisationScreen.getItem("briefings." + mission.location.scene);
		briefingLbl.labelText = (briefing == null) ? " " : briefing.Value.String;
		
		moveIn();
		
		// Locking comes after showScreen and moveIn; in this class, only onShow unlocks it again.
		isScreenLocked = true;
	}

	public override void moveIn() {
		// moveIn only plays the slide sound, and only while the screen is visible.
		if (!isVisible)
			return;
			
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
	}

	public override void moveOut() {
		popUpGrp.setVisiblity(false);
		isScreenLocked = true;
		
		if (!isVisible)
			return;
		
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
	}
	
	private void navigate() {
		if (navigation.Length == 0)
			return;	

		// The screen is hidden first, which also takes the emphasis off the launch button.
		hideScreen();

		switch(navigation){
			case "LAUNCH" :
				// Go to the level chosen on the mission select screen
				TreeItem launchEvent = FacadeManager.Instance.getItem("events.HeroFactory.launchMission");
				// The launch event's scene and level asset bundle are copied from the player's
				// current mission entry before the event is dispatched.
				launchEvent.getItem("scene").Value.String = FacadeManager.Instance.getItem(PLAYER_DATA + ".currentMission").Value.String;
				launchEvent.getItem("levelAssetbundle").Value.Int = FacadeManager.Instance.getItem(PLAYER_DATA + ".currentMission.assetbundle").Value.Int;
				FacadeManager.Instance.publicDispatchEvent(launchEvent);
				break;
			case "BACK" :
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showLevelSelect");
				break;
		}
	}
}
