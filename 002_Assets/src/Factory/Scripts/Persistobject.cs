/*
 * Keeps this component alive across scene loads through DontDestroyOnLoad.
 */
using UnityEngine;

public class PersistObject : MonoBehaviour {

	public bool persist;

	void Awake() {
		DontDestroyOnLoad(this);
	}
}
