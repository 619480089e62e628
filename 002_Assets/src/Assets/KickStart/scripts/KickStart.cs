/*
 * Boots the game from the first scene. It survives scene loads, registers itself with
 * FacadeManager and starts that manager's initialisation. Until StartTwo runs, Update and OnGUI
 * only show a loading label. After StartTwo, it loads the pending asset bundles, sends the first
 * flow event, and from then on drives the facades each frame. It also instantiates and destroys
 * objects for callers that are not MonoBehaviours, and lays out debug previews.
 */
using UnityEngine;
using System.Collections.Generic;

// the boot scene's one object: starts the facades and drives them every frame
public class KickStart : MonoBehaviour
{
	public TextAsset[] xmls;
	public List<Object[]> allAssets = new List<Object[]>();
	
	private bool isStarted = false;
	
	void Start()
	{
		// Without this, the object that drives the facades every frame would be destroyed on the
		// first scene change.
		DontDestroyOnLoad(gameObject);
		
		FacadeManager.Instance.setKickStart(this);
		FacadeManager.Instance.init();
	}
	
	// called by FacadeManager.initTwo once the xml is loaded and the facades are initialised
	public void StartTwo()
	{
		if (Debug.isDebugBuild) Debug.Log("KickStart: starting game");
		isStarted = true;
		
		// Calls loadNextAssetBundle until it returns false, so the bundle loading runs before the
		// flow event is dispatched.
		while (FacadeManager.dataFacade.itemProviderFacade.parserFacade.assetBundleParserFacade.loadNextAssetBundle()) {}
		FacadeManager.Instance.publicDispatchEvent("Global.directFlow");
	}
	
	void Update()
	{
		if (isStarted) FacadeManager.Instance.Update();
	}
	
	void OnGUI()
	{
		if (isStarted)
			FacadeManager.onGUI();
		else
			GUI.Label(new Rect(Screen.width / 2 - 50, Screen.height / 2 - 10, 100, 20), "Loading...");
	}
	
	void OnLevelWasLoaded(int level)
	{
		// Scene-loaded notifications that arrive before StartTwo are ignored.
		if (isStarted) FacadeManager.gameSceneFacade.sceneLoaded();
	}
	
	public Object createObject(Object prefab)
	{
		return Instantiate(prefab);
	}
	
	public void destroyObject(GameObject objectToDestroy)
	{
		Destroy(objectToDestroy);
	}
	
	public void displayAllLegoPeices(Vector3 position)
	{
		foreach (TreeItem piece in FacadeManager.Instance.getItem("prototypes.legoPeicesDebug").items)
		{
			if (piece.Value.GameObject == null) continue;
			Instantiate(piece.Value.GameObject, position, Quaternion.identity);
			// Previews are spaced 2 units apart along x, e.g. the third one sits at the start x
			// plus 4.
			position.x += 2.0f;
		}
	}
	
	public void displayAllHeroItems(Vector3 position)
	{
		foreach (HeroItem heroItem in FacadeManager.dataFacade.heroItemFacade)
		{
			GameObject heroItemObject = heroItem.getHeroItemGameObject(string.Empty);
			if (heroItemObject == null) continue;
			heroItemObject.transform.position = position;
			position.x += 2.0f;
		}
	}
}
