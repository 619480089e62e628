/*
 * Turns loaded Unity objects into prototype data. Each object's name, minus any _PREFAB or
 * _DYNAMIC suffix, is looked up under "lookUp" to find a prototype path. When that entry is
 * absent, the lookUp entry and an empty prototype under prototypes.additionalAssets are created
 * first. The object is then stored on the prototype's Value according to its runtime type.
 * Animation clips get their own branch, keyed by the bundle's file name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class AssetBundleParser : TreeItem
{
	private static Dictionary<string, int> gd;
	
	public void parseAssetBundle(AssetBundle assets, string url)
	{
		if (assets == null)
			return;
		
		if (Debug.isDebugBuild)
			Debug.Log("Parsing loaded asset bundle: " + url);
		
		// Loads every object in the bundle at once; the url is passed on so animation clips can be
		// grouped by the bundle's file name.
		UnityEngine.Object[] objects = assets.LoadAll();		
		parseObjectBundle(objects, false, url);
	}
	
	public void parseObjectBundle(UnityEngine.Object[] objects, bool doCreateTreeItem)
	{
		parseObjectBundle(objects, doCreateTreeItem, null);
	}
	public void parseObjectBundle(UnityEngine.Object[] objects, bool doCreateTreeItem, string url)
	{
		// Make sure objects are always added to the tree item
		doCreateTreeItem = true;
		
		string fileName = String.Empty;
		if (!String.IsNullOrEmpty(url))
		{
			// Strips the extension, then the folders: "bundles/level1.unity3d" gives "level1". The
			// url needs a '.', since Remove(-1) throws.
			fileName = url.Remove(url.LastIndexOf('.'));
			fileName = fileName.Remove(0, fileName.LastIndexOf('/') + 1);
		}
		
		for (int i = 0; i < objects.Length; ++i)
		{
			UnityEngine.Object obj = objects[i];
			
			if (obj == null)
				continue;
			
			bool isAnimation = false;
			string objTypeName = obj.GetType().Name;
			if (objTypeName == "AnimationClip")
			{
				isAnimation = true;
			}
			
			if (!obj.name.EndsWith("_PREFAB")
				&& !obj.name.EndsWith("_DYNAMIC")
				&& !doCreateTreeItem
				&& !isAnimation)
				continue;
			
			// A name like "Tree_PREFAB" becomes "Tree", which keys both the lookUp entry and the
			// prototype node.
			string cleanName = obj.name.Replace("_PREFAB", String.Empty).Replace("_DYNAMIC", String.Empty);
			
			TreeItem assetLookUp = FacadeManager.Instance.getItem("lookUp." + cleanName);
			if (assetLookUp == null)
			{
				if (doCreateTreeItem || isAnimation)
				{
					assetLookUp = TreeItem.createTreeItem(cleanName);
					if(isAnimation)
					{
						// Clips go under animation.<fileName>, so same-named clips from different
						// bundles get separate prototypes.
						assetLookUp.Value.String = "prototypes.additionalAssets.animation." + fileName + "." + cleanName;
					}
					else
					{
						assetLookUp.Value.String = "prototypes.additionalAssets." + cleanName;
					}
					// Clears the flag that the String setter just raised for this generated path.
					assetLookUp.Value.isDirty = false;
					FacadeManager.Instance.getItem("lookUp").addItem(assetLookUp);

					TreeItem additionalAssets = FacadeManager.Instance.getItem("prototypes.additionalAssets");
					if (additionalAssets == null)
						additionalAssets = FacadeManager.Instance.getItem("prototypes").addItem(TreeItem.createTreeItem("additionalAssets"));
					additionalAssets.saveRule = 'H';
					if (isAnimation)
					{
						additionalAssets = FacadeManager.Instance.getItem("prototypes.additionalAssets.animation");
						if (additionalAssets == null)
							additionalAssets = FacadeManager.Instance.getItem("prototypes.additionalAssets").addItem(TreeItem.createTreeItem("animation"));
						additionalAssets = FacadeManager.Instance.getItem("prototypes.additionalAssets.animation." + fileName);
						if (additionalAssets == null)
							additionalAssets = FacadeManager.Instance.getItem("prototypes.additionalAssets.animation").addItem(TreeItem.createTreeItem(fileName));
					}

					// Creates the empty prototype at exactly the path written into the lookUp
					// entry, so the getItem below finds it.
					additionalAssets.addItem(TreeItem.createTreeItem(cleanName));
				}
				else
				{
					if (Debug.isDebugBuild)
						Debug.LogWarning("Asset " + i + ", unable to save to prototypes (No lookUp): " + obj.name + ", " + objTypeName);					
					continue;
				}
			}
							
			string protoPath = assetLookUp.Value.String;
			TreeItem proto = FacadeManager.Instance.getItem(protoPath);
			
			if (proto == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("Asset " + i + ", unable to save to prototypes (No target prototype): " + obj.name + ", " + objTypeName);
			}
			else
				switch(objTypeName)
				{
					// Type names are matched exactly, so a subclass matches no case. A Mesh is
					// ignored, a Transform skips the rest of this object, and an AudioClip goes to
					// the audio facade rather than the prototype.
					case "GameObject":		proto.Value.GameObject = obj as GameObject;break;
					case "Mesh":	
						break;
					case "Transform":		continue;
					case "Texture2D":		proto.Value.Texture2D = obj as Texture2D;break;
					case "Material":		proto.Value.Material = obj as Material;break;
					case "Font":			proto.Value.Font = obj as Font;break;
					case "GUISkin":			proto.Value.GUISkin = obj as GUISkin;break;
					case "AudioClip":		FacadeManager.audioFacade.addClip(obj as AudioClip);break;	// the audio facade stores audio clips by their name
				}
			// Runs after the switch, since AnimationClip has no case there.
			if (isAnimation && proto != null)
			{
				proto.Value.AnimationClip = obj as AnimationClip;
			}
		}
	}
}
