/*
 * Wraps three lasers found under one root object so they can be switched on or off together.
 */
using UnityEngine;


internal class LaserSet {
	
	public GameItem_Laser laser1, laser2, laser3;
	
	public LaserSet(GameObject root) {
		 // Each laser is expected at the child path "LaserN/Laser" under the root.
		 laser1 = root.transform.Find("Laser1/Laser").GetComponent(typeof(GameItem_Laser)) as GameItem_Laser;
		 laser2 = root.transform.Find("Laser2/Laser").GetComponent(typeof(GameItem_Laser)) as GameItem_Laser;
		 laser3 = root.transform.Find("Laser3/Laser").GetComponent(typeof(GameItem_Laser)) as GameItem_Laser;
		
		if(laser1 == null || laser2 == null || laser3 == null) {
			// A missing laser is only logged, and only in debug builds.
			if (Debug.isDebugBuild) Debug.LogError("Black Phantom: Could not find lasers for laser set " + root.name);
		}
	}
	
	
	public void SetEnable(bool enable) {
		if(enable) {
			laser1.activate();
			laser2.activate();
			laser3.activate();
			
			// After activation, each laser is switched to its constant mode.
			laser1.MakeConstant();
			laser2.MakeConstant();
			laser3.MakeConstant();
			
		} else {
			laser1.deactivate();
			laser2.deactivate();
			laser3.deactivate();
		}
	}
	
}
