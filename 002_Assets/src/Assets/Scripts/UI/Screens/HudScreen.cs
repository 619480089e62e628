/*
 * Builds the in-game heads-up display: a pause button, a health bar drawn over its background and
 * a score readout, all in one group at the top left. init lays out the components and registers
 * the Escape command. While the screen is visible, update resizes the health bar and rewrites the
 * score from the game stats facade every frame. Both the pause button and Escape go through
 * showPauseScreen, which opens the pause screen only when no pause screen, full-screen menu or
 * help dialog is already showing.
 */
using UnityEngine;

public class HudScreen : ScreenSuperclass
{
    private static string SCREEN_NAME = "hud";
    private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    /// <summary>
    /// Shared by the background and the bar so they line up; update scales the bar's width from
    /// this full width.
    /// </summary>
    private static Rect HEALTH_BAR_RECT = new Rect(70f, 12f, 150f, 12f);
    private ComponentGroup healthBar;
    private TextFieldSuperclass scoreValueLbl;

    public HudScreen(EScreenType name) : base(name)
    {
    }

    public override void init()
    {
        this.skinPath = SKIN_PATH;
        this.screenName = SCREEN_NAME;
        base.init();
        ComponentGroup hudGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        hudGrp.init("hudGrp", this, new Rect(0f, 0f, 375f, 100f), string.Empty, SKIN_PATH, "blankStyle");
        addComponentGroup(hudGrp);
        ButtonSuperclass pauseBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        pauseBtn.init("pauseBtn", hudGrp.name, SCREEN_NAME, new Rect(5f, 4f, 58f, 78f), string.Empty, SKIN_PATH, "hudPauseBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        hudGrp.addButton(pauseBtn);
        ComponentGroup healthBarBG = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        healthBarBG.init("healthBarBG", this, HEALTH_BAR_RECT, string.Empty, SKIN_PATH, "hudHealthBarBG");
        hudGrp.addComponentGroup(healthBarBG);
        this.healthBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        this.healthBar.init("healthBar", this, HEALTH_BAR_RECT, string.Empty, SKIN_PATH, "hudHealthBar");
        hudGrp.addComponentGroup(this.healthBar);
        TextFieldSuperclass scoreLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        scoreLbl.init("scoreLbl", hudGrp.name, SCREEN_NAME, new Rect(70f, 30f, 80f, 20f), string.Empty, SKIN_PATH, "whiteLbl");
        hudGrp.addTextfield(scoreLbl);
        this.scoreValueLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        this.scoreValueLbl.init("scoreValueLbl", hudGrp.name, SCREEN_NAME, new Rect(150f, 30f, 70f, 20f), "0", SKIN_PATH, "rightAlignWhiteLbl");
        hudGrp.addTextfield(this.scoreValueLbl);
        Controls.Instance.addCallbackOnUserCommandEnd(Controls.ESC, new Controls.ReturnFunction(this.showPauseScreen));
    }

    public void showPauseScreen()
    {
        // The visibility check stops Escape from opening the pause screen while the HUD is hidden.
        if (this.isVisible && !FacadeManager.screenFacade.isPaused() && !FacadeManager.screenFacade.isFullScreenMenuShowing() && !FacadeManager.screenFacade.isHelpDialogShowing())
        {
            FacadeManager.screenFacade.showScreen(EScreenType.PAUSE_SCREEN);
        }
    }

    public override void update(int elapsedTime)
    {
        if (!this.isVisible)
        {
            return;
        }
        base.update(elapsedTime);
        GameStatsFacade stats = FacadeManager.gameSceneFacade.gameStatsFacade;
        // Clamp01 keeps the width between 0 and 150: health 0.4 gives 60 pixels, and a value above
        // 1 or below 0 draws a full or empty bar.
        this.healthBar.containingBox.width = HEALTH_BAR_RECT.width * Mathf.Clamp01(stats.HealthAsDecimal);
        this.scoreValueLbl.labelText = stats.Score.ToString();
    }

    public override void onButtonPress(ButtonSuperclass btnPressed)
    {
        // Locked or moving buttons, and presses made while a help dialog is open, are ignored.
        if (btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
        {
            return;
        }
        if (btnPressed.name == "pauseBtn")
        {
            this.showPauseScreen();
        }
    }
}
