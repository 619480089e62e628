/*
 * Shows a bottom bar that slides on screen, with a single launch button. Pressing that button, or
 * releasing the Return key, dispatches the "HeroFactory.rndScreenBtn" event and slides the bar
 * back out. The screen becomes hidden only once the slide-out finishes, because base.hideScreen
 * runs as the completion callback of the bar's move.
 */
using UnityEngine;

public class RnDEntryBarScreen : ScreenSuperclass
{
    private static string SCREEN_NAME = "rndEntryBar";
    private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    private static float BAR_MOVE_SPEED = 6f;
    private ComponentGroup bottomBarGrp;
    private ButtonSuperclass launchBtn;
    /// <summary>
    /// The two positions differ only in y: at 600 the bar sits below the view, and at 453 its
    /// 47-pixel height ends at 500.
    /// </summary>
    private Rect bottomBar_OFFSCREEN = new Rect(0f, 600f, 750f, 47f);
    private Rect bottomBar_ONSCREEN = new Rect(0f, 453f, 750f, 47f);

    public RnDEntryBarScreen(EScreenType name) : base(name)
    {
    }

    public override void init()
    {
        this.screenName = SCREEN_NAME;
        base.init();
        this.bottomBarGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
        this.bottomBarGrp.init("bottomBarGrp", this, this.bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarSolo");
        this.addComponentGroup(this.bottomBarGrp);
        this.launchBtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        this.launchBtn.init("rndScreenBtn", this.bottomBarGrp.name, SCREEN_NAME, new Rect(268f, 5f, 215f, 38f), string.Empty, SKIN_PATH, "button", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.bottomBarGrp.addButton(this.launchBtn);
        // The Return key callback stays registered after the bar hides, so launchRnD has to check
        // visibility itself.
        Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.Return, new Controls.ReturnFunction(this.launchRnD));
    }

    public override void onButtonPress(ButtonSuperclass btnPressed)
    {
        // Presses are ignored while the button is locked or still moving, or while a help dialog
        // is open.
        if (btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing())
        {
            return;
        }
        switch (btnPressed.name)
        {
            case "rndScreenBtn":
                this.launchRnD();
                break;
        }
    }

    public void launchRnD()
    {
        // This guard covers the keyboard path: a Return press while the bar is hidden or locked
        // does nothing.
        if (!this.isVisible || this.launchBtn.isLocked || FacadeManager.screenFacade.isHelpDialogShowing())
        {
            return;
        }
        FacadeManager.Instance.dispatchEvent("HeroFactory.rndScreenBtn");
        this.hideScreen();
    }

    public override void hideScreen()
    {
        this.launchBtn.removeEmphasis();
        // The base hide is not called here directly. moveOut hands it to the bar's move as a
        // callback, so the bar stays visible until the slide ends.
        this.moveOut();
    }

    public override void showScreen()
    {
        // The base show runs first so the bar is visible before it starts sliding up from its
        // offscreen rect.
        base.showScreen();
        this.moveIn();
    }

    public override void moveIn()
    {
        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        this.bottomBarGrp.move(this.bottomBar_ONSCREEN, BAR_MOVE_SPEED);
    }

    public override void moveOut()
    {
        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        this.bottomBarGrp.move(this.bottomBar_OFFSCREEN, BAR_MOVE_SPEED, new ComponentGroup.ReturnFunction(base.hideScreen));
    }
}
