/*
 * Runs one help pop-up, which can be a plain notice with an OK button or a yes/no question, and
 * can optionally show a hero item icon with a level pip. init reads the pop-up's settings from a
 * tree item and builds the title and buttons. moveAfter arms a timer, and update counts it down
 * before sliding the panel to the stored target. A button press, the Return key, onAction or
 * onEscape can end the wait early and dispatch the chosen event. If that event itself defines a
 * help pop-up, the same wrapper is re-initialised and shown again instead of sliding away.
 */
using UnityEngine;

public class HelpWrapper : AnimatedComponentGroup
{
    public static Rect ZIB_TEXTURE_RECT = new Rect(-60f, -120f, 400f, 250f);
    private static Rect OK_BUTTON_RECT = new Rect(494f, 72f, 200f, 25f);
    private static Rect OK_IMAGE_BUTTON_RECT = new Rect(414f, 72f, 200f, 25f);
    private static Rect NO_BUTTON_RECT = new Rect(494f, 72f, 200f, 25f);
    private static Rect YES_BUTTON_RECT = new Rect(202f, 72f, 200f, 25f);
    private static Rect ITEM_IMAGE_RECT = new Rect(627f, 30f, 60f, 60f);
    private static string ITEM_BACKGROUND_STYLE = "itemBox";
    /// <summary>
    /// The pip sits 2 pixels up and left of the item icon, at (625, 28) relative to the panel.
    /// </summary>
    private static Rect PIP_RECT = new Rect(ITEM_IMAGE_RECT.x - 2f, ITEM_IMAGE_RECT.y - 2f, 32f, 32f);
    private static Rect PIP_SHEET_RECT = new Rect(0f, 0f, 96f, 128f);
    /// <summary>
    /// The pip sheet is cut into 32x32 cells, so this is floor(96 / 32) = 3 columns, which onGUI
    /// uses to find a level's cell.
    /// </summary>
    private static int PIP_COLOUMS = Mathf.FloorToInt(PIP_SHEET_RECT.width / PIP_RECT.width);
    public static Rect TITLE_TEXT_RECT = new Rect(190f, 20f, 500f, 60f);
    public static Rect TITLE_TEXT_RECT_SHORT = new Rect(190f, 20f, 420f, 60f);
    public bool isReadyToMoveBack;
    public bool isFinished;
    public string eventToSendOnCompleteId = string.Empty;
    /// <summary>
    /// Set by moveAfter and cleared by update's timeout or by onButtonPress, so only one of those
    /// two paths performs the slide.
    /// </summary>
    private bool isTiming;
    public float waitTime;
    private float tick;
    private Rect tempTarget;
    private float tempSpeed;
    private AnimatedComponentGroup.ReturnFunction tempOnComplete;
    public RenderTexture zibTexture;
    public ButtonSuperclass helpOkBtn;
    public string yesEventId;
    public string noEventId;
    private ButtonSuperclass helpYesBtn;
    public ButtonSuperclass helpNoBtn;
    private bool isYes;
    private bool isHighlightingYes;
    private bool isHighlightingNo;
    private bool isQuestionMessage;
    private bool isShowingImage;
    private string notificationId = string.Empty;
    private HeroItem itemToShow;
    /// <summary>
    /// Stays at -1 when no level is given; onGUI draws a pip only for values above zero.
    /// </summary>
    private int pipLevel = -1;
    private HelpPopUp parent;

