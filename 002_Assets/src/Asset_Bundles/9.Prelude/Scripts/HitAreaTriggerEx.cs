/*
 * Works like the hit area trigger but uses three lists of SceneEventTarget, each pairing an event
 * name with receivers. targetList fires on entry, onExitTargetList on exit, and onDeathTargetList
 * just before the object is destroyed. Only the event chosen by destroyOn counts down
 * timesCanBeTriggered; reaching zero flags destruction, which the next enabled Update performs.
 * "Activate" and "Deactivate" switch it on and off, and selecting it in the editor draws colored
 * lines to each list's receivers.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Triggers/Hit Area Trigger Ex")]
public class HitAreaTriggerEx : MonoBehaviour
{
    public enum DestroyEvent
    {
        OnEnter,
        OnExit
    }

    public bool isEnabled = true;

    public List<SceneEventTarget> targetList = new List<SceneEventTarget>();
    public List<SceneEventTarget> onDeathTargetList = new List<SceneEventTarget>();
    public List<SceneEventTarget> onExitTargetList = new List<SceneEventTarget>();

    public int timesCanBeTriggered;
    public DestroyEvent destroyOn;

    bool destroy = false;

    //Update is called once per frame

    void Update()
    {
        if (!isEnabled)
            return;

        if (destroy)
        {
            // Death events go out here, so they are sent only if the trigger is still enabled when
            // Update runs.
            if (onDeathTargetList.Count > 0)
            {
                ExecuteTargetList(onDeathTargetList);
            }
            DestroyImmediate(this.gameObject);
            destroy = false;
        }
    }

    //  Physics colider triggers

    void OnTriggerEnter(Collider other)
    {
        // With an empty targetList, entries do nothing and also don't count toward destruction
        // when destroyOn is OnEnter.
        if (!isEnabled || targetList.Count == 0)
            return;

        ExecuteTargetList(targetList);

        CheckForDestroy(DestroyEvent.OnEnter);
    }

    void OnTriggerExit()
    {
        // In the same way, an empty exit list means exits never count, so destroyOn OnExit with no
        // exit targets never destroys the object.
        if (!isEnabled || onExitTargetList.Count == 0)
            return;

        ExecuteTargetList(onExitTargetList);

        CheckForDestroy(DestroyEvent.OnExit);
    }

    void CheckForDestroy(DestroyEvent destroyEvent)
    {
        if(destroyOn == destroyEvent)
        {
            // With the default count 0, the first matching event makes it -1 and it never reaches
            // 0; a count of 3 destroys after the third event.
            if (--timesCanBeTriggered == 0)
            {
                destroy = true;
            }
        }
    }

    void ExecuteTargetList(List<SceneEventTarget> target_list)
    {
        if (target_list == null)
            return;

        foreach (SceneEventTarget target in target_list)
        {
            // Entries without an event name or a receiver array are skipped rather than sent.
            if (target == null || target.eventToSend == null || target.eventToSend.Length == 0 || target.receivers == null)
                continue;

            FacadeManager.gameSceneFacade.triggerGameSceneEvent(
                                        gameObject,
                                        target.eventToSend,
                                        target.receivers);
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

    void DrawReceivers(List<SceneEventTarget> target_list)
    {
        foreach (SceneEventTarget target in target_list)
        {
            foreach (GameObject receiver in target.receivers)
            {
                if (receiver != null)
                {
                    Gizmos.DrawLine(this.transform.position, receiver.transform.position);
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = isEnabled ? Color.blue : Color.gray;
        DrawReceivers(targetList);

        // Magenta marks exit receivers and red marks death receivers, beside the blue lines for
        // entry receivers.
        Gizmos.color = isEnabled ? Color.magenta : Color.gray;
        DrawReceivers(onExitTargetList);

        Gizmos.color = isEnabled ? Color.red : Color.gray;
        DrawReceivers(onDeathTargetList);
    }

    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        switch (gameSceneEvent.eventType)
        {
            case "Activate":
                isEnabled = true;
                break;
            case "Deactivate":
                isEnabled = false;
                break;
        }
    }
}
