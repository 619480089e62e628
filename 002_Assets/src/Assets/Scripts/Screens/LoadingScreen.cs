/*
 * Builds the loading screen: one full 750 by 500 group with a centred label, and no buttons or
 * input handling.
 */
using UnityEngine;

public class LoadingScreen : ScreenSuperclass
{
	private static string SCREEN_NAME = "loadingScreen";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	
	public LoadingScreen(EScreenType name) : base(name){}
	
	public override void init()
	{
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		base.init();
		
		ComponentGroup loadingGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		// The empty group label lets initLocalisation fill it from the loadingGrp entry when one
		// exists.
		loadingGrp.init("loadingGrp", this, new Rect(0, 0, 750, 500), string.Empty, SKIN_PATH, "loadingScreen");
		addComponentGroup(loadingGrp);
		
		TextFieldSuperclass loadingLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		loadingLbl.init("loadingLbl", loadingGrp.name, SCREEN_NAME, new Rect(0, 230, 750, 40), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		loadingGrp.addTextfield(loadingLbl);
	}
}
