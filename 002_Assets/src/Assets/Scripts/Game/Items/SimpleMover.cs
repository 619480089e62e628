/*
 * Moves the object back and forth between its start position and targetPosition, taking time
 * seconds each way with smoothstep easing that slows it at both ends.
 */
using UnityEngine;

public class SimpleMover : MonoBehaviour {
	
	public Transform targetPosition;
	public float time;
	
	private Vector3 originalPosition;
	private float timer;
	private float dir = 1;
	
	void Start () {
		timer = 0;
		dir = 1;
		originalPosition = transform.position;
	}
	
	void Update () {
		timer += dir*Time.deltaTime;
		float lerpAmount = timer/time;
		if(lerpAmount > 1){
			lerpAmount = 1;
			dir = -1;
		}else if(lerpAmount < 0){
			lerpAmount = 0;
			dir = 1;
		}
		transform.position = Vector3.Lerp(originalPosition, targetPosition.position, Mathf.SmoothStep(0, 1, lerpAmount));
	}
}
