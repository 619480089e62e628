/*
 * On Start, hands clipToPlay to the audio facade on this object's AudioSource, adding one if
 * absent; with no clip it logs an error in debug builds and does nothing.
 */
using UnityEngine;

public class OneShotSFXObject : MonoBehaviour
{
    public AudioClip clipToPlay;

    void Start()
    {
        if (clipToPlay == null)
        {
            if (Debug.isDebugBuild)
                Debug.LogError(name + " has no audio clip and can't play");
            return;
        }

        AudioSource source = gameObject.GetComponent<AudioSource>();
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
        FacadeManager.audioFacade.setSFXClipOn(source, clipToPlay);
    }
}
