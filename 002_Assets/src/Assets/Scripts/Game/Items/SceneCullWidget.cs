/// <summary>
/// Hides or shows a named object by disabling or enabling every MeshRenderer on it and its children
/// on "Hide" and "Show" events; the object is looked up with GameObject.Find on each event, so it
/// must be active then, and a miss only logs a warning in debug builds.
/// </summary>
public class SceneCullWidget : UnityEngine.MonoBehaviour
{
	public string objectName;

	public void OnSceneEvent (GameSceneEvent gameSceneEvent)
	{
		UnityEngine.GameObject go = null;
		UnityEngine.MeshRenderer[] meshRenderers;
		switch (gameSceneEvent.eventType) {
			case "Hide":
				go = UnityEngine.GameObject.Find (this.objectName);
				if (go) {
					meshRenderers = go.GetComponentsInChildren<UnityEngine.MeshRenderer>();
					foreach( UnityEngine.MeshRenderer mr in meshRenderers ){
						mr.enabled=false;
					}
				} else if (UnityEngine.Debug.isDebugBuild) {
					UnityEngine.Debug.LogWarning ("SceneCullWidget could not find object: " + this.objectName);
				}
				break;

			case "Show":
				go = UnityEngine.GameObject.Find (this.objectName);
				if (go) {
					meshRenderers = go.GetComponentsInChildren<UnityEngine.MeshRenderer> ();
					foreach (UnityEngine.MeshRenderer mr in meshRenderers) {
						mr.enabled = true;
					}
				} else if (UnityEngine.Debug.isDebugBuild) {
					UnityEngine.Debug.LogWarning ("SceneCullWidget could not find object: " + this.objectName);
				}
				break;
		}
	}
}
