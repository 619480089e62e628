/*
 * Builds and runs an in-game pause pop-up. init assembles one animated group holding labels, mute
 * toggles, volume buttons with two rows of pip indicators, and exit and resume buttons, and binds
 * Escape to resuming. Showing the screen locks input and starts the intro; onShow, registered on
 * the intro, freezes game time and syncs the controls with the audio facade. Presses either change
 * audio settings directly or record a navigation target and start the outro. navigate, registered
 * on the outro, then either just closes the pop-up or leaves for the mission outro screen, with
 * isScreenLocked gating input between these phases.
 */
using UnityEngine;

public class pauseScreen : ScreenSuperclass{
    public GUISkin gSkin;

    private AnimatedComponentGroup popUpGrp;

    private static string SCREEN_NAME = "pauseScreen";
    private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    /// <summary>
    /// Navigation target read by navigate: empty after showScreen, "HF" from exitLvl, "NOTHING"
    /// from resumeGame; any non-empty value closes the screen, and only "HF" goes on to the mission
    /// outro.
    /// </summary>
    private string navigation;

    /// <summary>
    /// True from showScreen or moveOut until onShow runs, so button presses and Escape are ignored
    /// while the pop-up animates in or out.
    /// </summary>
    private bool isScreenLocked;

    /// <summary>
    /// Steps per volume bar; it also sets the pip array lengths, the creation loop bound and the
    /// per-press step.
    /// </summary>
    private static float NUM_PIPS = 28f;
    /// <summary>
    /// Pip i starts at x = 153 + 11i, so the last pip (i = 27) starts at 450; being 18 wide,
    /// neighbouring pips overlap by 7.
    /// </summary>
    private static float PIP_START_X_POS = 153f;
    private static float PIP_SPACING = 11f;

    /// <summary>
    /// Indexed left to right; the volume setters show a leading run of these as the level meter.
    /// </summary>
    private ComponentGroup[] musicPips;
    private ComponentGroup[] sfxPips;

    /// <summary>
    /// muteOnLbl and muteOffLbl share one rect, as do the two sound buttons; setMute shows exactly
    /// one of each pair so they swap in place.
    /// </summary>
    private TextFieldSuperclass muteOnLbl;

    private TextFieldSuperclass muteOffLbl;

    private ButtonSuperclass soundOffOnBtn;

    private ButtonSuperclass soundOnOnBtn;

    private ButtonSuperclass exitLvlBtn;

    /// <summary>
    /// Volume change per button press: 1/28 ≈ 0.0357, one pip.
    /// </summary>
    private float decimalChange = 1f / NUM_PIPS;

    /// <summary>
    /// Resolved when the object is constructed, so the whole facade chain must already exist at
    /// that point.
    /// </summary>
    private PlayerDataFacade pdf = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;

    public pauseScreen(EScreenType name) : base(name) {

    }

