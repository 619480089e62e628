/*
 * Holds the lazily created singleton at the root of the tree, static shortcuts to its facade
 * items, and Unity hierarchy helpers. Startup runs in two steps. init creates the data facade and
 * its hardcoded and XML data services, then starts a timer. initTwo, called once the XML is
 * loaded, records the load time, reads the version, resolves the other facades through "lookUp."
 * entries, runs the inherited init and calls back into kickStart. The gameScene, audio, keyboard
 * and screen getters return null until initTwo has run, and setKickStart must come before initTwo.
 * The other static helpers walk GameObject hierarchies to set active state, layer or material
 * colour, and split long strings into chunked debug logs.
 */
using UnityEngine;
using System;
using System.Xml;
using System.IO;

public class FacadeManager : TreeItem
{
	public static FacadeManager _instance;
	/// <summary>
	/// Set by setKickStart and called at the end of initTwo, which throws if it is still null.
	/// </summary>
	public static KickStart kickStart;
	
	/// <summary>
	/// Holds the start timestamp after init, then the elapsed seconds once initTwo has run.
	/// </summary>
	private float initTime;
	public float buildNumber;
	
	// layers
	public static bool DO_SHOW_GIZMOS = true;
	public static int PLAYER_LAYER = 8;
	public static int PLAYER_PROJECTILE_LAYER = 13;
	public static int ENEMY_LAYER = 12;
	public static int ENEMY_PROJECTILE_LAYER = 14;
	public static int DEFAULT_AND_SELF_ONLY_LAYER = 22;

	// traces
	public static int SAVE_DATA_TRACE_LENGTH = 2800; // the max the debugger will allow at one time
	
	// Facades for easy tree item access
    private static WebServiceFacade _webServiceFacade;
    private static GameSceneFacade _gameSceneFacade;
    private static AudioFacade _audioFacade;
    private static KeyboardFacade _keyboardFacade;
    private static ScreenFacade _screenFacade;
    private static DataFacade _dataFacade;
    
	/// <summary>
	/// Every read goes through createInstance, so the first access creates the singleton.
	/// </summary>
	public static FacadeManager Instance
	{
        get {
            return createInstance();
        }
    }
	
	public static WebServiceFacade webServiceFacade
	{
        get {
        	// Resolved on first use rather than in initTwo: the "lookUp.WebServiceFacade" item
        	// holds the path of the facade, and the result is cached in _webServiceFacade for
        	// later calls.
        	WebServiceFacade webServiceFacade =  _webServiceFacade == null ? (WebServiceFacade)Instance.getItem(Instance.getItem("lookUp.WebServiceFacade").Value.String) : _webServiceFacade;
        	
        	_webServiceFacade = webServiceFacade;
        	return webServiceFacade;
        }
    }
	
	public static GameSceneFacade gameSceneFacade
	{
        get {
            return _gameSceneFacade;
        }
    }

	public static AudioFacade audioFacade
	{
        get {
            return _audioFacade;
        }
    }
	
	public static KeyboardFacade keyboardFacade
	{
        get {
            return _keyboardFacade;
        }
    }
	
	public static ScreenFacade screenFacade
	{
        get {
            return _screenFacade;
        }
    }
	
	public static DataFacade dataFacade
	{
        get {
            return _dataFacade;
        }
    }
	
	/// <summary>
	/// Creates the instance only when none exists; every later call returns the same object.
	/// </summary>
	public static FacadeManager createInstance()
	{
        if (_instance == null)
		{

			_instance = new FacadeManager();
        }

        return _instance;
    }
	
	public FacadeManager()
	{	
    }
	

	/// <summary>
	/// Sets up view item.
	/// </summary>
	public override void init()
	{
		// The data items are requested with CreationMode.Create and a class name, unlike the
		// initTwo facades, which are resolved through lookUp entries.
		_dataFacade = (DataFacade)getItem("facades.dataFacade",TreeItem.CreationMode.Create,false,"DataFacade");
		_dataFacade.getItem("dataServicesFacade",TreeItem.CreationMode.Create,false,"DataServicesFacade");
		_dataFacade.getItem("dataServicesFacade.HardcodedData",TreeItem.CreationMode.Create,false,"HardcodedData").init();
		
		// The timer starts just before XMLData.init, so the value logged in initTwo measures the
		// XML load.
		initTime = Time.realtimeSinceStartup;
		_dataFacade.getItem("dataServicesFacade.XMLData",TreeItem.CreationMode.Create,false,"XMLData").init();
    }
	
