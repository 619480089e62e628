/*
 * Builds the FacadeManager's data tree from XML and saves parts of it back. Startup runs as a
 * callback chain: init reads web-player boot parameters for a config, given inline or by URL;
 * init2 adds the bundled XML assets and then fetches the localisation file named in the tree;
 * init3 checks login, and either outcome ends in loadingComplete, which calls
 * FacadeManager.Instance.initTwo. Each XML string is turned into TreeItems by a streaming reader
 * in which attributes carry the values and bracketed tokens are substituted. A root holding an
 * overlay child patches an existing subtree instead of being added. Only one WWW load is tracked
 * at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using UnityEngine;

public class XMLData : TreeItem {
	
	
	/// <summary>
	/// XML_ID is a constant so it can serve as a switch case label; PLAYER_PREFS_XML_ID holds the
	/// same text and is used as the PlayerPrefs key and the saved root name.
	/// </summary>
	public const string XML_ID = "HERO_FACTORY_BREAKOUT";
	public static string PLAYER_PREFS_XML_ID = "HERO_FACTORY_BREAKOUT";
	public const string API = "API";
	private static string PREPEND_FILE_PATH = (!Application.isWebPlayer) ? "file:///" : string.Empty;
	private static string FULL_DATA_PATH = PREPEND_FILE_PATH + Application.dataPath;
	private static string APP_DATA_PATH = Application.dataPath;
	
	// list of XMLURLs to count loaded
	private List<string> filesLoaded;
	
	// called when done loading
	public delegate void XMLReturnFunction( WWW wwwObject );
	/// <summary>
	/// loadXML overwrites this callback, xmlwww and xmlLoader, so a load started before the
	/// previous one finishes replaces that load's callback.
	/// </summary>
	private XMLReturnFunction onXMLComplete;
		
	//loader instance control
	private Coroutine xmlLoader;
	
	public WWW xmlwww;
	
	public override void init()
	{
		parseBootParams();
	}

	public void parseBootParams()
	{
		if (!Application.isWebPlayer)
		{
			init2();
		}
		else
		{
			if ( Debug.isDebugBuild )
				Debug.Log("Boot params: " + Application.srcValue);
			
			string[] paramsArray = Application.srcValue.Split('?');
			
			if (paramsArray.Length > 1)
			{
				paramsArray = (paramsArray[1] as string).Split('&');
				
				bool configFound = false;
				foreach (string bootParam in paramsArray)
				{
					string[] paramValue = bootParam.Split('=');
					switch (paramValue[0])
					{
					case "config":
						configFound = true;
						// A value starting with '<' is treated as inline XML and added directly.
						// Any other value is a URL, and init2 then runs from XMLLoadComplete once
						// the download returns.
						if ( paramValue[1][0] == '<' )
						{
							addXMLFromString( paramValue[1] );
							init2();
						}
						else
						{
							loadXML( paramValue[1], XMLLoadComplete );
						}
						break;
					}
				}
				// Without a config parameter, startup goes straight on to the bundled assets.
				if (!configFound) init2();
			}
			else
			{
				init2();
			}		
		}
	}

	public void init2()
	{
		// load xmls in Kickstart
		TextAsset[] xmls = FacadeManager.kickStart.xmls;
		foreach (TextAsset xmlAsset in xmls)
		{
			if (xmlAsset == null) continue;
			// On the web player the bundled asset named config is never added; configuration comes
			// from the boot parameters, if any are given.
			if ( Application.isWebPlayer && xmlAsset.name == "config" ) continue;
			
			if ( Debug.isDebugBuild )
				Debug.Log("Loading: " + xmlAsset.name);

			addXMLFromString(xmlAsset.text);
		}
		
		// The localisation location is read from the tree, so the config defining
		// config.fileLocation.localisation must already have been added.
		TreeItem localiseLocationTree = FacadeManager.Instance.getItem("config.fileLocation.localisation");
		loadXML(localiseLocationTree.Value.String, XMLLoadComplete_Loc);	
	}
	
	private void init3()
	{
		// Both the signed-in and the not-signed-in callbacks end in loadingComplete, so startup
		// finishes either way.
		FacadeManager.webServiceFacade.legoApi.checkLogIn(loadingComplete, notSignedIn);
	}

	public void notSignedIn()
	{
		loadingComplete();
	}
	
	public void loadingComplete()
	{
		if ( Debug.isDebugBuild ) Debug.Log("XML loading complete.");
			
		// tell facade manager to get initialised
		FacadeManager.Instance.initTwo();
	}

	
	//Addr list is the list of URLs .xml to all load.
	public void loadXML( string xmlurl, XMLReturnFunction onXMLComplete )
	{
		//set up the handler for ALL the XML
		this.onXMLComplete = onXMLComplete;
		
		// The coroutine is hosted by FacadeManager.kickStart, and its handle is kept so it can be
		// stopped after the callback runs.
		xmlwww = new WWW (xmlurl);
		
		//start the processing
		xmlLoader = FacadeManager.kickStart.StartCoroutine( XMLWaitForLoad() );
		
	}
	
	public IEnumerator XMLWaitForLoad()
	{
		// Yielding a WWW resumes once the request has finished, whether it succeeded or not.
		yield return xmlwww;
	
		onXMLComplete( xmlwww );
		
		FacadeManager.kickStart.StopCoroutine( xmlLoader.ToString() );
	}
	
	public void XMLLoadComplete( WWW wwwObject )
	{
		string data = wwwObject.text;
		if ( Debug.isDebugBuild ) Debug.Log("WWW.text = " + data);
		// An empty or failed download adds nothing, but init2 still runs so startup continues.
		if ( !string.IsNullOrEmpty(data) ) addXMLFromString(data);
		
		// dont need to wait for localisation
		init2();
	}
	
	public void XMLLoadComplete_Loc( WWW wwwObject )
	{
		string data = wwwObject.text;
		if ( Debug.isDebugBuild ) Debug.Log("Localisation WWW.text = " + data);
		if ( !string.IsNullOrEmpty(data) ) addXMLFromString(data);
		
		// Localisation likewise proceeds to init3 even when nothing was loaded.
		init3();
	}

	public void addXMLFromString(string xmlString)
	{
		if ( xmlString == null || xmlString.Length == 0 ) return;
		// Logs only the first tag, meaning the text up to and including the first '>'.
		if ( Debug.isDebugBuild ) Debug.Log("Adding XML from string: " + xmlString.Substring(0, xmlString.IndexOf('>') + 1));

		UTF8Encoding encoding = new UTF8Encoding();
		byte[] xmlBytes = encoding.GetBytes( xmlString );
		MemoryStream stream = new MemoryStream( xmlBytes );
		XmlTextReader reader = new XmlTextReader( stream );
		// A null resolver stops the reader from fetching external DTDs or entities.
		reader.XmlResolver = null;
		
		TreeItem xmlTreeItem = getXMLStreamAsTreeItem( reader );
		// A root with an overlay child patches an existing subtree; otherwise the whole parsed
		// tree is added to FacadeManager with addItem(..., true).
		TreeItem overlayItem = xmlTreeItem.getItem("overlay");
		
		if (overlayItem != null)
		{
			overlayTreeItem(overlayItem);
		}
		else
		{
			FacadeManager.Instance.addItem( xmlTreeItem, true );
		}
	}
	

	public void saveTreeItemAsXML(TreeItem item, XmlOverlayType type, string xmlName, string overlayPath)
	{
		if ( item == null || string.IsNullOrEmpty( xmlName ) )
		{
			if ( Debug.isDebugBuild ) Debug.LogError("Incorrect parameter(s) passed to 'saveTreeItemAsXML'");
		}
		
		switch (xmlName)
		{
		case XML_ID:
			// The tree is serialised with PLAYER_PREFS_XML_ID as its root name and stored as one
			// PlayerPrefs string.
			PlayerPrefs.SetString(PLAYER_PREFS_XML_ID, FacadeManager.Instance.stringFromXML( item.createSaveXML(PLAYER_PREFS_XML_ID) ) );
			if ( Debug.isDebugBuild ) FacadeManager.Instance.traceBigString( PlayerPrefs.GetString(PLAYER_PREFS_XML_ID), "Player prefs saved ");
			break;
		case API:
			// Sends the XmlDocument through the web service facade; saveComplete and saveFail only
			// log the outcome.
			FacadeManager.webServiceFacade.legoApi.SaveGame(item.createSaveXML(PLAYER_PREFS_XML_ID), saveComplete, saveFail);
			break;
		default:
			bool fileSaved = false;
			// try and find xml textasset
			TextAsset[] xmls = FacadeManager.kickStart.xmls;
			foreach (TextAsset xmlAsset in xmls)
			{
				// Only names matching a bundled TextAsset are written, and the file path comes
				// from the tree item config.fileLocation.<xmlName>.
				if ( xmlName == xmlAsset.name )
				{
					if ( Debug.isDebugBuild ) Debug.Log("Saving " + xmlName);
					
					string fileLocation = FacadeManager.Instance.getItem("config.fileLocation." + xmlName).Value.String; // eg: "assets/prefetch/config.xml";
					XmlDocument saveXml = item.createSaveXML(xmlName);
					if ( Debug.isDebugBuild ) Debug.Log(saveXml.OuterXml);
					saveXml.Save(fileLocation); // "assets/prefetch/config.xml"
					
					fileSaved = true;
					break;
				}
			}
			if (!fileSaved && Debug.isDebugBuild)
			{
				Debug.LogWarning("Xml '" + xmlName + "' not found in Kickstart xmls, so not written TreeItem '" + item.getId() + "'");
			}
			break;
		}
	
	}
	
	public void saveComplete()
	{
		if ( Debug.isDebugBuild ) Debug.Log("Save Completed.");
	}
	
	public void saveFail()
	{	
		if ( Debug.isDebugBuild ) Debug.Log("Save Failed.");
	}
	

	public void overlayTreeItem(TreeItem overlay)
	{
		// overlayType and path arrive as attribute children of the overlay element. For example,
		// <root><overlay overlayType="merge" path="config"/><x value="1"/></root> merges x into
		// the config item.
		string type = overlay.getItem("overlayType").Value.String;
		string path = overlay.getItem("path").Value.String;

		// An empty path targets the FacadeManager root itself.
		TreeItem treeItemToOverlay = (path.Length == 0 ? FacadeManager.Instance : FacadeManager.Instance.getItem(path));
	
		if ( treeItemToOverlay == null )
		{
			if ( Debug.isDebugBuild ) Debug.LogError("Cannot find source path for overlay '" + path + "'");
			return;
		}

		// The items to apply are the overlay's siblings, which are the other children of the
		// parsed root.
		TreeItem itemsToOverlay = overlay.parent;
		
		// override hands each item to overlayItem, add calls addItem with false, and merge calls
		// it with true; any other type string changes nothing.
		if (type == "override")
		{
			foreach (TreeItem item in itemsToOverlay.items)
			{
				if (!item.IdEquals("overlay"))
				{
					treeItemToOverlay.overlayItem(item);
					
					if (Debug.isDebugBuild)
					{
						Debug.Log("Item [" + item.getId() + "] was used as override on [" + treeItemToOverlay.getId() + "]");
					}
				}
			}
		}
		else if (type == "add")
		{
			foreach (TreeItem item in itemsToOverlay.items)
			{
				if (!item.IdEquals("overlay"))
				{
					treeItemToOverlay.addItem(item, false);	
				}
			}
		}
		else if (type == "merge")
		{
			foreach (TreeItem item in itemsToOverlay.items)
			{
				if (!item.IdEquals("overlay"))
				{
					treeItemToOverlay.addItem(item, true);
				}
			}
		}
	}


	public TreeItem getDataFromXMLAsTreeItem( string xmlPath )
	{
		if ( Debug.isDebugBuild ) Debug.Log("XML Loading: [" + xmlPath + "]");
		
		// An empty path yields an item named "blank" instead of a reader.
		if ( xmlPath == null || xmlPath.Length == 0 ) return TreeItem.createTreeItem("blank");
		
		// Given a string, XmlTextReader opens it as a file path or URL.
		XmlTextReader reader = new XmlTextReader( xmlPath );
		return getXMLStreamAsTreeItem( reader );
	}
	
	public TreeItem getXMLStreamAsTreeItem( XmlTextReader reader )
	{	
		if ( reader == null )
		{
			if ( Debug.isDebugBuild ) Debug.LogWarning("XML Reader was null!");
			return TreeItem.createTreeItem("blank");
		}
		
		TreeItem root = null;
		TreeItem currentItem = null;
		bool isEmptyTreeItem = false;
		string itemName = string.Empty;
		
		// saving previous node
		TreeItem previousItemTemp = null;
		
		while(reader.Read())
		{	
			switch( reader.NodeType )
			{
			case XmlNodeType.Element:
				
				// set the parent
				previousItemTemp = currentItem;
				
				// add an item unless its the first
				if ( root == null )
				{
					// The first element becomes the root; later elements are created as children
					// of the element that was open when they started.
					root = TreeItem.createTreeItem( reader.Name );
					currentItem = root;
				}
				else
				{
					currentItem = previousItemTemp.getItem( reader.Name, TreeItem.CreationMode.Create, false );
				}
				
				// now set attributes and empty item
				itemName = reader.Name;
				// Self-closing elements produce no EndElement node, so this flag moves back up to
				// the parent manually below.
				isEmptyTreeItem = !reader.IsStartElement() || reader.IsEmptyElement;
				
				// there are node attributes
				while( reader.MoveToNextAttribute() )
				{
					switch( reader.Name )
					{
					case "value":
						currentItem.Value.String = replaceSpecialCharachtersInString( reader.Value );
						// Clearing isDirty marks values that were just loaded as unchanged.
						currentItem.Value.isDirty = false;
						break;	
					case "type":
						// type recreates the item through the typed getItem overload. Only
						// saveRule and doBubbleSort are copied across, so anything else set by
						// earlier attributes of the same element stays on the removed item.
						char saveRule = currentItem.saveRule;
						bool bubbleSort = currentItem.doBubbleSort;
						
						previousItemTemp.removeItem(currentItem);
						currentItem = previousItemTemp.getItem( itemName, TreeItem.CreationMode.Create, false, reader.Value );
						
						currentItem.saveRule = saveRule;
						currentItem.doBubbleSort = bubbleSort;
						break;
					case "update":
						currentItem.updateMethodName = reader.Value;
						break;
					case "save":
						// Only the first character of the save attribute is kept.
						currentItem.saveRule = reader.Value[0];
						break;
					case "doBubbleSort":
						// bool.Parse accepts only "true" or "false", in any case, and throws
						// otherwise.
						currentItem.doBubbleSort = bool.Parse(reader.Value);
						break;
					default: // any other attribute becomes a child node with a value
						// For example, path="config" gives a child item named path with the value
						// config.
						TreeItem attribute = currentItem.getItem( reader.Name, TreeItem.CreationMode.Create, false );
						attribute.isAttribute = true;
						attribute.Value.String = replaceSpecialCharachtersInString( reader.Value );
						attribute.Value.isDirty = false;
						break;
					}
				}
				
				// if its an empty tree item, go back up a level
				if ( isEmptyTreeItem )
				{
					currentItem = currentItem.parent;
					if ( currentItem != null && currentItem.parent != null )
						previousItemTemp = currentItem.parent;
				}
				
				break;
			// Element text content is discarded; data comes only from attributes.
			case XmlNodeType.Text:
				// ignore text
				break;
			// Moves back to the parent so the next element is created beside the one that just
			// closed.
			case XmlNodeType.EndElement:
				// go back up a level
				currentItem = currentItem.parent;
				if ( currentItem != null && currentItem.parent != null )
					previousItemTemp = currentItem.parent;	
				break;
			}	
        }	

		// Returns null if the input held no element.
		return root;	
	}
	
	private static string replaceSpecialCharachtersInString(string baseString)
	{
		// Strings without '[' come back unchanged.
		if ( -1 == baseString.IndexOf('[') ) return baseString;
		
		int openBracketIndex = -1;
		int closeBracketindex = -1;
		
		do
		{
			// The search resumes just after the last '[' in the updated string, so a '[' inside
			// substituted text past that point is also processed.
			openBracketIndex = baseString.IndexOf('[', openBracketIndex + 1);
			closeBracketindex = baseString.IndexOf(']', openBracketIndex);
			
			string substring = baseString.Substring(openBracketIndex, (closeBracketindex - openBracketIndex) + 1);
			
			switch (substring)
			{
			// [ROOTPATH] uses the prefixed data path, with %20 turned back into spaces.
			case "[ROOTPATH]":
	
				baseString = baseString.Replace(substring, FULL_DATA_PATH.Replace("%20", " "));
				break;
				
			case "[APPPATH]":
				baseString = baseString.Replace(substring, APP_DATA_PATH);
				break;
				
			default:
				// is this a path within the XML
				TreeItem lookupTreeItem = FacadeManager.Instance.getItem( substring.Substring(1, substring.Length - 2) );
				if ( lookupTreeItem != null )
				{
					string substitution = FacadeManager.Instance.getItem( substring.Substring(1, substring.Length - 2) ).Value.String;
					// string.Replace swaps every occurrence of the token at once.
					baseString = baseString.Replace(substring, substitution);
				}
				break;
			}	
		}
		while (-1 != baseString.IndexOf('[', openBracketIndex + 1));
		
		return baseString;
	}
	
    private static TreeItem setTreeItemOnlyIfItDoesntAlreadyExist(TreeItem tree, string path)
    {
        // Returns the existing item at path, or creates it there if it is absent.
        TreeItem treeItem = tree.getItem(path);
        if (treeItem == null)
        {
            return tree.getItem(path, TreeItem.CreationMode.Create, false);
        }
        return treeItem;
    }



}
