/*
 * Shows a pop-up whose entry field displays a hero-point count received by event, then sends the
 * player on when they confirm. init builds the pop-up group with its button, labels and entry
 * field, and registers navigate as the OUTRO animation's return function. initLocalisation then
 * keeps the localised field text as a template. receiveEvent fills that template with the points
 * value. okBtn, reached from the button or the Return key, sets navigation and calls moveOut, and
 * navigate hides the screen and dispatches the follow-on events. showScreen resets isScreenLocked
 * and navigation, so each showing starts unlocked with no destination.
 */
using System;
using UnityEngine;

public class HeroPointConfirmationScreen : ScreenSuperclass
{
	public GUISkin gSkin;
	
	private AnimatedComponentGroup popUpGrp;
	/// <summary>
	/// Template taken from codeEntryField in initLocalisation. sortOutTextField always substitutes
	/// into this copy, not into the current label, so a later event still finds the placeholder.
	/// </summary>
	private string origionalText = string.Empty;
	private bool isTutorial;
	private string navigation;
	
	private TextFieldSuperclass codeEntryField;
	private ButtonSuperclass submitBtn;
	
	/// <summary>
	/// Set by moveOut and cleared by showScreen. While it is true, onButtonPress and okBtn both
	/// ignore input, so a second press during the outro cannot call moveOut again.
	/// </summary>
	private bool isScreenLocked;
	
	private static string SCREEN_NAME = "heroPointConfirmationScreen";

	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";

	public HeroPointConfirmationScreen(EScreenType name) : base(name)
	{
	}

	public
	override void init()
	{
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		base.init();
		
		popUpGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		popUpGrp.init("popUpGrp",this,new Rect(66,26,618,392),string.Empty,SKIN_PATH,"blankStyle",30);
		popUpGrp.addAnimation(EAnimationState.INTRO,new Rect(0,0,3708,1568),"popUpIntro",20);
		popUpGrp.addAnimation(EAnimationState.MAIN_LOOP,new Rect(0,0,3708,784),"popUpMainLoop",10);
		// navigate is passed as the OUTRO return function; it is the only place in this class that
		// dispatches navigation events.
		popUpGrp.addAnimation(EAnimationState.OUTRO,new Rect(0,0,3708,1568),"popUpOutro",20,new AnimatedComponentGroup.ReturnFunction(navigate));
		addAnimatedComponentGroup(popUpGrp);
		
		submitBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
		submitBtn.init("okBtn",popUpGrp.name,SCREEN_NAME,new Rect(196,302,224,45),string.Empty,SKIN_PATH,"contBtn",new ButtonSuperclass.ReturnFunction(onButtonPress));
		popUpGrp.addButton(submitBtn);
		
		TextFieldSuperclass titleTextField = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		titleTextField.init("confirmationCodeTitle","popUpGrp",SCREEN_NAME,new Rect(70,41,460,20),string.Empty,SKIN_PATH,"whiteLbl14");
		popUpGrp.addTextfield(titleTextField);
		
		TextFieldSuperclass infoLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		infoLbl.init("codeInfoLbl","popUpGrp",SCREEN_NAME,new Rect(80,80,462,155),string.Empty,SKIN_PATH,"popUpInfoLbl");
		popUpGrp.addTextfield(infoLbl);
		
		AnimatedComponentGroup entryBoxBg = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
		entryBoxBg.init("enterCodeBG",this,new Rect(117,246,396,52),string.Empty,SKIN_PATH,"blankStyle",30);
		entryBoxBg.addAnimation(EAnimationState.MAIN_LOOP,new Rect(0,0,1188,520),"enterCodeBoxMainLoop",30);
		popUpGrp.addAnimatedComponentGroup(entryBoxBg);
		
		codeEntryField = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		codeEntryField.init("pointsField","popUpGrp",SCREEN_NAME,new Rect(155,257,308,30),string.Empty,SKIN_PATH,"codeEntryTF");
		popUpGrp.addTextfield(codeEntryField);
		
		// The Return key goes straight to okBtn and bypasses the help-dialog and button-lock
		// checks in onButtonPress; okBtn has its own visibility and lock guard.
		Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.Return, okBtn);
	}

	
	public override 
	void initLocalisation()
	{
		base.initLocalisation ();
		
		// Runs after base.initLocalisation, so the template is the label text as that call leaves
		// it.
		origionalText = codeEntryField.labelText;
	}

	
	public
	override void onButtonPress(ButtonSuperclass btnPressed)
	{
		if(isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
			return;
		
		switch(btnPressed.name)
		{
			case "okBtn":
				okBtn();
				break;
		}
	}
	
	public
	override void receiveEvent(TreeItem eventTreeItem)
	{
		// Only events whose "screen" item matches the case below are handled; every other value
		// falls through the switch.
		string treeItem = eventTreeItem.getItem("screen").Value.String;
		
		switch(treeItem)
		{
			case "HeroPointConfirmationScreen":
				sortOutTextField(eventTreeItem.getItem("heroPoints").Value.Int);
				break;
		}
	}
	
	public
	void okBtn()
	{
		// The Return key callback can fire while the screen is hidden or already moving out, so
		// those cases return here.
		if(!isVisible || isScreenLocked)
			return;
		
		navigation = "HF";
		moveOut();
	}
	
	public
	override void hideScreen()
	{
		base.hideScreen();
	}
	
	public
	override void showScreen()
	{
		// Cleared so that navigate only hides the screen unless okBtn runs during this showing.
		navigation = string.Empty;
		base.showScreen();
		moveIn();
		
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
		
		isScreenLocked = false;
		
		// Read when the screen is shown and kept for navigate, which uses it to decide whether to
		// send the extra tutorial event.
		isTutorial = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial;
		
		if(isTutorial)
			submitBtn.addEmphasis();
	}
	
	private
	void sortOutTextField(int heroPoints)
	{
		// heroPoints + string.Empty turns the int into text. For example, the template "You got
		// [GamePoints]" with 150 becomes "You got 150". If the placeholder is absent, the label is
		// just the template.
		codeEntryField.labelText = origionalText.Replace("[GamePoints]",heroPoints + string.Empty);
	}
	
	public
	override void moveOut()
	{
		popUpGrp.setVisiblity(false);
		// The lock is set before the visibility check, so it holds even when moveOut is called on
		// a hidden screen.
		isScreenLocked = true;
		
		if(!isVisible)
			return;
		FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
	}
	
	private
	void navigate()
	{
		// The screen is hidden before the empty check, so it closes even when no destination was
		// chosen.
		hideScreen();
		
		if(navigation.Length == 0)
			return;
		
		switch(navigation)
		{
			case "HF":	// HERO FACTORY
			{
				// Outside that level the code-entry event is sent; inside it, the current area is
				// deactivated instead.
				if(Application.loadedLevelName != "HeroFactory")
				{
					FacadeManager.Instance.publicDispatchEvent("CodeEntry.heroFactoryBtn");
				}
				else
				{
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
				}
				
				if(isTutorial)
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.postCodeEntryTutorial");
			}
				break;
		}
	}
}
