/*
 * Shows statistics and achievements through a carousel of pages: one general page, then one page
 * per mission in the mission data facade. init builds the groups once. showScreen slides the
 * bottom bar and the carousel buttons in. When the background INTRO animation ends,
 * onIntroComplete selects the stats side, builds the texture list and turns on the mission image
 * that onGUI draws. Button presses flip between stats and achievements or step currentMission,
 * which changeMission passes to the label and both list groups. The back button sets navigation to
 * "HF" and calls moveOut, and once the left carousel slide ends, navigate hides the screen and
 * dispatches a HeroFactory event.
 */
using UnityEngine;
using System;

public class StatisticsScreen : ScreenSuperclass
{
	#region PRIVATE PROPERTIES
	private static string SCREEN_NAME = "statisticsScreen";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	/// <summary>
	/// Pending exit destination, where empty means there is none. Only the back button sets it to
	/// "HF", and init and showScreen clear it, so navigate acts only after a back press.
	/// </summary>
	private string navigation;

	public EScreenState currentState;
	/// <summary>
	/// Speed shared by every slide started in moveIn and moveOut.
	/// </summary>
	private static float panelMoveSpeed = 6.0f;
	
	/// <summary>
	/// Starts equal to the off-screen rect, so the carousel groups are created hidden and moveIn
	/// slides them on. Static fields such as leftCarouselBtn_OFFSCREEN are set before instance
	/// field initializers run, so the value is already there.
	/// </summary>
	private Rect leftCarouselBtn_Target = leftCarouselBtn_OFFSCREEN;
	private Rect rightCarouselBtn_Target = rightCarouselBtn_OFFSCREEN;
	
	private AnimatedComponentGroup leftCarouselBtnGrp;
	private AnimatedComponentGroup rightCarouselBtnGrp;
	
	private static Rect listRect = new Rect(256, 84, 298, 240);
	/// <summary>
	/// Same origin as listRect but 35 pixels shorter, for the achievements list.
	/// </summary>
	private static Rect achListRect = new Rect(256, 84, 298, 205);
	/// <summary>
	/// Relative to statsBGGrp; onGUI adds statsBGGrpRect's origin to turn it into screen
	/// coordinates.
	/// </summary>
	private static Rect imageRect = new Rect(73, 84, 176, 236);
	public static Rect statsBGGrpRect = new Rect(61, 41, 628, 396);	
	
	private AnimatedComponentGroup statsBGGrp;
	private ComponentGroup backPlateGrp;
	/// <summary>
	/// Index 0 holds the general-stats texture and index i+1 holds the small location texture of
	/// mission i, which matches the indexing of currentMission. It stays null until
	/// setWhichsideIsShown first runs.
	/// </summary>
	private Texture2D[] missionTextures;
	
	/// <summary>
	/// Set by moveOut and cleared by showScreen. While it is true, onButtonPress ignores every
	/// press, so the back button cannot start a second exit during the slide.
	/// </summary>
	private bool isScreenLocked;
	private ComponentGroup bottomBarGrp;
	private static Rect bottomBar_OFFSCREEN = new Rect(0, 600, 750, 47);
	private static Rect bottomBar_ONSCREEN = new Rect(0, 453, 750, 47);
	
	/// <summary>
	/// statsBtn/achBtn are the selectable tabs, and statsOn/achOn sit at the same rects;
	/// setWhichsideIsShown shows one of each pair at each position.
	/// </summary>
	private ButtonSuperclass statsBtn;
	private ButtonSuperclass achBtn;
	private ButtonSuperclass statsOn;
	private ButtonSuperclass achOn;
	
	private ComponentGroup achInfoBarGrp;
	private TextFieldSuperclass missionNameLbl;
	
	private SS_Stats_CompGrp statsGrp;
	private SS_Ach_CompGrp achsGrp;
	
	private static Rect leftCarouselBtn_OFFSCREEN = new Rect(-200, 174, 108, 110);
	private static Rect leftCarouselBtn_ONSCREEN = new Rect(16, 174, 108, 110);
	private static Rect rightCarouselBtn_OFFSCREEN = new Rect(950, 174, 108, 110);
	private static Rect rightCarouselBtn_ONSCREEN = new Rect(625, 174, 108, 110);

	private MissionDataFacade mDF;
	/// <summary>
	/// Gates the mission image in onGUI; set by onIntroComplete and cleared by moveOut.
	/// </summary>
	private bool isImageVisible;
	/// <summary>
	/// Label text the label had right after init, restored whenever page 0 is selected.
	/// </summary>
	private string generalStatsText;
	