    /// <summary>
    /// Every per-dialog field is reset before the tree item is read, because checkForNextHelpDialog
    /// calls this again on a wrapper that is already in use. The "helpId" entry is required; other
    /// entries fall back to empty strings or to HelpPopUp.WAIT_TIME.
    /// </summary>
    public void init(HelpPopUp parent, TreeItem helpTreeItem, Rect startPos)
    {
        this.parent = parent;
        this.eventToSendOnCompleteId = string.Empty;
        this.yesEventId = string.Empty;
        this.noEventId = string.Empty;
        this.helpYesBtn = null;
        this.helpNoBtn = null;
        init("notificationGrp", parent, startPos, string.Empty, parent.skinPath, "helpPopUp", 30);
        initLocalisation();
        this.notificationId = helpTreeItem.getItem("helpId").Value.String;
        // Only the "SPECIAL_TEXT" id takes its title text from a "zibText" entry; all other ids
        // pass an empty text to the label.
        string zibText = this.notificationId == "SPECIAL_TEXT" ? helpTreeItem.getItem("zibText").Value.String : string.Empty;
        TextFieldSuperclass titleTextLabel = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        titleTextLabel.init(this.notificationId, name, parent.screenName, TITLE_TEXT_RECT, zibText, parent.skinPath, "whiteLbl20");
        addTextfield(titleTextLabel);
        if (helpTreeItem.getItem("completeEventId") != null)
        {
            this.eventToSendOnCompleteId = helpTreeItem.getItem("completeEventId").Value.String;
        }
        if (helpTreeItem.getItem("waitTime") != null)
        {
            this.waitTime = helpTreeItem.getItem("waitTime").Value.Float;
        }
        else
        {
            this.waitTime = HelpPopUp.WAIT_TIME;
        }
        if (helpTreeItem.getItem("yesEventId") != null)
        {
            this.yesEventId = helpTreeItem.getItem("yesEventId").Value.String;
        }
        if (helpTreeItem.getItem("noEventId") != null)
        {
            this.noEventId = helpTreeItem.getItem("noEventId").Value.String;
        }
        // Return is bound to the parameterless onButtonPress. That method and update's timeout
        // both remove this binding again.
        Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.Return, new Controls.ReturnFunction(onButtonPress));
        // A question needs both event ids. If either one is missing, the pop-up falls back to a
        // single OK button.
        if (this.yesEventId.Length == 0 || this.noEventId.Length == 0)
        {
            this.isQuestionMessage = false;
            string okBtnTxt = string.Empty;
            if (helpTreeItem.getItem("okBtnText") != null)
            {
                okBtnTxt = localisationGroup.getItem(helpTreeItem.getItem("okBtnText").Value.String).Value.String;
            }
            this.helpOkBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
            this.helpOkBtn.init("helpOkBtn", name, this.parentScreen.screenName, OK_BUTTON_RECT, okBtnTxt, this.skinPath, "helpPopUpBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
            this.addButton(this.helpOkBtn);
        }
        else
        {
            this.isQuestionMessage = true;
            string noBtnText = string.Empty;
            string yesBtnText = string.Empty;
            if (helpTreeItem.getItem("yesBtnText") != null)
            {
                yesBtnText = localisationGroup.getItem(helpTreeItem.getItem("yesBtnText").Value.String).Value.String;
            }
            if (helpTreeItem.getItem("noBtnText") != null)
            {
                noBtnText = localisationGroup.getItem(helpTreeItem.getItem("noBtnText").Value.String).Value.String;
            }
            this.helpNoBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
            this.helpNoBtn.init("helpNoBtn", name, this.parentScreen.screenName, NO_BUTTON_RECT, noBtnText, this.skinPath, "helpPopUpBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
            addButton(this.helpNoBtn);
            this.helpYesBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
            this.helpYesBtn.init("helpYesBtn", name, this.parentScreen.screenName, YES_BUTTON_RECT, yesBtnText, this.skinPath, "helpPopUpBtn", new ButtonSuperclass.ReturnFunction(this.onButtonPress));
            addButton(this.helpYesBtn);
            Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.LeftArrow, new Controls.ReturnFunction(this.focusYes));
            Controls.Instance.addCallbackOnUserCommandEnd(KeyCode.RightArrow, new Controls.ReturnFunction(this.focusNo));
            // Starts with Yes focused, so Return on a fresh question answers yes, and
            // onButtonPress's check that one option is highlighted passes.
            focusYes();
        }
        initLocalisation();
        TreeItem itemIdItem = helpTreeItem.getItem("itemId");
        if (itemIdItem != null)
        {
            this.isShowingImage = true;
            this.itemToShow = FacadeManager.dataFacade.heroItemFacade[itemIdItem.Value.String];
            TreeItem pipLevelItem = helpTreeItem.getItem("level");
            this.pipLevel = pipLevelItem == null ? -1 : pipLevelItem.Value.Int;
            // With an item icon present, the title is narrowed from 500 to 420 wide and the OK
            // button moves 80 pixels left, from x 494 to 414, so neither overlaps the icon at x
            // 627.
            titleTextLabel.containingBox = TITLE_TEXT_RECT_SHORT;
            if (!this.isQuestionMessage)
            {
                this.helpOkBtn.containingBox = OK_IMAGE_BUTTON_RECT;
            }
            return;
        }

        this.isShowingImage = false;
    }

    /// <summary>
    /// Calls made while a countdown is running are ignored. Otherwise the target, speed and
    /// callback are stored for later use by update or onButtonPress, and the wait restarts from
    /// zero.
    /// </summary>
    public void moveAfter(Rect target, float speed, AnimatedComponentGroup.ReturnFunction onComplete)
    {
        if (this.isTiming)
        {
            return;
        }
        this.isReadyToMoveBack = false;
        this.tempTarget = target;
        this.tempSpeed = speed;
        this.tempOnComplete = onComplete;
        this.tick = 0f;
        this.isTiming = true;
    }

