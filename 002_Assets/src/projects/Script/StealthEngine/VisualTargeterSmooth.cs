/*
 * Places a targeting widget over whichever Targetable was last acquired and animates it between a
 * resting point under the active camera and that target, fading its children's alpha between 0 and
 * MAX_ALPHA. TargetAcquired and TargetLost only record state such as the target, timers, widget
 * state and flags. LateUpdate does the per-frame work: it refreshes the camera, turns a pending
 * loss into a fade-out, orients the widget toward the camera, and interpolates position and alpha
 * until the transition completes. A ring of pips parented to the widget shows the target's health
 * or remaining hits.
 */
using System;
using UnityEngine;

public class VisualTargeterSmooth : MonoBehaviour {
    
    public GameObject targetWidget;            // The visual target widget to be placed on the target

    float currentTimer;                // Current state timer
    float currentTransitionTime;    // What time the objects have to be in a transition state for

    // The current target widget state
    ETargetWidgetState widgetState;
    
    public NPCController controller;
    public CollateralDestroyTrigger collateralDestroyTrigger;
    public Targetable targetable;

    GameObject currentTarget;                // The current target GameObject
    GameObject previousTarget;                // The previous target GameObject

    Vector3 previousPosition;            // The position of the target last frame
    Vector3 targetPosition;                // The position of the target widget

    float previousAlpha;                // The alpha of the targeting widget from last frame
    float currentAlpha;                    // The current alpha of the targeting widget
    float targetAlpha;                    // The target alpha of the targeting widget

    float alphaBeforeRenderOff;            // Storage for renderers before they were turned off

    public GameObject pipReference;
    static bool DO_DEBUG = false;

    float FadeInTime = 0.2f;            // Time to wait to display a widget
    float FadeOutTime = 0.2f;            // Time to wait to hide a widget
    float ChangeTargetTime = 0.4f;        // Time to move a widget from one target to another

    Transform outPosition;
    static float MAX_ALPHA = 0.5f;

    /// <summary>
    /// TargetLost sets this flag and the next LateUpdate consumes it, so a TargetAcquired arriving
    /// in between cancels the fade-out. didAquiredTargetOnThisFrame makes a TargetLost that follows
    /// an acquisition before the next LateUpdate queue nothing.
    /// </summary>
    bool doWaitFrameToSeeIfNewTargetIsAquired;
    bool didAquiredTargetOnThisFrame;

    Camera currentCamera;

    GameObject [] pips;
    float previousHealthDecimal;

    static Color PIPS_START_COLOUR = new Color(0, 1, 0);
    static Color PIPS_END_COLOUR = new Color(1, 0, 0);
    static Color PIPS_OFF_COLOUR = new Color(0, 0, 0);
    static int PIP_DEGREES_OF_SEPERATION = 8;
    static int PIP_DEGREES_OF_IRIS_COVERED = 180;
    /// <summary>
    /// Integer division gives 180 / 8 = 22 pips, each turned 8 degrees further about the widget's
    /// local y axis.
    /// </summary>
    static int NUMBER_OF_PIPS = Mathf.FloorToInt(PIP_DEGREES_OF_IRIS_COVERED / PIP_DEGREES_OF_SEPERATION);

    void Start() {
        widgetState = ETargetWidgetState.OUT;

        UpdateCamera();
    }

    /// <summary>
    /// Builds the widget once by resolving a lookup item to a path and instantiating the item found
    /// at that path. The widget starts fully transparent at the out position, and any child named
    /// "health" is destroyed immediately.
    /// </summary>
    void createTargetingWidget() {
        if (targetWidget != null) return;

        if (Debug.isDebugBuild)
            Debug.Log("Creating Target Widget");

        string targetWidgetLocation = FacadeManager.Instance.getItem("lookUp.targetingWidget").Value.String;
        var targetWidgetTreeItem = FacadeManager.Instance.getItem(targetWidgetLocation);
        targetWidget = (GameObject)Instantiate(targetWidgetTreeItem.Value.GameObject);
        if (targetWidget == null) {
            if (Debug.isDebugBuild) Debug.LogError("Unable to create target widget");
            return;
        }
        if (outPosition != null) {
            targetWidget.transform.position = outPosition.transform.position;
        }
        currentAlpha = 0;
        FacadeManager.setAlphaOnAllChildernOf(targetWidget, currentAlpha);

        Transform health = null;
        for (int i = 0; i < targetWidget.transform.childCount; i++) {
            if (targetWidget.transform.GetChild(i).name == "health") {
                health = targetWidget.transform.GetChild(i);
            }
        }
        if (health != null) {
            DestroyImmediate(health.gameObject);
        }
    }

