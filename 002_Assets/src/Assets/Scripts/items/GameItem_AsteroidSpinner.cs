/*
 * Drops asteroids from a set of spawner objects at a rate picked by stage events. receiveEvent
 * sets the interval and the on/off flag, and Update adds up time and spawns one asteroid, thrown
 * toward that spawner's fling target, whenever the interval passes. init2 must resolve the prefab
 * and spawners first; without an asteroid reference the spinner marks itself broken and never
 * fires.
 */
using UnityEngine;

public class GameItem_AsteroidSpinner : GameItem {

	/// <summary>
	/// Seconds between asteroids for each stage.
	/// </summary>
	private static float STAGE_ONE = 2f;
	private static float STAGE_TWO = 1f;
	private static float STAGE_THREE = .5f;
	
	public GameObject asteroidReference;
	private PrefabReference asteroidPrefabReference;
	public GameObject[] prefabReferenceSpawners;
	private PrefabReferenceSpawner[] spawners;
	public float currentInterval = 0;
	public float currentTime = 0;
	public bool doDropAsteroids = false;
	
	private bool broken = false;//for when designers forget to set a reference in the editor
	
	public override void init (TreeItem treeItemReference)
	{
		base.init (treeItemReference);
		init2();
	}
	
	/// <summary>
	/// Public so it can run apart from init; spawners[i] pairs with prefabReferenceSpawners[i].
	/// </summary>
	public void init2 ()
	{
		if(asteroidReference == null){
			if (Debug.isDebugBuild)Debug.LogWarning("Asteroid Reference Is Null!!");
			broken = true;
			return;
		}
		asteroidPrefabReference = asteroidReference.GetComponent<PrefabReference>();
		spawners = new PrefabReferenceSpawner[prefabReferenceSpawners.Length];
		for(int i = 0;i<prefabReferenceSpawners.Length;i++){
			spawners[i] = prefabReferenceSpawners[i].GetComponent(typeof(PrefabReferenceSpawner)) as PrefabReferenceSpawner;	
		}
	}
		
	
	public override void receiveEvent(TreeItem treeItem){
		switch(treeItem.getItem("event").Value.String){
			// Each stage event resets the timer, so the first asteroid comes a full interval
			// later.
			case "stageThree":
					currentInterval =  STAGE_THREE;
					currentTime = 0f;
					doDropAsteroids = true;
				break;
			case "stageTwo":
					currentInterval =  STAGE_TWO;
					currentTime = 0f;
					doDropAsteroids = true;
				break;
			case "stageOne":
					currentInterval =  STAGE_ONE;
					currentTime = 0f;
					doDropAsteroids = true;
				break;
			
			// Pausing keeps the interval and the elapsed time, so resuming continues where it
			// stopped.
			case "pauseFiring":
				doDropAsteroids = false;
				break;
			case "resumeFiring":
				doDropAsteroids = true;
				break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (broken){
			return;	
		}
		if(doDropAsteroids == false){
			return;	
		}
		currentTime += Time.deltaTime;

		// The timer resets to zero and not by subtracting the interval, so leftover time is
		// dropped: with 0.3 s frames and a 1 s interval, spawns come every 1.2 s.
		if (currentTime >= currentInterval){
			currentTime = 0f;
			int i = Mathf.FloorToInt(Random.value*prefabReferenceSpawners.Length);
			GameObject asteroid = (GameObject)Instantiate(asteroidPrefabReference.prefab,
				prefabReferenceSpawners[i].transform.position, 		
				prefabReferenceSpawners[i].transform.rotation);
			Rigidbody rb = asteroid.GetComponent<Rigidbody>();
			// The velocity equals the offset to the fling target, so at that speed the asteroid
			// would cover the offset in one second.
			rb.velocity = spawners[i].flingTarget.position - spawners[i].transform.position;
			
		}
	}
}