    /// <summary>
    /// Keeps the current position, the animation target and the deferred target on the same y, so a
    /// vertical re-stack survives the next move.
    /// </summary>
    public void setY(float newY)
    {
        this.containingBox.y = newY;
        this.targetRect.y = newY;
        this.tempTarget.y = newY;
    }

    public override void update()
    {
        base.update();
        if (!this.isTiming)
        {
            return;
        }
        // A negative waitTime disables the timeout, so the pop-up stays until a button or key ends
        // it.
        if (this.waitTime < 0f)
        {
            return;
        }
        // The timer accumulates frame time. For example, with waitTime 3 the panel slides on the
        // first frame after about 3 seconds have passed.
        if (this.tick < this.waitTime)
        {
            this.tick += Time.deltaTime;
            return;
        }
        this.isTiming = false;
        Controls.Instance.removeCallbackOnUserCommandEnd(KeyCode.Return, new Controls.ReturnFunction(this.onButtonPress));
        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        move(this.tempTarget, this.tempSpeed, this.tempOnComplete);
    }

    /// <summary>
    /// A target above the bottom of the screen means the panel has arrived on screen. A target at
    /// or below Screen.height means it has been moved off, and the pop-up is done.
    /// </summary>
    public override void moveComplete()
    {
        if (this.targetRect.y < Screen.height)
        {
            this.isReadyToMoveBack = true;
        }
        if (this.targetRect.y >= Screen.height)
        {
            this.isFinished = true;
        }
        base.moveComplete();
    }

    protected override void onButtonPress(ButtonSuperclass btnPressed)
    {
        // Only the Yes button counts as yes. The OK and No buttons both leave isYes false, which
        // matters only for questions.
        this.isYes = (btnPressed == this.helpYesBtn);
        this.onButtonPress();
    }

    public void onAction()
    {
        this.isYes = true;
        this.onButtonPress();
    }

    public void onEscape()
    {
        this.isYes = false;
        this.onButtonPress();
    }

    /// <summary>
    /// In question mode, hovering the Yes button focuses yes and hovering any other button focuses
    /// no.
    /// </summary>
    public void onMouseEnterOver(ButtonSuperclass btnOver)
    {
        if (!this.isQuestionMessage)
        {
            return;
        }
        if (btnOver == this.helpYesBtn)
        {
            this.focusYes();
            return;
        }
        this.focusNo();
    }

    public void onButtonOut(ButtonSuperclass btnOut)
    {
        if (!this.isQuestionMessage)
        {
            return;
        }
    }

    /// <summary>
    /// Both focus methods dereference both yes and no buttons. They are reached only in question
    /// mode, through the arrow-key bindings added in init or through onMouseEnterOver's guard.
    /// </summary>
    private void focusYes()
    {
        this.isHighlightingNo = false;
        this.isHighlightingYes = true;
        this.isYes = true;
        this.helpYesBtn.forceButtonIntoOverState();
        this.helpNoBtn.forceButtonIntoNormalState();
    }

    private void focusNo()
    {
        this.isHighlightingYes = false;
        this.isHighlightingNo = true;
        this.isYes = false;
        this.helpNoBtn.forceButtonIntoOverState();
        this.helpYesBtn.forceButtonIntoNormalState();
    }

    public void onButtonPress()
    {
        // Presses count only while a countdown is armed by moveAfter. For questions, one option
        // must also be highlighted.
        if (!this.isTiming || (this.isQuestionMessage && !this.isHighlightingYes && !this.isHighlightingNo))
        {
            return;
        }
        // Cleared first so that update cannot also fire the slide. It must also be false before
        // checkForNextHelpDialog, or that method's moveAfter call would be ignored.
        this.isTiming = false;
        if (Debug.isDebugBuild)
        {
            Debug.Log("onButtonPress run for help pop up [" + this.notificationId + "]");
        }
        Controls.Instance.removeCallbackOnUserCommandEnd(KeyCode.Return, new Controls.ReturnFunction(this.onButtonPress));
        if (this.isQuestionMessage)
        {
            Controls.Instance.removeCallbackOnUserCommandEnd(KeyCode.LeftArrow, new Controls.ReturnFunction(this.focusYes));
            Controls.Instance.removeCallbackOnUserCommandEnd(KeyCode.RightArrow, new Controls.ReturnFunction(this.focusNo));
            if (this.isYes)
            {
                // When the chosen event opens another help pop-up, this wrapper has already been
                // re-initialised for it. Returning skips the dispatch and the slide-out.
                if (checkForNextHelpDialog(this.yesEventId))
                {
                    return;
                }
                FacadeManager.Instance.publicDispatchEvent(this.yesEventId);
                this.yesEventId = string.Empty;
            }
            else
            {
                if (checkForNextHelpDialog(this.noEventId))
                {
                    return;
                }
                FacadeManager.Instance.publicDispatchEvent(this.noEventId);
                this.noEventId = string.Empty;
            }
        }
        else if (this.eventToSendOnCompleteId.Length > 0)
        {
            if (checkForNextHelpDialog(this.eventToSendOnCompleteId))
            {
                return;
            }
            FacadeManager.Instance.publicDispatchEvent(this.eventToSendOnCompleteId);
            this.eventToSendOnCompleteId = string.Empty;
        }
        else if (this.notificationId == "HF_intro_tryBlastingWallNow")
        {
            FacadeManager.Instance.publicDispatchEvent("CommonGame.enablePlayer");
        }
        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        move(this.tempTarget, this.tempSpeed, this.tempOnComplete);
    }

