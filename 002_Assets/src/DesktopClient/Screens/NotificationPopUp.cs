/*
 * Shows notifications one at a time in a banner that slides down from above the screen, stays for
 * SHOW_TIME milliseconds and slides back up. newNotification appends the title, subtitle and style
 * to a backlog and starts the display if nothing is showing. showNextNotification takes the oldest
 * entry and starts the slide in; when that slide ends, onNotificationShown starts the on-screen
 * timer. update counts the timer and, once it runs out, starts the slide out. When that slide
 * ends, notificationFinished hides the screen and shows the next entry, while hideScreen discards
 * the whole backlog.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationPopUp : ScreenSuperclass {
    public static string SCREEN_NAME = "notificationPopUp";
    public static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    public static Rect NOTIFICATION_ON_SCREEN = new Rect(200.0f, 50.0f, 350.0f, 80.0f);
    /// <summary>
    /// Ninety pixels above the top edge, so the 80-pixel-high banner ends 10 pixels above view.
    /// </summary>
    public static Rect NOTIFICATION_OFF_SCREEN = new Rect(200.0f, -90.0f, 350.0f, 80.0f);
    public static float MOVE_SPEED = 6.0f;
    public static int SHOW_TIME = 3000; // milliseconds a notification stays on screen

    private ComponentGroup notificationGrp;
    private TextFieldSuperclass titleLbl;
    private TextFieldSuperclass subtitleLbl;

    // title, subtitle, guiStyle of the notifications waiting for their turn
    private List<string[]> notificationBacklog;
    private bool isShowingNotification;
    /// <summary>
    /// -1 means the timer is stopped: during either slide, or when nothing is shown.
    /// </summary>
    private int timeOnScreen = -1;

    public NotificationPopUp(EScreenType name)
        : base(name) {
    }

    public override void init() {
        skinPath = SKIN_PATH;
        screenName = SCREEN_NAME;
        base.init();

        notificationBacklog = new List<string[]>();

        notificationGrp = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
        notificationGrp.init("notificationGrp", this, NOTIFICATION_OFF_SCREEN, string.Empty, SKIN_PATH, "achievement");
        addComponentGroup(notificationGrp);

        titleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        titleLbl.init("titleLbl", notificationGrp.name, SCREEN_NAME, new Rect(15.0f, 12.0f, 320.0f, 25.0f), string.Empty, SKIN_PATH, "whiteLbl14");
        notificationGrp.addTextfield(titleLbl);

        subtitleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
        subtitleLbl.init("subtitleLbl", notificationGrp.name, SCREEN_NAME, new Rect(15.0f, 42.0f, 320.0f, 25.0f), string.Empty, SKIN_PATH, "whiteLbl");
        notificationGrp.addTextfield(subtitleLbl);
    }

    public void newNotification(string title, string subtitle, string guiStyle) {
        if (Debug.isDebugBuild) {
            Debug.Log("Notification [" + title + "] [" + subtitle + "] style [" + guiStyle + "]");
        }

        notificationBacklog.Add(new string[] { title, subtitle, guiStyle });

        // Only one notification at a time, the others wait in the backlog.
        if (!isShowingNotification) {
            showNextNotification();
        }
    }

    private void showNextNotification() {
        if (notificationBacklog.Count == 0) {
            return;
        }

        string[] notification = notificationBacklog[0];
        // First in, first out: the oldest waiting entry is shown next.
        notificationBacklog.RemoveAt(0);

        titleLbl.labelText = notification[0];
        subtitleLbl.labelText = notification[1];
        notificationGrp.guiStyleName = notification[2];
        // Reset to the off-screen rect so every banner slides in from above, wherever the previous
        // move left it.
        notificationGrp.containingBox = NOTIFICATION_OFF_SCREEN;

        isShowingNotification = true;
        // The timer waits for onNotificationShown, so slide-in time does not count toward
        // SHOW_TIME.
        timeOnScreen = -1;
        showScreen();

        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        notificationGrp.move(NOTIFICATION_ON_SCREEN, MOVE_SPEED, new ComponentGroup.ReturnFunction(onNotificationShown));
    }

    private void onNotificationShown() {
        timeOnScreen = 0;
    }

    public void notificationFinished() {
        isShowingNotification = false;
        // Calls the base hideScreen, not the override, so the backlog survives for
        // showNextNotification.
        base.hideScreen();
        showNextNotification();
    }

    public override void update(int elapsedTime) {
        base.update(elapsedTime);

        if (!isShowingNotification || timeOnScreen < 0) {
            return;
        }

        timeOnScreen += elapsedTime;
        if (timeOnScreen < SHOW_TIME) {
            return;
        }

        // Stopping the timer keeps later frames from starting the slide out again; with 16 ms
        // frames, that slide starts when timeOnScreen reaches 3008.
        timeOnScreen = -1;
        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        notificationGrp.move(NOTIFICATION_OFF_SCREEN, MOVE_SPEED, new ComponentGroup.ReturnFunction(notificationFinished));
    }

    public override void hideScreen() {
        isShowingNotification = false;
        notificationBacklog.Clear();
        base.hideScreen();
    }
}
