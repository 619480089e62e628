/*
 * Runs the hero factory screen's HUD: a top bar with a pause button, a hero-points panel and a
 * face portrait. showScreen caches the dynamic font style and syncs the points before sliding the
 * top bar in. Each visible update then animates the points label toward the stored total. Leaving
 * via navigation slides the top bar out, and its completion callback hides the screen and
 * dispatches the matching event. onGUI lazily loads a portrait skin and draws either that face or
 * the current avatar's face.
 */
using UnityEngine;

public class HeroFactoryScreen : ScreenSuperclass
{
    private static string SCREEN_NAME = "heroFactory";
    private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    private Rect topBar_ONSCREEN = new Rect(0f, 0f, 750f, 42f);
    private Rect topBar_OFFSCREEN = new Rect(0f, -50f, 750f, 42f);
    private static Rect scorePanel_ONSCREEN = new Rect(580f, 0f, 170f, 54f);
    private static Rect glowPanel_ONSCREEN = new Rect(719f, 12f, 26f, 26f);
    private static float panelMoveSpeed = 6f;
    private static Rect FACE_TEXTURE_RECT = new Rect(7f, 6f, 54f, 54f);
    private static string ZIB_FACE_GUI_SKIN = "zibGUIHead";
    private static float POINTS_LERP_TIME = 1f;
    private static string HERO_POINTS_NORMAL_FONT = "rightAlignWhiteLbl";
    private static string HERO_POINTS_DYNAMIC_FONT = "dynamicFontTwo";
    private static Color SCORE_NORMAL_COLOUR = new Color(0.2666667f, 0.6431373f, 0.8431373f);
    private static Color SCORE_PULSE_COLOUR = new Color(1f, 1f, 1f);
    private static float HERO_POINTS_FONT_SIZE_PULSE_MAX = 26f;
    private static float HERO_POINTS_FONT_SIZE = 12f;
    private ComponentGroup bottomBarGrp;
    private ComponentGroup topBar;
    private AnimatedComponentGroup scorePanel;
    private AnimatedComponentGroup highlightGlowPanel;
    private TextFieldSuperclass heroPointsLbl;
    private string navigation;
    public EScreenState currentState;
    private GUISkin zibGUISkin;
    private float currentHeroPointsLerpTime;
    private int currentHeroPoints;
    private int previousHeroPoints;
    private int startHeroPoints;
    private GUIStyle heroPointsGUIStyle;
    private GUISkin gSkin;

    public HeroFactoryScreen(EScreenType name) : base(name)
    {
    }

