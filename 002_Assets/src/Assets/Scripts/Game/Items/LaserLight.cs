/*
 * Turns the child light named "Laser Light" on while at least one listed laser reports IsOn, and
 * off when all are off; an empty list leaves the light as it is.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaserLight : MonoBehaviour {
	
	private Light laserLight;
	public List<GameItem_Laser> lasers = new List<GameItem_Laser>();
	
	private void Start () {
		laserLight = transform.Find("Laser Light").light;
		if(laserLight==null && Debug.isDebugBuild){
			Debug.LogError(name+": could not find laser light");
		}
	}
	
	private void Update(){
		if(lasers.Count==0 || laserLight==null){
			return;
		}
		bool areOff = true;
		foreach(GameItem_Laser currLaser in lasers){
			if(currLaser.IsOn()){
				areOff = false;
				break;
			}
		}
		laserLight.enabled = !areOff;
	}
}