    /// <summary>
    /// Looks up "events." plus the event name. A match counts only if it carries a "helpId",
    /// meaning it describes another pop-up. In that case the wrapper is rebuilt on screen and armed
    /// to leave via the parent's notificationFinished.
    /// </summary>
    private bool checkForNextHelpDialog(string eventName)
    {
        TreeItem eventItem = FacadeManager.Instance.getItem("events." + eventName);
        if (eventItem != null && eventItem.getItem("helpId") != null)
        {
            init(this.parent, eventItem, HelpPopUp.HELP_ON_SCREEN);
            setVisiblity(true);
            moveAfter(HelpPopUp.HELP_OFF_SCREEN, HelpPopUp.MOVE_SPEED, new AnimatedComponentGroup.ReturnFunction(this.parent.notificationFinished));
            return true;
        }
        return false;
    }

    public override void onGUI()
    {
        base.onGUI();
        if (this.isShowingImage)
        {
            Rect itemImageRect = new Rect(ITEM_IMAGE_RECT.x + this.containingBox.x, ITEM_IMAGE_RECT.y + this.containingBox.y, ITEM_IMAGE_RECT.width, ITEM_IMAGE_RECT.height);
            // The item box background is drawn with the current skin. The skin is then swapped to
            // the item's own skin so an empty label draws its icon, and restored afterwards.
            GUI.Label(itemImageRect, string.Empty, ITEM_BACKGROUND_STYLE);
            GUISkin temp = GUI.skin;
            GUI.skin = this.itemToShow.hIGUISkin;
            GUI.Label(itemImageRect, string.Empty);
            GUI.skin = temp;
            if (this.pipLevel > 0)
            {
                // Finds the cell for a level on the sheet, which has 3 columns. Level 5 gives
                // column (5 - 1) % 3 = 1 and row (5 - 1) / 3 = 1. The sheet is then offset by
                // (-32, -32) inside a 32x32 clipping group, so only that cell shows.
                int coloum = (this.pipLevel - 1) % PIP_COLOUMS;
                int row = Mathf.FloorToInt((float)((this.pipLevel - 1) / PIP_COLOUMS));
                Rect pipRect = new Rect(PIP_RECT.x + this.containingBox.x, PIP_RECT.y + this.containingBox.y, PIP_RECT.width, PIP_RECT.height);
                GUI.BeginGroup(pipRect);
                GUI.BeginGroup(new Rect((float)coloum * -PIP_RECT.width, (float)row * -PIP_RECT.height, PIP_SHEET_RECT.width, PIP_SHEET_RECT.height), string.Empty, "itemLvlIconsSmall");
                GUI.EndGroup();
                GUI.EndGroup();
            }
        }
        if (this.zibTexture != null)
        {
            // The group starts 5 pixels lower and the texture is drawn 5 pixels up inside it, so
            // the texture keeps its position but its top 5 rows are clipped by the group.
            Rect zibRect = new Rect(this.containingBox.x + ZIB_TEXTURE_RECT.x, this.containingBox.y + ZIB_TEXTURE_RECT.y + 5f, ZIB_TEXTURE_RECT.width, ZIB_TEXTURE_RECT.height);
            GUI.BeginGroup(zibRect);
            Rect idView = new Rect(0f, -5f, zibRect.width, zibRect.height);
            GUI.Label(idView, this.zibTexture);
            this.zibTexture.DiscardContents();
            GUI.EndGroup();
        }
    }
}
