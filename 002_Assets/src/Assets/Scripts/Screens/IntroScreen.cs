/*
 * Builds the intro screen: a full 750 by 500 group holding a centred title label and one start
 * button. Pressing that button hides the screen and dispatches the IntroScreen.start event.
 */
using UnityEngine;

public class IntroScreen : ScreenSuperclass
{
	private static string SCREEN_NAME = "introScreen";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	
	public IntroScreen(EScreenType name) : base(name){}
	
	public override void init()
	{
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		base.init();
		
		ComponentGroup introGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		// The empty label text lets initLocalisation fill it from the localisation entry named
		// introGrp, when the screen has one.
		introGrp.init("introGrp", this, new Rect(0, 0, 750, 500), string.Empty, SKIN_PATH, "introScreen");
		addComponentGroup(introGrp);
		
		TextFieldSuperclass introTitleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		introTitleLbl.init("introTitleLbl", introGrp.name, SCREEN_NAME, new Rect(0, 200, 750, 40), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		introGrp.addTextfield(introTitleLbl);
		
		ButtonSuperclass introStartBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		introStartBtn.init("introStartBtn", introGrp.name, SCREEN_NAME, new Rect(268, 420, 215, 38), string.Empty, SKIN_PATH, "button", new ButtonSuperclass.ReturnFunction(onButtonPress));
		introGrp.addButton(introStartBtn);
		
		actionBtn = introStartBtn;
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed)
	{
		// Presses are ignored while the button is locked, while it is moving, or while a help
		// dialog is open.
		if(btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch(btnPressed.name)
		{
			case "introStartBtn":
				hideScreen();
				FacadeManager.Instance.dispatchEvent("IntroScreen.start");
				break;
		}
	}
}
