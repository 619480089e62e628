/*
 * Builds short pipe-separated event strings, URL-escapes them onto a fixed server prefix and sends
 * each as a POST request. A coroutine started on a shared host object logs the response in debug
 * builds, and access goes through a lazily created singleton.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

/// <summary>
/// Sends analytics calls through a PHP server proxy
/// </summary>
public class UnityAnalytics {
    string server = string.Empty;

    static UnityAnalytics instance = null;
    /// <summary>
    /// The constructor assigns instance itself, so the getter only has to construct one; any later
    /// direct construction replaces it.
    /// </summary>
    public static UnityAnalytics Instance {
        get { 
            if(instance == null)
            {
                new UnityAnalytics ();
            }
                
            return instance;
        }
    }

    public UnityAnalytics() {
        if(Debug.isDebugBuild) Debug.Log("UnityAnalytics - Initialized");
        server = "http://tracker.example/tracker.php?data=";
        instance = this;
    }

    void DoPost(string urlString) {
        WWWForm form = new WWWForm();
        // A non-empty form makes WWW issue a POST rather than a GET, while the payload itself
        // travels in the query string.
        form.AddField("x", "x");

        if(Debug.isDebugBuild) Debug.Log("Unity Analytics - Request sent: " + urlString);
        WWW www = new WWW(server + WWW.EscapeURL(urlString), form);
        FacadeManager.kickStart.StartCoroutine(WaitForRequest(www));
    }

    IEnumerator WaitForRequest(WWW www) {
        yield return www;

        // check for errors
        if (www.error == null) {
            if(Debug.isDebugBuild)Debug.Log("WWW Ok!: " + www.text);
        } else {
            if (Debug.isDebugBuild) Debug.Log("WWW Error: " + www.error);
        }
    }

    public void View() {
        DoPost("Viewed|view");
    }

    public void Play() {
        DoPost("Played|play");
    }

    public void Custom(string group, string value) {
        DoPost(group + "|" + value);
    }

    public void HeatMap(string group, double x, double y) {
        HeatMap(group, x, y, 0);
    }

    public void HeatMap(string group, double x, double y, double z) {

        // Invariant culture keeps dots as decimal separators, so x = 1.5, y = 2, z = 0 gives
        // "HEATMAP_group|1.5,2,0" on any locale.
        DoPost("HEATMAP_" + group + "|" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture) + "," + z.ToString(CultureInfo.InvariantCulture));
    }
}
