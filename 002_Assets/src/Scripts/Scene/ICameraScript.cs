using UnityEngine;

// A camera script that can be moved between cameras and positions by the camera manager.
public interface ICameraScript
{
    void SetPostTransitionCamera(string name);
    void TransitionToMovingCamera(Camera toCamera, bool positionOnly, float time);
    void TransitionTo(Camera toCamera, bool positionOnly, float time);
    void TransitionTo(Vector3 position, float time);
    void TransitionTo(Vector3 position, Vector3 target, float time);
    /// <summary>
    /// Only a duration is given, so the implementer must remember where it came from.
    /// </summary>
    void TransitionBack(float time);
    void SetEnableControl(bool enable);
    bool IsTransitioning();
}
