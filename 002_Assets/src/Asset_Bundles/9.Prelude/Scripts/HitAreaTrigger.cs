/*
 * Sends eventToSend as a game scene event to the targets array whenever a collider enters. After
 * timesCanBeTriggered entries it destroys its object on the next Update that runs while enabled.
 * Scene events switch it on and off, and editor gizmos show its volume and draw lines to each
 * target.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Hit Area Trigger")]
public class HitAreaTrigger : MonoBehaviour
{
	public bool isEnabled = true;
    public GameObject[] targets;
    public string eventToSend = string.Empty;
    public int timesCanBeTriggered;
 
    private bool destroy = false;

    //Update is called once per frame
    void Update()
    {
        if (!isEnabled)
            return;

        // Destruction waits for Update and is skipped while disabled, so a trigger deactivated
        // right after its last entry stays until it is reactivated.
        if (destroy)
        {
            DestroyImmediate(this.gameObject);
            destroy = false;
        }
    }
 
    //  Physics colider triggers
    void OnTriggerEnter(Collider other)
    {
        if (!isEnabled)
            return;
 
        FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, eventToSend, targets);
 		if(--timesCanBeTriggered == 0)
 		{
 			destroy = true;
 		}
    }
 
    /// <summary>
    /// Unity Functions for monobehavior
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = isEnabled ? Color.blue : Color.gray;

        if (collider is SphereCollider)
        {
            Gizmos.DrawWireSphere(this.transform.position, ((SphereCollider)collider).radius);
        }
        else
        {
            // Non-sphere volumes are drawn as a box sized by the transform's local scale, not by
            // the collider's own size.
            Bounds bounds = new Bounds(Vector3.zero, this.transform.localScale);
            GizmosPlus.DrawBoundingBox(this.transform.position, this.transform.rotation, bounds);
        }

    }
    void OnDrawGizmosSelected()
    {
        Gizmos.color = isEnabled ? Color.blue : Color.gray;
        foreach (GameObject target in targets)
        {
            if (target != null)
            {
                Gizmos.DrawLine(this.transform.position, target.transform.position);
            }
        }
    }
	
	//GameSceneEvent behaviors
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
		switch(gameSceneEvent.eventType)
		{
            case "Activate":
               isEnabled = true;
               break;
            case "Deactivate":
            case "Dectivate":
               isEnabled = false;
               break;
		}
	}
}
