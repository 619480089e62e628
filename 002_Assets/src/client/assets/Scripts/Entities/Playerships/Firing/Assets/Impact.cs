/*
 * Builds hit-effect objects for a gun whose look changes with its level. The constructor reads
 * each lvl_N child of the config tree into an entry. The indexer returns the entry for an exact
 * level, or asks getImpactAtLevel to blend the two nearest entries. makeImpact spawns the prefab,
 * attaches the entry's scripts and a random sound, and schedules the object's destruction. It then
 * caches any newly blended entry and re-sorts the list so later lookups find it directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ImpactEntries make up an Impact, where they will store various information regarding the 
/// audio, prefabs, and especially scripts that will be attached to the impact. These
/// entries are used on each level up that the gun goes, to make the gun "Evolve" over time.
/// looks on "MuzzleFlareEntry" for a similar example
/// </summary>
public class Impact
{
    /// <summary>
    /// Sorted ascending by statLevel whenever makeImpact adds an entry; getImpactAtLevel walks the
    /// list in order and relies on that ordering.
    /// </summary>
    List<ImpactEntry> entries = null;
    string prefabId = null;
    string audioId = null;
    List<string> audio = null;
    TreeItem prefabPrototype = null;
    List<TreeItem> scriptsInfo = null;

    public Impact(TreeItem impact)
    {
        prefabId = impact.getItem("impactPrefabId").Value.String;
        prefabPrototype = FacadeManager.Instance.getItem("prototypes.attacks.prefabs.impacts." + prefabId);
        
        entries = new List<ImpactEntry>();

        foreach (TreeItem entryTree in impact.items)
        {
            // Only children whose id contains lvl_ become entries; other children, such as
            // impactPrefabId, are skipped.
            if (!entryTree.getId().Contains("lvl_")) continue;

            ImpactEntry entry = new ImpactEntry();
            // The first four characters are stripped, so an id of lvl_3 gives statLevel 3; what
            // follows must parse as an int.
            entry.statLevel = int.Parse(entryTree.getId().Remove(0, 4));
            entry.audioId = entryTree.getItem("audioId").Value.String;
            // An entry with no lifeTime value gets 2 seconds before makeImpact destroys the
            // spawned object.
            entry.lifeTime = entryTree.getItem("lifeTime") == null ? 2.0f : entryTree.getItem("lifeTime").Value.Float;
            entry.scriptsTreeItem = entryTree.getItem("scripts");

            entries.Add(entry);
        }
    }

    /// <summary>
    /// An exact statLevel match returns the stored entry itself; any other level gets a new blended
    /// entry, which is not stored here.
    /// </summary>
    public ImpactEntry this[float level]
    {
        get
        {
            foreach (ImpactEntry me in entries)
            {
                if (me.statLevel == level) //we have an entry for this level, so no need to create a new entry
                    return me;
            }

            return getImpactAtLevel(level);
        }
    }

    public GameObject makeImpact(int level)
    {
        GameObject impactObj = (GameObject)UnityEngine.Object.Instantiate(prefabPrototype.Value.GameObject);
        ImpactEntry entry = this[level];

        if (entry.scriptsTreeItem != null)
        {
            foreach (TreeItem ti in entry.scriptsTreeItem.items)
            {
                FacadeManager.createMonoBehaviorOnObjectFromTreeItem(impactObj, ti);
            }
        }

        //split the audioString if it has not been yet
        if (!string.IsNullOrEmpty(entry.audioId))
        {
            // The split names are cached on the entry, so each entry's audioId is split only once;
            // for example a|b gives two names.
            if (entry.audio == null || entry.audio.Count == 0)
            {
                entry.audio = new List<string>();

                foreach (string str in entry.audioId.Split('|'))
                {
                    entry.audio.Add(str);
                }
            }

            if (entry.audio.Count > 0)
            {
                AudioSource audSource = impactObj.AddComponent<AudioSource>() as AudioSource;

                // Picks one of the names at random by scaling Random.value by the name count and
                // flooring the result.
                string audioString = entry.audio[Mathf.FloorToInt(entry.audio.Count * UnityEngine.Random.value)];

                FacadeManager.audioFacade.setSFXClipOn(audSource, audioString);
            }
        }

        // Destruction is only scheduled, so the caller still receives a live object for lifeTime
        // seconds.
        GameObject.Destroy(impactObj, entry.lifeTime);
    
        // A blended entry from the indexer is not yet in the list. It is added so the next request
        // for the same level finds an exact match. The list is then bubble sorted back into
        // ascending statLevel order.
        if (!entries.Contains(entry))
        {
            entries.Add(entry);
            
            ImpactEntry tempME = null;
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

        return impactObj;
    }

    /// <summary>
    /// Walks the entries in ascending order and takes a clone of each entry below the level as the
    /// lower bound. It then blends toward the first entry above the level. With entries at 1 and 5
    /// and level 3, the ratio is (3-1)/(5-1) = 0.5, so the clone of level 1 moves halfway toward
    /// level 5's script variables.
    /// </summary>
    private ImpactEntry getImpactAtLevel(float level)
    {
        ImpactEntry lowEntry = new ImpactEntry();

        foreach (ImpactEntry me in entries)
        {
            if (me.statLevel == level) //we have an entry for this level, so no need to create a new entry
                return me;
            else if (lowEntry.statLevel < level && me.statLevel > level)
            {
                //get the ratio of the interporlation
                float ratio = (level - lowEntry.statLevel) / (me.statLevel - lowEntry.statLevel);
                lowEntry.statLevel = level;

                if (lowEntry.scriptsTreeItem != null)
                {
                    //create a copy so that you do not modify the original
                    lowEntry.scriptsTreeItem = lowEntry.scriptsTreeItem.getClone();

                    // Only scripts and variables found under the same id in both entries are
                    // blended; the rest keep the lower entry's values.
                    foreach (TreeItem scrpItItem in lowEntry.scriptsTreeItem.items)
                    {
                        TreeItem otherSciptItItem = me.scriptsTreeItem == null ? null : me.scriptsTreeItem.getItem(scrpItItem.getId());

                        if (otherSciptItItem != null)
                        {
                            foreach (TreeItem varItem in scrpItItem.items)
                            {
                                TreeItem otherVarItem = otherSciptItItem.getItem(varItem.getId());
                                if (otherVarItem != null)
                                    setTreeItemProportionately(varItem, otherVarItem, ratio);
                            }
                        }
                    }
                }

                return lowEntry;
            }
            else
            {
                // Each entry below the level becomes the new lower bound. If the level is above
                // every entry, the loop ends holding a copy of the highest one.
                lowEntry = me.clone();
                if (me.statLevel > level)
                    break;
            }

        }

        // Reached when no entry lies above the level: with entries 1 and 5 and level 7, the result
        // is a copy of level 5 relabelled as 7.
        lowEntry.statLevel = level;
        return lowEntry;
    }

    /// <summary>
    /// Sets the value of the first item to be between the first and the last item, determined by the size of of the lerpValue
    /// </summary>
    private void setTreeItemProportionately(TreeItem startItemAlsoItemToModify, TreeItem endItem, float ratio)
    {
        //we cannot modify otheritem

        if (startItemAlsoItemToModify.Value.SpecifiedType != endItem.Value.SpecifiedType)
            return;

        TypeCode typeCode = Type.GetTypeCode(startItemAlsoItemToModify.Value.SpecifiedType);

        switch (typeCode)
        {
            // Booleans do not blend: a ratio below 0.5 keeps the lower value, and anything else
            // takes the upper one.
            case TypeCode.Boolean:
                startItemAlsoItemToModify.Value.Bool = ratio < 0.5f ? startItemAlsoItemToModify.Value.Bool : endItem.Value.Bool;
                break;
            case TypeCode.String:
                break;
            case TypeCode.Char:
                int start = char.ConvertToUtf32(startItemAlsoItemToModify.Value.String, 0);
                int end = char.ConvertToUtf32(endItem.Value.String, 0);

                startItemAlsoItemToModify.Value.String = char.ConvertFromUtf32(Mathf.FloorToInt(Mathf.Lerp((float)start, (float)end, ratio)));
                break;
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
                startItemAlsoItemToModify.Value.Float = Mathf.FloorToInt(Mathf.Lerp((float)startItemAlsoItemToModify.Value.Int, (float)endItem.Value.Int, ratio));
                break;
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                // For example, values 2 and 6 at ratio 0.25 give 3.
                startItemAlsoItemToModify.Value.Float = Mathf.Lerp(startItemAlsoItemToModify.Value.Float, endItem.Value.Float, ratio);
                break;
            default:
                if (startItemAlsoItemToModify.Value.SpecifiedType == typeof(Vector2))
                    startItemAlsoItemToModify.Value.Vector2 = Vector2.Lerp(startItemAlsoItemToModify.Value.Vector2, endItem.Value.Vector2, ratio);

                if (startItemAlsoItemToModify.Value.SpecifiedType == typeof(Vector3))
                    startItemAlsoItemToModify.Value.Vector3 = Vector3.Lerp(startItemAlsoItemToModify.Value.Vector3, endItem.Value.Vector3, ratio);

                if (startItemAlsoItemToModify.Value.SpecifiedType == typeof(Color))
                    startItemAlsoItemToModify.Value.Colour = Color.Lerp(startItemAlsoItemToModify.Value.Colour, endItem.Value.Colour, ratio);

                break;
        }
    }
}
