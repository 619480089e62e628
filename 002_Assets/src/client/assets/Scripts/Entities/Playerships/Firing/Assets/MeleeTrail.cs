using UnityEngine;

/// <summary>
/// This class will attach infront of a weapon, to a encomapsing game object
/// that will move with the weapon, and provides the "Melee damage"
/// this class is a simple holder for a trail renderer on the weapon
/// so that it can be turned on and off

/// it does not store much information, as the weapon renderer (an child of the meelee trail game object)
/// holds all the main information
/// </summary>
public class MeleeTrail
{
    TreeItem prefabPrototype = null;

    public MeleeTrail(TreeItem meleeTrailInfo)
    {
        string prefabId = meleeTrailInfo.getItem("meleePrefabId").Value.String;
        // The prototype path is "prototypes.attacks.prefabs.meleeTrails." plus meleePrefabId.
        prefabPrototype = FacadeManager.Instance.getItem("prototypes.attacks.prefabs.meleeTrails." + prefabId);
    }

    /// <summary>
    /// Returns null when the prototype has no GameObject, when instantiation yields nothing, or
    /// when the clone has no TrailRenderer. Callers must check the result.
    /// </summary>
    public TrailRenderer makeMeleeTrail(int level)
    {
        if (prefabPrototype == null)
        {
            return new TrailRenderer();
        }
        //check if prefabPrototype does not have a GameObject
        if (prefabPrototype.Value.GameObject == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Trail prefab not found: " + prefabPrototype.getId());
            }
            return null;
        }

        GameObject trailObj = (GameObject)UnityEngine.Object.Instantiate(prefabPrototype.Value.GameObject);

        if (trailObj == null)
        {
            return null;
        }

        TrailRenderer trailRender = trailObj.GetComponent<TrailRenderer>();

        return trailRender;
    }
}
