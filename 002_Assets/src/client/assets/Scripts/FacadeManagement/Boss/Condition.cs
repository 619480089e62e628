using UnityEngine;


/// <summary>
/// Conditions are how we check whether or not a boss has been activated or not,
/// used by the showcase to determine when it should start playing its own animation
/// </summary>
public class Condition : Clip
{
    private TreeItem conditionItem;

    private string eventNameItem_True;
    private string eventNameItem_False;

    /// <summary>
    /// "true", "false" and "condition" are all required. The condition path is resolved once, here.
    /// </summary>
    public override void init()
    {
        clipTimeItem = getItem("time");

        eventNameItem_True = getItem("true").Value.String;
        eventNameItem_False = getItem("false").Value.String;
        conditionItem = FacadeManager.Instance.getItem(getItem("condition").Value.String);
    }

    /// <summary>
    /// The condition value is read on every activation, so changes made after init take effect.
    /// </summary>
    public override bool activateClip()
    {
        //the condition item is in fact a TRUE/FALSE basic value, try to find it then dispatch the relevant event
        if (conditionItem.Value.Bool)
            dispatchEvent(eventNameItem_True);
        else
            dispatchEvent(eventNameItem_False);

        return true;
    }
}
