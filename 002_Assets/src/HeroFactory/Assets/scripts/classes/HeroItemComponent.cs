using UnityEngine;
using System;
using System.Collections.Generic;

public class HeroItemComponent : TreeItem
{
	/// <summary>
	/// Applied to every attached child and to its connector, so prefab scales never compound.
	/// </summary>
	static Vector3 DEFAULT_HERO_ITEM_SCALE = new Vector3(1,1,1);
	
	List<GameObject> connectors;
	
	public Vector3 offSet = Vector3.zero;
	
	public override void init()
	{
		base.init();	
		
		TreeItem offSetItem	= getItem("offset");
		
		if (offSetItem == null)
		{
			//not all heroitems have an offset set
			return;
		}
		
		// Added to the world position after the item is parented, so it is not rotated or scaled
		// by the connector.
		offSet		= offSetItem.Value.Vector3;
	}
	
	///<summary>
	/// Returns the color as a Unity Color
	/// </summary>
	public static Color getColorFromItem(TreeItem colorItem)
	{
		return getColorFromString(colorItem.Value.String);
	}

	///<summary>
	/// Returns the color as a Unity Color
	/// </summary>
	public static Color getColorFromString(string colorString)
	{
		string[] colorArray = colorString.Split(',');
		// Expects "r,g,b" as integers 0-255, and alpha is always 1. For example, "125,125,125"
		// gives about 0.49 per channel. Fewer than three parts or non-integer parts make this
		// throw.
		return new Color(int.Parse(colorArray[0])/255.0f, int.Parse(colorArray[1])/255.0f, int.Parse(colorArray[2])/255.0f, 1f);
	}
	
	///<summary>
	/// Returns the color as a string (3 ints seperated by commas)
	/// </summary>
	public static string getStringFromColor(Color color)
	{
		// Casts truncate, so a color read from a string can come back one lower when written
		// again.
		return ((int) (color.r * 255)) + "," + ((int) (color.g * 255)) + "," + ((int) (color.b * 255));
	}
	
	public GameObject generateHeroItem()
	{
		TreeItem eColour = getItem("equipColour");
		
		if (eColour != null)
		{
			return generateHeroItem(eColour.Value.String);    
		}
		else
		{
			if (Debug.isDebugBuild) Debug.LogWarning("Item [" + getId() + "] does not have equip colour.");
			// Mid grey is used when no equip colour is defined.
			return generateHeroItem("125,125,125");
		}

	}
	
	public GameObject generateHeroItem(string baseColour)
	{
		// These placeholder values build nothing; callers treat null as nothing attached.
		if (Value.String == "noHeroItem" || Value.String == "noItem")
		{
			return null;
		}
		
		TreeItem lookUp = FacadeManager.Instance.getItem("lookUp." + Value.String);
		
		if (lookUp == null)
		{
			if (Debug.isDebugBuild) Debug.LogError("Cannot create hero item. LookUp tree item does not exist: lookUp." + Value.String);
			return null;
		}
		
		// The lookUp entry points at another tree item, and the prefab is that item's value.
		GameObject heroItemPrefab = lookUp.Value.TreeItem.Value.GameObject;
		
		if(heroItemPrefab == null)
		{
			if (Debug.isDebugBuild) Debug.LogError(lookUp.getId() + ": Cannot create hero item. Prefab GameObject does not exist");
			return null;
		}

		//Create the hero item as a unity game object
		GameObject heroItem = (GameObject)FacadeManager.kickStart.createObject(heroItemPrefab);
		
		setItemColor(baseColour, heroItem);
		
		// Only direct children whose name contains "CON" are found; the match is case-sensitive.
		connectors = findAllChildrenWhosNameIncludes(heroItem, "CON");
				
		// loop through our parent's connectors
		foreach (GameObject connector in connectors)
		{
			// find our connector that represents where to connect from
			TreeItem con = getItem(connector.name);

			//if no connective point - no need to connect any further items - we allow for this for indicating that no children will be connected i.e. if (con=null) continue; 
            if (con == null){
				continue;
			}

			// Throws if the child tree item is not a HeroItemComponent.
			HeroItemComponent hic = (HeroItemComponent)con;
			
			// create our next hero item
			GameObject child = hic.generateHeroItem(baseColour);
					
			// if there are no child connectors i.e. no new hero item to be attached, then continue
			 if(child == null){
				continue;
			}
			
			// find out where we should connect to
			string[] xyz = con.getItem("rotation").Value.String.Split(',');
			
			// the parent heroitem's connector may be then rotated (it should always facing upwards) so dock results relative to the other connector
			Vector3 rotation = new Vector3(float.Parse(xyz[0]), float.Parse(xyz[1]), float.Parse(xyz[2]));
			
			// we got a valid child hero item, so continue connecting it to the parent by re-adjusting its scale and position
			child.transform.position = connector.transform.position;
		
			// attach it to the connector
			child.transform.parent = connector.transform;
			
			// reset local scale/rotation
			child.transform.localScale = DEFAULT_HERO_ITEM_SCALE;
			child.transform.localEulerAngles = rotation;
			
			// make sure the connector itself has a default set scale
			connector.transform.localScale = DEFAULT_HERO_ITEM_SCALE;
			
			// finally move the child to its correct position as defined by the hero item xml
			child.transform.position += hic.offSet;
		}
		
		// Each generated item's root gets the layer; other objects inside the prefab keep their
		// own.
		heroItem.layer = FacadeManager.PLAYER_LAYER;
		
		return heroItem;
	}
	