    /// <summary>
    /// Makes sure every pip exists, then blacks them all out. Resetting previousHealthDecimal to 0
    /// means the next spawnPips call with non-zero health redraws, while a call with 0 is skipped
    /// as unchanged.
    /// </summary>
    void clearAllPips() {
        if (!spawnAllPips())
            return;

        foreach (GameObject p in pips) {
            FacadeManager.setColourOnAllChildernOf(p, PIPS_OFF_COLOUR);
        }
        previousHealthDecimal = 0f;
    }

    /// <summary>
    /// Caches the pip prefab in pipReference after a two-step lookup. It returns false when either
    /// lookup or the prefab is missing, and that makes the pip methods do nothing.
    /// </summary>
    bool getPip() {
        if (pipReference != null) {
            return true;
        }
        var pipLookUpItem = FacadeManager.Instance.getItem("lookUp.targetingWidgetPip");
        if (pipLookUpItem == null) {
            return false;
        }
        string pipLocation = pipLookUpItem.Value.String;
        var pipTreeItem = FacadeManager.Instance.getItem(pipLocation);
        if (pipTreeItem == null) {
            return false;
        }
        pipReference = (GameObject)pipTreeItem.Value.GameObject;
        return pipReference != null;
    }

    /// <summary>
    /// Fills the array lazily and instantiates only empty slots, so calling it every frame costs
    /// little. Pip i is parented to the widget and turned by i * -8 degrees, so pip 21 sits at -168
    /// degrees. targetWidget must already exist.
    /// </summary>
    bool spawnAllPips() {
        if (pips == null) {
            pips = new GameObject[NUMBER_OF_PIPS];
        }

        if (!getPip())
            return false;

        for (int i = 0; i < NUMBER_OF_PIPS; i++) {
            if (pips[i] == null) {
                pips[i] = (GameObject)Instantiate(pipReference);
                pips[i].transform.position = targetWidget.transform.position;
                pips[i].transform.rotation = targetWidget.transform.rotation;
                pips[i].transform.parent = targetWidget.transform;

                Vector3 worldSpace = pips[i].transform.localEulerAngles;
                worldSpace.y += i * -PIP_DEGREES_OF_SEPERATION;
                pips[i].transform.localEulerAngles = worldSpace;
            }
        }
        return true;
    }

    void spawnPips(float healthDecimal) {
        if (!getPip())
            return;

        // Clamps health to [0,1]. An unchanged value returns early, so colours are reassigned only
        // when health changes.
        healthDecimal = Mathf.Max(Mathf.Min(healthDecimal, 1), 0);

        if (healthDecimal == previousHealthDecimal) {
            return;
        }
        // Example: health 0.5 lights ceil(22 * 0.5) = 11 pips, all coloured halfway between green
        // and red. Health 0.01 still lights one pip.
        int pipsToDisplay = Mathf.CeilToInt(NUMBER_OF_PIPS * healthDecimal);

        if (!spawnAllPips())
            return;

        for (int i = 0; i < pips.Length; i++) {
            if (i < pipsToDisplay) {
                FacadeManager.setColourOnAllChildernOf(pips[i], Color.Lerp(PIPS_START_COLOUR, PIPS_END_COLOUR, 1 - healthDecimal));
            } else {
                FacadeManager.setColourOnAllChildernOf(pips[i], PIPS_OFF_COLOUR);
            }
        }
        previousHealthDecimal = healthDecimal;
    }

