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
			Quaternion rotation = this.gameObject.transform.rotation;
			this.gameObject.transform.LookAt(target);
			if(dontChangeX || dontChangeY || dontChangeZ) {
				Quaternion tempToBeLockedRotation = new Quaternion(0,0,0,0);
				if(dontChangeX) {
					tempToBeLockedRotation.x = rotation.x;
				}
				if(dontChangeY) {
					tempToBeLockedRotation.y = rotation.y;
				}
				if(dontChangeZ) {
					tempToBeLockedRotation.z = rotation.z;
				}
				this.gameObject.transform.rotation = tempToBeLockedRotation;
				
			}
		}
	}
}
