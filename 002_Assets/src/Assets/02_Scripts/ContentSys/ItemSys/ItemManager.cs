/*
 * Hands out items by first asking the graveyard for one under the requested path and only cloning
 * a fresh prototype through the factory when none is there. Given-back items go to the graveyard.
 * init must run first, because it fetches both helpers.
 */
using UnityEngine;

public class ItemManager : TreeItem
{
    ItemFactory itemFactory;
    ItemGraveyard itemGraveyard;

    public ItemManager() { }

    public override void init()
    {
        itemFactory = (ItemFactory) getItem("itemFactory");
        itemGraveyard = (ItemGraveyard) getItem("itemGraveyard");
    }

    public TreeItem getObject(string path)
    {
        if (Debug.isDebugBuild)
            Debug.Log("looking for \"" + path + "\" in gravayard...");

        TreeItem item = itemGraveyard.getObject(path);

        // A null result from the graveyard is the only case that falls through to the factory.
        if (item != null)
        {
            if (Debug.isDebugBuild)
                Debug.Log("...\"" + path + "\" found in gravayard - returning it");

            return item;
        }
        

        if (Debug.isDebugBuild)
            Debug.Log("...\"" + path + "\" not found in gravayard - creating from prototype");

        return itemFactory.createInstance(path);
    }

    public void giveBackItem(TreeItem item)
    {        
        itemGraveyard.giveBackItem(item);
    }
}