    public override void init()
    {
        this.screenName = SCREEN_NAME;
        this.componentGroups = new System.Collections.Generic.List<ComponentGroup>();
        this.navigation = string.Empty;
        this.currentState = EScreenState.OUT;
        // A 375x100 mask group holds the top bar, which starts 50 pixels above the screen, and the
        // pause button. The score and glow panels are added separately as animated groups.
        ComponentGroup topBarMask = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        topBarMask.init("topBarMask", this, new Rect(0f, 0f, 375f, 100f), string.Empty, SKIN_PATH, "blankStyle");
        addComponentGroup(topBarMask);
        this.topBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        this.topBar.init("topBar", this, this.topBar_OFFSCREEN, string.Empty, SKIN_PATH, "lvlSelectTitle");
        topBarMask.addComponentGroup(this.topBar);
        ButtonSuperclass pauseBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        pauseBtn.init("pauseBtn", topBarMask.name, SCREEN_NAME, new Rect(5f, 4f, 58f, 78f), string.Empty, SKIN_PATH, "hudPauseBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        topBarMask.addButton(pauseBtn);
        this.scorePanel = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
        this.scorePanel.init("scorePanel", this, scorePanel_ONSCREEN, string.Empty, SKIN_PATH, "scorePanel", 30);
        this.scorePanel.addAnimation(EAnimationState.INTRO, new Rect(0f, 0f, 510f, 162f), "rightSideHUD_INTRO", 9);
        addAnimatedComponentGroup(this.scorePanel);
        this.heroPointsLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        this.heroPointsLbl.init("heroPointsLbl", "scorePanel", SCREEN_NAME, new Rect(20f, 20f, 118f, 10f), "XXX", SKIN_PATH, "rightAlignWhiteLbl");
        this.scorePanel.addTextfield(this.heroPointsLbl);
        this.highlightGlowPanel = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
        this.highlightGlowPanel.init("glowScorePanel", this, glowPanel_ONSCREEN, string.Empty, SKIN_PATH, "blankStyle", 18);
        this.highlightGlowPanel.addAnimation(EAnimationState.INTRO, new Rect(0f, 0f, 78f, 78f), "rightSideHUDGlow_INTRO", 9);
        addAnimatedComponentGroup(this.highlightGlowPanel);
        // ESC asks for the pause screen; showPauseScreen filters out cases where it should not
        // open.
        Controls.Instance.addCallbackOnUserCommandEnd(Controls.ESC, new Controls.ReturnFunction(this.showPauseScreen));
    }

    public void showPauseScreen()
    {
        // Pausing is allowed only while this screen is visible and no pause, full-screen menu or
        // help dialog is already showing.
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
        setHeroPoints();
    }

    /// <summary>
    /// When the stored total changes, the glow animation plays if the displayed number differs. A
    /// 1-second count starts from the displayed value, not from the old total, so a change during a
    /// count continues smoothly. This relies on heroPointsGUIStyle having been set by showScreen.
    /// </summary>
    private void setHeroPoints()
    {
        int newHeroPoints = FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints;
        if (newHeroPoints != this.previousHeroPoints)
        {
            this.previousHeroPoints = newHeroPoints;
            if (this.currentHeroPoints != FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints)
            {
                this.highlightGlowPanel.goToAndPlay(EAnimationState.INTRO, 0);
            }
            this.currentHeroPointsLerpTime = POINTS_LERP_TIME;
            this.startHeroPoints = this.currentHeroPoints;
        }
        if (this.currentHeroPointsLerpTime > 0f)
        {
            this.currentHeroPointsLerpTime -= Time.deltaTime;
            // The ratio runs from 1 down to 0 as the count finishes. The last frame can push the
            // timer below zero, making 1 - ratio slightly exceed 1.
            float ratio = this.currentHeroPointsLerpTime / POINTS_LERP_TIME;
            if (ratio >= 1f)
            {
                ratio = 1f;
            }
            // Example: counting from 100 to 200 with 0.25 s elapsed gives ratio 0.75. The display
            // shows ceil(100 + 100 * 0.25) = 125, and the font is floor(12 + 14 * 0.75) = 22. The
            // font shrinks toward 12 while the colour blends from the normal blue toward white.
            this.currentHeroPoints = Mathf.CeilToInt(lerpFloat((float)this.startHeroPoints, (float)newHeroPoints, 1f - ratio));
            // This changes the shared style in the skin itself, so every label using that style is
            // affected.
            this.heroPointsGUIStyle.fontSize = Mathf.FloorToInt(lerpFloat(HERO_POINTS_FONT_SIZE, HERO_POINTS_FONT_SIZE_PULSE_MAX, ratio));
            this.heroPointsGUIStyle.normal.textColor = Color.Lerp(SCORE_NORMAL_COLOUR, SCORE_PULSE_COLOUR, 1f - ratio);
            // Caps any overshoot from the final frame. On a drop in points, the start is above the
            // new total, so the display snaps to the new value at once while the pulse still
            // plays.
            if (this.currentHeroPoints > newHeroPoints)
            {
                this.currentHeroPoints = newHeroPoints;
            }
            this.heroPointsLbl.guiStyleName = HERO_POINTS_DYNAMIC_FONT;
        }
        else
        {
            this.currentHeroPoints = newHeroPoints;
            this.heroPointsLbl.guiStyleName = HERO_POINTS_NORMAL_FONT;
        }
        this.heroPointsLbl.labelText = this.currentHeroPoints.ToString();
    }

    /// <summary>
    /// Unclamped linear interpolation: ratios outside 0..1 extrapolate past either end.
    /// </summary>
    private static float lerpFloat(float start, float finish, float ratio)
    {
        return start + (finish - start) * ratio;
    }

    public override void specialAction(string specialAction)
    {
        string text = specialAction;
        // Any action other than "moveUP" is only logged in debug builds; "moveUP" itself does
        // nothing here.
        if (text != "moveUP" && Debug.isDebugBuild)
        {
            Debug.Log("No Special action [" + specialAction + "] for screen [" + this.name + "]");
        }
    }

    public override void onButtonPress(ButtonSuperclass btnPressed)
    {
        // Presses are ignored on locked or moving buttons and while a help dialog is up.
        if (btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
        {
            return;
        }
        string name = btnPressed.name;
        if (!(name == "factoryToManagerBtn"))
        {
            if (name == "pauseBtn")
            {
                FacadeManager.screenFacade.showScreen(EScreenType.PAUSE_SCREEN);
            }
        }
        else
        {
            // The destination is stored and acted on by navigate once the top bar has finished
            // sliding out.
            this.navigation = "HM";
            this.moveOut();
        }
    }

    public override void hideScreen()
    {
        base.hideScreen();
    }

    public override void showScreen()
    {
        this.navigation = string.Empty;
        this.gSkin = FacadeManager.Instance.getItem(SKIN_PATH).Value.GUISkin;
        GUIStyle[] customStyles = this.gSkin.customStyles;
        // Scans the skin's custom styles for the dynamic font by name; if several match, the last
        // one wins.
        for (int i = 0; i < customStyles.Length; i++)
        {
            GUIStyle style = customStyles[i];
            if (style.name == HERO_POINTS_DYNAMIC_FONT)
            {
                this.heroPointsGUIStyle = style;
            }
        }
        // All three counters start equal, so opening the screen does not trigger a count or a
        // glow.
        this.currentHeroPoints = FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints;
        this.previousHeroPoints = this.currentHeroPoints;
        this.startHeroPoints = this.currentHeroPoints;
        base.showScreen();
        this.moveIn();
    }

    public override void moveIn()
    {
        this.topBar.move(this.topBar_ONSCREEN, panelMoveSpeed);
        this.currentState = EScreenState.MOVING_IN;
    }

    public override void moveOut()
    {
        this.topBar.move(this.topBar_OFFSCREEN, panelMoveSpeed, new ComponentGroup.ReturnFunction(this.navigate));
        this.currentState = EScreenState.MOVING_OUT;
    }

    /// <summary>
    /// With no destination stored, the screen stays as it is after the top bar leaves. Otherwise it
    /// hides and dispatches the event for "HM".
    /// </summary>
    private void navigate()
    {
        if (this.navigation.Length == 0)
        {
            return;
        }
        this.hideScreen();
        string text = this.navigation;
        if (text == "HM")
        {
            FacadeManager.Instance.publicDispatchEvent("HeroFactory.btnHm_pressed");
        }
    }

    private void getZibGUISkin()
    {
        TreeItem skinItem = null;
        // An optional "lookUp." entry can redirect to another asset path. Without one, the default
        // additional-assets path is used. If neither resolves, the screen's own skin is used and a
        // warning is logged.
        TreeItem lookUpItem = FacadeManager.Instance.getItem("lookUp." + ZIB_FACE_GUI_SKIN);
        if (lookUpItem != null)
        {
            skinItem = FacadeManager.Instance.getItem(lookUpItem.Value.String);
        }
        else
        {
            skinItem = FacadeManager.Instance.getItem("prototypes.additionalAssets." + ZIB_FACE_GUI_SKIN);
        }
        if (skinItem != null)
        {
            this.zibGUISkin = skinItem.Value.GUISkin;
        }
        else
        {
            this.zibGUISkin = FacadeManager.Instance.getItem(SKIN_PATH).Value.GUISkin;
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Unable to find hero item skin for [" + ZIB_FACE_GUI_SKIN + "] using default instead.");
            }
        }
    }

    public override void onGUI()
    {
        base.onGUI();
        if (!this.isVisible)
        {
            return;
        }
        if (this.zibGUISkin == null)
        {
            this.getZibGUISkin();
        }
        // During the tutorial the loaded portrait skin is used; otherwise the current avatar's
        // face skin is used. The empty label then draws whatever that skin's label style shows.
        GUI.skin = (FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial ? this.zibGUISkin : FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentAvatar.HeroFaceGUISkin);
        GUI.Label(FACE_TEXTURE_RECT, string.Empty);
    }
}