	// called for init that requires xml data to be loaded
	public void initTwo()
	{
		initTime = Time.realtimeSinceStartup - initTime;
		
        if(Debug.isDebugBuild)
            Debug.Log("Time taken to initialise xmls: " + initTime);
        
		buildNumber = getItem("config.version").Value.Float;
		// Each lookUp entry holds, as its string value, the path of the facade item, which a
		// second getItem call fetches.
		_keyboardFacade = (KeyboardFacade)getItem(getItem("lookUp.KeyboardFacade").Value.String);
		_gameSceneFacade = (GameSceneFacade)getItem(getItem("lookUp.GameSceneFacade").Value.String);
		_audioFacade = (AudioFacade)getItem(getItem("lookUp.AudioFacade").Value.String);
		_screenFacade = (ScreenFacade)getItem(getItem("lookUp.ScreenFacade").Value.String);
		
		base.init();
		
		// A timescale of 1 is normal speed; quit resets it the same way.
		Time.timeScale = 1;
		
		// Hands control back to KickStart once every facade field is filled.
		kickStart.StartTwo();
	}
	
	public void setKickStart(KickStart kickStart)
	{
		FacadeManager.kickStart = kickStart;	
	}

	/// <summary>
	/// A delegate from KickStart.OnGUI for our screen to 
	/// display our loading text
	/// </summary>
	public static void onGUI()
	{	
		// Throws if called before initTwo has assigned _screenFacade.
		_screenFacade.onGUI();
	}
	
	public static void quit()
	{
		Time.timeScale = 1;
		// Goes through the lazy webServiceFacade getter, because initTwo never assigns that
		// facade.
		webServiceFacade.quit();	
	}

	public string stringFromXML(XmlDocument xmlDoc)
	{
		
		StringWriter sw = new StringWriter();
        XmlTextWriter xtw = new XmlTextWriter(sw);

        // WriteTo serialises the whole document through the XmlTextWriter into the StringWriter
        // buffer.
        xmlDoc.WriteTo(xtw);
		
		return sw.ToString();
	}
	
	public void traceXML(XmlDocument xmlDoc, string tracePrefix)
	{
		traceBigString( stringFromXML(xmlDoc), tracePrefix);
	}
	
	public void traceBigString(string bigString, string tracePrefix)
	{
		// trace becomes useless with big xml traces without this check
		int pos = 0;
		
		// Example: a 6000-character string logs 0 to 2800, 2800 to 5600 and 5600 to 6000. An empty
		// string logs nothing.
		while(pos < bigString.Length )
		{
			// The last chunk can be shorter than SAVE_DATA_TRACE_LENGTH, so Substring(pos) avoids
			// reading past the end.
			if( bigString.Length < (pos + SAVE_DATA_TRACE_LENGTH) )
			{
				if(Debug.isDebugBuild)
		            Debug.Log( tracePrefix + pos + " to " + bigString.Length + "[" + bigString.Substring(pos) + "]");
			}
			else
			{
				if(Debug.isDebugBuild)
		            Debug.Log( tracePrefix + pos + " to " + (pos + SAVE_DATA_TRACE_LENGTH) + "[" + bigString.Substring(pos, SAVE_DATA_TRACE_LENGTH) + "]");
			}
			
			pos +=  SAVE_DATA_TRACE_LENGTH;
		}
	}
	
	// these work whereas dispatchEvent doesn't due to it being an inherited function
	public void publicDispatchEvent(string newEvent)
	{ 
		dispatchEvent(newEvent);
	}
	
    public void publicDispatchEvent(TreeItem newEvent)
	{ 
		dispatchEvent(newEvent);
	}
    
