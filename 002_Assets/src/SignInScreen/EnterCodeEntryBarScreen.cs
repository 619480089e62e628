/*
 * Slides a bottom bar with one button between an off-screen position and an on-screen position.
 * Showing moves the bar in. Pressing the button dispatches an event chosen by sign-in state, then
 * hides the bar. hideScreen is overridden to slide the bar out, and the base hide runs as the
 * move's callback, so the screen is hidden only via the slide.
 */
using UnityEngine;
using Lang = FacadeManager;

public class EnterCodeEntryBarScreen : ScreenSuperclass {
	// TEXTURE
	private ComponentGroup bottomBarGrp;
	
	// COMMON VARIABLES
	private Rect bottomBar_OFFSCREEN	= new Rect(0, 600, 750, 47);
	/// <summary>
	/// Only y differs from the off-screen rect: 453 + 47 = 500 puts the bar on screen, and y 600
	/// moves it off.
	/// </summary>
	private Rect bottomBar_ONSCREEN		= new Rect(0, 453, 750, 47);
			
	private static string SCREEN_NAME	= "enterCodeEntryBar";
	private static string SKIN_PATH		= "prototypes.screens.heroManager.heroSkin";
	private static float BAR_MOVE_SPEED = 6.0f ;
	
	
	public EnterCodeEntryBarScreen ( EScreenType name ) : base ( name ) {}

	public override void init() {
		screenName		= SCREEN_NAME;		// set screenname
		
		// TEXTURE
		bottomBarGrp = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		// The bar starts at the off-screen rect, so the first showScreen slides it in.
		bottomBarGrp.init("bottomBarGrp", this, bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarSolo");
		addComponentGroup(bottomBarGrp);
		
		// BUTTONS
		ButtonSuperclass continueBtn	 = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		continueBtn.init("enterCodeScreenBtn", bottomBarGrp.name, SCREEN_NAME, new Rect(268, 5, 215, 38), string.Empty, SKIN_PATH, "button", onButtonPress);
		bottomBarGrp.addButton(continueBtn);
		
		// The bar's button is stored in the inherited actionBtn field.
		actionBtn = continueBtn;
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed) {
		if (btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch(btnPressed.name){
			case "enterCodeScreenBtn" :
				if (FacadeManager.webServiceFacade.IsSignedIn)
					FacadeManager.Instance.dispatchEvent("HeroFactory.enterCodeScreenBtn");
				else
					FacadeManager.Instance.dispatchEvent("HeroFactory.notLoggedIn_CodeEntry");
				
				// hideScreen is overridden to call moveOut, so the bar slides away before the base
				// hide runs.
				hideScreen();
				break;
		}
	}
	
	public override void hideScreen() {
		moveOut();
	}

	public override void showScreen() {
		base.showScreen();
		
		moveIn();
	}

	public override void moveIn() {
		// AUDIO
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		
		bottomBarGrp.move(bottomBar_ONSCREEN, BAR_MOVE_SPEED);
	}

	public override void moveOut() {
		// AUDIO
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");

		// base.hideScreen is passed as the move's callback, so the screen isn't hidden directly.
		bottomBarGrp.move(bottomBar_OFFSCREEN, BAR_MOVE_SPEED, base.hideScreen);
	}
}
