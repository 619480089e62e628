/*
 * Queues help notifications and shows them one at a time, sliding up from below the screen.
 * newNotification wraps a tree item in a HelpWrapper and moves it in at once only if nothing is in
 * progress and localisation has finished; otherwise it joins a backlog. After the move in,
 * moveBack sends ready wrappers off screen, and notificationFinished dispatches each finished
 * wrapper's completion event, removes it and brings in the next backlog entry. A single zib
 * camera, found or created lazily under the camera manager, renders into a texture owned by the
 * wrapper in progress, crossfading between idle and talk animations. Input and GUI calls go to the
 * first wrapper in progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpPopUp : ScreenSuperclass {
    public static string SCREEN_NAME = "helpPopUp";
    public static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
    public static Rect HELP_RECT = new Rect(0.0f, 0.0f, 750.0f, 112.0f);
    /// <summary>
    /// Below the bottom edge by 2 px plus the zib texture height, so both the panel and its zib
    /// image are out of view.
    /// </summary>
    public static Rect HELP_OFF_SCREEN = new Rect(0.0f, (float)(Screen.height + 2 + HelpWrapper.ZIB_TEXTURE_RECT.height), HELP_RECT.width, HELP_RECT.height);
    /// <summary>
    /// Bottom-aligned; with Screen.height 768 the panel's y is 768 - 112 = 656.
    /// </summary>
    public static Rect HELP_ON_SCREEN = new Rect(0.0f, (float)(Screen.height) - HELP_RECT.height, HELP_RECT.width, HELP_RECT.height);
    public static float MOVE_SPEED = 12.0f;
    public static float WAIT_TIME = -1f;

    private static string ZIB_ANIM_IDLE = "idle"; 
    private static string ZIB_ANIM_TALK = "talk";

    private int numberOfNotificationsOnScreen;
    /// <summary>
    /// At most one wrapper is added here at a time, because both places that add require this list
    /// to be empty.
    /// </summary>
    private List<HelpWrapper> notificationsInProgress;
    private List<HelpWrapper> notificationBacklog;
    private ButtonSuperclass lastButtonOver;

    private Camera zibCam;

    private GameObject zib;

    /// <summary>
    /// Set once localisation is done; until then new notifications go to the backlog.
    /// </summary>
    private bool isReady;

    public HelpPopUp(EScreenType name)
        : base(name) {
    }

    public override void init() {
        base.init();

        notificationsInProgress = new List<HelpWrapper>();
        notificationBacklog = new List<HelpWrapper>();
        skinPath = SKIN_PATH;
        screenName = SCREEN_NAME;
    }

    public override void initLocalisation() {
        base.initLocalisation();
        isReady = true;
    }

    public void newNotification(TreeItem notificationTreeItem) {
        base.init();

        // Lazy init of the zib camera.
        if (zibCam == null) {
            // If the lookup fails, zibCam stays null and later calls try again.
            setZibCam();
        }

        HelpWrapper wrapper = (HelpWrapper)ScriptableObject.CreateInstance(typeof(HelpWrapper));
        wrapper.init(this, notificationTreeItem, HELP_OFF_SCREEN);
        wrapper.setVisiblity(true);

        if (zib != null) {
            zib.animation.CrossFade(ZIB_ANIM_IDLE);
        }

        // Only move a notification in if no other notification is in progress,
        // otherwise add it to the backlog for later. 
        if (this.notificationsInProgress.Count < 1 && this.isReady) { 

            this.notificationsInProgress.Add(wrapper);
            FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
            // moveBack runs when the wrapper has reached the on-screen position.
            wrapper.move(HELP_ON_SCREEN, MOVE_SPEED, new AnimatedComponentGroup.ReturnFunction(moveBack));

            if (zibCam != null) {

                zibCam.enabled = true;

                // Each notification gets its own zib texture.
                wrapper.zibTexture = makeNewZibTexture();
                // The camera now draws into this wrapper's own texture; DiscardContents drops
                // whatever the new texture held.
                zibCam.targetTexture = wrapper.zibTexture;
                wrapper.zibTexture.DiscardContents();
            }

        } else { 
            this.notificationBacklog.Add(wrapper);
        }
    }

    /// <summary>
    /// An existing child named ZibCam_PREFAB is reused, so repeated calls do not create duplicates.
    /// Any early return leaves zibCam unset for callers to retry.
    /// </summary>
    private void setZibCam() { 
        GameObject zibCamObj = null;            
        GameItemReference cameraManagerRef = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager");

        if (cameraManagerRef == null) {
            if (Debug.isDebugBuild) {
                Debug.LogError("ZibCam : could not find camera manager");
            }
            return;
        }

        GameItem_CameraManager cameraMan = cameraManagerRef.Value.GameItem as GameItem_CameraManager;

        // Search for an existing instantiated zib cam. 
        foreach (UnityEngine.Transform t in cameraMan.AttachmentPoint) {
            if (t.name == "ZibCam_PREFAB") {
                zibCamObj = t.gameObject;
                break;
            }
        }

        // Instantiate a new zib cam if none found.
        if (zibCamObj == null) {
            // Two-step lookup: the string at lookUp.ZibCam is the path of the tree item that holds
            // the camera prefab.
            string zibCamRef = FacadeManager.Instance.getItem("lookUp.ZibCam").Value.String;
            TreeItem zibCamItem = FacadeManager.Instance.getItem(zibCamRef);

            if (zibCamItem == null) {
                if (Debug.isDebugBuild) {
                    Debug.LogWarning("ZibCam tree item not found at [" + zibCamRef + "]");
                }
                return;
            }

            zibCamObj = (GameObject)GameObject.Instantiate(zibCamItem.Value.GameObject,
                                                           cameraMan.AttachmentPoint.position, 
                                                           cameraMan.AttachmentPoint.rotation);

            // The new camera is flipped 180 degrees about X relative to the attachment point.
            zibCamObj.transform.Rotate(new Vector3(180.0f, 0.0f, 0.0f));
        }

        zibCam = zibCamObj.camera;
        zib = zibCamObj.transform.Find("zib").gameObject;


        if (zibCam == null || zib == null) {
            if (Debug.isDebugBuild) {
                Debug.LogWarning("ERROR: zib [" + zib + "] zibCam [" + zibCam + "]"); 
            }
            return;
        }

        // The camera is registered with the camera manager and its camera list is refreshed.
        cameraMan.AttachToCamera(zibCam.transform);
        cameraMan.RefreshCameraList();
    }


    private RenderTexture makeNewZibTexture() {
        // Render texture sized to the zib capture, including a depth buffer. 
        RenderTexture renderComplete = new RenderTexture((int)HelpWrapper.ZIB_TEXTURE_RECT.width, 
                                                         (int)HelpWrapper.ZIB_TEXTURE_RECT.height, 
                                                         10);
        renderComplete.format = RenderTextureFormat.Default;
        return renderComplete;
    }


    /// <summary>
    /// Method: isHelpNotificationShowing
    /// Purpose: Used to determine if Hero Transmissions are currently showing
    /// </summary>
    /// <returns>boolean whether a transmission is currently showing</returns>
    public bool isHelpNotificationShowing() {
        // A wrapper counts only while unfinished and resting in place, so one sliding in or out
        // does not count.
        for (int i = 0; i < this.notificationsInProgress.Count; i++){
            if (!this.notificationsInProgress[i].isFinished && 
                 this.notificationsInProgress[i].currentMovementState == ECompState.STATIC) {
                return true;
            }
        }
        return false; 
    }

    public void moveBack() {
        // Only wrappers flagged ready leave; a lost camera is recreated here and given a fresh
        // texture first.
        foreach (HelpWrapper wrapper in notificationsInProgress) {
            if (wrapper.isReadyToMoveBack) {

                if (zibCam == null) {
                    setZibCam();

                    if (zibCam != null) {
                        wrapper.zibTexture = makeNewZibTexture();
                        zibCam.targetTexture = wrapper.zibTexture;
                        wrapper.zibTexture.DiscardContents();
                    }
                }

                if (zib != null) {
                    zib.animation.CrossFade(ZIB_ANIM_TALK);
                }

                wrapper.moveAfter(HELP_OFF_SCREEN, MOVE_SPEED, new AnimatedComponentGroup.ReturnFunction(notificationFinished));
            }
        }
    }

    public void notificationFinished() {
        // -1 marks that no wrapper finished; the y value is used only for this test.
        float yLocation = -1;
        for (int i = 0; i < notificationsInProgress.Count; i++) {
            if (notificationsInProgress[i].isFinished) {
                if (zib != null) {
                    zib.animation.CrossFade(ZIB_ANIM_IDLE);
                }
                yLocation = notificationsInProgress[i].containingBox.y;
                if (!string.IsNullOrEmpty(notificationsInProgress[i].eventToSendOnCompleteId)) {
                    FacadeManager.Instance.publicDispatchEvent(notificationsInProgress[i].eventToSendOnCompleteId);
                }
                // Stepping i back after removal keeps the loop on the element that shifted into
                // this slot.
                notificationsInProgress.Remove(notificationsInProgress[i]);
                i--;
            }
        }

        // The next backlog entry comes in only if something finished, nothing else remains in
        // progress and the backlog has entries.
        if (yLocation == -1 || notificationsInProgress.Count >= 1 || notificationBacklog.Count == 0) {
            return;
       }

        FacadeManager.audioFacade.PlaySFX("hero_item_side_menu_slide");
        notificationBacklog[0].move(HELP_ON_SCREEN, MOVE_SPEED, new AnimatedComponentGroup.ReturnFunction(moveBack));
        notificationsInProgress.Add(notificationBacklog[0]);

        if (zibCam != null) {
            notificationBacklog[0].zibTexture = makeNewZibTexture();
            notificationBacklog[0].zibTexture.name = notificationBacklog[0].name;
            zibCam.targetTexture = notificationBacklog[0].zibTexture;
        }

        notificationBacklog.RemoveAt(0);
    }

    public override void update(int elapsedTime) {
        // Forced visible every frame so the base update always runs; the camera is re-enabled for
        // the same reason.
        isVisible = true;

        if (zibCam != null && !zibCam.enabled) {
            zibCam.enabled = true;
        }

        base.update(elapsedTime);

        for (int i = 0; i < notificationsInProgress.Count; i++) {

            // notificationFinished can shorten the list during this loop; Count is read on each
            // pass, so the loop stops at the new length.
            if (notificationsInProgress[i].isFinished) {
                notificationFinished();
            } else {
                notificationsInProgress[i].update();

                if (zibCam == null) {
                    setZibCam();
                    if (zibCam != null) {
                        notificationsInProgress[i].zibTexture = makeNewZibTexture();
                        zibCam.targetTexture = notificationsInProgress[i].zibTexture;
                        notificationsInProgress[i].zibTexture.DiscardContents();
                    }
                }
            }
        }

        if (notificationsInProgress.Count == 0) {
            return;
        }

        // Hover is tracked only for the first wrapper, and enter/out calls happen only when the
        // hovered button changes.
        ButtonSuperclass buttonOver = notificationsInProgress[0].getButtonOver(new Vector2(0.0f, 0.0f));

        if (lastButtonOver != buttonOver) {
            if (buttonOver == null) {
                notificationsInProgress[0].onButtonOut(lastButtonOver);
            } else {
                notificationsInProgress[0].onMouseEnterOver(buttonOver);
            }
        }

        lastButtonOver = buttonOver;
    }

    private void onAction() {
        if (notificationsInProgress == null || notificationsInProgress.Count == 0) {
            return;
        }

        notificationsInProgress[0].onAction();
    }

    private void onEscape() {
        if (notificationsInProgress == null || notificationsInProgress.Count == 0) {
            return;
        }

        notificationsInProgress[0].onEscape();
    }

    /// <summary>
    /// Event ids are cleared first, so closing through a button press sends no follow-up events;
    /// the backlog is then dropped.
    /// </summary>
    public override void hideScreen() {
        if (notificationsInProgress == null || notificationsInProgress.Count == 0) {
            return;
        }

        notificationsInProgress[0].eventToSendOnCompleteId = string.Empty;
        notificationsInProgress[0].noEventId = string.Empty;
        notificationsInProgress[0].yesEventId = string.Empty;
        notificationsInProgress[0].onButtonPress();
        notificationBacklog.Clear();
    }

    public override void onButtonPress(ButtonSuperclass btnPressed) {
        if (notificationsInProgress == null || notificationsInProgress.Count == 0) {
            return;
        }

        notificationsInProgress[0].onButtonPress();
    }

    public override void onGUI() {
        base.onGUI();

        // Every wrapper in progress is drawn, not only the first one, which receives input.
        for (int i = 0; i < notificationsInProgress.Count; i++) {
            notificationsInProgress[i].onGUI();
        }
    }
}