    /// <summary>
    /// Defaults to not duplicating a behaviour that is already present.
    /// </summary>
    public static void createMonoBehaviorOnObjectFromTreeItem(GameObject objectToAddScriptTo, TreeItem scriptInfo)
	{
		createMonoBehaviorOnObjectFromTreeItem(objectToAddScriptTo, scriptInfo, false);
	}
	
	public static void createMonoBehaviorOnObjectFromTreeItem(GameObject objectToAddScriptTo, TreeItem scriptInfo, bool ifAlreadyExistsDoDuplicate)
	{
		TreeItemToMono.createMonoBehaviorOnObjectFromTreeItem(objectToAddScriptTo, scriptInfo, ifAlreadyExistsDoDuplicate);
	}
	
	// set enabling and disabling for an object and all its children
	public static void setActiveOnGameObejctAndChildren(GameObject gameObject, bool isActive)
	{
		if(gameObject == null) return;
		
		// Recursion covers every descendant, depth first. A null object stops only its own branch.
		gameObject.active = isActive;
			
		for(int i = 0; i < gameObject.transform.childCount; i++ )
		{
			FacadeManager.setActiveOnGameObejctAndChildren(gameObject.transform.GetChild(i).gameObject, isActive);
		}
	}

	// set a layer for an object and all its children
	public static void setLayerOnGameObejctAndChildren(GameObject gameObject, int layer)
	{
		if(gameObject == null) return;
		
		// Same depth-first walk as the active-state helper, applied to layers.
		gameObject.layer = layer;
			
		for(int i = 0; i < gameObject.transform.childCount; i++ )
		{
			FacadeManager.setLayerOnGameObejctAndChildren(gameObject.transform.GetChild(i).gameObject, layer);
		}
	}
	
	public static void setAlphaOnAllChildernOf(GameObject gObject, float alpha)
	{
		// Only the alpha of this colour is used, because justDoAlpha is true and the black RGB is
		// ignored.
		setColourOnAllChildernOf(gObject, new Color(0,0,0,alpha),true);
	}
	
	public static void setColourOnAllChildernOf(GameObject gObject, Color colour)
	{
		setColourOnAllChildernOf(gObject, colour,false);
	}
	
	public static void setColourOnAllChildernOf(GameObject gObject, Color colour, bool justDoAlpha)
	{
		Component[] rend = gObject.GetComponentsInChildren(typeof( MeshRenderer ));
		
		// MeshRenderers take priority: SkinnedMeshRenderers are coloured only when the subtree has
		// no MeshRenderer at all.
		if(rend != null && rend.Length > 0)
		{
	    	// Renderer.materials returns per-renderer material instances, so shared material
	    	// assets are left unchanged.
	    	foreach (MeshRenderer r in rend)  
				setColourOnMaterials(r.materials, colour, justDoAlpha);
		}
		else
		{
			rend = gObject.GetComponentsInChildren(typeof( SkinnedMeshRenderer ));
			
			if(rend != null)
			{
		    	foreach (SkinnedMeshRenderer r in rend) 
					setColourOnMaterials(r.materials, colour, justDoAlpha);
			}	
		}
	}
	
	public static void setColourOnMaterials(Material[] materials, Color colour, bool justDoAlpha)
	{
    	foreach (Material mat in materials) 
		{
			// Black is the base when a material has neither property. _TintColor overrides _Color
			// when both exist.
			Color matColour = Color.black;
			
			// NOTE: requires at least on material in the renderer to have a set colour, otherwise
			//		 will not work
			
			if(mat.HasProperty("_Color"))
				matColour = mat.GetColor("_Color");
			
			if(mat.HasProperty("_TintColor"))
				matColour = mat.GetColor("_TintColor");

			// Example: base (1,0,0,1) with alpha 0.5 becomes (1,0,0,0.5); without justDoAlpha the
			// passed colour replaces the base entirely.
			if(justDoAlpha)
			{				
				matColour.a = colour.a;
			}
			else
			{
				matColour = colour;
			}
				
			// The result is written to whichever of the two properties exist, so a material with
			// both gets the same value in each.
			if(mat.HasProperty("_Color"))
				mat.SetColor ("_Color", matColour);

			if(mat.HasProperty("_TintColor"))
				mat.SetColor ("_TintColor", matColour);
		}
	}
}