    /// <summary>
    /// Returns false, which halts LateUpdate, when there is no camera manager reference or no
    /// selected camera. On a camera change it reuses or instantiates the vanishing-point object
    /// under the camera and takes its child named TargetingWidgetOutPosition as outPosition, where
    /// the hidden widget rests.
    /// </summary>
    bool UpdateCamera() {
        GameItem_CameraManager cameraManager = null;
        GameItemReference camRef = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager");
        if (camRef != null) {
            cameraManager = camRef.Value.GameItem as GameItem_CameraManager;
        } else {
            return false;
        }

        Camera currentSelectedCamera = cameraManager.GetSelectedCamera();
        if (currentSelectedCamera == null) {
            currentCamera = null;
            return false;
        }
        if (currentSelectedCamera == currentCamera)
            return true;

        currentCamera = currentSelectedCamera;

        GameObject retina = null;
        for (int i = 0; i < currentCamera.transform.GetChildCount(); i ++) {
            if (currentCamera.transform.GetChild (i).name == "TargetingWidgetVanisingpoint_PREFAB(Clone)") {
                retina = currentCamera.transform.GetChild (i).gameObject;
            }
        }
        if (retina == null) {
            string vanishingLocation = FacadeManager.Instance.getItem("lookUp.targetingWidgetVanisingpoint").Value.String;
            var vanishingTreeItem = FacadeManager.Instance.getItem(vanishingLocation);
            retina = (GameObject)Instantiate(vanishingTreeItem.Value.GameObject);
            retina.transform.position = currentCamera.transform.position;
            retina.transform.rotation = currentCamera.transform.rotation;
            retina.transform.parent = currentCamera.transform;
        }

        for(int i = 0; i < retina.transform.childCount; i ++)
        {
            if(retina.transform.GetChild (i).gameObject.name == "TargetingWidgetOutPosition")
            {
                outPosition = retina.transform.GetChild (i);
            }
        }
        return true;
    }
    void LateUpdate() {
        // Clearing this first means only acquisitions made since the previous LateUpdate can block
        // a TargetLost.
        if (didAquiredTargetOnThisFrame) {
            didAquiredTargetOnThisFrame = false;
        }

        if (!UpdateCamera())
            return;

        // A loss that no new acquisition cancelled becomes a fade-out. The widget's own GameObject
        // becomes the target, so its position stays put while alpha drops to 0 over FadeOutTime.
        if (doWaitFrameToSeeIfNewTargetIsAquired) {
            // When the widget no longer exists there is nothing to fade, so the state snaps
            // straight to OUT with the target references cleared.
            if (targetWidget == null) {
                if (DO_DEBUG && Debug.isDebugBuild)
                    Debug.LogWarning("Targeting retina became null. Setting targeting retina to OUT state.");

                currentTarget = null;
                targetable = null;
                controller = null;
                collateralDestroyTrigger = null;
                currentAlpha = 0;
                targetAlpha = 0;
                widgetState = ETargetWidgetState.OUT;
                doWaitFrameToSeeIfNewTargetIsAquired = false;
                return;
            }
            previousPosition = targetWidget.transform.position;
            previousAlpha = currentAlpha;

            targetable = null;
            controller = null;
            collateralDestroyTrigger = null;
            clearAllPips();

            currentTarget = targetWidget;
            targetAlpha = 0;
            currentTimer = 0;
            currentTransitionTime = FadeOutTime;
            widgetState = ETargetWidgetState.MOVING_OUT;
            doWaitFrameToSeeIfNewTargetIsAquired = false;

            if (DO_DEBUG && Debug.isDebugBuild)
                Debug.Log("TARGETING IRIS - ...target lost. Fading out.");
        }

        if (widgetState != ETargetWidgetState.OUT) {
            if (targetWidget == null) {
                createTargetingWidget();
            }
            if (targetWidget == null) {
                return;
            }
            // Turns the widget toward the camera each frame, offset by 90 degrees on x.
            targetWidget.transform.LookAt(currentCamera.transform);
            Vector3 finalRot = targetWidget.transform.eulerAngles;
            finalRot.x += 90;
            targetWidget.transform.eulerAngles = finalRot;
        } else if(targetWidget != null) {
            // In OUT the widget is parked at outPosition and the rest of the frame's work is
            // skipped.
            targetWidget.transform.position = outPosition.position;
            return;
        }

        if (currentTarget == null) {
            return;
        }

        // work out stuff to spawn adorn around spinning iris

        if (targetable != null) {
            // When a Targetable is set, its BodyAimPosition is preferred over the transform
            // origin.
            targetPosition = targetable.BodyAimPosition;
        } else {
            targetPosition =currentTarget.transform.position;
        }
        // NPC health takes priority. Collateral objects show remaining hits only when they need
        // more than one hit, and any other target has its pips cleared.
        if (controller != null) {
            spawnPips(controller.healthDecimal);
        } else if (collateralDestroyTrigger != null && collateralDestroyTrigger.initialNumHits != 1) {
            spawnPips(collateralDestroyTrigger.hitsRemainingDecimal);
        } else {
            clearAllPips();
        }

        if (widgetState == ETargetWidgetState.IN) {
            targetWidget.transform.position = targetPosition;
        } else {
            currentTimer += Time.deltaTime;
            // SmoothStep eases the 0..1 progress; for example, 0.1 s into a 0.2 s fade gives 0.5,
            // halfway in both position and alpha.
            float vFractionalMove = Mathf.SmoothStep(0, 1, currentTimer / (currentTransitionTime));
            // make sure the animation gets pass 0.98 - if not target retica is left floating at random spots
            if (vFractionalMove > 0.98f)
                vFractionalMove = 1;

            targetWidget.transform.position = Vector3.Lerp(previousPosition, targetPosition, vFractionalMove); ;

            // Alpha is lerped from the value captured when the transition began, so an interrupted
            // fade continues from the alpha it had reached rather than jumping.
            if (currentAlpha != targetAlpha) {
                currentAlpha = lerpFloat(previousAlpha, targetAlpha, vFractionalMove);

                if (DO_DEBUG && Debug.isDebugBuild)
                    Debug.Log("TARGETING IRIS - Alpha changed to: " + currentAlpha);

                FacadeManager.setAlphaOnAllChildernOf(targetWidget, currentAlpha);
            }

            // Finishing MOVING_OUT leads to OUT. MOVING_IN and MOVING_NEW_TARGET both end in IN,
            // where the widget follows the target exactly.
            if (vFractionalMove >= 1) {
                if (DO_DEBUG && Debug.isDebugBuild)
                    Debug.Log("TARGETING IRIS - Targeting ring has " + (widgetState == ETargetWidgetState.MOVING_OUT ? "faded out." : "moved to new position."));

                widgetState = widgetState == ETargetWidgetState.MOVING_OUT ? ETargetWidgetState.OUT : ETargetWidgetState.IN;
            }
        }
    }

