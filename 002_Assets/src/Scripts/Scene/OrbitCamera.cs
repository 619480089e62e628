/*
 * Turns the camera in place to keep facing a target, either instantly or smoothed, and lets scene
 * events switch this on or off. The camera's position is never changed.
 */
using UnityEngine;

[AddComponentMenu("Cameras/Orbit Camera")]
public class OrbitCamera : MonoBehaviour
{
    public Transform target;
    public bool usePlayer = false;
    public bool orbiting = true;
    public float rotationDamp = 15.0f;
    public bool useDamping = false;
    private Quaternion targetRotation;

    void Start()
    {
	    if (usePlayer) {
            // With usePlayer set, the target from the inspector is replaced by the player at
            // start.
            target = FacadeManager.gameSceneFacade.findPlayer().transform;
	    }
    }

    void Update()
    {
        if (target == null)
        return;
        if (orbiting)
        {
            Vector3 position = transform.position;

            Vector3 direction = target.position - position;
     	    targetRotation = Quaternion.LookRotation(direction);
            if (useDamping)
            {
                // Slerp covers a fraction rotationDamp × deltaTime of the remaining turn each
                // frame: 15 × 0.016 ≈ 0.24 at 60 fps. A fraction past 1 snaps the rotation fully.
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationDamp * Time.deltaTime);
            }
            else
            {
                transform.rotation = targetRotation;
            }
        }
    }

    public void CutToTarget()
    {
        if (target == null) {
		if(Debug.isDebugBuild) {
            		Debug.LogWarning("Orbit Camera '"+name+"' could not cut to target -- null target");
		}
            return;
        }

        Vector3 position = transform.position;

        Vector3 direction = target.position - position;
     	// Snaps to face the target regardless of orbiting and useDamping.
     	transform.rotation = Quaternion.LookRotation(direction);
    }

    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        // Unrecognised event types are ignored.
        switch (gameSceneEvent.eventType)
        {
            case "enable orbiting":
                orbiting = true;
                break;
            case "disable orbiting":
                orbiting = false;
                break;
            case "toggle orbiting":
                orbiting = !orbiting;
            break;
        }
    }
}
