/*
 * Shows a bottom bar holding a single level-select button. The bar slides up from below the
 * 500-high layout when the screen is shown and slides back down when it is hidden. Pressing the
 * button dispatches HeroFactory.levelSelectBtn and slides the bar out. The base hide runs only
 * once the slide has finished.
 */
using UnityEngine;

public class LevelSelectEntryBarScreen : ScreenSuperclass
{
	private static string SCREEN_NAME = "levelSelectEntryBar";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	private static float BAR_MOVE_SPEED = 6.0f;
		
	private ComponentGroup bottomBarGrp;
	
	/// <summary>
	/// The two rects differ only in y: 600 is below the 500-high layout, and 453 puts the 47-high
	/// bar flush with its bottom edge (453 + 47 = 500).
	/// </summary>
	private Rect bottomBar_OFFSCREEN = new Rect(0, 600, 750, 47);
	private Rect bottomBar_ONSCREEN = new Rect(0, 453, 750, 47);
	
	public LevelSelectEntryBarScreen(EScreenType name) : base(name){}
		
	public override void init()
	{
		screenName = SCREEN_NAME;
		
		bottomBarGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		bottomBarGrp.init("bottomBarGrp", this, bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarSolo");
		addComponentGroup(bottomBarGrp);
		
		ButtonSuperclass levelSelectBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		levelSelectBtn.init("levelSelectBtn", bottomBarGrp.name, SCREEN_NAME, new Rect(268, 5, 215, 38), string.Empty, SKIN_PATH, "button", new ButtonSuperclass.ReturnFunction(onButtonPress));
		bottomBarGrp.addButton(levelSelectBtn);
		
		actionBtn = levelSelectBtn;
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed)
	{
		if(btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch(btnPressed.name)
		{
			case "levelSelectBtn":
				FacadeManager.Instance.dispatchEvent("HeroFactory.levelSelectBtn");
				hideScreen();
				break;
		}
	}
	
	/// <summary>
	/// Hiding is deferred, because moveOut passes base.hideScreen as the move-complete callback, so
	/// the bar stays visible while it slides away.
	/// </summary>
	public override void hideScreen()
	{
		moveOut();
	}
	
	public override void showScreen()
	{
		// The base showScreen runs first so that the group is visible before its slide starts;
		// ComponentGroup.update does no movement while the group is invisible.
		base.showScreen();
		moveIn();	
	}
	
	public override void moveIn()
	{
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		bottomBarGrp.move(bottomBar_ONSCREEN, BAR_MOVE_SPEED);
	}
	
	public override void moveOut()
	{
		FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
		bottomBarGrp.move(bottomBar_OFFSCREEN, BAR_MOVE_SPEED, new ComponentGroup.ReturnFunction(base.hideScreen));
	}
}
