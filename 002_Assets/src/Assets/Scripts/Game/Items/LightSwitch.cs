/*
 * Switches this object's own Light on or off on "Turn On" and "Turn Off" scene events, ignoring
 * all others.
 */
using UnityEngine;

[AddComponentMenu("Game Items/Light Switch")]
public class LightSwitch : MonoBehaviour {

	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		switch(gameSceneEvent.eventType){
			case "Turn On":
				if(light){ light.enabled = true; }
				break;
			case "Turn Off":
				if(light){ light.enabled = false; }
				break;
		}
	}
}