    /// <summary>
    /// Unclamped linear interpolation; for example, (0, 0.5, 0.5) gives 0.25.
    /// </summary>
    static float lerpFloat(float start, float finish, float ratio) {
        return start + (finish - start) * ratio;
    }

    /// <summary>
    /// Starts a move from the widget's current spot, or from outPosition if no widget exists yet,
    /// toward the new target. It takes ChangeTargetTime (0.4 s) when already settled on a target
    /// and FadeInTime (0.2 s) otherwise, including retargets made mid-transition. It also cancels
    /// any pending loss.
    /// </summary>
    public void TargetAcquired(Targetable targetable) {

        currentTarget = targetable.gameObject;

        targetAlpha = MAX_ALPHA;

        // If we have a valid parent object
        if (outPosition != null) {
            previousPosition = targetWidget == null ? outPosition.position : targetWidget.transform.position;
        }

        previousAlpha = currentAlpha;
        currentTimer = 0;
        currentTransitionTime = widgetState == ETargetWidgetState.IN ? ChangeTargetTime : FadeInTime;
        widgetState = widgetState == ETargetWidgetState.IN ? ETargetWidgetState.MOVING_NEW_TARGET : ETargetWidgetState.MOVING_IN;

        doWaitFrameToSeeIfNewTargetIsAquired = false;
        didAquiredTargetOnThisFrame = true;

        this.targetable = targetable;
        // Both components are fetched once here, and either may be null; LateUpdate then picks
        // another pip source or clears the pips.
        controller = currentTarget.GetComponent<NPCController>();
        collateralDestroyTrigger = currentTarget.GetComponent<CollateralDestroyTrigger>();

        if (DO_DEBUG && Debug.isDebugBuild)
            Debug.Log("TARGETING IRIS - Target Aquired: " + currentTarget.name + ", widgetState: " + widgetState);
    }

    /// <summary>
    /// Only queues a fade-out for the next LateUpdate. The call is ignored if a target was acquired
    /// since the last LateUpdate or the widget is already OUT.
    /// </summary>
    public void TargetLost() {
        if (DO_DEBUG && Debug.isDebugBuild)
            Debug.Log("TARGETING IRIS - Target lost. Waiting to see if new target is aquired....");
        if (!didAquiredTargetOnThisFrame && widgetState != ETargetWidgetState.OUT) {
            doWaitFrameToSeeIfNewTargetIsAquired = true;
        }
    }
}
