/*
 * Runs the hero-selection view: a title bar, a name overlay, left and right carousel arrows, a
 * stats panel and a bottom bar with back and modify buttons. Arrow presses only play a sound and
 * dispatch next or previous events; receiveEvent's "selectHero" case then refreshes the stats
 * panel and the upper-cased name label. moveIn and moveOut slide the stats panel and arrow groups
 * between their ONSCREEN and OFFSCREEN rects, and the left group's move-out callback runs
 * navigate. navigate either returns to the factory (analytics, events, cut scene, HUD, save) or
 * opens the hero manager. In tutorial mode every navigation control except the right arrow is
 * locked until a lockArrowsAndUnlockModify event arrives.
 */
using System;
using UnityEngine;

public class HeroSelectScreen : ScreenSuperclass
{
	public  GUISkin					gSkin;
	
	private string					navigation;
	
	private	ComponentGroup			bottomBarGrp;
	
	private HF_CharacterStats_ComponentGroup	charStatsGrp;
	
	private AnimatedComponentGroup	leftCarouselBtnGrp;
	private AnimatedComponentGroup	rightCarouselBtnGrp;
	private AnimatedComponentGroup	detailOverlay;
	
	private TextFieldSuperclass		charNameLbl;
	
	/// <summary>
	/// The hero last shown. It is kept across showings, so refreshStats() re-shows it and falls
	/// back to pdf.CurrentHero only while it is empty. It is also used in the analytics strings.
	/// </summary>
	private string					heroName = string.Empty;
	
	/// <summary>
	/// Looked up once in init by path with an as cast; showScreen and refreshStats both dereference
	/// it.
	/// </summary>
	private PlayerDataFacade		pdf;
	
	/// <summary>
	/// Set to true in moveOut and to false in showScreen; between the two, onButtonPress ignores
	/// every button.
	/// </summary>
	private bool					isScreenLocked;
	
	// Movement Targets
	private static float 			panelMoveSpeed = 6;
	/// <summary>
	/// Static initialisers run before instance field initialisers, so these copies of the static
	/// OFFSCREEN rects are already set. Rect is a struct, so they are independent copies.
	/// </summary>
	private Rect					leftCarouselBtn_Target		= leftCarouselBtn_OFFSCREEN;
	private Rect					rightCarouselBtn_Target		= rightCarouselBtn_OFFSCREEN;
	
	// Cache Move Variables... Starting points
	private static Rect				leftCarouselBtn_OFFSCREEN	= new Rect(-200,174,108,110);
	private static Rect				leftCarouselBtn_ONSCREEN	= new Rect(16,174,108,110);
	
	/// <summary>
	/// The arrow groups move only along x: the left group from -200 to 16 and the right group from
	/// 950 to 625, both at y 174 with a 108x110 size.
	/// </summary>
	private static Rect				rightCarouselBtn_OFFSCREEN	= new Rect(950,174,108,110);
	private static Rect				rightCarouselBtn_ONSCREEN	= new Rect(625,174,108,110);
	
	private Rect					bottomBar_ONSCREEN			= new Rect(0,453,750,47);
	
	/// <summary>
	/// OUT after init, MOVING_IN after moveIn, MOVING_OUT after moveOut; updateMainPanels reads it.
	/// </summary>
	public EScreenState currentState;

	private static string SCREEN_NAME = "heroSelect";

	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";

	public HeroSelectScreen(EScreenType name) : base(name)
	{
	}

