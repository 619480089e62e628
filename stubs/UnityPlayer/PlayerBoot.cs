// Stand-in for the Unity player: builds the boot scene's one object as Unity would load it, a GameObject with
// KickStart whose xmls are the XML data files and whose allAssets are blank placeholders for the game's art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PlayerBoot
{
	// the XML data shipped beside the program (copied from the game's KickStart/xml folder)
	public static string XmlFolder = Path.Combine(AppContext.BaseDirectory, "xml");

	public static KickStart CreateKickStart()
	{
		EngineHost.DataPath = XmlFolder;
		string[] files = Directory.GetFiles(XmlFolder, "*.xml").Where(f => Path.GetFileName(f) != "localisation.xml").OrderBy(f => f).ToArray();
		GameObject boot = new GameObject("KickStart");
		KickStart kickStart = boot.AddComponent<KickStart>();
		kickStart.xmls = files.Select(f => new TextAsset(Path.GetFileNameWithoutExtension(f), File.ReadAllText(f))).ToArray();
		kickStart.allAssets.Add(Placeholders(files));
		return kickStart;
	}

	// one blank asset (a prefab for a GameObject) for each lookUp entry of the data, of the engine type its "asset" attribute names; a skin holds the custom styles its "customStyles" attribute names,
	// a prefab the components its "components" attribute names ("Camera" on itself, "zib/Animation" on its child zib)
	static Object[] Placeholders(string[] files)
	{
		List<Object> assets = new List<Object>();
		foreach (string file in files)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement entry in doc.SelectNodes("/lookUp/*"))
			{
				string type = entry.GetAttribute("asset");
				if (type == "") continue;
				Object asset = type == "GameObject" ? EngineHost.Prefab(entry.Name)
					: type == "Texture2D" ? new Texture2D(1, 1)
					: (Object)Activator.CreateInstance(typeof(Object).Assembly.GetType("UnityEngine." + type));
				asset.name = entry.Name;
				if (asset is GUISkin && entry.HasAttribute("customStyles"))
					((GUISkin)asset).customStyles = entry.GetAttribute("customStyles").Split(',').Select(n => new GUIStyle { name = n }).ToArray();
				if (asset is GameObject && entry.HasAttribute("components"))
					foreach (string[] part in entry.GetAttribute("components").Split(',').Select(c => c.Split('/')))
					{
						GameObject holder = (GameObject)asset;
						if (part.Length == 2) { holder = new GameObject(part[0]); holder.transform.parent = ((GameObject)asset).transform; }
						holder.AddComponent(part[part.Length - 1]);
					}
				assets.Add(asset);
			}
		}
		return assets.ToArray();
	}
}
