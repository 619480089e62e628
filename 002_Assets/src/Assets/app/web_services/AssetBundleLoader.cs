using UnityEngine;

public class AssetBundleLoader : TreeItem
{
    public string url;
    public WWW www;
    
    private Coroutine loader;
    
    private AssetBundleInfo assetBundleInfo;
    
    private ReturnFunction onComplete;
    
    private bool isComplete;
	
	public AssetBundleLoader()
        : base()
    {

    }
    

    
    public void Init()
    {
    }
    
    public void loadAssetBundle(AssetBundleInfo info, ReturnFunction onComplete)
    {
        this.onComplete = onComplete;
        url = info.url;
        assetBundleInfo = info;
        isComplete = false;
        // doGameCache selects a plain request and keeps the loader registered afterwards.
        // Otherwise LoadFromCacheOrDownload is used, where a changed version number makes Unity
        // download the bundle again.
        if (info.doGameCache)
        {
            www = new WWW(info.url);
        }
        else
        {
            www = WWW.LoadFromCacheOrDownload(info.url, info.version);
        }
        
        loader = FacadeManager.kickStart.StartCoroutine(WaitForLoad());
    }

    public delegate void ReturnFunction(AssetBundle assets, string url);
    
    public System.Collections.IEnumerator WaitForLoad()
    {
        // Yielding the WWW suspends the coroutine until the request finishes.
        yield return www;
        onComplete(www.assetBundle, www.url);
        FacadeManager.kickStart.StopCoroutine (loader.ToString());
        isComplete = true;
        if (!assetBundleInfo.doGameCache)
        {
            FacadeManager.webServiceFacade.removeAssetBundleLoader(this);
        }
    }
    
    /// <summary>
    /// Reads www, so loadAssetBundle must have been called first.
    /// </summary>
    public bool isDone()
    {
        return www.isDone;
    }
    
    public float getProgress()
    {
        // Returns 1 only after the callback has run; a finished download before that still reads
        // 0.95.
        return isComplete ? 1.0f : Mathf.Min(www.progress, 0.95f); 
    }

    public class AssetBundleInfo
    {
        public string url;
        public int version;
        public bool doGameCache;
        
        public AssetBundleInfo(string url_, int version_, bool _doCache)
        {
            url = url_;
            version = version_;
            doGameCache = _doCache;
        }
    }
}
