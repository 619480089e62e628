/*
 * Keeps the legacy particle emitter off from Start and switches emission when a received tree
 * item's "event" value is "on" or "off"; other values are ignored.
 */
using UnityEngine;

public class GameItem_ParticleEmitter : GameItem
{
    void Start()
    {
        particleEmitter.emit = false;
    }

    public override void receiveEvent(TreeItem treeItem)
    {
        string eventName = treeItem.getItem("event").Value.String;
        switch (eventName)
        {
            case "on":
                particleEmitter.emit = true;
                break;
            case "off":
                particleEmitter.emit = false;
                break;
        }
    }
}
