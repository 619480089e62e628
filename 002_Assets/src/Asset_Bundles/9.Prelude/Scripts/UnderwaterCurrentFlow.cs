/*
 * Registers itself with the player as the underwater current at Start and takes its direction from
 * whichever child arrow trigger was last entered, as reported by OnChildTriggerEnter. The "flow
 * on" and "flow off" events decide whether any strength is reported.
 */
using UnityEngine;

public class UnderwaterCurrentFlow : MonoBehaviour
{
    public float flowStrength = 1.0f;

    private float flowMagnitude;
    private Arrow currentArrow;
    private Vector3 flowNormal = Vector3.zero;
    private bool flowIsOn = true;

    public Vector3 Normal
    {
        get { return flowNormal; }
    }

    public float Strength
    {
        // Example: an arrowLength of 2 and a flowStrength of 1.5 give a magnitude of 3, reported
        // as 1.5 at a time scale of 0.5.
        get { return flowIsOn ? flowMagnitude * Time.timeScale : 0; }
    }

    void Start()
    {
        FacadeManager.gameSceneFacade.findPlayer().SetUnderwaterCurrent(this);
    }

    void OnChildTriggerEnter(ChildTriggerInfo trigger)
    {
        // The previously entered arrow goes back to blue and the new one turns green.
        if (currentArrow != null)
        {
            currentArrow.arrowColor = Arrow.ColorName.Blue;
        }

        flowNormal = trigger.child.transform.forward;
        currentArrow = trigger.child.GetComponent<Arrow>();
        flowMagnitude = currentArrow.arrowLength * flowStrength;
        currentArrow.arrowColor = Arrow.ColorName.Green;
    }

    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        switch (gameSceneEvent.eventType)
        {
            case "flow on":
                flowIsOn = true;
                break;
            case "flow off":
                flowIsOn = false;
                break;
        }
    }
}
