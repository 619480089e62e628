/*
 * Shows a pop-up where the player enters a code for hero points, then routes to a follow-up
 * screen. showScreen resets the state; during the tutorial it locks the controls so update types a
 * fixed code one character at a time and then unlocks and emphasises the submit button. Submitting
 * either grants a one-time tutorial bonus or sends the text to LegoAPI.ValidateCode, whose success
 * or fail callback records the result. Each exit path sets navigation and calls moveOut. navigate,
 * registered as the outro animation's callback, hides the screen and dispatches the event that
 * navigation selects.
 */
using UnityEngine;

public class EnterCodeScreen : ScreenSuperclass {
    public UnityEngine.GUISkin gSkin;

    private static new string SCREEN_NAME = "enterCode";
    private static new string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    public static string LOGGED_IN = "loggedIn";
    public static string LAST_CODE = "lastCode";
    private static int TUTORIAL_HP_AMMOUNT = 50;
    private static string CODE = "F3LTMP6-71";
    /// <summary>
    /// Characters typed into the entry field during the tutorial, one per keyDelay interval.
    /// </summary>
    private static char[] TUTORIAL_CODE = CODE.ToCharArray();
    /// <summary>
    /// Seconds between auto-typed characters; the timer converts elapsed milliseconds to seconds
    /// before comparing.
    /// </summary>
    private const float keyDelay = 0.25f;

    private AnimatedComponentGroup popUpGrp;
    private HeroPointsFacade hPF;
    /// <summary>
    /// Index of the next tutorial character to type; reaching TUTORIAL_CODE.Length ends the
    /// auto-typing.
    /// </summary>
    private int currentTutorialCode;
    /// <summary>
    /// Seconds since the last auto-typed character; showScreen starts it at -2, so the first
    /// character appears after about 2.25 s.
    /// </summary>
    private float codeEntryTimer;

    /// <summary>
    /// Route read by navigate: "HF", "HP" or "ES"; an empty value makes navigate do nothing.
    /// </summary>
    private string navigation;

    private bool isTutorial;
    private bool isScreenLocked;
    private int heroPointsRedeemed;

    private InputTextFieldSuperclass codeEntryField;

    private ComponentGroup staticZib;

    private TreeItem freeTutorialPoints;

    private bool doPlaceKeyboardCursor;
    /// <summary>
    /// Hero point balance captured just before server validation, so the success callback can
    /// measure what the code added.
    /// </summary>
    private int heroPointsPriorToCodeValidation;

    private TextFieldSuperclass codeInfoLbl;

    public EnterCodeScreen(EScreenType name)
        : base(name) {
        // do nothing here
    }

