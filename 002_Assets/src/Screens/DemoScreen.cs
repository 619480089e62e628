/*
 * Shows a pop-up that pauses the game and, on exit, restores time and asks for a full restart.
 * showScreen locks input and plays the intro. The intro animation's callback, onShow, unlocks the
 * screen, sets Time.timeScale to 0 and shows the exit button. The exit button, ESC and the action
 * command all run quitGame, which resumes time, records "QUIT" in navigation and starts the outro.
 * The outro's callback, navigate, reads that value, hides the screen and dispatches the restart
 * event. isScreenLocked and navigation are the state these steps share.
 */
using UnityEngine;
using Lang = FacadeManager;

public class DemoScreen : ScreenSuperclass {
	// PUBLISHER VARIABLES
	public GUISkin gSkin;

	// TEXTURE
	private AnimatedComponentGroup popUpGrp;
	
	// COMMON VARIABLES
	private static string SCREEN_NAME	= "demoScreen";
	private static string SKIN_PATH		= "prototypes.screens.heroManager.heroSkin";
	
	// OTHER VARIABLES
	private string navigation;
	/// <summary>
	/// Set to true in showScreen and moveOut and cleared only in onShow, so input is ignored from
	/// showing until the intro callback and again from the moment the pop-up starts closing.
	/// </summary>
	private bool isScreenLocked;
	private ButtonSuperclass exitGameBtn;
	
	
	public DemoScreen (EScreenType name ) : base ( name ) {}

	public override void init() {
		skinPath		= SKIN_PATH;		// skin used for this screen
		screenName		= SCREEN_NAME;		// set screenname
		
		// BASE INIT
		base.init();
		
		// TEXTURE
		popUpGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		popUpGrp.init("popUpGrp", this, new Rect(66, 26, 618, 392), string.Empty, SKIN_PATH, "blankStyle", 30);

		// The INTRO callback (onShow) and the OUTRO callback (navigate) carry the screen's state
		// changes. The main loop has no callback.
		popUpGrp.addAnimation(EAnimationState.INTRO, new Rect(0, 0, 3708, 1568), "popUpIntro", 20, onShow);
		popUpGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 3708, 784), "popUpMainLoop", 10);
		popUpGrp.addAnimation(EAnimationState.OUTRO, new Rect(0, 0, 3708, 1568), "popUpOutro", 20, navigate);
		addAnimatedComponentGroup(popUpGrp);
		
		// DEMO BTN
		exitGameBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		exitGameBtn.init("exitGameBtn", popUpGrp.name, SCREEN_NAME, new Rect(81, 302, 225, 45), string.Empty, SKIN_PATH, "backBtn", onButtonPress);
		popUpGrp.addButton(exitGameBtn);
		
		// LABELS
		TextFieldSuperclass demoLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		demoLbl.init("demoMessage", "popUpGrp", SCREEN_NAME, new Rect(70, 150, 478, 20), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		popUpGrp.addTextfield(demoLbl);
		
		TextFieldSuperclass demoTitle = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		demoTitle.init("demoTitle", "popUpGrp", SCREEN_NAME, new Rect(70, 40, 478, 20), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		popUpGrp.addTextfield(demoTitle);
		
		// Keyboard commands go through quitGame rather than onButtonPress, so only quitGame's own
		// isScreenLocked check guards them, not the button's locked or moving flags.
		Controls.Instance.addCallbackOnUserCommandEnd(Controls.ESC, quitGame);
		Controls.Instance.addCallbackOnUserCommandEnd(Controls.ACTION	, quitGame);
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed) {
		if (isScreenLocked || btnPressed.isLocked || btnPressed.isMoving)
			return;
		
		switch (btnPressed.name) {
			case "exitGameBtn" :
				quitGame();
				break;
		}
	}
	
	private void quitGame() {
		if (isScreenLocked)
			return;

		// onShow froze time with timeScale 0. Without resetting it here, the game would stay
		// paused after the pop-up closes.
		Time.timeScale	= 1;
		navigation		= "QUIT";
		
		moveOut();
	}
	
	public void onShow() {
		isScreenLocked	= false;

		Time.timeScale	= 0;
		exitGameBtn.setVisiblity(true);
	}

	public override void hideScreen() {
		base.hideScreen();
	}

	public override void showScreen() {
		// Clears any choice left over from a previous showing, so an outro without a new choice
		// makes navigate return early.
		navigation = string.Empty;
		
		base.showScreen();
		
		moveIn();
		
		// Locked after moveIn so nothing is accepted until the intro callback onShow unlocks the
		// screen.
		isScreenLocked = true;
	}

	public override void moveIn() {
		if (!isVisible)
			return;
			
		// AUDIO
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
	}

	public override void moveOut() {
		// Hiding the group and locking happen before the isVisible check, so they take effect even
		// when the screen is not visible. Only the sound is skipped.
		popUpGrp.setVisiblity(false);
		isScreenLocked = true;
		
		if (!isVisible)
			return;
		
		// AUDIO
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
	}
	
	private void navigate() {
		// An empty navigation means the outro ended without a choice, so the screen stays and no
		// event is sent.
		if (navigation.Length == 0)
			return;	

		hideScreen();

		switch(navigation){
			case "QUIT" : FacadeManager.Instance.publicDispatchEvent("HeroFactory.triggerCompleteRestartOfTutorial");break;
		}
	}
}
