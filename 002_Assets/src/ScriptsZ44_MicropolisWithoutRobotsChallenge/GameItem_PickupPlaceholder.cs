using UnityEngine;

[AddComponentMenu("Items/Pickup")]
public class GameItem_PickupPlaceholder : GameItem
{	
	public string pickupId;
	public bool  useRefParent;


	/// <summary>
	/// Spawns the configured pickup here and then always removes the placeholder. A missing pickup
	/// is only logged.
	/// </summary>
	void Start ()
	{
		GameObject pickup = null;
		
		// dispawn pickups already collected
		pickup = FacadeManager.dataFacade.pickupsFacade.spawnPickup( pickupId, transform.position );
		
		// handle if pickup not found
		if (pickup == null)
		{
			if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.LogError("Pickup \"" + pickupId + "\" specified by PickupPlaceholder not found");
		}
		
		// add placeholder's parent to parent to pickup.
		else if (useRefParent)
		{
			// The placeholder is about to be destroyed, so the pickup is attached to its parent
			// instead.
			pickup.transform.parent = transform.parent;
		}
		
		
		DestroyImmediate( gameObject );
	}
	
}
