// Stand-in for Unity's Standard Assets image effect Vignetting: a camera's vignette strength (draws nothing).
using UnityEngine;

[AddComponentMenu("Image Effects/Vignette")]
public class Vignetting : MonoBehaviour
{
	public float intensity = 0.375f;
}
