/*
 * Forwards item lookups and returns to the ItemManager child fetched in init, so init must run
 * before getObject or giveBackItem.
 */
using UnityEngine;

public class ItemFacade : TreeItem
{
    ItemManager itemManager;

    public ItemFacade() { }

    public override void init()
    {
        itemManager = (ItemManager) getItem("itemManager");
    }

    public TreeItem getObject(string path)
    {
        return itemManager.getObject(path);
    }

    public void giveBackItem(TreeItem item)
    {
        itemManager.giveBackItem(item);
    }

}
