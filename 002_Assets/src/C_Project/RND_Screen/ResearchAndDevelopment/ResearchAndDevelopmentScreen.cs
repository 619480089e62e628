/*
 * Runs the research and development screen: a points bar, an item list, an item info panel, an
 * in-progress panel and a bottom bar with back and continue buttons, all sliding in and out
 * together. setMode picks the button labels and decides where each button leads. A button press
 * records a target in navigation and starts moveOut. When the info panel finishes sliding,
 * navigate hides the screen and dispatches the events for that target. During the tutorial both
 * buttons are locked. update unlocks them once the player's tutorial flag clears, and it refreshes
 * the hero points display on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResearchAndDevelopmentScreen : ScreenSuperclass
{
    private static string SCREEN_NAME = "researchAndDevelopment";
    private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    /// <summary>
    /// Each panel slides along one axis. The in-progress panel moves in x from -300 to -4, the main
    /// panel in y from 600 to 46, the info panel in x from 850 to 516, and the points bar in x from
    /// 800 to 500.
    /// </summary>
    private static Rect inProgressGrp_OFFSCREEN = new Rect(-300f, 46f, 232f, 407f);
    private static Rect inProgressGrp_ONSCREEN = new Rect(-4f, 46f, 232f, 407f);
    private static Rect mainRnDPanelGrp_OFFSCREEN = new Rect(218f, 600f, 304f, 404f);
    private static Rect mainRnDPanelGrp_ONSCREEN = new Rect(218f, 46f, 304f, 404f);
    private static Rect rndInfoPanelGrp_OFFSCREEN = new Rect(850f, 46f, 231f, 407f);
    private static Rect rndInfoPanelGrp_ONSCREEN = new Rect(516f, 46f, 231f, 407f);
    private static float panelMoveSpeed = 6f;
    private static Rect pointsBarGrp_OFFSCREEN = new Rect(800f, 11f, 250f, 24f);
    private static Rect pointsBarGrp_ONSCREEN = new Rect(500f, 11f, 250f, 24f);
    private ComponentGroup bottomBarGrp;
    private RD_UpgradeProgress_ComponentGroup inProgressGrp;
    private RD_ItemSelect_ComponentGroup rndItemPanel;
    private RD_ItemInfo_ComponentGroup rndInfoBox;
    /// <summary>
    /// Set by moveOut and cleared only by showScreen, so no button press is handled between
    /// starting to leave and being shown again.
    /// </summary>
    private bool isScreenLocked;
    public string itemOverId;
    /// <summary>
    /// While true, onButtonPress accepts only buttons that currently have emphasis.
    /// </summary>
    public bool isLockedForPopUp;
    public EScreenState currentState;
    /// <summary>
    /// Refilled from localisation on every showScreen.
    /// </summary>
    public string noResearch;
    private bool isTutorialMode;
    private ComponentGroup pointsBarGrp;
    private TextFieldSuperclass currentPointsDisplay;
    /// <summary>
    /// Stays at FromHM, the enum's zero value, until setMode is called.
    /// </summary>
    private ResearchAndDevelopmentScreen.Mode mode;
    private ButtonSuperclass backBtn;
    private ButtonSuperclass launchBtn;
    public enum Mode
    {
        FromHM,
        FromHF,
    }

    private Rect bottomBar_OFFSCREEN = new Rect(0f, 600f, 750f, 47f);
    private Rect bottomBar_ONSCREEN = new Rect(0f, 453f, 750f, 47f);

    /// <summary>
    /// Holds "HM", "HF" or empty. When it is empty, navigate does nothing.
    /// </summary>
    private string navigation = string.Empty;

    public ResearchAndDevelopmentScreen(EScreenType name) : base(name)
    {
    }

    public override void init()
    {
        base.init();
        this.screenName = SCREEN_NAME;
        // The list is replaced after base.init, so only the groups added below are registered on
        // this screen.
        this.componentGroups = new List<ComponentGroup>();
        this.itemOverId = string.Empty;
        this.navigation = string.Empty;
        this.currentState = EScreenState.OUT;
        ComponentGroup topBarMaskGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
        topBarMaskGrp.init("topBarMask", this, new Rect(0f, 0f, 375f, 42f), string.Empty, SKIN_PATH, "blankStyle");
        this.addComponentGroup(topBarMaskGrp);
        ComponentGroup titleBarGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
        titleBarGrp.init("titleBar", this, new Rect(0f, 0f, 750f, 37f), string.Empty, SKIN_PATH, "heroSelectTitleBar");
        // The title bar is nested inside the mask group rather than added to the screen.
        topBarMaskGrp.addComponentGroup(titleBarGrp);
        this.pointsBarGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
        this.pointsBarGrp.init("topBarGrp", this, pointsBarGrp_OFFSCREEN, string.Empty, SKIN_PATH, "topPointsBar");
        this.addComponentGroup(this.pointsBarGrp);
        this.currentPointsDisplay = (TextFieldSuperclass) ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        // The initial text is overwritten with the current hero points on every update.
        this.currentPointsDisplay.init("currentPointsDisplay", "pointsBarGrp", SCREEN_NAME, new Rect(30f, 4f, 178f, 14f), "XXXXXX", SKIN_PATH, "rightAlignWhiteLbl");
        this.pointsBarGrp.addTextfield(this.currentPointsDisplay);
        this.rndItemPanel = (RD_ItemSelect_ComponentGroup) ScriptableObject.CreateInstance(typeof(RD_ItemSelect_ComponentGroup));
        this.rndItemPanel.init("rndItemPanel", this, mainRnDPanelGrp_OFFSCREEN, string.Empty, SKIN_PATH, "blankStyle", 30);
        this.rndItemPanel.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0f, 0f, 3952f, 2828f), "rndItemPanelSS", 80);
        this.addAnimatedComponentGroup(this.rndItemPanel);
        this.rndInfoBox = ((RD_ItemInfo_ComponentGroup) ScriptableObject.CreateInstance(typeof(RD_ItemInfo_ComponentGroup)));
        this.rndInfoBox.init("rndInfoBox", this, rndInfoPanelGrp_OFFSCREEN, string.Empty, SKIN_PATH, "blankStyle", 30);
        this.rndInfoBox.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0f, 0f, 2310f, 3256f), "rndInfoPanelSS", 80);
        this.addAnimatedComponentGroup(this.rndInfoBox);
        this.inProgressGrp = (RD_UpgradeProgress_ComponentGroup) ScriptableObject.CreateInstance(typeof(RD_UpgradeProgress_ComponentGroup));
        this.inProgressGrp.init("inProgressGrp", this, inProgressGrp_OFFSCREEN, string.Empty, SKIN_PATH, "blankStyle", 30);
        this.inProgressGrp.addAnimation(EAnimationState.MAIN_LOOP, new Rect(0f, 0f, 3944f, 2035f), "progressPanelSS", 80);
        this.addAnimatedComponentGroup(this.inProgressGrp);
        TextFieldSuperclass inProgressTitleLbl = (TextFieldSuperclass) ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        inProgressTitleLbl.init("inProgressTitleLbl", "inProgressGrp", SCREEN_NAME, new Rect(10f, 10f, 100f, 20f), string.Empty, SKIN_PATH, "whiteLbl14");
        this.inProgressGrp.addTextfield(inProgressTitleLbl);
        this.bottomBarGrp = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
        this.bottomBarGrp.init("bottomBarGrp", this, bottomBar_OFFSCREEN, string.Empty, SKIN_PATH, "bottomBarStyle");
        this.addComponentGroup(this.bottomBarGrp);
        this.backBtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        this.backBtn.init("rndToHeroManager", this.bottomBarGrp.name, SCREEN_NAME, new Rect(10f, 5f, 215f, 38f), string.Empty, SKIN_PATH, "backBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.bottomBarGrp.addButton(this.backBtn);
        this.launchBtn = (ButtonSuperclass) ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
        this.launchBtn.init("rndToHeroFactory", this.bottomBarGrp.name, SCREEN_NAME, new Rect(525f, 5f, 215f, 38f), string.Empty, SKIN_PATH, "contBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
        this.bottomBarGrp.addButton(this.launchBtn);
        // These base-class aliases are what receiveEvent, showScreen and update lock and unlock,
        // so they must point at the bottom-bar buttons.
        this.backwardBtn = this.backBtn;
        this.forwardBtn = (this.actionBtn = this.launchBtn);
    }

    /// <summary>
    /// The back label uses the same key in both modes, and only the continue label switches between
    /// its _HM and _HF keys. The stored mode also drives the routing in onButtonPress and the
    /// cutscene choice in navigate.
    /// </summary>
    public void setMode(ResearchAndDevelopmentScreen.Mode _mode)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Set mode was called [" + _mode + "]");
        }
        TreeItem bottomBarLocalisation = FacadeManager.Instance.getItem("localisation.researchAndDevelopment.bottomBarGrp");
        switch (_mode)
        {
            case ResearchAndDevelopmentScreen.Mode.FromHM:
                this.backBtn.labelText = bottomBarLocalisation.getItem("rndToHeroManager").Value.String;
                this.launchBtn.labelText = bottomBarLocalisation.getItem("rndToHeroFactory_HM").Value.String;
                break;
            case ResearchAndDevelopmentScreen.Mode.FromHF:
                this.backBtn.labelText = bottomBarLocalisation.getItem("rndToHeroManager").Value.String;
                this.launchBtn.labelText = bottomBarLocalisation.getItem("rndToHeroFactory_HF").Value.String;
                break;
        }
        this.mode = _mode;
    }

    public override void receiveEvent(TreeItem eventTreeItem)
    {
        string eventType = eventTreeItem.getItem("event").Value.String;
        switch (eventType)
        {
            case "Lock":
                // Locks both buttons for a pop-up.
                this.isLockedForPopUp = true;
                this.forwardBtn.setLock(true);
                this.backwardBtn.setLock(true);
                break;
            case "Unlock":
                // Unlocking also refreshes the info panel, since the pop-up may have changed the
                // item state.
                this.isLockedForPopUp = false;
                this.forwardBtn.setLock(false);
                this.backwardBtn.setLock(false);
                this.rndInfoBox.updateItemInfo();
                break;
            case "activateRndScreen":
                // The pop-up lock stays on, but the forward button is unlocked and emphasised. It
                // is then the only button that passes the emphasis check in onButtonPress, and the
                // back button keeps whatever lock state it had.
                this.isLockedForPopUp = true;
                this.forwardBtn.setLock(false);
                this.forwardBtn.addEmphasis();
                break;
        }
    }

    public override void specialAction(string specialAction)
    {
        switch (specialAction)
        {
            case "upgradeComplete":
                // Refreshes the info panel so a finished upgrade shows at once.
                this.rndInfoBox.updateItemInfo();
                break;
        }
    }

    public override void onButtonPress(ButtonSuperclass btnPressed)
    {
        // For example, with isLockedForPopUp true and the continue button emphasised, a continue
        // press goes through and a back press is dropped.
        if (this.isScreenLocked || btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing() || (this.isLockedForPopUp && !btnPressed.hasEmphasis))
        {
            return;
        }
        switch (this.mode)
        {
            case ResearchAndDevelopmentScreen.Mode.FromHM:
                switch (btnPressed.name)
                {
                    case "rndToHeroManager":
                        // Coming from the hero manager, back returns there and continue goes on to
                        // the hero factory.
                        this.navigation = "HM";
                        this.moveOut();
                        break;
                    case "rndToHeroFactory":
                        this.navigation = "HF";
                        this.moveOut();
                        break;
                    default:
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("No case for button [" + btnPressed.name + "] on screen [" + SCREEN_NAME);
                        }
                        break;
                }
                break;
            case ResearchAndDevelopmentScreen.Mode.FromHF:
                switch (btnPressed.name)
                {
                    // Coming from the hero factory, both buttons lead back to the hero factory.
                    case "rndToHeroManager":
                    case "rndToHeroFactory":
                        this.navigation = "HF";
                        this.moveOut();
                        break;
                    default:
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("No case for button [" + btnPressed.name + "] on screen [" + SCREEN_NAME);
                        }
                        break;
                }
                break;
        }
    }

    public override void showScreen()
    {
        // Clears any earlier target, so a stale one cannot fire on the next exit.
        this.navigation = string.Empty;
        this.setLocalisedText();
        // The list and info panel are refreshed before the panels start sliding in, so they arrive
        // with current data.
        this.rndItemPanel.updateButtonList();
        this.rndInfoBox.updateItemInfo(string.Empty);
        base.showScreen();
        this.moveIn();
        this.isScreenLocked = false;
        // The tutorial flag is read once per show, and update watches for it turning false
        // afterwards.
        this.isTutorialMode = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial;
        if (this.isTutorialMode)
        {
            this.forwardBtn.setLock(true);
            this.backwardBtn.setLock(true);
            // In the tutorial both navigation buttons are locked and the player is prompted toward
            // an item instead. Outside it, "RD.unlock" is dispatched.
            FacadeManager.Instance.publicDispatchEvent("HeroFactory.promptToClickOnGunItem");
        }
        else
        {
            FacadeManager.Instance.publicDispatchEvent("RD.unlock");
        }
    }

    public override void hideScreen()
    {
        // After the base hide, a screen opened in tutorial mode sends the hero factory back to its
        // wall view.
        base.hideScreen();
        if (this.isTutorialMode)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Back to the wall was fired on R&D screen hide.");
            }
            FacadeManager.Instance.publicDispatchEvent("HeroFactory.backToTheWall");
        }
    }

    public override void moveIn()
    {
        // All five panels slide at the same speed with no completion callback. Nothing here later
        // moves currentState beyond MOVING_IN.
        this.bottomBarGrp.move(this.bottomBar_ONSCREEN, panelMoveSpeed, null);
        this.rndItemPanel.move(mainRnDPanelGrp_ONSCREEN, panelMoveSpeed, null);
        this.inProgressGrp.move(inProgressGrp_ONSCREEN, panelMoveSpeed, null);
        this.rndInfoBox.move(rndInfoPanelGrp_ONSCREEN, panelMoveSpeed, null);
        this.pointsBarGrp.move(pointsBarGrp_ONSCREEN, panelMoveSpeed, null);
        this.currentState = EScreenState.MOVING_IN;
    }

    public override void moveOut()
    {
        this.bottomBarGrp.move(this.bottomBar_OFFSCREEN, panelMoveSpeed, null);
        this.rndItemPanel.move(mainRnDPanelGrp_OFFSCREEN, panelMoveSpeed, null);
        this.inProgressGrp.move(inProgressGrp_OFFSCREEN, panelMoveSpeed, null);
        this.pointsBarGrp.move(pointsBarGrp_OFFSCREEN, panelMoveSpeed, null);
        // Only the info panel carries a callback, so navigate runs when that panel's slide
        // completes.
        this.rndInfoBox.move(rndInfoPanelGrp_OFFSCREEN, panelMoveSpeed, new AnimatedComponentGroup.ReturnFunction(this.navigate));
        this.currentState = EScreenState.MOVING_OUT;
        this.isScreenLocked = true;
    }

    private void navigate()
    {
        // With no recorded target, the screen is neither hidden nor routed anywhere.
        if (this.navigation.Length == 0)
        {
            return;
        }
        this.hideScreen();
        switch (this.navigation)
        {
            case "HM":
                // Routing back to the hero manager is left to whoever handles this event.
                FacadeManager.Instance.publicDispatchEvent("RD.btnHm_pressed");
                break;
            case "HF":
                // Going to the hero factory clears its current view, shows its HUD and saves the
                // game under this tag with no callbacks. Only an entry from the hero manager also
                // plays the exit cutscene.
                FacadeManager.Instance.publicDispatchEvent("HeroFactory.hideAll");
                FacadeManager.Instance.publicDispatchEvent("HeroFactory.deactivateCurrentArea");
                FacadeManager.Instance.publicDispatchEvent("HeroFactory.showHeroFactoryHud");
                LegoAPI.Instance.SaveGame(FacadeManager.Instance.createSaveXML("HERO_FACTORY_BREAKOUT"), null, null);
                if (this.mode == ResearchAndDevelopmentScreen.Mode.FromHM)
                {
                    CutSceneFacade cutscenes = (CutSceneFacade) FacadeManager.Instance.getItem("facades.cutSceneFacade");
                    cutscenes.Play("ExitCarosel");
                }
                break;
        }
    }

    private void setLocalisedText()
    {
        TreeItem inProgressLocalisation = FacadeManager.Instance.getItem("localisation.researchAndDevelopment.inProgressGrp");
        // Reads the text stored in noResearch.
        this.noResearch = inProgressLocalisation.getItem("noResearch").Value.String;
    }

    public override void update(int elapsedTime)
    {
        base.update(elapsedTime);
        // Concatenating with an empty string turns the point count into text on every frame.
        this.currentPointsDisplay.labelText = FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints + string.Empty;
        // This runs once, on the first update after the tutorial flag clears while the screen is
        // in tutorial mode. It unlocks both buttons, drops the item emphasis, rebuilds the list
        // and then clears isTutorialMode so it does not repeat.
        if (this.isTutorialMode && !FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial)
        {
            this.forwardBtn.setLock(false);
            this.backwardBtn.setLock(false);
            this.rndItemPanel.itemToAddEmphasisTo = string.Empty;
            this.rndItemPanel.updateButtonList();
            this.isTutorialMode = false;
        }
    }
}