	public
	override void init()
	{
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		isVisible = false;
		navigation = string.Empty;
		
		// Null if the path resolves to something other than a PlayerDataFacade, since as yields
		// null on a type mismatch.
		pdf = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade") as PlayerDataFacade;
		
		currentState = EScreenState.OUT;
		
		ComponentGroup compGrp00 = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		compGrp00.init("titleBar",this,new Rect(0,0,750,37),string.Empty,SKIN_PATH,"heroSelectTitleBar");
		addComponentGroup(compGrp00);
		
		detailOverlay = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		detailOverlay.init("detailOverlay",this,new Rect(71,0,608,365),string.Empty,SKIN_PATH,"heroSelectOverlay",20);
		detailOverlay.addAnimation(EAnimationState.INTRO,new Rect(0,0,1824,1095),"charSelOverlay_INTRO",8);
		detailOverlay.addAnimation(EAnimationState.OUTRO,new Rect(0,0,1824,1095),"charSelOverlay_INTRO",8);
		addAnimatedComponentGroup(detailOverlay);
		
		charNameLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charNameLbl.init("charNameLbl","detailOverlay",SCREEN_NAME,new Rect(175,20,246,30),string.Empty,SKIN_PATH,"whiteCenterAlignLbl14");
		detailOverlay.addTextfield(charNameLbl);
		
		leftCarouselBtnGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		leftCarouselBtnGrp.init("leftCarouselBtnGrp",this,leftCarouselBtn_Target,string.Empty,SKIN_PATH,"blankStyle",30);
		leftCarouselBtnGrp.addAnimation(EAnimationState.MAIN_LOOP,new Rect(0,0,540,440),"leftCarouselBtnGrp",20);
		addAnimatedComponentGroup(leftCarouselBtnGrp);
		
		ButtonSuperclass leftCarouselBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		leftCarouselBtn.init("leftCarouselBtn",leftCarouselBtnGrp.name,SCREEN_NAME,new Rect(18,13,72,72),string.Empty,SKIN_PATH,"leftCarouselBtn",new ButtonSuperclass.ReturnFunction(onButtonPress));
		// The default press sound is cleared on both arrows; onButtonPress plays
		// "hero_select_rotate_02" for them instead.
		leftCarouselBtn.ButtonPressAudioClip = null;
		leftCarouselBtnGrp.addButton(leftCarouselBtn);
		
		rightCarouselBtnGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		rightCarouselBtnGrp.init("rightCarouselBtnGrp",this,rightCarouselBtn_Target,string.Empty,SKIN_PATH,"blankStyle",30);
		rightCarouselBtnGrp.addAnimation(EAnimationState.MAIN_LOOP,new Rect(0,0,540,440),"rightCarouselBtnGrp",20);
		addAnimatedComponentGroup(rightCarouselBtnGrp);
		
		ButtonSuperclass rightCarouselBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		rightCarouselBtn.init("rightCarouselBtn",rightCarouselBtnGrp.name,SCREEN_NAME,new Rect(18,13,72,72),string.Empty,SKIN_PATH,"rightCarouselBtn",new ButtonSuperclass.ReturnFunction(onButtonPress));
		rightCarouselBtn.ButtonPressAudioClip = null;
		rightCarouselBtnGrp.addButton(rightCarouselBtn);
		
		bottomBarGrp = ScriptableObject.CreateInstance (typeof(ComponentGroup)) as ComponentGroup;
		bottomBarGrp.init("bottomBarGrp",this,bottomBar_ONSCREEN,string.Empty,SKIN_PATH,"bottomBarStyle");
		addComponentGroup(bottomBarGrp);
		
		ButtonSuperclass backBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		backBtn.init("heroSelectToFactory",bottomBarGrp.name,SCREEN_NAME,new Rect(10,5,215,38),string.Empty,SKIN_PATH,"backBtn",new ButtonSuperclass.ReturnFunction(onButtonPress));
		bottomBarGrp.addButton(backBtn);
		
		ButtonSuperclass modifyBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		modifyBtn.init("heroSelectToHeroManager",bottomBarGrp.name,SCREEN_NAME,new Rect(525,5,215,38),string.Empty,SKIN_PATH,"contBtn",new ButtonSuperclass.ReturnFunction(onButtonPress));
		bottomBarGrp.addButton(modifyBtn);
		
		charStatsGrp = ScriptableObject.CreateInstance(typeof(HF_CharacterStats_ComponentGroup)) as HF_CharacterStats_ComponentGroup;
		// Starts at OFFSCREEN; moveIn slides it to ONSCREEN.
		charStatsGrp.init("charStatsGrp",this,HF_CharacterStats_ComponentGroup.OFFSCREEN,string.Empty,SKIN_PATH,"charStatsWindow");
		addComponentGroup(charStatsGrp);
		
		// These base class slots are what showScreen and receiveEvent lock and unlock, so the
		// modify, back and arrow buttons are controlled through them.
		forwardBtn = actionBtn = modifyBtn;
		backwardBtn = backBtn;
		leftBtn = leftCarouselBtn;
		rightBtn = rightCarouselBtn;
	}
	
	public
	override void update(int elapsedTime)
	{
		base.update(elapsedTime);
		
		updateMainPanels();
	}
	
	public
	override void hideScreen()
	{
		base.hideScreen();
	}
	
	public
	override void showScreen()
	{
		navigation = string.Empty;
		
		base.showScreen();
		
		isScreenLocked = false;
		
		moveIn();
		
		refreshStats();
		
		// In tutorial mode, back, left and modify are locked and only the right arrow stays usable
		// before the tutorial event is sent.
		if(pdf.IsPlayerDoingTutorial)
		{
			if(Debug.isDebugBuild)
				Debug.Log("Character select in tutorial mode.");
			backwardBtn.setLock(true);
            leftBtn.setLock(true);
            forwardBtn.setLock(true);
			
			rightBtn.setLock(false);
			
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.startCharSelTutorial");
		}
		else
		{
			// Outside the tutorial all four are unlocked, which also undoes locks left by an
			// earlier tutorial showing or lockArrowsAndUnlockModify.
			backwardBtn.setLock(false);
            forwardBtn.setLock(false);
            leftBtn.setLock(false);
            rightBtn.setLock(false);
		}
	}
	
	public
	override void moveIn()
	{
		charStatsGrp.move(HF_CharacterStats_ComponentGroup.ONSCREEN,panelMoveSpeed,null);
		rightCarouselBtnGrp.move(rightCarouselBtn_ONSCREEN,panelMoveSpeed,null);
		leftCarouselBtnGrp.move(leftCarouselBtn_ONSCREEN,panelMoveSpeed,null);
		
		currentState = EScreenState.MOVING_IN;
	}
	
