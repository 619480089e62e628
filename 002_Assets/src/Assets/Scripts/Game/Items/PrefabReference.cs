/*
 * Stands in a scene for a prefab: Create instantiates it at this object's position, rotation and
 * scale, and subclasses override Create to configure the copy afterward. A PrefabInstance
 * component added here records the newest copy so other code can match it, and scene events reach
 * the copy through OnSceneEvent. In edit mode an EditorPrefabManager builds a preview that follows
 * this transform while selected.
 */
using UnityEngine;

[AddComponentMenu("Editor/Basic Prefab Reference")]
public class PrefabReference : MonoBehaviour {
	
	public GameObject prefab;
	public bool createOnAwake = true;
	public bool useRefParent;
		
	protected GameObject instance;
	private PrefabInstance retrievableInstance;
	
	public GameObject LastInstance{
		get{
			return instance;
		}
	}
	
	protected GameObject editorPrefab;
	
	void Awake(){
		if (createOnAwake)
		{
			Create();
		}
	}
	
	/// <summary>
	/// Every call makes a new copy, and instance and the PrefabInstance then point to the newest
	/// one; with no prefab, instance and the result become null.
	/// </summary>
	public virtual GameObject Create(){
		if(prefab!=null){
			if(retrievableInstance == null){
				retrievableInstance = (PrefabInstance) gameObject.AddComponent(typeof(PrefabInstance));
			}
			instance = (GameObject)Instantiate(prefab, transform.position, transform.rotation);
			retrievableInstance.instance = instance;
			// Scales multiply, so a prefab at scale 2 under a reference at 0.5 ends at 1.
			instance.transform.localScale = Vector3.Scale(instance.transform.localScale, transform.localScale);
			instance.transform.parent = transform;
			instance.name = gameObject.name;
			
			if(useRefParent)
				instance.transform.parent = transform.parent;
			
			
			return instance;
		}else{
			if(Debug.isDebugBuild) Debug.LogWarning("Could not create prefab "+gameObject.name+" because prefab = "+prefab);
		}
		instance = null;
		return null;
	}
	
	public void Spawn(PrefabReferenceSpawner spawner){
	  	spawner.AcceptSpawnedObject(Create());
	}
	
	protected void createEditorPrefab(){
		if(createOnAwake && prefab!=null && editorPrefab==null){
			EditorPrefabManager prefabManager = (EditorPrefabManager) FindObjectOfType(typeof(EditorPrefabManager));
			if(prefabManager==null) return;
			editorPrefab = prefabManager.createPrefab(prefab, transform);
		}
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		if(instance!=null){
			instance.SendMessage("OnSceneEvent", gameSceneEvent);
		}
		switch(gameSceneEvent.eventType){
			case "Create":
				Create();
				break;
		}
	}
	
	void OnDrawGizmos() {
		if(!Application.isPlaying){
			createEditorPrefab();
			if(editorPrefab==null){
				Gizmos.DrawSphere(transform.position, 0.05f);
			}
		}
	}
	
	void OnDrawGizmosSelected() {
		if(editorPrefab!=null){
			editorPrefab.transform.position = transform.position;
			editorPrefab.transform.rotation = transform.rotation;
			// Uses the same scale product as Create, so the preview matches the size of the
			// runtime copy.
			editorPrefab.transform.localScale = Vector3.Scale(transform.localScale, prefab.transform.localScale);
		}
	}
}
