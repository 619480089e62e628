/*
 * Shows a bottom bar with one button that slides up from below. Pressing the button dispatches an
 * event and slides the bar back down. The base hide runs only when that slide is done, so the
 * screen stays active while the bar moves.
 */
using System;
using UnityEngine;

public class CaroselEntryBarScreen : ScreenSuperclass
{
	private ComponentGroup bottomBarGrp;
	
	// Bar Rects
	private Rect bottomBar_OFFSCREEN = new Rect(0, 600, 750, 47);
	/// <summary>
	/// The bar is 47 tall, so at y 453 its bottom edge sits at 500, and at y 600 it is fully below
	/// that.
	/// </summary>
	private Rect bottomBar_ONSCREEN = new Rect(0, 453, 750, 47);

	//Constructor
	public CaroselEntryBarScreen ( EScreenType name ) : base( name )
	{
	}
	
	//Screen constants
	private static String SCREEN_NAME = "caroselEntryBar";
	private static String SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	private static float BAR_MOVE_SPEED = 6;

	
	//Initialize the gui components for this screen
	public override void init() 
	{
		
		screenName = SCREEN_NAME;

		base.init();
		
// Grp1~~
		bottomBarGrp = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		bottomBarGrp.init("bottomBarGrp", this, bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarSolo");
		addComponentGroup(bottomBarGrp);
		
			// Buttons
			ButtonSuperclass caroselScreenBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
			caroselScreenBtn.init("caroselScreenBtn", bottomBarGrp.name, SCREEN_NAME, new Rect(268, 5, 215, 38), string.Empty, SKIN_PATH, "button", new ButtonSuperclass.ReturnFunction(onButtonPress));
			bottomBarGrp.addButton(caroselScreenBtn);
		
		// Set ActionButton ~~
		actionBtn = caroselScreenBtn;
	}
	
	//Called when a button is pressed
	override public void onButtonPress( ButtonSuperclass btnPressed )
	{
		// Presses are ignored while the button is locked or still moving, or while the help dialog
		// is showing.
		if ( btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing() )
		{
			return;
		}
		
		switch (btnPressed.name)
		{
		case "caroselScreenBtn":
			FacadeManager.Instance.dispatchEvent("HeroFactory.caroselScreenBtn");
			
			hideScreen();
			break;
		}
	}
	
	//hide
	override public void hideScreen()
	{
		moveOut();
	}
	
	// Show Screen
	override public void showScreen()
	{
		base.showScreen();
		
		moveIn();
	}

	
	override public void moveIn()
	{
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		
		bottomBarGrp.move(bottomBar_ONSCREEN, BAR_MOVE_SPEED);
	}
	
	override public void moveOut()
	{
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		
		// Passing base.hideScreen as the callback keeps the screen active until the bar has gone
		// off screen.
		bottomBarGrp.move(bottomBar_OFFSCREEN, BAR_MOVE_SPEED, new ComponentGroup.ReturnFunction(base.hideScreen));
	}

}
