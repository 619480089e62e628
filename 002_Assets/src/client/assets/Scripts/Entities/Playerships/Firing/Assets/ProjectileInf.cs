using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// ProjectileEntries make up an ProjectileInf, where they will store various information regarding the 
/// projectiles speed, colour, physics, lifetime, ect.. for a specific statLevel of this gun
/// </summary>
public class ProjectileEntry
{
    public float statLevel;
    public Color primaryColour;
    public float scaleFactor;
    public float speed;
    public float mass;

    public ProjectileEntry()
    {
    }

    public ProjectileEntry clone()
    {
        return new ProjectileEntry()
        {
            statLevel = this.statLevel,
            primaryColour = this.primaryColour,
            scaleFactor = this.scaleFactor,
            speed = this.speed,
            mass = this.mass
        };
    }
}

/// <summary>
/// This class hosts all the various ProjectileEntries that can be created for this specific
/// Gun Item, typically a new entry is made, only if this gun's statLevel has been set to a value
/// in between two existing ProjectileEntries
/// </summary>
public class ProjectileInf
{
    List<ProjectileEntry> entries = null;
    string prefabId = null;
    TreeItem prefabPrototype = null;
    /// <summary>
    /// Stays false when the "homing" child is absent.
    /// </summary>
    bool homing = false;

    public ProjectileInf(TreeItem projectile)
    {
        prefabId = projectile.getItem("projectilePrefabId").Value.String;
        prefabPrototype = FacadeManager.Instance.getItem("prototypes.attacks.prefabs.projectiles." + prefabId);

        TreeItem homingItem = projectile.getItem("homing");
        homing = homingItem == null ? false : homingItem.Value.Bool;

        entries = new List<ProjectileEntry>();

        foreach (TreeItem entryTree in projectile.items)
        {
            if (!entryTree.getId().Contains("lvl_")) continue;

            ProjectileEntry entry = new ProjectileEntry();
            // Levels are parsed as floats, so "lvl_2.5" gives 2.5. The decimal separator follows
            // the current culture.
            entry.statLevel = float.Parse(entryTree.getId().Remove(0, 4));
            entry.primaryColour = entryTree.getItem("Colour").Value.Colour;
            entry.speed = entryTree.getItem("speed").Value.Float;
            entry.mass = entryTree.getItem("mass").Value.Float;
            entry.scaleFactor = entryTree.getItem("scaleFactor").Value.Float;

            entries.Add(entry);
        }
    }

    public ProjectileEntry this[float level]
    {
        get
        {
            foreach (ProjectileEntry me in entries)
            {
                if (me.statLevel == level) //we have an entry for this level, so no need to create a new entry
                    return me;
            }
            return getProjectileAtLevel(level);
        }
    }

