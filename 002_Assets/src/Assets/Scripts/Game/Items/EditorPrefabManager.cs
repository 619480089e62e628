using UnityEngine;

//Makes the previews of referenced prefabs that PrefabReference shows in the editor
public class EditorPrefabManager : MonoBehaviour
{
	public GameObject createPrefab(GameObject prefab, Transform at)
	{
		return (GameObject)Instantiate(prefab, at.position, at.rotation);
	}
}