	/// <summary>
	/// Carousel index from 0 to mDF.Count inclusive: 0 is the general page and n selects mDF[n-1].
	/// Neither init nor showScreen resets it, so the last page viewed is kept.
	/// </summary>
	public int currentMission;
	
	#endregion
	
	//#######################################################################
	#region PUBLIC METHODS

	public StatisticsScreen(EScreenType name) : base(name){}
		
	/// <summary>
	/// Must run before showScreen, because moveIn, onButtonPress and onGUI all use the groups
	/// created here.
	/// </summary>
	public override void init()
	{
		base.init ();
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		navigation = string.Empty;
		currentState = EScreenState.OUT;
		
		mDF = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade;
		
		//BACKGROUND PLATE ############################################
		ComponentGroup backPlateGrpRef = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));	
		backPlateGrpRef.init("backPlateGrp", this, new Rect(0, 0, 750, 500), string.Empty, SKIN_PATH, "statsScreen_BGPlate");
		addComponentGroup(backPlateGrpRef);	
		backPlateGrp = backPlateGrpRef;
		
		AnimatedComponentGroup animBGRef = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));	
		animBGRef.init("animBGGrp", this, new Rect(3, 302, 744, 155), string.Empty, SKIN_PATH, "blankStyle", 1);
		animBGRef.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 744, 465), "statsScreen_BGLOOP", 3);
		backPlateGrpRef.addAnimatedComponentGroup(animBGRef);
		
		//STATS SCREEN ##################################################
		statsBGGrp = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));	
		// The callbacks wired below drive the screen's life cycle: the end of INTRO calls
		// onIntroComplete and the end of OUTRO calls navigate.
		statsBGGrp.init("statsBGGrp", this, statsBGGrpRect, string.Empty, SKIN_PATH, "blankStyle", 30);
		
		//INTRO
		statsBGGrp.addAnimation(EAnimationState.INTRO, 
								new Rect(0, 0, 2512, 1980), 
								"statsScreen_INTRO", 
								17, 
								new AnimatedComponentGroup.ReturnFunction(onIntroComplete));
		//MAIN LOOP
		statsBGGrp.addAnimation(EAnimationState.MAIN_LOOP, 
								new Rect(0, 0, 1884, 1584), 
								"statsScreen_LOOP", 
								10);
		//OUTTRO
		statsBGGrp.addAnimation(EAnimationState.OUTRO, 
								new Rect(0, 0, 2512, 1584), 
								"statsScreen_OUTRO", 
								12, 
								new AnimatedComponentGroup.ReturnFunction(navigate));
		
		addAnimatedComponentGroup(statsBGGrp);
		
		
		missionNameLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));	
		missionNameLbl.init("missionNameLbl", "statsBGGrp", SCREEN_NAME, new Rect(0, 12, 628, 30), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
		statsBGGrp.addTextfield(missionNameLbl);
		generalStatsText = missionNameLbl.labelText;
		
		statsBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		statsBtn.init("statsBtn", "statsBGGrp", SCREEN_NAME, new Rect(70, 38, 245, 35), string.Empty, SKIN_PATH, "statsScreenBtn_STATS", new ButtonSuperclass.ReturnFunction(onButtonPress));
		statsBGGrp.addButton(statsBtn);
		
		achBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		achBtn.init("achBtn", "statsBGGrp", SCREEN_NAME, new Rect(312, 38, 245, 35), string.Empty, SKIN_PATH, "statsScreenBtn_ACH", new ButtonSuperclass.ReturnFunction(onButtonPress));
		statsBGGrp.addButton(achBtn);
		
		statsOn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		statsOn.init("statsOn", "statsBGGrp", SCREEN_NAME, new Rect(70, 38, 245, 35), string.Empty, SKIN_PATH, "statsScreen_STATSON", new ButtonSuperclass.ReturnFunction(onButtonPress));
		statsBGGrp.addButton(statsOn);
		
		achOn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		achOn.init("achOn", "statsBGGrp", SCREEN_NAME, new Rect(312, 38, 245, 35), string.Empty, SKIN_PATH, "statsScreen_ACHON", new ButtonSuperclass.ReturnFunction(onButtonPress));
		statsBGGrp.addButton(achOn);
		
		statsGrp = (SS_Stats_CompGrp)ScriptableObject.CreateInstance(typeof(SS_Stats_CompGrp));		
		statsGrp.init("statsGrp", this, listRect, string.Empty, SKIN_PATH, string.Empty);
		statsBGGrp.addComponentGroup(statsGrp);
		
		achsGrp = (SS_Ach_CompGrp)ScriptableObject.CreateInstance(typeof(SS_Ach_CompGrp));		
		achsGrp.init("achsGrp", this, achListRect, string.Empty, SKIN_PATH, string.Empty);
		statsBGGrp.addComponentGroup(achsGrp);
		
		achInfoBarGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		// Its label is overwritten on every onGUI pass with achsGrp.barText.
		achInfoBarGrp.init("statsBGGrp", this, new Rect(64, 328, 500, 43), "achievements info here", SKIN_PATH, "statsScreen_ACHInfo");
		statsBGGrp.addComponentGroup(achInfoBarGrp);
		
		//CAROUSEL BUTTONS ##############################################
		leftCarouselBtnGrp = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));	
		leftCarouselBtnGrp.init("leftCarouselBtnGrp", this, leftCarouselBtn_Target, string.Empty, SKIN_PATH, "blankStyle", 30);
		leftCarouselBtnGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 540, 440), "leftCarouselBtnGrp", 20);
		addAnimatedComponentGroup(leftCarouselBtnGrp);
		
		ButtonSuperclass leftCarouselBtnRef = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		leftCarouselBtnRef.init("leftCarouselBtn", leftCarouselBtnGrp.name, SCREEN_NAME, new Rect(18, 13, 72, 72), string.Empty, SKIN_PATH, "leftCarouselBtn", new ButtonSuperclass.ReturnFunction(onButtonPress));
		leftCarouselBtnGrp.addButton(leftCarouselBtnRef);
		
		rightCarouselBtnGrp = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));		
		rightCarouselBtnGrp.init("rightCarouselBtnGrp", this, rightCarouselBtn_Target, string.Empty, SKIN_PATH, "blankStyle", 30);
		rightCarouselBtnGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0, 0, 540, 440), "rightCarouselBtnGrp", 20);
		addAnimatedComponentGroup(rightCarouselBtnGrp);
		
		ButtonSuperclass rightCarouselBtnRef = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		rightCarouselBtnRef.init("rightCarouselBtn", rightCarouselBtnGrp.name, SCREEN_NAME, new Rect(18, 13, 72, 72), string.Empty, SKIN_PATH, "rightCarouselBtn", new ButtonSuperclass.ReturnFunction(onButtonPress));
		rightCarouselBtnGrp.addButton(rightCarouselBtnRef);
		
		//BOTTOM BAR ####################################################
		bottomBarGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		
		// Starts off-screen; moveIn slides it to bottomBar_ONSCREEN.
		bottomBarGrp.init("bottomBarGrp", this, bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarStyle");
		addComponentGroup(bottomBarGrp);
		
		//CLOSE SCREEN BUTTON
		ButtonSuperclass backBtnRef = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		backBtnRef.init("backBtn", "bottomBarGrp", SCREEN_NAME, new Rect(10, 1, 215, 45), string.Empty, SKIN_PATH, "backBtn", new ButtonSuperclass.ReturnFunction(onButtonPress));
		bottomBarGrp.addButton(backBtnRef);
		
		backwardBtn = backBtnRef;
		
		leftBtn = leftCarouselBtnRef;
		rightBtn = rightCarouselBtnRef;
	}
	
	/// <summary>
	/// Shows the tab leading to the other side plus the highlighted tab of the current side, and
	/// toggles the matching list. It also rebuilds missionTextures from the current mission count.
	/// </summary>
	private void setWhichsideIsShown(bool isAchShowing)
	{
		achBtn.isVisible = !isAchShowing;
		statsOn.isVisible = !isAchShowing;
		statsGrp.setVisiblity(!isAchShowing);
		
		statsBtn.isVisible = isAchShowing;
		achOn.isVisible = isAchShowing;
		achInfoBarGrp.setVisiblity(isAchShowing);
		achsGrp.setVisiblity(isAchShowing);
		
		// One slot more than the mission count for the general page, e.g. 3 missions give 4
		// textures.
		missionTextures = new Texture2D[mDF.Count+1];
		missionTextures[0]= FacadeManager.Instance.getItem("prototypes.additionalAssets.allStats_STATS").Value.Texture2D;
		for(int i = 0; i < mDF.Count; i++)
		{
			missionTextures[i+1] = mDF[i].location.textureSmall;
		}
	}
	
	public override void onButtonPress(ButtonSuperclass btnPressed)
	{
		// Any lock, a moving button or an open help dialog drops the press. Button names with no
		// case below do nothing.
		if(isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing()) return;
		switch(btnPressed.name)
		{
			case "backBtn":
				navigation = "HF";
				moveOut();				
				break;

			case "statsBtn":
				setWhichsideIsShown(false);
				break;
			
			case "achBtn":
				setWhichsideIsShown(true);
				break;
			
			case "leftCarouselBtn":
				// Wraps backwards: from the general page 0 it jumps to mDF.Count, the last
				// mission. With 3 missions the order is 0, 3, 2, 1, 0.
				currentMission = (currentMission==0) ? mDF.Count : currentMission - 1;
				changeMission(currentMission);
				break;
			
			case "rightCarouselBtn":
				// Wraps forward: with 3 missions, index 3 goes back to 0.
				currentMission = (currentMission==mDF.Count) ? 0 : currentMission + 1;
				changeMission(currentMission);
				break;
		}
	}
	
	private void changeMission(int missionNumber)
	{
		// Page 0 restores the captured general text; any other n shows the location name of
		// mDF[n-1].
		missionNameLbl.labelText = missionNumber == 0 ? generalStatsText :mDF[missionNumber-1].location.name;
		statsGrp.changeMission(missionNumber);
		achsGrp.changeMission(missionNumber);
	}
	
	/// <summary>
	/// Clears any pending navigation before sliding in, and unlocks buttons only after
	/// base.showScreen and moveIn have been called.
	/// </summary>
	public override void showScreen()
	{
		navigation = string.Empty;
		
		base.showScreen();
		moveIn();
		isScreenLocked = false;
	}
	
	/// <summary>
	/// Building missionTextures through setWhichsideIsShown before setting isImageVisible matters,
	/// because onGUI indexes that array as soon as the flag is true.
	/// </summary>
	public void onIntroComplete()
	{
		setWhichsideIsShown(false);

		isImageVisible = true;
		changeMission(currentMission);
	}
	
	/// <summary>
	/// Hides the background plates at once and slides the panels away. The left carousel slide ends
	/// by calling navigate, which hides the screen only if navigation was set.
	/// </summary>
	public override void moveOut()
	{
		bottomBarGrp.move(bottomBar_OFFSCREEN, panelMoveSpeed);
		
		rightCarouselBtnGrp.move(rightCarouselBtn_OFFSCREEN, panelMoveSpeed, null);
		backPlateGrp.setVisiblity(false);
		statsBGGrp.setVisiblity(false);
		leftCarouselBtnGrp.move(leftCarouselBtn_OFFSCREEN, panelMoveSpeed, new AnimatedComponentGroup.ReturnFunction(navigate));
		currentState = EScreenState.MOVING_OUT;
		
		isScreenLocked = true;
		
		isImageVisible = false;
		
		// Skips only the sound when the screen is not visible; the panels still move and the state
		// still changes.
		if(isVisible == false) return;
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
	}
	
	public override void moveIn()
	{
		bottomBarGrp.move(bottomBar_ONSCREEN, panelMoveSpeed);
		rightCarouselBtnGrp.move(rightCarouselBtn_ONSCREEN, panelMoveSpeed);
		leftCarouselBtnGrp.move(leftCarouselBtn_ONSCREEN, panelMoveSpeed);
		// Unlike moveOut, no completion callback is passed here.
		currentState = EScreenState.MOVING_IN;
		
		if(isVisible == false) return;
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
	}
	
	//#######################################################################
	#endregion
	
	//#######################################################################
	#region PRIVATE METHODS
	
	private void navigate()
	{
		// When navigation is empty, navigate does nothing, so an exit not started by the back
		// button leaves the screen shown.
		if(navigation.Length != 0)
		{			
			hideScreen();
			
			switch(navigation)
			{
				case "HF":
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
					break;	
			}					
		}		
	}
	
	public override void onGUI()
	{
		// Copied on every GUI pass so the bar follows the achievements group's current text.
		achInfoBarGrp.LabelText = achsGrp.barText;
		base.onGUI();
		if(isImageVisible == true)
		{
			// Converts imageRect to screen coordinates: (73+61, 84+41) gives (134, 125), with size
			// 176x236.
			Rect temp = new Rect(imageRect.x+statsBGGrpRect.x, imageRect.y+statsBGGrpRect.y, imageRect.width, imageRect.height);
			// Drawn after base.onGUI, so IMGUI paints it over the groups; currentMission and
			// missionTextures share the same 0..Count indexing.
			GUI.Label(temp, missionTextures[currentMission]);
		}
	}
	
	//#######################################################################
	#endregion
}
