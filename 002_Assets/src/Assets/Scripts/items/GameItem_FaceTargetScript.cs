/*
 * Each frame, turns the object to look at target, then copies any axis flagged dontChange back
 * from its rotation before LookAt.
 */
using UnityEngine;

public class GameItem_FaceTargetScript : GameItem {

	public Transform target ;
	
	public bool dontChangeX;
	public bool dontChangeY;
	public bool dontChangeZ;
	
	public void update(){
		Update();
	}
	
	void Update () {
		if(target != null && this.gameObject.active) {
			// The rotation is saved before LookAt so that locked axes can be restored from it.
			Quaternion rotation = this.gameObject.transform.rotation;
			this.gameObject.transform.LookAt(target);
			if(dontChangeX || dontChangeY || dontChangeZ) {
				Vector3 tempToBeLockedRotation = this.gameObject.transform.eulerAngles;
				if(dontChangeX) {
					tempToBeLockedRotation.x = rotation.eulerAngles.x;
				}
				if(dontChangeY) {
					tempToBeLockedRotation.y = rotation.eulerAngles.y;
				}
				if(dontChangeZ) {
					tempToBeLockedRotation.z = rotation.eulerAngles.z;
				}
				this.gameObject.transform.rotation = Quaternion.Euler(tempToBeLockedRotation);
				
			}
		}
	}
}