    public override void init() {
        this.skinPath = SKIN_PATH;
        this.screenName = SCREEN_NAME;
        base.init();
        this.popUpGrp = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
        this.popUpGrp.init("popUpGrp", this, new Rect(66f, 26f, 618f, 392f), string.Empty, SKIN_PATH, "blankStyle", 30);
        // onShow is registered as the intro's return function and navigate as the outro's; the
        // show and leave flow depends on these two callbacks.
        this.popUpGrp.addAnimation(EAnimationState.INTRO, new Rect(0f, 0f, 3708f, 1568f), "popUpIntro", 20, new AnimatedComponentGroup.ReturnFunction(this.onShow));
        this.popUpGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0f, 0f, 3708f, 784f), "popUpMainLoop", 10);
        this.popUpGrp.addAnimation(EAnimationState.OUTRO, new Rect(0f, 0f, 3708f, 1568f), "popUpOutro", 20, new AnimatedComponentGroup.ReturnFunction(this.navigate));
        base.addAnimatedComponentGroup(this.popUpGrp);
        ComponentGroup componentGroup = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        componentGroup.init("bgBoxes", this, new Rect(78f, 71f, 462f, 213f), string.Empty, SKIN_PATH, "pauseScreenBoxes");
        this.popUpGrp.addComponentGroup(componentGroup);
        TextFieldSuperclass textFieldSuperclass = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        textFieldSuperclass.init("muteLbl", "popUpGrp", SCREEN_NAME, new Rect(70f, 83f, 438f, 20f), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        this.popUpGrp.addTextfield(textFieldSuperclass);
        this.muteOnLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        this.muteOnLbl.init("muteOnLbl", "popUpGrp", SCREEN_NAME, new Rect(100f, 83f, 478f, 20f), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        this.popUpGrp.addTextfield(this.muteOnLbl);
        this.muteOffLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        this.muteOffLbl.init("muteOffLbl", "popUpGrp", SCREEN_NAME, new Rect(100f, 83f, 478f, 20f), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        this.popUpGrp.addTextfield(this.muteOffLbl);
        this.soundOffOnBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        // soundOffOnBtn mutes and soundOnOnBtn unmutes; both sit at the same rect and setMute
        // decides which one is visible.
        this.soundOffOnBtn.init("soundOffOnBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(296f, 108f, 30f, 30f), string.Empty, SKIN_PATH, "soundOffOn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(this.soundOffOnBtn);
        this.soundOnOnBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        this.soundOnOnBtn.init("soundOnOnBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(296f, 108f, 30f, 30f), string.Empty, SKIN_PATH, "soundOnOn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(this.soundOnOnBtn);
        TextFieldSuperclass textFieldSuperclass2 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        textFieldSuperclass2.init("sfxLbl", "popUpGrp", SCREEN_NAME, new Rect(70f, 173f, 478f, 20f), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        this.popUpGrp.addTextfield(textFieldSuperclass2);
        ButtonSuperclass buttonSuperclass = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        buttonSuperclass.init("sfxVolUpBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(474f, 193f, 30f, 25f), string.Empty, SKIN_PATH, "volUpBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(buttonSuperclass);
        ButtonSuperclass buttonSuperclass2 = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        buttonSuperclass2.init("sfxVolDownBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(117f, 193f, 30f, 25f), string.Empty, SKIN_PATH, "volDownBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(buttonSuperclass2);
        TextFieldSuperclass textFieldSuperclass3 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        textFieldSuperclass3.init("musicLbl", "popUpGrp", SCREEN_NAME, new Rect(70f, 223f, 478f, 20f), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        this.popUpGrp.addTextfield(textFieldSuperclass3);
        ButtonSuperclass buttonSuperclass3 = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        buttonSuperclass3.init("musicVolUpBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(474f, 243f, 30f, 25f), string.Empty, SKIN_PATH, "volUpBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(buttonSuperclass3);
        ButtonSuperclass buttonSuperclass4 = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        buttonSuperclass4.init("musicVolDownBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(117f, 243f, 30f, 25f), string.Empty, SKIN_PATH, "volDownBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(buttonSuperclass4);
        // Both rows are built in one loop, so index i in each array is the same horizontal slot;
        // the int/float bound runs i from 0 to 27.
        this.musicPips = new ComponentGroup[(int)NUM_PIPS];
        this.sfxPips = new ComponentGroup[(int)NUM_PIPS];
        for (int i = 0; i < NUM_PIPS; i++) {
            ComponentGroup componentGroup2 = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
            componentGroup2.init("sfxPip", this, new Rect(PIP_START_X_POS + i * PIP_SPACING, 192f, 18f, 24f), string.Empty, SKIN_PATH, "volPip");
            this.popUpGrp.addComponentGroup(componentGroup2);
            this.sfxPips[i] = componentGroup2;
            ComponentGroup componentGroup3 = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
            componentGroup3.init("musicPip", this, new Rect(PIP_START_X_POS + i * PIP_SPACING, 242f, 18f, 24f), string.Empty, SKIN_PATH, "volPip");
            this.popUpGrp.addComponentGroup(componentGroup3);
            this.musicPips[i] = componentGroup3;
        }
        this.exitLvlBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        this.exitLvlBtn.init("exitLvlBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(81f, 302f, 225f, 45f), string.Empty, SKIN_PATH, "backBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(this.exitLvlBtn);
        ButtonSuperclass buttonSuperclass5 = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        buttonSuperclass5.init("resumeBtn", this.popUpGrp.name, SCREEN_NAME, new Rect(323f, 302f, 224f, 45f), string.Empty, SKIN_PATH, "contBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.popUpGrp.addButton(buttonSuperclass5);
        TextFieldSuperclass textFieldSuperclass4 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        textFieldSuperclass4.init("pauseTitle", "popUpGrp", SCREEN_NAME, new Rect(70f, 40f, 478f, 20f), string.Empty, SKIN_PATH, "whiteCenterAlignLbl14");
        this.popUpGrp.addTextfield(textFieldSuperclass4);
        // The resume button also serves as the screen's back button; hideScreen unlocks it again.
        this.backwardBtn = buttonSuperclass5;
        // Escape calls resumeGame directly, which still checks isScreenLocked.
        Controls.Instance.addCallbackOnUserCommandEnd(Controls.ESC, new Controls.ReturnFunction(this.resumeGame));
    }

    public override void onButtonPress(ButtonSuperclass btnPressed) {
        // Ignored while the screen is mid-animation or the pressed button is locked or moving.
        if (this.isScreenLocked || btnPressed.isLocked || btnPressed.isMoving) {
            return;
        }
        // Cases match the names given in init; any other name falls through and does nothing.
        switch (btnPressed.name) {
            case "soundOnOnBtn":
                this.setMute(false);
                break;
            case "soundOffOnBtn":
                this.setMute(true);
                break;
            case "sfxVolUpBtn":
                // The raw sum can leave the 0..1 range; the setters clamp it.
                this.setSFXVolume(FacadeManager.audioFacade.sfxVolume + this.decimalChange);
                break;
            case "sfxVolDownBtn":
                this.setSFXVolume(FacadeManager.audioFacade.sfxVolume - this.decimalChange);
                break;
            case "musicVolUpBtn":
                this.setMusicVolume(FacadeManager.audioFacade.musicVolume + this.decimalChange);
                break;
            case "musicVolDownBtn":
                this.setMusicVolume(FacadeManager.audioFacade.musicVolume - this.decimalChange);
                break;
            case "exitLvlBtn":
                this.exitLvl();
                break;
            case "resumeBtn":
                this.resumeGame();
                break;
        }
    }

    private void setMute(bool isMute) {
        // true stores the flag, shows muteOffLbl and the unmute button (soundOnOnBtn) and hides
        // the other pair; false does the reverse.
        FacadeManager.audioFacade.isMute = isMute;
        this.muteOnLbl.setVisiblity(!isMute);
        this.muteOffLbl.setVisiblity(isMute);
        this.soundOnOnBtn.setVisiblity(isMute);
        this.soundOffOnBtn.setVisiblity(!isMute);
    }

    private void setMusicVolume(float volumeDecimal) {
        // Clamps and stores, then shows pips 0..round(v*28): v = 0.5 gives 14 and shows pips 0-14,
        // fifteen in all; v = 1 shows all 28; v = 0 still shows pip 0.
        volumeDecimal = Mathf.Max(0f, Mathf.Min(1f, volumeDecimal));
        FacadeManager.audioFacade.musicVolume = volumeDecimal;
        int num = Mathf.RoundToInt(volumeDecimal * NUM_PIPS);
        for (int i = 0; i < this.musicPips.Length; i++) {
            this.musicPips[i].setVisiblity(i <= num);
        }
    }

    /// <summary>
    /// Same clamp, store and pip rule as setMusicVolume, applied to the SFX value and row.
    /// </summary>
    private void setSFXVolume(float volumeDecimal) {
        volumeDecimal = Mathf.Max(0f, Mathf.Min(1f, volumeDecimal));
        FacadeManager.audioFacade.sfxVolume = volumeDecimal;
        int num = Mathf.RoundToInt(volumeDecimal * NUM_PIPS);
        for (int i = 0; i < this.sfxPips.Length; i++) {
            this.sfxPips[i].setVisiblity(i <= num);
        }
    }

    private void exitLvl() {
        if (this.isScreenLocked) {
            return;
        }
        // "HF" makes navigate switch to the mission outro once the outro animation ends.
        this.navigation = "HF";
        this.moveOut();
    }

    private void resumeGame() {
        if (this.isScreenLocked) {
            return;
        }
        // Restores normal time before the outro, undoing the freeze from onShow; "NOTHING" makes
        // navigate only hide this screen.
        Time.timeScale = 1f;
        this.navigation = "NOTHING";
        this.moveOut();
    }

    public void onShow() {
        // Runs after the intro: unlocks input, freezes game time with timeScale 0, and redraws
        // toggles and pips by passing the current audio settings back through the setters.
        this.isScreenLocked = false;
        Time.timeScale = 0f;
        this.setMute(FacadeManager.audioFacade.isMute);
        this.setMusicVolume(FacadeManager.audioFacade.musicVolume);
        this.setSFXVolume(FacadeManager.audioFacade.sfxVolume);
        // The exit button is hidden during the tutorial; otherwise it shows only inside a game
        // scene.
        if (this.pdf.IsPlayerDoingTutorial) {
            this.exitLvlBtn.setVisiblity(false);
        } else {
            this.exitLvlBtn.setVisiblity(FacadeManager.gameSceneFacade.isGameScene());
        }
    }

    public override void hideScreen() {
        base.hideScreen();
        // Releases the lock on the back (resume) button when the screen is hidden.
        this.backwardBtn.setLock(false);
    }

    public override void showScreen() {
        // Cleared so a target left from the previous visit cannot trigger navigation.
        this.navigation = string.Empty;
        base.showScreen();
        this.moveIn();
        // Locked after moveIn and held until onShow unlocks it.
        this.isScreenLocked = true;
    }

    public override void moveIn() {
        // Only plays the slide-in sound, and only when the screen is visible.
        if (!this.isVisible) {
            return;
        }
        FacadeManager.audioFacade.PlaySFX("main_panel_slide_in");
    }

    public override void moveOut() {
        // Hiding the group and locking input come before the visibility check, so even an
        // invisible screen stops taking presses; the sound plays only when visible.
        this.popUpGrp.setVisiblity(false);
        this.isScreenLocked = true;
        if (!this.isVisible) {
            return;
        }
        FacadeManager.audioFacade.PlaySFX("main_panel_slide_out");
    }

    private void navigate() {
        // Empty means neither exit nor resume was chosen since showScreen, so the outro ends
        // without closing anything.
        if (this.navigation.Length == 0) {
            return;
        }
        this.hideScreen();
        if (this.navigation == "HF") {
            // In the tutorial inside a game scene, an event with an empty name is dispatched
            // before the screens change.
            if (this.pdf.IsPlayerDoingTutorial && FacadeManager.gameSceneFacade.isGameScene()) {
                FacadeManager.Instance.publicDispatchEvent(string.Empty);
            }
            // Every screen is hidden before the mission outro screen is shown.
            FacadeManager.screenFacade.hideAllScreens();
            FacadeManager.screenFacade.showScreen(EScreenType.MISSION_OUTRO_SCREEN);
        }
    }
}
