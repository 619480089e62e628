/*
 * On Start, spawns the pickup named pickupId at this position and sets its secret number when
 * positive, so the pickup checks whether it was already found. It optionally moves the pickup
 * under this placeholder's parent, then destroys the placeholder.
 */
using UnityEngine;

[AddComponentMenu("Items/SecretPickup")]
public class GameItem_SecretPickupPlaceholder : GameItem 
{
	public string pickupId;
	public int secretPickupNumber;
	public bool useRefParent;

	// Use this for initialization
	void Start ()
	{
		GameObject pickup = FacadeManager.dataFacade.pickupsFacade.spawnPickup(pickupId, transform.position);
		
		if(pickup == null) {
			if(Debug.isDebugBuild) Debug.LogError("Secret pickup \""+pickupId+"\" specified by SecretPickupPlaceholder not found");
		} else if(secretPickupNumber > 0) {
			GameItem_Pickup  comp = (GameItem_Pickup)pickup.GetComponent("GameItem_Pickup");
			comp.secretID = secretPickupNumber;
			comp.checkIfHasBeenFound();
		}
		
		if(useRefParent && pickup != null){
			pickup.transform.parent = transform.parent;
		}
		 
		// The placeholder is removed whether or not the spawn succeeded.
		DestroyImmediate(gameObject);//done
	}
}
