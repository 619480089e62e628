/*
 * Records this object's name as the checkpoint in the game stats when any collider enters its
 * trigger, while an active flag allows it; the scene events "Activate" and "Deactivate" set that
 * flag. Ticking debugZoom in the inspector records the checkpoint and teleports the player here
 * once.
 */
using UnityEngine;

public class CheckpointTrigger : MonoBehaviour
{
    public bool onlyOnce = true;
    public bool isActive = true;
    public bool debugZoom;

    private bool triggered;

    public float radius
    {
        // Assumes a SphereCollider; with any other collider the cast gives null and the access
        // throws.
        get { return (collider as SphereCollider).radius; }
        set { (collider as SphereCollider).radius = value; }
    }

    void Update()
    {
        if (debugZoom)
        {
            FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = gameObject.name;
            FacadeManager.gameSceneFacade.findPlayer().Teleport(transform, true);
            debugZoom = false;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isActive)
            return;

        if (!onlyOnce || !triggered)
        {
            FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = gameObject.name;
            triggered = true;
        }
    }

    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        switch (gameSceneEvent.eventType)
        {
            case "Activate":
                isActive = true;
                break;
            case "Deactivate":
                isActive = false;
                break;
        }
    }
}
