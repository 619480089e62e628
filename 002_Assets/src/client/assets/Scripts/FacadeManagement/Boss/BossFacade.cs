using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Boss facade contains prototypes for Various Boss enemies that can be spawned from
/// an "Enemy Wave", to do so, the information is passed to a "BossItem" which makes
/// a reference to the relevant enemy script, armour, and other assets. This is then
/// returned to a facade requester, and the "GameObject" property simply requests the game
/// object to be trasmitted.
/// </summary>
public class BossFacade : TreeItem
{
    private Dictionary<EBossType, BossItem> bossItems = new Dictionary<EBossType, BossItem>();

    public override void init()
    {
        // The base initialisation runs before bosses are parsed.
        base.init();
        parseBosses();
    }
   
    //constructs each of the bosses indviduallay and adds them to the DB
    private void parseBosses()
    {       
        if (Debug.isDebugBuild)
        {
            Debug.Log("Parsing Bosses: =============================");
        }

        // If there is no "prototypes.bosses" node, the facade holds no bosses.
        TreeItem bossTreeItems = FacadeManager.Instance.getItem("prototypes.bosses");
        if (bossTreeItems == null)
        {
            return;
        }

        foreach (TreeItem bossTreeItem in bossTreeItems.items)
        {
            addBossItem(bossTreeItem);
        }
    }

    private void addBossItem(TreeItem bossTreeItem)
    {
        EBossType bossType;

        string id = bossTreeItem.getId();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Adding Boss Item: " + id);
        }
        
        // Ids are matched case-insensitively. Unknown ids are logged and skipped. Two ids that map
        // to the same type make Dictionary.Add throw.
        switch (id.ToLower())
        {
            case "blackphantom":
                bossType = EBossType.BLACK_PHANTOM;
                break;
            case "thornraxx":
                bossType = EBossType.THORNRAXX;
                break;
            case "toxicreapa":
                bossType = EBossType.TOXIC_REAPER;
                break;
            case "splitface":
                bossType = EBossType.SPLITFACE;
                break;
            case "jawblade":
                bossType = EBossType.JAWBLADE;
                break;
            default:
                bossType = EBossType.NOT_SET;
                break;
        }

        if (bossType == EBossType.NOT_SET)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Ignoring Boss " + id + ": not in EBossType enum");
            }
            return;
        }
        bossItems.Add(bossType, new BossItem(bossTreeItem, bossType));
    }

	/// <summary>
	/// Gets the boss item upon request
	/// </summary>
	public BossItem this[EBossType type]
    {
        get
        {
            // Returns null for types that were never registered.
            return (bossItems.ContainsKey(type)) ? bossItems[type] : null;
        }    
    }

    public override void receiveEvent(TreeItem treeItem)
    {
        // Every event item must have an "event" child. No event value currently has a case.
        string evt = treeItem.getItem("event").Value.String;
        switch (evt)
        {
            default:
                break;
        }
    }
}
