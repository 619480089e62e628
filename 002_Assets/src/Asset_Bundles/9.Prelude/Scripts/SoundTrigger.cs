/*
 * Plays the attached AudioSource's clip through the audio facade in response to the "Play", "Play
 * Once" and "Stop" scene events, optionally after playDelay seconds, which Update measures against
 * Time.time.
 */
using UnityEngine;

[AddComponentMenu("Game Items/Sound Trigger")]
public class SoundTrigger : MonoBehaviour
{
    public float playDelay;
    public int multiTriggerThreshold;

    private bool playedOnce;
    private int triggerCount;
    private float playDelayTime;

    void Update()
    {
        // A zero playDelayTime means no delayed play is pending.
        if (playDelayTime == 0)
            return;

        if (Time.time >= playDelayTime)
        {
            FacadeManager.audioFacade.setSFXClipOn(audio, audio.clip);
            playedOnce = true;
            playDelayTime = 0;
        }
    }

    void StartPlaying()
    {
        if (playDelay != 0)
        {
            playDelayTime = Time.time + playDelay;
        }
        else
        {
            FacadeManager.audioFacade.setSFXClipOn(audio, audio.clip);
            playedOnce = true;
        }
    }

    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        // Every event counts, Stop included; with a threshold of 3 the first two events are
        // ignored and every event from the third on is handled.
        triggerCount++;
        if (triggerCount < multiTriggerThreshold)
            return;

        switch (gameSceneEvent.eventType)
        {
            case "Play":
                if (audio)
                    StartPlaying();
                break;
            case "Stop":
                if (audio)
                    audio.Stop();
                break;
            case "Play Once":
                if (audio && !playedOnce)
                    StartPlaying();
                break;
        }
    }
}
