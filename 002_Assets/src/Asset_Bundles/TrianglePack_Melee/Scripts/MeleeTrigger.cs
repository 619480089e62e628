/*
 * Acts as a melee target. Start makes sure a Targetable exists that points back at this trigger
 * and is hidden, but active while the trigger is enabled. Each hit subtracts damage from
 * targetHealth, and while health is below zero every hit sends the targetList events. After
 * timesCanBeTriggered such hits, it sends the onDeathTargetList events and the next enabled Update
 * destroys the object. Scene events switch it on and off and keep the Targetable's active flag in
 * step.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Triggers/Melee Trigger")]
public class MeleeTrigger : MonoBehaviour, IMeleeTarget  
{
	public List<SceneEventTarget> targetList = new List<SceneEventTarget>();
	public List<SceneEventTarget> onDeathTargetList = new List<SceneEventTarget>();

	public float targetHealth = 1.0f;
	
	public bool isEnabled = true;
    public int timesCanBeTriggered;
	
	private bool destroy = false;
	
	// Use this for initialization
	void Start () 
	{
		Targetable targetable = gameObject.GetComponent<Targetable>();
		if (targetable == null)
			targetable = gameObject.AddComponent<Targetable>();

		targetable.isActiveTarget = isEnabled;
		targetable.isVisibleTarget = false;
		targetable.Hittable = this;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!isEnabled)
			return;
		
	    if (destroy)
	    {
	        DestroyImmediate(this.gameObject);
	        destroy = false;
	    }
	}
	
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
        Targetable targetable = gameObject.GetComponent<Targetable>();
        if (targetable != null)
            targetable.isActiveTarget = isEnabled;
    }
	public void HitByMeleeAttack(MeleeAttackInfo attackInfo) 
	{
        if (Debug.isDebugBuild)
			Debug.Log("Hit by Melee Attack! damage=" + attackInfo.damage);
		
		// can we get hurt?
		if(!isEnabled)
			return;
		
		// are we physics enabled?
		if (rigidbody)
		{
		    // The push is applied even when destruction is already pending; only the damage below
		    // is skipped.
		    rigidbody.velocity += attackInfo.velocity * attackInfo.damage;
		}

		if (destroy)
		    return;

        targetHealth -= attackInfo.damage;

		// Only strictly negative health counts: with health 1, a hit of 1 leaves 0 and nothing
		// fires, and the next hit of any damage fires.
		if (targetHealth < 0)
        {
        	//trigger events
			foreach(SceneEventTarget target in targetList)
			{
				FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, target.eventToSend, target.receivers);
			}

            // With the default count 0 it never reaches zero, so the events keep firing and the
            // object is never destroyed. Unlike in the hit area trigger, death events go out at
            // once rather than in Update.
            if (--timesCanBeTriggered == 0) 
            {
                destroy = true;
                foreach(SceneEventTarget target in onDeathTargetList)
	            {
	                FacadeManager.gameSceneFacade.triggerGameSceneEvent(gameObject, target.eventToSend, target.receivers );
	            }
            }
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
            Bounds bounds = new Bounds(Vector3.zero, this.transform.localScale);
            GizmosPlus.DrawBoundingBox(this.transform.position, this.transform.rotation, bounds);
        }

    }
    void OnDrawGizmosSelected()
    {
        Gizmos.color = isEnabled ? Color.blue : Color.gray;
		
		foreach(SceneEventTarget target in targetList)
		{
			foreach (GameObject receiver in target.receivers)
	        {
	            Gizmos.DrawLine(this.transform.position, receiver.transform.position);
	        }
		}
		
		// Red lines lead to the receivers of death events, blue lines to those of hit events.
		Gizmos.color = isEnabled ? Color.red : Color.gray;
		
		foreach(SceneEventTarget target in onDeathTargetList)
		{
			foreach (GameObject receiver in target.receivers)
	        {
	            Gizmos.DrawLine(this.transform.position, receiver.transform.position);
	        }
		}
    }

}
