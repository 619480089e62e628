/*
 * Waits delay seconds, then fades all children linearly to transparent over fadeTime and destroys
 * the object; with a fadeTime of 2, alpha is 0.5 after one second.
 */
using UnityEngine;

public class SimpleFade : MonoBehaviour {
	
	public float delay;
	public float fadeTime;
	private float originalFadeTime;
	
	void Start () {
		originalFadeTime = fadeTime;
	}
	
	void Update () {
		if(delay >= 0){
			delay -= Time.deltaTime;
		}else{
			fadeTime -= Time.deltaTime;
			float alpha = Mathf.Max(0, fadeTime/originalFadeTime);
			FacadeManager.setAlphaOnAllChildernOf(gameObject, alpha);
			if(alpha == 0){
				Destroy(gameObject);
			}
		}
		
	}
}