    /// <summary>
    /// Makes a projectile, with physics, scripts, and 
    /// appearances based off the level that it was fired from
    /// This occurs AFTER instantiation on the GUNS end
    /// Sets up the projectile from the prefab, THEN instantiates it as is appropriate
    /// </summary>
    public Projectile makeProjectile(int level)
    {
        // The prototype must have a GameObject. Rigidbody, Projectile and SphereCollider are added
        // when the prefab lacks them.
        GameObject proj = (GameObject)UnityEngine.Object.Instantiate(prefabPrototype.Value.GameObject);
        ProjectileEntry entry = this[level];
        Rigidbody rBody = (Rigidbody)proj.GetComponent(typeof(Rigidbody));
        Projectile projSpeed = (Projectile)proj.GetComponent(typeof(Projectile));
        SphereCollider projCollider = (SphereCollider)proj.GetComponent(typeof(SphereCollider));

        if (rBody == null) rBody = (Rigidbody)proj.AddComponent(typeof(Rigidbody));
        if (projSpeed == null) projSpeed = (Projectile)proj.AddComponent(typeof(Projectile));
        if (projCollider == null) projCollider = (SphereCollider)proj.AddComponent(typeof(SphereCollider));

        //set the stats based on the entry level
        rBody.useGravity = false;
        rBody.mass = entry.mass;
        projSpeed.projectileSpeed = entry.speed;
        // The collider radius is fixed in local units, so it grows with the scale set below.
        projCollider.radius = .035f;

        // Multiplies the prefab's own scale. A prefab scale of 2 with a scaleFactor of 1.5 gives
        // 3.
        proj.transform.localScale = proj.transform.localScale * entry.scaleFactor;

        FacadeManager.setColourOnAllChildernOf(proj, entry.primaryColour);

        //cache for the future
        if (!entries.Contains(entry))
        {
            entries.Add(entry);

            ProjectileEntry tempPE = null;
            bool nothingChanged = true;

            do
            {
                nothingChanged = true;

                for (int i = 0; i < entries.Count - 1; i++)
                {
                    if (entries[i].statLevel > entries[i + 1].statLevel)
                    {
                        nothingChanged = false;
                        tempPE = entries[i];
                        entries[i] = entries[i + 1];
                        entries[i + 1] = tempPE;
                    }
                }
            } while (!nothingChanged);
        }

        if (homing)
        {
            // The target is the player found at creation time. It is not re-acquired later.
            projSpeed.homingTarget = FacadeManager.gameSceneFacade.findPlayer().GetComponent<Targetable>();
        }

        return projSpeed;
    }

    /// <summary>
    /// Joins the levels as "1,2,5". With no entries, Substring receives a length of -1 and throws.
    /// </summary>
    private string entryLevels()
    {
        string levels = string.Empty;
        foreach (ProjectileEntry me in entries)
        {
            levels = levels + me.statLevel + ",";
        }
        return levels.Substring(0, levels.Length - 1);
    }

    /// <summary>
    /// Maps "Player" and "Enemy" to their projectile layers. Any other layer is returned unchanged.
    /// NameToLayer gives -1 if the projectile layer is not defined.
    /// </summary>
    public static int GetProjectileLayerFromSource(int layer)
    {
        string layerName = LayerMask.LayerToName(layer);

        if (layerName == "Player")
        {
            return LayerMask.NameToLayer("Player Projectile");
        }

        if (layerName == "Enemy")
        {
            return LayerMask.NameToLayer("Enemy Projectile");
        }

        if (Debug.isDebugBuild)
        {
            Debug.LogWarning("Projectile Layer requested from an unhandled source layer: " + layerName);
        }
        return layer;
    }

    /// <summary>
    /// With entries at level 2 (speed 10) and level 6 (speed 30), level 3 gives a ratio of 0.25 and
    /// a speed of 15. Below the first level, values are interpolated from zero. Above the last
    /// level, the highest entry is copied.
    /// </summary>
    private ProjectileEntry getProjectileAtLevel(float level)
    {
        ProjectileEntry lowEntry = new ProjectileEntry();

        foreach (ProjectileEntry me in entries)
        {
            if (me.statLevel == level) //we have an entry for this level, so no need to create a new entry
                return me;
            else if (lowEntry.statLevel < level && me.statLevel > level)
            {
                //get the ratio of the interporlation
                float ratio = (level - lowEntry.statLevel) / (me.statLevel - lowEntry.statLevel);
                lowEntry.statLevel = level;
                lowEntry.mass = Mathf.Lerp(lowEntry.mass, me.mass, ratio);
                lowEntry.speed = Mathf.Lerp(lowEntry.speed, me.speed, ratio);
                lowEntry.scaleFactor = Mathf.Lerp(lowEntry.scaleFactor, me.scaleFactor, ratio);
                lowEntry.primaryColour = Color.Lerp(lowEntry.primaryColour, me.primaryColour, ratio);

                return lowEntry;
            }
            else
            {
                lowEntry = me.clone();
                if (me.statLevel > level)
                    break;
            }

        }

        lowEntry.statLevel = level;
        return lowEntry;
    }
}
