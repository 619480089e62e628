/*
 * Makes the object pulse by easing its scale, step after step, toward a random uniform size around
 * its scale at Start, with each step taking a random duration.
 */
using UnityEngine;

public class SimpleScalePulse : MonoBehaviour
{
    private static float scaleVariance = 0.3f;
    private static float lerpTime = 1.0f;
    private static float lerpVariance = 0.5f;

    private Vector3 origionalScale;
    private float startLerpTime;
    private float currentLerpTime;
    private Vector3 targetScale = Vector3.zero;
    private Vector3 previousScale = Vector3.zero;

    void Start()
    {
        origionalScale = transform.localScale;
    }

    void Update()
    {
        if (currentLerpTime > 0)
        {
            currentLerpTime -= Time.deltaTime;
            // Progress rises from 0 to 1 as the remaining time runs down; any overshoot on the
            // last frame is clamped to 1 by Vector3.Lerp.
            float progress = Mathf.Max(0, 1 - currentLerpTime / startLerpTime);
            transform.localScale = Vector3.Lerp(previousScale, targetScale, progress);
        }
        else
        {
            // pick a new random duration and size around the original scale
            startLerpTime = lerpTime * (1 - lerpVariance + Random.value * (lerpVariance * 2));
            currentLerpTime = startLerpTime;
            previousScale = transform.localScale;
            float size = origionalScale.x * (1 - scaleVariance + Random.value * (scaleVariance * 2));
            targetScale = new Vector3(size, size, size);
        }
    }
}
