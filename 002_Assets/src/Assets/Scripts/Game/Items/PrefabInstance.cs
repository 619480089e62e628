using UnityEngine;

//Component that is added onto a GameItem when instantiated from a prefab
public class PrefabInstance : MonoBehaviour {
	
	/// <summary>
	/// Set by PrefabReference.Create. SenderList uses it to accept a spawned instance as a sender.
	/// </summary>
	public GameObject instance;
}
