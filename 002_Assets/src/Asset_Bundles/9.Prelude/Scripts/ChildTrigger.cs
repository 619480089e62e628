/*
 * Forwards trigger enter, stay and exit from a child collider to a receiver object as
 * OnChildTriggerEnter, OnChildTriggerStay and OnChildTriggerExit messages; enter and stay carry a
 * ChildTriggerInfo with the touching collider and this child. A countdown can switch forwarding
 * off after some entries, and scene events switch it back on or off.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Child Trigger")]
public class ChildTriggerInfo
{
    private Collider _other;
    private GameObject _child;

    public ChildTriggerInfo(Collider other_, GameObject child_)
    {
        _other = other_;
        _child = child_;
    }

    public Collider other
    {
        get { return _other; }
    }

    public GameObject child
    {
        get { return _child; }
    }
}

public class ChildTrigger : MonoBehaviour
{
    public bool isEnabled = true;
    public int timesCanBeTriggered;
    public GameObject receiver;

    void Start()
    {
        if (receiver == null)
        {
            // Needs a parent when no receiver is set.
            receiver = transform.parent.gameObject;
        }
    }

    void Update()
    {
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!isEnabled)
            return;

        receiver.SendMessage("OnChildTriggerEnter", new ChildTriggerInfo(other, gameObject), SendMessageOptions.DontRequireReceiver);

        // A count of 0 becomes -1 here and never reaches 0 again, so it forwards without limit; a
        // count of 2 stops after the second entry.
        if (--timesCanBeTriggered == 0)
        {
            isEnabled = false;
        }
    }

    public void OnTriggerExit()
    {
        if (!isEnabled)
            return;

        receiver.SendMessage("OnChildTriggerExit", SendMessageOptions.DontRequireReceiver);
    }

    public void OnTriggerStay(Collider other)
    {
        if (isEnabled)
        {
            receiver.SendMessage("OnChildTriggerStay", new ChildTriggerInfo(other, gameObject), SendMessageOptions.DontRequireReceiver);
        }
    }

    //GameSceneEvent behaviors
    public void OnSceneEvent(GameSceneEvent gameSceneEvent)
    {
        switch (gameSceneEvent.eventType)
        {
            case "Activate":
                isEnabled = true;
                // A non-positive count becomes 1, so after reactivation the next entry disables it
                // again.
                if (timesCanBeTriggered <= 0)
                {
                    timesCanBeTriggered = 1;
                }
                break;
            case "Deactivate":
            case "Dectivate":
                isEnabled = false;
                break;
        }
    }
}
