/*
 * Collects the ProjectileTrigger components among its children at Start and tracks which one is
 * selected. Picking deactivates the current trigger, activates the new one, aims the player target
 * camera at it and caches its Targetable. The "init" scene event picks at random, PickIndex and
 * PickByName pick directly, and "deactivate" switches the current trigger off.
 */
using UnityEngine;

public class ProjectilePicker : MonoBehaviour
{
    public PlayerTargetCamera playerTargetCamera;

    private ProjectileTrigger[] projectileTriggers;
    private int currentIndex;
    private Targetable targetable;

    public Transform CurrentTransform
    {
        get { return projectileTriggers[currentIndex].transform; }
    }

    public Targetable CurrentTargetable
    {
        get { return targetable; }
    }

    void Start()
    {
        if (Debug.isDebugBuild)
            Debug.Log("PROJECTILE PICKER");

        projectileTriggers = GetComponentsInChildren<ProjectileTrigger>();
        if (projectileTriggers == null)
        {
            if (Debug.isDebugBuild)
                Debug.LogError("Found no projectile triggers in children!");
            return;
        }

        if (Debug.isDebugBuild)
            Debug.Log("Found " + projectileTriggers.Length + " triggers in children");
    }

    void Update()
    {
    }

    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        switch (gameSceneEvent.eventType)
        {
            case "init":
                PickRandom();
                break;
            case "deactivate":
                if (Debug.isDebugBuild)
                    Debug.Log("Dectivating Trigger " + projectileTriggers[currentIndex].name);
                projectileTriggers[currentIndex].Deactivate();
                break;
        }
    }

    public void PickRandom()
    {
        if (projectileTriggers == null)
            return;

        // pick any trigger but the current one
        int index = Random.Range(0, 100) % (projectileTriggers.Length - 1);
        // Example with 4 triggers and currentIndex 2: the modulo gives 0 to 2 and values from 2 up
        // shift by one, so the result is 0, 1 or 3. It needs at least two triggers.
        if (index >= currentIndex)
            index++;

        PickIndex(index);
    }

    public void PickIndex(int index)
    {
        if (projectileTriggers == null)
            return;

        // Before any pick currentIndex is 0, so the first pick also deactivates trigger 0.
        projectileTriggers[currentIndex].Deactivate();
        projectileTriggers[index].Activate();
        currentIndex = index;
        playerTargetCamera.target = projectileTriggers[index].transform;
        targetable = projectileTriggers[index].GetComponent<Targetable>();
    }

    public void PickByName(string name)
    {
        int index = 0;
        // Matches the first trigger whose GameObject name equals name, and warns in debug builds
        // if none does.
        foreach (ProjectileTrigger trigger in projectileTriggers)
        {
            if (trigger.name == name)
            {
                PickIndex(index);
                return;
            }
            index++;
        }

        if (Debug.isDebugBuild)
            Debug.LogWarning("ProjectilePicker.PickByName('" + name + "') found nothing to pick");
    }
}
