/*
 * Drives asset loading. init parses the assets held by kickStart and counts the configured
 * bundles. Each loadNextAssetBundle call then advances to one config.fileLocation entry whose id
 * ends in ASSET_BUNDLE. Ordinary bundles are fetched through webServiceFacade and parsed on
 * arrival. Level bundles are only queued, and loadLevelBundle fetches them later, keeping one
 * level bundle loaded at a time and passing it to the scene facade once parsed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class AssetBundleParserFacade : TreeItem
{
	private AssetBundle currentLevel;
	private string currentLevelBundleURL;
	private List<AssetBundleLoader.AssetBundleInfo> levelAssetBundles = new List<AssetBundleLoader.AssetBundleInfo>();
	private int currentLevelIndex = -1;
	/// <summary>
	/// Created on first use and never reset, so once every entry is consumed, later calls keep
	/// returning false.
	/// </summary>
	private IEnumerator fileLocations = null;
	
	private int totalNumAssetBundles = 0;
	public int TotalNumAssetBundles { get { return totalNumAssetBundles; } }
	
	
	public override void init()
	{
		foreach (UnityEngine.Object[] objects in FacadeManager.kickStart.allAssets)
		{
			AssetBundleParser assetBundleParser = new AssetBundleParser();
			assetBundleParser.parseObjectBundle(objects, true);
		}
		
		// Count up total asset bundles for loading progress bar
		foreach (TreeItem fileLocation in FacadeManager.Instance.getItem("config.fileLocation").items)
			if (fileLocation.getId().EndsWith("ASSET_BUNDLE"))
				totalNumAssetBundles += 1;
	}
	
	
	/// <summary>
	/// Returns true once per bundle entry found and false when the entries run out, so callers loop
	/// on it, with TotalNumAssetBundles as the progress total.
	/// </summary>
	public bool loadNextAssetBundle()
	{
		if (fileLocations == null)
		{
			fileLocations = FacadeManager.Instance.getItem("config.fileLocation").items.GetEnumerator();
		}
		
		if (!fileLocations.MoveNext())
			return false; // iteration completed.
		
		TreeItem fileLocationInfo = fileLocations.Current as TreeItem;
		bool foundAssetBundle = false;
		do
		{
			if (fileLocationInfo.getId().EndsWith("ASSET_BUNDLE"))
			{
				TreeItem levelItem = fileLocationInfo.getItem("level");
				TreeItem versionItem = fileLocationInfo.getItem("version");
				TreeItem doGameCacheItem = fileLocationInfo.getItem("doGameCache");
				// Caching is requested only when doGameCache exists and is true; version defaults
				// to 0 when absent.
				bool getFromCache = doGameCacheItem != null && doGameCacheItem.Value.Bool;
				int version = 0;
				if (versionItem != null)
				{
					version = versionItem.Value.Int;
				}
				AssetBundleLoader.AssetBundleInfo assetInfo = new AssetBundleLoader.AssetBundleInfo(fileLocationInfo.Value.String, version, getFromCache);
				
				// Level bundles are indexed in the order their entries are reached, so
				// loadLevelBundle can only use levels this loop has already passed.
				if (levelItem != null && levelItem.Value.Bool)
				{
					levelAssetBundles.Add(assetInfo);
				}
				else
				{
					FacadeManager.webServiceFacade.loadAssetBundle(assetInfo, parseAssetBundle);
				}
				
				foundAssetBundle = true;
			}
			else
			{
				if (!fileLocations.MoveNext())
					return false; // iteration completed.
					
				fileLocationInfo = fileLocations.Current as TreeItem;
			}
		}
		while(!foundAssetBundle);
		
		return true;
	}
	
	public void loadLevelBundle(int level)
	{
		if (level < 0 || level >= levelAssetBundles.Count)
		{
			if (Debug.isDebugBuild) Debug.LogWarning("Cannot load level bundle for non-existent level index " + level);
			return;
		}
		// The same index reuses the stored bundle and re-parses it instead of fetching it again.
		if (currentLevelIndex == level)
		{
			parseLevelAssetBundle(currentLevel, currentLevelBundleURL);
			if (Debug.isDebugBuild) Debug.Log("Level was not unloaded, as it is the same level as the last one.");
		}
		else
		{
			if(currentLevel != null) 
			{
				if (Debug.isDebugBuild) Debug.Log("Level unloaded [" + currentLevelIndex + "]");
				// Unload(true) also destroys the objects loaded from the previous level bundle
				// before the new one is requested.
				currentLevel.Unload(true);
			}
			else if (Debug.isDebugBuild) Debug.Log("Level was not unloaded, as it is null.");
			
			FacadeManager.webServiceFacade.loadAssetBundle(levelAssetBundles[level], parseLevelAssetBundle);
			
			// Recorded at request time, while currentLevel and its URL are filled only when the
			// load callback runs.
			currentLevelIndex = level;
		}
	}
	
	public void parseAssetBundle(AssetBundle assets, string url)
	{
		AssetBundleParser assetBundleParser = new AssetBundleParser();
		assetBundleParser.parseAssetBundle(assets, url);		
	}
	
	private void parseLevelAssetBundle(AssetBundle assets, string url)
	{
		if (Debug.isDebugBuild) Debug.Log("Level Asset Bundle Loaded.");
		
		AssetBundleParser assetBundleParser = new AssetBundleParser();
		assetBundleParser.parseAssetBundle(assets, url);
		
		// Kept so a repeat loadLevelBundle of the same index can re-parse it, and the next
		// different level can unload it.
		currentLevel = assets;
		currentLevelBundleURL = url;
		
		FacadeManager.gameSceneFacade.loadScenePostAssetBundleLoad(currentLevel);
	}
}
