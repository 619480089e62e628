using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// MuzzleFlareEntries make up an MuzzleFlare, where they will store various information regarding the 
/// the general theme and colours of the muzzle flare
/// These are displayed when a gun is fired, and spawns with the projectile
/// </summary>
public class MuzzleFlareEntry
{
    /// <summary>
    /// scale is only filled in by makeMuzzleFlare, after the flare is sized.
    /// </summary>
    public float statLevel;
    public Color primaryColour;
    public float scaleFactor;
    public Vector3 scale;

    public MuzzleFlareEntry()
    {
    }

    /// <summary>
    /// All fields are value types, so the copy can be changed without affecting this entry.
    /// </summary>
    public MuzzleFlareEntry clone()
    {
        return new MuzzleFlareEntry()
            {
                statLevel = this.statLevel,
                primaryColour = this.primaryColour,
                scaleFactor = this.scaleFactor,
                scale = this.scale
            };
    }

}

/// <summary>
/// This class hosts all the various MuzzleFlareEntries that can be created for this specific
/// Gun Item, typically a new entry is made, only if this gun's statLevel has been set to a value
/// in between two existing MuzzleFlareEntries
/// </summary>
public class MuzzleFlare
{
    List<MuzzleFlareEntry> entries = null;
    string prefabId = null;
    TreeItem prefabPrototype = null;
    string audioId = null;
    List<string> audio = null;
    MuzzleFlareEntry lastMuzFlaEntryUsed = null;

    /// <summary>
    /// Every "lvl_" child must have Colour and scaleFactor. audioId is optional.
    /// </summary>
    public MuzzleFlare(TreeItem muzzleFlare)
    {
        prefabId = muzzleFlare.getItem("muzzleFlarePrefabId").Value.String;
        prefabPrototype = FacadeManager.Instance.getItem("prototypes.attacks.prefabs.muzzleFlares." + prefabId);

        entries = new List<MuzzleFlareEntry>();

        //construct all of the muzzle flare entries, and begin storing them
        foreach (TreeItem entryTree in muzzleFlare.items)
        {
            if (!entryTree.getId().Contains("lvl_")) continue;

            MuzzleFlareEntry entry = new MuzzleFlareEntry();
            // "lvl_4" gives level 4. A suffix that is not an integer makes int.Parse throw.
            entry.statLevel = int.Parse(entryTree.getId().Remove(0, 4));
            entry.primaryColour = entryTree.getItem("Colour").Value.Colour;
            entry.scaleFactor = entryTree.getItem("scaleFactor").Value.Float;
            entries.Add(entry);
        }

        if (muzzleFlare.getItem("audioId") != null)
            this.audioId = muzzleFlare.getItem("audioId").Value.String;
    } // End of MuzzleFlare()

    /// <summary>
    /// Returns the Muzzle Flare Entry
    /// </summary>
    public MuzzleFlareEntry this[float level]
    {
        get
        {
            foreach (MuzzleFlareEntry me in entries)
            {
                if (me.statLevel == level)
                { //we have an entry for this level, so no need to create a new entry
                    return me;
                }
            }
            return getMuzzleFlareAtLevel(level);
        }
    }

    /// <summary>
    /// Returns an empty string when there is no audioId. Otherwise it returns one pipe-separated id
    /// chosen at random.
    /// </summary>
    public string getFiringSound()
    {
        if (!String.IsNullOrEmpty(audioId))
        {
            //lazy load
            if (audio == null || audio.Count == 0) 
            {
                this.audio = new List<string>();
                string[] soundElements = audioId.Split('|');
                foreach (string sfx in soundElements)
                {
                    this.audio.Add(sfx);
                }
            }
            if (audio.Count > 0)
            {
                return audio[Mathf.FloorToInt(audio.Count * UnityEngine.Random.value)];
            }
        }
        return string.Empty;
    }

    public GameObject makeMuzzleFlare(int level)
    {
        // Without a prefab, this returns an empty GameObject that is not scaled, coloured or
        // cached.
        if (prefabPrototype.Value.GameObject == null)
            return new GameObject();

        GameObject muzzleFlare = (GameObject)UnityEngine.Object.Instantiate(prefabPrototype.Value.GameObject);
        MuzzleFlareEntry entry = this[level];

        // Sets a uniform scale that replaces the prefab's own scale rather than multiplying it.
        muzzleFlare.transform.localScale = new Vector3(
                                                entry.scaleFactor,
                                                entry.scaleFactor,
                                                entry.scaleFactor);
        entry.scale = muzzleFlare.transform.localScale;
      
        FacadeManager.setColourOnAllChildernOf(muzzleFlare, entry.primaryColour);

        //cache for the future
        if (!entries.Contains(entry))
        {
            entries.Add(entry);

            MuzzleFlareEntry tempME = null;
            bool nothingChanged = true;

            do
            {
                nothingChanged = true;

                for (int i = 0; i < entries.Count - 1; i++)
                {
                    if (entries[i].statLevel > entries[i + 1].statLevel)
                    {
                        nothingChanged = false;
                        tempME = entries[i];
                        entries[i] = entries[i + 1];
                        entries[i + 1] = tempME;
                    }
                }
            } while (!nothingChanged);
        }

        return muzzleFlare;
    }

    /// <summary>
    /// lowEntry starts at level 0 with scale 0 and a zero colour. With the first entry at level 4
    /// and scale 2, level 1 gives a ratio of 0.25 and a scale of 0.5. A level of 0 or below gives a
    /// copy of the lowest entry.
    /// </summary>
    private MuzzleFlareEntry getMuzzleFlareAtLevel(float level)
    {
        MuzzleFlareEntry lowEntry = new MuzzleFlareEntry();

        foreach (MuzzleFlareEntry me in entries)
        {
            if (me.statLevel == level)
            { //we have an entry for this level, so no need to create a new entry
                return me;
            }
            else if (lowEntry.statLevel < level && me.statLevel > level) //if we are between two levels
            {
                float ratio = (level - lowEntry.statLevel) / (me.statLevel - lowEntry.statLevel);
                lowEntry.statLevel = level;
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
