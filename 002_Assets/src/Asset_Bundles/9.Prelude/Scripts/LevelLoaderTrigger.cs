/*
 * Polls the player's distance in a coroutine started from Start. Once the distance falls below
 * triggerDistance, it turns off player placement, begins loading levelToLoad asynchronously and
 * stops polling.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Triggers/Level Load Trigger")]
public class LevelLoaderTrigger : MonoBehaviour 
{
	private Transform target;
	
	public float triggerDistance = 10.0f;
	public string levelToLoad;
	
	void Start () 
	{
		target = FacadeManager.gameSceneFacade.findPlayer().gameObject.transform;
		StartCoroutine("CheckForTarget");
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	IEnumerator CheckForTarget () {
	        // Each pass waits half a second plus one more frame; the loop ends if the component is
	        // disabled when it checks.
	        while (enabled) {
	            // Check for target every 0.5 seconds, no need to every frame
	            yield return new WaitForSeconds (0.5f);
	
	            if (Vector3.Distance(target.position, transform.position) < triggerDistance) {
	                FacadeManager.gameSceneFacade.setEnablePlayerPlacement(false);
	                Application.LoadLevelAsync(levelToLoad);
	                yield break;
	            }

	            yield return null;
	        }
	}
	
	void OnDrawGizmosSelected () 
	{
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(this.transform.position, triggerDistance);
    }
}