	/// <summary>
	/// Recolours this item, then each attached item, assuming it is the connector's first child.
	/// </summary>
	public void setHeroItemColor(string baseColor, GameObject heroItem)
	{
		//Recolour the materials
		setItemColor(baseColor, heroItem);
		
		//This is a hack to apply all the colours of the child connections to the current gameobject - I can not be bothered to adjust set item colour to cope with multiple depths.
		List<GameObject> connections = findAllChildrenWhosNameIncludes(heroItem, "CON");
		
		foreach(GameObject con in connections)
		{
			TreeItem conItem = getItem(con.name);
		
			// Connectors with no tree item or nothing attached are skipped.
			if(conItem == null || con.transform.childCount == 0)
			{
				continue;
			}
			
			HeroItemComponent conComp = (HeroItemComponent)conItem;
			
			conComp.setHeroItemColor(baseColor, con.transform.GetChild(0).gameObject);
		}
	}
	
	/// <summary>
	/// A missing, empty or "BASE" color item falls back to the base colour.
	/// </summary>
	private void setItemColor(string baseColour, GameObject heroItem)
	{
		//Set Material colour
		TreeItem tIc = getItem("color");

		if (tIc == null)
		{
			applyColor(heroItem, getColorFromString(baseColour));
			return;
		}

		string color = tIc.Value.String;
		if (string.IsNullOrEmpty(color) || color == "BASE") 
		{
			applyColor(heroItem, getColorFromString(baseColour));
		}
		else
		{
			applyColor(heroItem, getColorFromString(color));
		}
	}

	// ColorExtentions.ApplyColor(GameObject, Color) should be used instead.
	public static void applyColor(Mesh mesh, Color color)
	{
		// One colour per vertex, replacing any existing vertex colours.
		Color[] colorArray = new Color[mesh.vertices.Length];
		
		for (int i = 0; i < colorArray.Length; i++)
		{
			colorArray[i] = color;
		}

		mesh.colors = colorArray;
	}
	
	// ColorExtentions.ApplyColor(GameObject, Color) should be used instead.
	public static void applyColor(SkinnedMeshRenderer skinnedMeshRenderer, Color color)
	{
		// Recolours the shared mesh asset, so every renderer using that mesh changes too.
		applyColor(skinnedMeshRenderer.sharedMesh, color);
	}
	
	// ColorExtentions.ApplyColor(GameObject, Color) should be used instead
	public static void applyColor(GameObject item, Color color)
	{
		//! Abort if null or destroyed
		if (item == null || item.gameObject == null) return;
		// Only a MeshFilter on this object itself is recoloured, not its children.
		MeshFilter mf = (MeshFilter)item.gameObject.GetComponent("MeshFilter");
		if (mf == null) return;
		
		// MeshFilter.mesh gives this object its own mesh copy, so other instances keep their
		// colour.
		applyColor(mf.mesh, color);
	}
	
	protected List<GameObject> findAllChildrenWhosNameIncludes(GameObject parentToSearch, string stringToSearch)
	{
		List<GameObject> childrenComponents = new List<GameObject>();
		
		for(int i = 0; i < parentToSearch.transform.childCount; i++)
		{
			GameObject child = parentToSearch.transform.GetChild(i).gameObject;
			
			if (child.name.IndexOf(stringToSearch) != -1 )
			{
				childrenComponents.Add(child);
			}
		}
		
		return childrenComponents;
	}

}
