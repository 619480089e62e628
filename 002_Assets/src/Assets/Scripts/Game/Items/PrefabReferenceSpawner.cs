/*
 * Spawns copies through a PrefabReference, either on a randomized timer or on scene events, then
 * places, flings, registers and optionally parents each copy. Spawn sends "Spawn" to the reference
 * object, whose Spawn calls back AcceptSpawnedObject with the new copy. Every spawned copy joins
 * the SenderList, so listed objects, their recorded instances or the copies themselves can trigger
 * further spawns through "Force Spawn" and "Spawn" events.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SenderList{
	public List<GameObject> senders = new List<GameObject>();
	
	/// <summary>
	/// Matches the sender itself or the instance recorded on a listed object's PrefabInstance; null
	/// entries are skipped.
	/// </summary>
	public bool FindSender(GameObject sender){
		foreach(GameObject s in senders){
			if(s!=null){
				if(sender == s){
					return true;
				}
				PrefabInstance pi = (PrefabInstance) s.GetComponent(typeof(PrefabInstance));
				if(pi!=null && pi.instance == sender){
					return true;
				}
			}
		}
		return false;
	}
}

public class PrefabReferenceSpawner : MonoBehaviour {
	
	public GameObject prefabReference;
	public Transform flingTarget;
	public bool autoSpawn = true;
	public int spawnRatePerMinute = 6;
	public float spawnRateVariance = 0.5f;
	public int autoSpawnLimit;
	public GameObject spawnParent;
	public float flingPower = 1;
	public SenderList senderList = new SenderList();
	
	private bool lastAutoSpawn;
	private float spawnDelay;
	private float spawnTimer;
	private float spawnCount;
	private GameObject lastSpawnedObject;
	
	private Vector3 flingScale;
	
	public GameObject LastSpawnedObject{ 
		get{
			return lastSpawnedObject;
		}
	}
	
	public void Spawn(){
		if(prefabReference!=null){
			prefabReference.SendMessage("Spawn", this);
		}
	}
	
	public void AcceptSpawnedObject(GameObject prefab){
		 // Added before the null check, so even a failed spawn leaves an entry, which FindSender
		 // then skips.
		 senderList.senders.Add(prefab);
		 lastSpawnedObject = prefab;
 		 if(prefab==null){
			if(Debug.isDebugBuild) Debug.LogWarning("AcceptSpawnedObject: null");
			return;
		 }
		 prefab.transform.position = transform.position;
		 prefab.SendMessage("Fling", FlingVelocity, SendMessageOptions.DontRequireReceiver);
		 FacadeManager.gameSceneFacade.registerAnyObject(prefab);
		 if(spawnParent != null){
			prefab.transform.parent = spawnParent.transform;
		 }
	}
	
	public Vector3 FlingVelocity{
		get{
			if(flingTarget==null) return Vector3.zero;
			// Offset to the target times flingPower: a target 4 units ahead with power 1.5 gives a
			// velocity of 6 toward it.
			return Vector3.Scale(flingTarget.position - transform.position, flingScale);
		}
	}
	
	private void Start(){
		FacadeManager.gameSceneFacade.registerAnyObject(gameObject);
		flingScale = new Vector3(flingPower, flingPower, flingPower);
		CalculateNewSpawnDelay();
		if (flingTarget){
			transform.LookAt(flingTarget);
		}
	}
	
	private void CalculateNewSpawnDelay(){
		if (autoSpawn && spawnRatePerMinute > 0){
			// The base delay is 60 / rate, and the variance spreads it by up to that fraction
			// either way, so 6 per minute with 0.5 gives between 5 and 15 seconds.
			spawnDelay = 60f / (float) spawnRatePerMinute;
			spawnDelay += ((Random.value - 0.5f) * 2) * spawnRateVariance * spawnDelay;
			spawnTimer = 0;
		}
	}

	private void Update(){
		if(lastAutoSpawn == true && autoSpawn==false){
			if(Debug.isDebugBuild) Debug.Log("AutoSpawn was disabled on: "+gameObject.name);
		}
		lastAutoSpawn = autoSpawn;
		if (autoSpawn && spawnRatePerMinute > 0){
			spawnTimer += Time.deltaTime;
			if (spawnTimer > spawnDelay){
				CalculateNewSpawnDelay();
				Spawn();
				spawnCount ++;
				// With a limit of 3, the third timed spawn turns autoSpawn off; a limit of 0 means
				// no limit here.
				if (autoSpawnLimit > 0 && spawnCount >= autoSpawnLimit){
					if(Debug.isDebugBuild) Debug.Log("Deactivating "+name+", spawned "+spawnCount+" of "+prefabReference.gameObject.name);
					autoSpawn = false;
				}
			}
		}
	}
	
	private void OnDrawGizmos() {
		if(flingTarget==null){
			return;
		}
		transform.LookAt(flingTarget);
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(transform.position, 0.2f);
		GizmosPlus.DrawArrow(transform.position, transform.forward, transform.right, 0.2f, 0.35f, 0.8f, (flingTarget.position - transform.position).magnitude);
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		if(Debug.isDebugBuild) Debug.Log(name+" got event: "+gameSceneEvent.eventType);
		switch(gameSceneEvent.eventType){
			case "Activate":
				autoSpawn = true;
				// A zero delay lets the first timed spawn happen on the next frame.
				spawnDelay = 0;
				spawnTimer = 0;
				spawnCount = 0;
				break;
				
			case "Force Spawn":
				if(senderList.FindSender(gameSceneEvent.caller)){
					Spawn();
				}
				break;
				
			case "Spawn":
				// Event spawns share the count with timed ones and are capped by autoSpawnLimit,
				// so a limit of 0 blocks them all.
				if(spawnCount < autoSpawnLimit){
					if(senderList.FindSender(gameSceneEvent.caller)){
						Spawn();
						spawnCount ++;
					}
				}
				break;
				
			case "Deactivate":
				if(Debug.isDebugBuild) Debug.Log("Deactivating "+name+", spawned "+spawnCount+" of "+prefabReference.gameObject.name);
				autoSpawn = false;
				spawnCount = 0;
				break;
		}
	}
}
