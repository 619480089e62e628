/*
 * Gives the application its web service API, the signed-in state and asset bundle loading, with
 * the service addresses read from this item's children in the data tree.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVITIA.application;
using ZALVITIA.net.stateservice;

public class WebServiceFacade : TreeItem
{
	private List<AssetBundleLoader> assetBundleLoaders = new List<AssetBundleLoader>();
	
	public WebServiceFacade()
	{
	}
	
	// the service addresses are settings in the XML data
	public LegoAPI legoApi
	{
		get
		{
			// The state service and code validation addresses are copied into the static settings
			// on every read, before the API singleton is returned, so a changed setting takes
			// effect on the next access.
			ApplicationSettings.STATESERVICE_URL = getItem("stateServiceUrl").Value.String;
			ApplicationSettings.CODE_VALIDATION_URL = ValidateCode.ServiceUrl = getItem("codeValidationUrl").Value.String;
			return LegoAPI.Instance;
		}
	}
	
	public bool IsSignedIn
	{
		get { return AStateServiceRequest.IsSignedIn; }
	}
	
	public void loadAssetBundle(AssetBundleLoader.AssetBundleInfo info, AssetBundleLoader.ReturnFunction onComplete)
	{
		AssetBundleLoader loader = new AssetBundleLoader();
		// The list keeps a reference to each loader until removeAssetBundleLoader takes it out.
		assetBundleLoaders.Add(loader);
		loader.loadAssetBundle(info, onComplete);
	}
	
	public void removeAssetBundleLoader(AssetBundleLoader loader)
	{
		assetBundleLoaders.Remove(loader);
	}
	
	public void quit()
	{
		Application.Quit();
	}
}
