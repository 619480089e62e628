/*
 * An empty MonoBehaviour whose Start does nothing.
 */
using UnityEngine;

public class InitScene : MonoBehaviour
{
    void Start()
    {
    }
}
