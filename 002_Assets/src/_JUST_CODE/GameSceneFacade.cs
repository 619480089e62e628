/*
 * Wraps the scene manager fetched from the "gameSceneManager" child in init, with pass-through
 * methods for scene state, loading, events, registration and camera lookup. The trigger methods
 * refetch the manager if it is still null and skip the call when it remains null. The other
 * methods expect init to have run. Two small data holders, one for a scene event and one for an
 * event target, are declared alongside.
 */
using UnityEngine;
using System;

public class GameSceneFacade : TreeItem {

	private GameSceneManager gameSceneManager;
	
	public GameSceneFacade()
	{
	}

	public override void init()
	{
		// gameSceneManager is assigned only after base.init returns.
		base.init();
		
		gameSceneManager = (GameSceneManager)getItem("gameSceneManager");
	}
	
	public string currentSceneId
	{
		get { return gameSceneManager.currentSceneId; }
	}
	
	public GameStatsFacade gameStatsFacade
	{
		get { return gameSceneManager.gameStatsFacade; }
	}
	
	public void sceneLoaded()
	{
		gameSceneManager.sceneLoaded();	
	}
	
	public override void receiveEvent(TreeItem eventTreeItem)
	{
		gameSceneManager.receiveEvent(eventTreeItem);
	}
	
	public bool isGameScene()
	{
		return gameSceneManager.CurrentSceneIsGame;
	}
	
	public GameItemReference getGameItemReference(string name)
	{
		return (GameItemReference)gameSceneManager.gameItems.getItem(name);
	}
	
	public void loadScenePostAssetBundleLoad(AssetBundle assetBundle)
	{
		gameSceneManager.loadScenePostAssetBundleLoad(assetBundle);
	}
	
	public ThirdPersonController findPlayer()
	{
		return gameSceneManager.findPlayer();
	}
	
	public Camera findMainCamera()
	{
		// The as cast yields null when the referenced item is missing or is not a
		// GameItem_CameraManager, and the method then returns null.
		GameItem_CameraManager cameraManager = getGameItemReference("CameraManager").Value.GameItem as GameItem_CameraManager;
		
		if(cameraManager == null)
		{
			return null;
		}
		
		return cameraManager.GetCamera("Main Camera");
	}
	
	public Camera findSelectedCamera()
	{
		GameItem_CameraManager cameraManager = getGameItemReference("CameraManager").Value.GameItem as GameItem_CameraManager;
		
		if(cameraManager == null)
		{
			return null;
		}
		
		return cameraManager.GetSelectedCamera();
	}
	
	
	public void setEnablePlayerPlacement(bool enable)
	{
		gameSceneManager.PlayerPlacementEnabled = enable;
	}
	
	public void triggerGameSceneEvent(GameObject caller, string eventType)
	{
		if(gameSceneManager == null)
		{
			
			gameSceneManager = (GameSceneManager)getItem("gameSceneManager");
		}
		
		// Same as the typed overload with typeof(GameItem) as the type.
		if(gameSceneManager != null)
		gameSceneManager.triggerEvent(caller, eventType, typeof(GameItem));
	}
	
	public void triggerGameSceneEvent(GameObject caller, string eventType, Type type)
	{
		if(gameSceneManager == null)
		{
			
			gameSceneManager = (GameSceneManager)getItem("gameSceneManager");
		}
		
		if(gameSceneManager != null)
		gameSceneManager.triggerEvent(caller, eventType, type);
	}
	
	public void triggerGameSceneEvent(GameObject caller, string eventType, GameObject[] items)
	{
		if(gameSceneManager == null)
			gameSceneManager = (GameSceneManager)getItem("gameSceneManager");
		
		if(gameSceneManager != null)
		gameSceneManager.triggerEvent(caller, eventType, items);
	}
	
	public void parseObject(GameObject gameObject, string gameItemType)
	{
        gameSceneManager.parseObject(gameObject, gameItemType);
	}
	
	public void registerAnyObject(GameObject gameObject)
	{
		gameSceneManager.registerAnyObject(gameObject);
	}
}

/// <summary>
/// Pairs the object that raised an event with its event type.
/// </summary>
public class GameSceneEvent
{
	public GameObject caller;
	public string eventType;
	
	
	public GameSceneEvent(GameObject _caller, string _eventType)
	{
		caller = _caller;
		eventType = _eventType;
	}
}

/// <summary>
/// Serializable, so Unity can store and show instances in serialized script fields.
/// </summary>
[Serializable]
public class SceneEventTarget
{
    public GameObject[] receivers;	// just so reflections work properly
    public string eventToSend = string.Empty;
}
