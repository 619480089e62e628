/*
 * Stores given-back items under the "graveyard" child, grouped by each item's prototypePath, and
 * looks them up again by path so they can be reused.
 */
using UnityEngine;

public class ItemGraveyard : TreeItem
{
    TreeItem graveyard;

    public ItemGraveyard() { }

    public override void init()
    {
        graveyard = getItem("graveyard");
    }

    public TreeItem getObject(string path)
    {
        return graveyard.getItem(path, TreeItem.CreationMode.None, true);
    }

    public void giveBackItem(TreeItem item)
    {
        graveyard.getItem(item.getItem("prototypePath").Value.String, TreeItem.CreationMode.Create).addItem(item);
    }
}