	public
	override void moveOut()
	{
		detailOverlay.setVisiblity(false);
		
		charStatsGrp.move(HF_CharacterStats_ComponentGroup.OFFSCREEN,panelMoveSpeed,null);
		rightCarouselBtnGrp.move(rightCarouselBtn_OFFSCREEN,panelMoveSpeed,null);
		// Only the left group is given navigate as its callback, so each moveOut ties a single
		// navigate call to the three moves.
		leftCarouselBtnGrp.move(leftCarouselBtn_OFFSCREEN,panelMoveSpeed,new AnimatedComponentGroup.ReturnFunction(navigate));
		
		currentState = EScreenState.MOVING_OUT;
		
		// Locks input until the next showScreen, so a second press cannot restart the move-out or
		// change navigation.
		isScreenLocked = true;
	}
	
	private
	void updateMainPanels()
	{
		if(!isVisible || (currentState != EScreenState.IN && currentState != EScreenState.MOVING_OUT))
			return;
	}
	
	public
	override void onButtonPress(ButtonSuperclass btnPressed)
	{
		if(isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch(btnPressed.name)
		{
			case "heroSelectToFactory":
				navigation = "HF";
				moveOut();
				break;
			case "heroSelectToHeroManager":
				if(Debug.isDebugBuild)
					Debug.Log("Analytics: Hero Modified");
				// Analytics record the hero currently shown, before moveOut starts.
				Playtomic.Log.CustomMetric("Modified " + heroName, "Hero Modified");
				UnityAnalytics.Instance.Custom("Hero Modified", "Modified " + heroName);
				navigation = "HM";
				moveOut();
				break;
			case "rightCarouselBtn":
				FacadeManager.audioFacade.PlaySFX("hero_select_rotate_02");
				// Arrow presses do not change heroName; it changes only when receiveEvent handles
				// "selectHero".
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.nextHeroSelect");
				break;
			case "leftCarouselBtn":
				FacadeManager.audioFacade.PlaySFX("hero_select_rotate_02");
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.prevHeroSelect");
				break;
		}
	}
	
	public
	override void receiveEvent(TreeItem eventTreeItem)
	{
		// Keyed on the "event" item, not on "screen" as in the pop-up screens.
		string treeItem = eventTreeItem.getItem("event").Value.String;
		
		switch(treeItem)
		{
			case "quitScreen":
				navigation = "HF";
				moveOut();
				break;
			case "updateHeroStats":
				refreshStats();
				break;
			case "selectHero":
				refreshStats(eventTreeItem.getItem("hero").Value.String);
				break;
			// Arrows locked and modify unlocked, the tutorial step after the right-arrow-only
			// state set in showScreen.
			case "lockArrowsAndUnlockModify":
				leftBtn.setLock(true);
				rightBtn.setLock(true);
				forwardBtn.setLock(false);
				break;
		}
	}
	
	private
	void refreshStats()
	{
		// On the first showing heroName is empty, so pdf.CurrentHero is used; later showings
		// re-show the last hero selected.
		refreshStats((heroName.Length == 0)?pdf.CurrentHero:heroName);
	}
	
	private
	void refreshStats(string heroName)
	{
		// The parameter shadows the field, so this. is needed to store it.
		this.heroName = heroName;
		
		charStatsGrp.refreshStats(heroName);
		
		// The name label shows the name upper-cased, for example "abc" becomes "ABC".
		charNameLbl.labelText = heroName.ToUpper();
	}
	
	private
	void ExitToHeroFactory()
	{
		FacadeManager.Instance.publicDispatchEvent("HeroFactory.hideAll");
		FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
		moveOut();
	}
	
	private
	void navigate()
	{
		// Unlike the pop-ups, empty navigation returns before hideScreen, so the screen stays
		// shown but locked by moveOut.
		if(navigation.Length == 0)
			return;
		
		hideScreen();
		switch(navigation)
		{
			case "HF":	// RETURN TO HERO FACTORY
				if(Debug.isDebugBuild)
					Debug.Log("Analytics: Hero Selected");
				Playtomic.Log.CustomMetric("Selected " + heroName, "Hero Selected");
				UnityAnalytics.Instance.Custom("Hero Selected", "Selected " + heroName);
				// Records the chosen hero on the Analytics singleton before the return events are
				// dispatched.
				Analytics.Instance().CharacterName = heroName;
				
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.hideAll");
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
				
				CutSceneFacade farewellCurceneFacade = (CutSceneFacade) FacadeManager.Instance.getItem("facades.cutSceneFacade");
				farewellCurceneFacade.Play("ExitCarosel");
				
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showHeroFactoryHud");
				// Saves the game with save XML created under the tag "HERO_FACTORY_BREAKOUT",
				// passing null for both remaining arguments.
				LegoAPI.Instance.SaveGame(FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), null, null);
				break;
			case "HM":	// ADVANCE TO CHARACTER MANAGER SCREEN
				// The hero manager is opened by event only; no save or analytics run on this path.
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.showHeroManager");
				break;
		}
	}
}
