/*
 * Shows the end-of-mission summary in an animated pop-up: a title, four stat rows and a continue
 * button. showScreen writes the score, kills, formatted mission time and hero points gained, shows
 * the screen and locks input. onShow, the INTRO callback, unlocks input and shows either the
 * mission-complete or the mission-exited title, depending on whether the game was won. Continue
 * sets navigation and calls moveOut. navigate, the OUTRO callback, then restores the time scale,
 * ends the level and dispatches the event that quits to the hero factory.
 */
using UnityEngine;

public class MissionOutroScreen : ScreenSuperclass {
	// TEXTURE
	private AnimatedComponentGroup popUpGrp;
	
	// COMMON VARIABLES
	private static string SCREEN_NAME	= "missionOutro";
	private static string SKIN_PATH		= "prototypes.screens.heroManager.heroSkin";
	/// <summary>
	/// Each name is the id of a stat label, and with "Value" appended the id of its value label,
	/// for example "killsLblValue"; showScreen fills statValueLbls in this same order.
	/// </summary>
	private static string[] STAT_NAMES	= new string[]{ "scoreLbl", "killsLbl", "timeLbl", "heroPointsLbl" };
	
	// OTHER VARIABLES
	private string navigation;
	private bool isScreenLocked;
	private TextFieldSuperclass missionCompleteLbl;
	private TextFieldSuperclass missionExitedLbl;
	private TextFieldSuperclass[] statValueLbls;
	
	public MissionOutroScreen (EScreenType name ) : base ( name ) {}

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
		
		// TITLES: one for a won mission, one for a mission left from the pause screen
		missionCompleteLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		// Shares its rect with missionExitedLbl; onShow makes exactly one of the two visible.
		missionCompleteLbl.init("missionCompleteLbl", "popUpGrp", SCREEN_NAME, new Rect(70, 40, 478, 20), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		popUpGrp.addTextfield(missionCompleteLbl);
		
		missionExitedLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		missionExitedLbl.init("missionExitedLbl", "popUpGrp", SCREEN_NAME, new Rect(70, 40, 478, 20), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		popUpGrp.addTextfield(missionExitedLbl);
		
		// STATS: a localised name and its value per row
		statValueLbls = new TextFieldSuperclass[STAT_NAMES.Length];
		for (int i = 0; i < STAT_NAMES.Length; i++) {
			TextFieldSuperclass statLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
			// Rows are 40 pixels apart from y 100, so the fourth row (i = 3) sits at y 220.
			statLbl.init(STAT_NAMES[i], "popUpGrp", SCREEN_NAME, new Rect(120, 100 + i*40, 240, 20), string.Empty, SKIN_PATH, "whiteLbl14");
			popUpGrp.addTextfield(statLbl);
			
			statValueLbls[i] = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
			statValueLbls[i].init(STAT_NAMES[i] + "Value", "popUpGrp", SCREEN_NAME, new Rect(360, 100 + i*40, 140, 20), string.Empty, SKIN_PATH, "rightAlignWhiteLbl");
			popUpGrp.addTextfield(statValueLbls[i]);
		}
		
		// BUTTON
		ButtonSuperclass continueBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		continueBtn.init("outroContinueBtn", popUpGrp.name, SCREEN_NAME, new Rect(323, 302, 224, 45), string.Empty, SKIN_PATH, "contBtn", onButtonPress);
		popUpGrp.addButton(continueBtn);
		
		actionBtn = continueBtn;
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed) {
		// Presses are ignored from showScreen until onShow, and again once continue has been
		// pressed.
		if (isScreenLocked || btnPressed.isLocked || btnPressed.isMoving)
			return;
		
		switch (btnPressed.name) {
			case "outroContinueBtn" :
				navigation = "HF";
				moveOut();
				break;
		}
	}
	
	public void onShow() {
		isScreenLocked = false;
		
		bool hasWon = FacadeManager.gameSceneFacade.gameStatsFacade.hasWon();
		missionCompleteLbl.setVisiblity(hasWon);
		missionExitedLbl.setVisiblity(!hasWon);
	}

	public override void showScreen() {
		navigation = string.Empty;
		
		GameStatsFacade stats = FacadeManager.gameSceneFacade.gameStatsFacade;
		// Indices follow STAT_NAMES: score, kills, time, hero points.
		statValueLbls[0].labelText = stats.Score.ToString();
		statValueLbls[1].labelText = stats.Kills.ToString();
		statValueLbls[2].labelText = FacadeManager.dataFacade.getTimeText(stats.MissionTime);
		statValueLbls[3].labelText = stats.HeroPointsGained.ToString();
		
		base.showScreen();
		
		moveIn();
		
		isScreenLocked = true;
	}

	public override void moveIn() {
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
		// Empty until continue is pressed, so an outro without a choice does nothing here.
		if (navigation.Length == 0)
			return;	

		hideScreen();

		switch(navigation){
			case "HF" :
				// The pause screen leaves the game frozen when a mission is left from it
				Time.timeScale = 1;
				FacadeManager.gameSceneFacade.gameStatsFacade.endLevel();
				FacadeManager.Instance.publicDispatchEvent("CommonGame.quitToHeroFactory");
				break;
		}
	}
}
