/*
 * Plays sound effects on the attached AudioSource through the audio facade cached in Start, adding
 * an AudioSource first when none exists and autoCreateAudioComponent is set.
 */
using UnityEngine;

public class AudioSourceObject : MonoBehaviour
{
    public bool autoCreateAudioComponent;

    private AudioFacade audioFacade;

    void Start()
    {
        if (audio == null && autoCreateAudioComponent)
        {
            gameObject.AddComponent<AudioSource>();
        }
        audioFacade = FacadeManager.audioFacade;
    }

    public void AudioObject_PlayOneShot(string clipId)
    {
        if (audio != null && enabled)
        {
            // clipId may hold several comma separated clips, one is picked at random
            string[] clipIds = clipId.Split(',');
            // Random.Range with ints excludes the upper bound, so "a,b,c" gives index 0 to 2;
            // names are not trimmed, so "a, b" yields " b".
            int index = Random.Range(0, clipIds.Length);
            clipId = clipIds[index];
            audioFacade.setSFXClipOn(audio, clipId);
        }
    }
}
