/*
 * Scales a boss skeleton and hangs armour parts on its numbered connector children. init must run
 * first. It sets the size, collects every child whose name contains CON_ into the connectors map
 * keyed by its number, and then attaches each armour item through attachHeroItem.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Boss Armour, simple little script to house the connectors and create the boss item
/// </summary>
public class BossArmour : MonoBehaviour
{

    public Dictionary<int, GameObject> connectors = new Dictionary<int, GameObject>();
    private HeroItemFacade hIFacade;
    private ColorPaletteFacade colourPalette;

    /// <summary>
    /// The size last applied, which setSkeletonSize uses to recover the unscaled transform scale.
    /// </summary>
    private float currentScale = 1;

    private static Vector3 DEFAULT_LOCAL_SCALE = new Vector3(1, 1, 1);
  
    public void init(IEnumerable<TreeItem> armourInfo, ColorPaletteFacade colourPalette, float size)
    {
        hIFacade = FacadeManager.dataFacade.heroItemFacade;
        this.colourPalette = colourPalette;
        setSkeletonSize(size);

        //find the connectors 
        List<GameObject> connectorCaps = GameItem.findAllChildrenWhosNameIncludes(gameObject, "CON_");
        foreach (GameObject conCap in connectorCaps)
        {
            // Keyed by the number after CON_, so CON_3 becomes key 3; a second child with the same
            // number makes Dictionary.Add throw.
            connectors.Add(int.Parse(conCap.name.Replace("CON_", string.Empty)), conCap);
            conCap.transform.localScale = DEFAULT_LOCAL_SCALE;
        }

        foreach(TreeItem heroConItem in armourInfo)
        {
            attachHeroItem(heroConItem);
        }
    }

    public void setSkeletonSize(float size)
    {        
        // Divides out the previous size before applying the new one, so sizes do not compound.
        // With scale 2 at size 1, size 1.5 gives 3; a later size 0.5 gives 3 / 1.5 * 0.5 = 1. Only
        // the x axis is read, so the scale is treated as uniform.
        float localSizeToUse = size * (transform.localScale.x / currentScale);
        if (Debug.isDebugBuild)
        {
            Debug.Log("Size set to: " + localSizeToUse);
        }
        transform.localScale = new Vector3(localSizeToUse, localSizeToUse, localSizeToUse);
        currentScale = size;
    }
    /// <summary>
    /// This is used for the boss, to adjust the boss prefabs according to parameters on the connector,
    /// and the prefabs on the HERO Item facade
    /// </summary>
    public void attachHeroItem(TreeItem heroItemInfo)
    {
        int connectorIndex = int.Parse(heroItemInfo.getId().Replace("CON_", string.Empty));
        HeroItem heroItem = hIFacade[heroItemInfo.getItem("heroItemId").Value.String];
        string hexColour = colourPalette.getColorString(heroItemInfo.getItem("colorSlot").Value.Int);
        Vector3 eulerRot = heroItemInfo.getItem("rotationEuler").Value.Vector3;
        TreeItem offsetItem = heroItemInfo.getItem("offset");
                        
        // The hero item and colour are looked up before this check, so even an item for an unknown
        // connector needs readable heroItemId and colorSlot values.
        if (!connectors.ContainsKey(connectorIndex))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Boss connector: " + connectorIndex + " could not be found");
            }
            return;
        }

        GameObject connector = connectors[connectorIndex];
        GameObject armourPart = heroItem.component.generateHeroItem(hexColour);

        if (armourPart != null)
        {
            armourPart.transform.position = connector.transform.position;
            armourPart.transform.eulerAngles = eulerRot;
            // Position and rotation are set in world space first, and parenting keeps them. The
            // local scale reset that follows makes the part take on the connector's scale.
            armourPart.transform.parent = connector.transform;
            armourPart.transform.localScale = DEFAULT_LOCAL_SCALE;

            // The optional offset is added after parenting, so it is measured in the connector's
            // local space.
            if (offsetItem != null)
                armourPart.transform.localPosition += offsetItem.Value.Vector3;
        }
    }

}
