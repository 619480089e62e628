/*
 * Temporarily hands the player's follow camera over to another camera's view and then back, using
 * a four-step state machine. Go and Back only set request flags, and only when the current state
 * allows it. Update acts on those flags on its next frame. It disables the follow camera's own
 * control for the whole transition and restores it once the camera has returned.
 */
using UnityEngine;

[AddComponentMenu("Camera Utils/Transition Camera")]
public class TransitionCamera : MonoBehaviour
{
    /// <summary>
    /// Steps run Waiting, GoingIn, In, ComingOut and back to Waiting, and each step advances only
    /// in Update.
    /// </summary>
    enum State
    {
        Waiting,
        GoingIn,
        In,
        ComingOut
    }

    public GameObject cameraToOverride;
    /// <summary>
    /// Name of the component on the follow camera that implements ICameraScript.
    /// </summary>
    public string ICameraScriptComponent;
    public Camera matchCamera;
    public float inTime = 1f;
    public float outTime = 0.5f;

    private ICameraScript cameraScript;
    private State state = State.Waiting;
    private bool requestGo;
    private bool requestBack;

    void Start()
    {
        // The inspector value of cameraToOverride is replaced by the player's follow camera.
        cameraToOverride = FacadeManager.gameSceneFacade.findPlayer().followCamera.gameObject;
        cameraScript = cameraToOverride.GetComponent(ICameraScriptComponent) as ICameraScript;
    }

    public bool IsTransitioning
    {
        get { return cameraScript != null && cameraScript.IsTransitioning(); }
    }

    void Update()
    {
	    switch(state) {
            // Any unexpected state is handled as Waiting.
            default:
            case State.Waiting:
                if(requestGo) {
                    requestGo = false;
                    state = State.GoingIn;
                    cameraScript.SetEnableControl(false);
                    cameraScript.TransitionTo(matchCamera, false, inTime);
                }
                break;
            case State.GoingIn:
                // Stays in GoingIn until the camera script reports that the transition has
                // finished.
                if(!cameraScript.IsTransitioning()) state = State.In;
                break;
            case State.In:
                if(requestBack) {
                    requestBack = false;
                    cameraScript.TransitionBack(outTime);
                    state = State.ComingOut;
                }
                break;
            case State.ComingOut:
                if(!cameraScript.IsTransitioning()) {
                    state = State.Waiting;
                    cameraScript.SetEnableControl(true);
                }
                break;
        }
    }

    public void Go() {
        // Ignored unless waiting; the transition starts on the next Update.
        if(state != State.Waiting) return;

        requestGo = true;
    }

    public void Back() {
        // Only accepted after the going-in transition has finished.
        if(state != State.In) return;

        requestBack = true;
    }
}