    /// <summary>
    /// skinPath and screenName are set before base.init so the base class sees this screen's
    /// values.
    /// </summary>
    public override void init() {
        skinPath = SKIN_PATH;
        screenName = SCREEN_NAME;

        base.init();

        hPF = FacadeManager.dataFacade.heroPointsFacade;

        popUpGrp = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;

        popUpGrp.init("popUpGrp", this, new UnityEngine.Rect(66f, 26f, 618f, 392f), string.Empty, SKIN_PATH, "blankStyle", 30);
        // The intro ends in onShow, which requests keyboard focus; the outro ends in navigate,
        // which performs the chosen route.
        popUpGrp.addAnimation(EAnimationState.INTRO, new UnityEngine.Rect(0f, 0f, 3708f, 1568f), "popUpIntro", 20, new AnimatedComponentGroup.ReturnFunction(onShow));
        popUpGrp.addAnimation(EAnimationState.MAIN_LOOP, new UnityEngine.Rect(0f, 0f, 3708f, 784f), "popUpMainLoop", 10);
        popUpGrp.addAnimation(EAnimationState.OUTRO, new UnityEngine.Rect(0f, 0f, 3708f, 1568f), "popUpOutro", 20, new AnimatedComponentGroup.ReturnFunction(navigate));
        addAnimatedComponentGroup(popUpGrp);

        ButtonSuperclass skipBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
        skipBtn.init("skipBtn", popUpGrp.name, SCREEN_NAME, new UnityEngine.Rect(81f, 302f, 225f, 45f), string.Empty, SKIN_PATH, "contBtn", new ButtonSuperclass.ReturnFunction(onButtonPress));
        popUpGrp.addButton(skipBtn);

        ButtonSuperclass submitBtn = ScriptableObject.CreateInstance(typeof(ButtonSuperclass)) as ButtonSuperclass;
        submitBtn.init("submitBtn", popUpGrp.name, SCREEN_NAME, new UnityEngine.Rect(323f, 302f, 224f, 45f), string.Empty, SKIN_PATH, "contBtn", new ButtonSuperclass.ReturnFunction(onButtonPress));
        popUpGrp.addButton(submitBtn);

        TextFieldSuperclass title = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
        title.init("enterCodeTitle", "popUpGrp", SCREEN_NAME, new UnityEngine.Rect(70f, 40f, 500f, 20f), string.Empty, SKIN_PATH, "whiteLbl14");
        popUpGrp.addTextfield(title);

        codeInfoLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
        codeInfoLbl.init("codeInfoLbl", "popUpGrp", SCREEN_NAME, new UnityEngine.Rect(80f, 80f, 462f, 156f), string.Empty, SKIN_PATH, "enterCodeImages");
        popUpGrp.addTextfield(codeInfoLbl);

        AnimatedComponentGroup enterCodeBG = ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup)) as AnimatedComponentGroup;
        enterCodeBG.init("enterCodeBG", this, new UnityEngine.Rect(117f, 246f, 396f, 52f), string.Empty, SKIN_PATH, "blankStyle", 30);
        enterCodeBG.addAnimation(EAnimationState.MAIN_LOOP, new UnityEngine.Rect(0f, 0f, 1188f, 520f), "enterCodeBoxMainLoop", 30);
        popUpGrp.addAnimatedComponentGroup(enterCodeBG);

        codeEntryField = ScriptableObject.CreateInstance(typeof(InputTextFieldSuperclass)) as InputTextFieldSuperclass;
        codeEntryField.init("codeEntryField", "popUpGrp", SCREEN_NAME, new UnityEngine.Rect(155f, 257f, 308f, 30f), string.Empty, SKIN_PATH, "codeEntryTF");
        popUpGrp.addInputTextfield(codeEntryField);

        // The rest of the class locks, unlocks and emphasises the buttons through these base-class
        // references.
        actionBtn = submitBtn;
        backwardBtn = skipBtn;
        // Return calls submit directly, bypassing onButtonPress's checks, so submit repeats the
        // visibility, lock and tutorial guards itself.
        Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.Return, submit);
        // Persistent flag that submit sets to true after the first tutorial grant, so the bonus is
        // paid once per player.
        freeTutorialPoints = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.getItem("hasHadFreebie");
    }

    public override void onButtonPress(ButtonSuperclass btnPressed) {
        // Presses are ignored while the screen or the button is locked, while the button is
        // moving, or while the help dialog is showing.
        if (isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing()) {
            return;
        }

        switch (btnPressed.name) {
            case "skipBtn":
                skip();
                break;
            case "submitBtn":
                submit();
                break;
            default:
                break;
        }
    }

    public override void update(int elapsedTime) {
        base.update(elapsedTime);
        if (!isVisible) {
            return;
        }

        // Auto-typing runs only in the tutorial and stops once every character has been appended.
        if (isTutorial && currentTutorialCode < TUTORIAL_CODE.Length) {
            UpdateTutorialCodeEntry(elapsedTime);
            return;
        }
    }

    private void UpdateTutorialCodeEntry(int elapsedTime) {
        // elapsedTime is in milliseconds, so a 16 ms frame adds 0.016 s; the reset to 0 drops any
        // overshoot.
        codeEntryTimer += elapsedTime * 0.001f;
        if (codeEntryTimer > keyDelay) {
            codeEntryTimer = 0f;
            // The field is unlocked only for the append and relocked at once, so the player cannot
            // type into it.
            codeEntryField.setLock(false);
            codeEntryField.currentText += TUTORIAL_CODE[currentTutorialCode];
            currentTutorialCode++;
            codeEntryField.setLock(true);
            // After the last character, the action button becomes usable; its emphasis is what
            // skip and submit check during the tutorial.
            if (currentTutorialCode == TUTORIAL_CODE.Length) {
                actionBtn.setLock(false);
                actionBtn.addEmphasis();
            }
        }
    }

    private void skip() {
        // In the tutorial, skipping is refused until auto-typing has finished and emphasised the
        // action button.
        if (!isVisible || isScreenLocked || (isTutorial && !actionBtn.hasEmphasis)) {
            return;
        }

        navigation = "HF";
        moveOut();
    }

    private void submit() {
        if (!isVisible || isScreenLocked || (isTutorial && !actionBtn.hasEmphasis)) {
            return;
        }

        if (Debug.isDebugBuild) {
            Debug.Log("Analytics: Code submitted");
        }

        Playtomic.Log.CustomMetric("Code submitted", "Code Entry");
        UnityAnalytics.Instance.Custom("Code Entry", "Code submitted");
        FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("codesEntered", 1);

        // The tutorial never contacts the server: the first time it grants TUTORIAL_HP_AMMOUNT
        // points and routes to "HP", later times route to "ES".
        if (isTutorial) {
            heroPointsRedeemed = TUTORIAL_HP_AMMOUNT;
            if (freeTutorialPoints.Value.Bool == false) {
                hPF.addHeroPoints(TUTORIAL_HP_AMMOUNT);
                heroPointsRedeemed = TUTORIAL_HP_AMMOUNT;
                freeTutorialPoints.Value.Bool = true;
                navigation = "HP";
            } else {
                navigation = "ES";
            }

            moveOut();
        } else {
            // Everything is locked while the request runs; isScreenLocked is cleared only by the
            // next showScreen.
            heroPointsPriorToCodeValidation = hPF.currentHeroPoints;
            actionBtn.setLock(true);
            backwardBtn.setLock(true);

            codeEntryField.setLock(true);
            isScreenLocked = true;

            LegoAPI.Instance.ValidateCode(codeEntryField.currentText, 
                                          new LegoAPI.ReturnFunction(onCodeValidateSucess), 
                                          new LegoAPI.ReturnFunction(onCodeValidateFail));
        }
    }

    public void onCodeValidateSucess() {
        // The points the code added are the change in currentHeroPoints since submit. For example,
        // 100 added with multiplier 1.5 gives RoundToInt(150) - 100 = 50 extra.
        if (this.hPF.doMultiplyValidCodeHeroPoints && this.hPF.heroPointsMultiplier != 1.0f) {
            int heroPointAmmount = this.hPF.currentHeroPoints - this.heroPointsPriorToCodeValidation;
            int extraHeroPoints = Mathf.RoundToInt(this.hPF.heroPointsMultiplier * heroPointAmmount) - heroPointAmmount;
            this.hPF.addHeroPoints(extraHeroPoints);
        }

        if (Debug.isDebugBuild) {
            Debug.Log("Analytics: Code entry valid");
        }

        Playtomic.Log.CustomMetric("Code entry valid", "Code Entry");
        UnityAnalytics.Instance.Custom("Code Entry", "Code entry valid");
        FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("codesEntered", 1);
        // Computed after any multiplier bonus, so in the example above the confirmation shows 150.
        heroPointsRedeemed = hPF.currentHeroPoints - heroPointsPriorToCodeValidation;
        navigation = "HP";
        moveOut();
    }

    public void onCodeValidateFail() {
        if (Debug.isDebugBuild) {
            Debug.Log("Analytics: Code entry invalid");
        }

        Playtomic.Log.CustomMetric("Code entry invalid", "Code Entry");
        // Failure routes to the error screen; navigate saves the entered text under LAST_CODE for
        // that path.
        navigation = "ES";
        moveOut();
    }

    /// <summary>
    /// Clears emphasis and locks so the next showing starts unlocked; showScreen relocks them if
    /// the player is in the tutorial.
    /// </summary>
    public override void hideScreen() {
        base.hideScreen();

        actionBtn.removeEmphasis();
        actionBtn.setLock(false);
        backwardBtn.setLock(false);

        codeEntryField.setLock(false);
    }

    public override void showScreen() {
        // Cleared before showing so a route left from a previous visit cannot fire.
        this.navigation = string.Empty;
        base.showScreen();

        moveIn();
        isScreenLocked = false;
        // Re-read on every showing, so the tutorial mode follows the player's current progress.
        isTutorial = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial;

        codeEntryField.currentText = string.Empty;

        if (isTutorial) {
            actionBtn.setLock(true);
            backwardBtn.setLock(true);
            currentTutorialCode = 0;
            codeEntryTimer = -2.0f;
            codeEntryField.setLock(true);
        }

        // Debug switch from the data tree that spawns every piece and hero item when the screen
        // opens.
        bool doCreateAll = FacadeManager.Instance.getItem("prototypes.legoPeicesDebug." + "doCreateAllWhenOpeningTheEnterCodeScreen").Value.Bool;
        if (doCreateAll) {
            FacadeManager.kickStart.displayAllLegoPeices(new Vector3(200.0f, 200.0f, 200.0f));
            FacadeManager.kickStart.displayAllHeroItems(new Vector3(200.0f, 200.0f, 200.0f));
        }

        if (Debug.isDebugBuild) {
            Debug.Log("Analytics: Code entry screen activated");
        }

        Playtomic.Log.CustomMetric("Code entry screen activated", "Code Entry");
        UnityAnalytics.Instance.Custom("Code Entry", "Code entry screen activated");
    }

    /// <summary>
    /// Outside the tutorial the field is editable, so the next onGUI moves keyboard focus into it.
    /// </summary>
    public void onShow() {
        if (isTutorial == false) {
            this.doPlaceKeyboardCursor = true;
        }
    }

    public override void moveIn() {
        FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
    }

    /// <summary>
    /// Locks the screen so a second skip or submit cannot run while the pop-up leaves.
    /// </summary>
    public override void moveOut() {
        this.popUpGrp.setVisiblity(false);
        FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
        this.isScreenLocked = true;
    }

    private void navigate() {
        // Does nothing when no route was chosen.
        if (navigation.Length == 0) {
            return;
        }

        hideScreen();

        switch (navigation) {
            case "HF":
                // The event depends on whether the HeroFactory level is already loaded.
                if (Application.loadedLevelName != "HeroFactory") {
                    FacadeManager.Instance.publicDispatchEvent("CodeEntry.heroFactoryBtn");
                } else {
                    FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
                }
                break;
            case "HP":
                // The redeemed amount is written into the event's tree item before dispatch so the
                // confirmation screen can read it.
                TreeItem confirmationEvent = FacadeManager.Instance.getItem("events.LogIn.HeroPointConfirmationScreen");
                confirmationEvent.getItem("heroPoints").Value.Int = heroPointsRedeemed;
                FacadeManager.Instance.publicDispatchEvent(confirmationEvent);
                break;
            case "ES":
                FacadeManager.dataFacade.dataServicesFacade.playerPreferencesFacade.setToPlayerPrefs(LAST_CODE, codeEntryField.currentText);
                FacadeManager.Instance.publicDispatchEvent("LogIn.HeroPointErrorScreen");
                break;
        }
    }

    public override void onGUI() {
        base.onGUI();

        // Unity only honours GUI.FocusControl during OnGUI, so onShow sets a flag and the focus is
        // applied here once.
        if (this.doPlaceKeyboardCursor && this.isVisible) {
            UnityEngine.GUI.FocusControl(codeEntryField.name);
            this.doPlaceKeyboardCursor = false;
        }
    }
}
