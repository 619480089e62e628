/*
 * When the mouse is released over this object's collider, calls the method named eventNameToSend
 * on receiver through SendMessage, plays an optional click sound through the audio facade and
 * counts down timesCanBeTriggered.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Mouse Trigger")]
public class MouseTrigger : MonoBehaviour
{
    public GameObject receiver;
    public string eventNameToSend;
    bool isEnabled = true;
    public int timesCanBeTriggered;

    public string clickSound = string.Empty;

    public void OnMouseUp()
    {
        if (!isEnabled || receiver == null || string.IsNullOrEmpty(eventNameToSend))
            return;

        receiver.SendMessage(eventNameToSend, null, SendMessageOptions.DontRequireReceiver);

        if (!string.IsNullOrEmpty(clickSound))
        {
            FacadeManager.audioFacade.PlaySFX(clickSound);
        }

        // The default 0 becomes -1 and never stops it. isEnabled is private, so apart from this
        // countdown only scene events change it.
        if (--timesCanBeTriggered == 0)
        {
            isEnabled = false;
        }
    }
    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        switch (gameSceneEvent.eventType)
        {
            case "Activate":
                isEnabled = true;
                break;
            case "Dectivate":
            case "Deactivate":
                isEnabled = false;
                break;
        }
    }
}
