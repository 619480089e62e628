/*
 * Builds new items by cloning the TreeItem stored at "prototypes." plus the requested path, and
 * tags each clone with its prototype path so ItemGraveyard can later file it.
 */
using UnityEngine;

public class ItemFactory : TreeItem
{
    public TreeItem createInstance(string path)
    {                     
        TreeItem prototype = FacadeManager.Instance.getItem("prototypes." + path);

        // A missing prototype is an error rather than a null result, so ItemManager.getObject
        // never returns null from this branch.
        if (prototype == null)
            throw new System.Exception("prototype \"" + path + "\" not found");

        if (Debug.isDebugBuild)
            Debug.Log("prototype \"" + path + "\" found - returning clone");
        
        TreeItem instance = prototype.getClone();
        // For "weapons.sword" the stored prototypePath is "weapons"; a path without a dot stores
        // string.Empty.
        instance.getItem("prototypePath", TreeItem.CreationMode.Create).Value.String = getPrototypePath(path);
        // Clears parent so the instance starts detached from any tree.
        instance.parent = null;

        return instance;
    }

    private string getPrototypePath(string path)
    {
        int lastIndex = path.LastIndexOf(".");

        // no dot was found
        if (lastIndex == -1)
            return string.Empty;

        return path.Substring(0, lastIndex);
    }
}
