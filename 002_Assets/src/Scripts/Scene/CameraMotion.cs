using UnityEngine;

/// Moves a plain camera (one without a follow script) to another camera or to a position over time, and back again.
[AddComponentMenu("Cameras/Camera Motion")]
public class CameraMotion : MonoBehaviour, ICameraScript
{
    private struct CameraSettings
    {
        public float fov;
        public Quaternion rotation;
        public Vector3 position;
    }

    private bool transitioning;
    private float transitionTime;
    private float transitionTimer;
    private string postTransitionCamera;
    private CameraSettings startCam;
    private CameraSettings endCam;
    private Camera movingEndCam;
    private bool doRotation;

    public void SetPostTransitionCamera(string name)
    {
        postTransitionCamera = name;
    }

    public bool IsTransitioning()
    {
        return transitioning;
    }

    // A plain camera has no control of its own to hand over: this only cancels a transition.
    public void SetEnableControl(bool enable)
    {
        transitioning = false;
    }

    /** Transition to a camera that may itself be moving: its position is followed to the end */
    public void TransitionToMovingCamera(Camera toCamera, bool positionOnly, float time)
    {
        Begin(time, !positionOnly);
        movingEndCam = toCamera;
        endCam = SettingsOf(toCamera);
    }

    public void TransitionTo(Camera toCamera, bool positionOnly, float time)
    {
        Begin(time, !positionOnly);
        endCam = SettingsOf(toCamera);
    }

    /** Move to the point, keeping the direction */
    public void TransitionTo(Vector3 position, float time)
    {
        Begin(time, false);
        endCam = startCam;
        endCam.position = position;
    }

    /** Move to the point, turning to look at the target */
    public void TransitionTo(Vector3 position, Vector3 target, float time)
    {
        Begin(time, true);
        endCam = startCam;
        endCam.position = position;
        endCam.rotation = Quaternion.LookRotation((target - position).normalized);
    }

    /** Return to where the last transition started */
    public void TransitionBack(float time)
    {
        CameraSettings back = startCam;
        Begin(time, doRotation);
        endCam = back;
    }

    private void Begin(float time, bool rotate)
    {
        startCam = SettingsOf(camera);
        movingEndCam = null;
        doRotation = rotate;
        transitionTime = time;
        transitionTimer = 0;
        transitioning = true;
        postTransitionCamera = null;
    }

    private static CameraSettings SettingsOf(Camera cam)
    {
        CameraSettings settings;
        settings.fov = cam.fieldOfView;
        settings.rotation = cam.transform.rotation;
        settings.position = cam.transform.position;
        return settings;
    }

    void LateUpdate()
    {
        if (!transitioning)
            return;

        transitionTimer += Time.deltaTime;
        // Smoothstep gives acceleration and deceleration for free
        float t = transitionTime > 0.0f ? Mathf.SmoothStep(0, 1, transitionTimer / transitionTime) : 1.0f;
        CameraSettings end = movingEndCam != null ? SettingsOf(movingEndCam) : endCam;

        camera.transform.position = Vector3.Lerp(startCam.position, end.position, t);
        if (doRotation)
        {
            camera.transform.rotation = Quaternion.Slerp(startCam.rotation, end.rotation, t);
        }
        camera.fieldOfView = Mathf.Lerp(startCam.fov, end.fov, t);

        if (transitionTimer >= transitionTime)
        {
            transitioning = false;
            // Handle transition to next camera if one is scheduled
            if (postTransitionCamera != null)
            {
                GameItem_CameraManager camManager = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager").Value.GameItem as GameItem_CameraManager;
                if (camManager != null)
                {
                    camManager.Select(postTransitionCamera);
                }
            }
        }
    }
}
