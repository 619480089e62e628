/*
 * Replaces this placeholder with a spawned blueprint pickup: it copies the blueprint name and
 * number onto the pickup before calling checkIfHasBeenFound, optionally gives the pickup this
 * object's parent, then destroys the placeholder at once.
 */
using UnityEngine;

[AddComponentMenu("Items/SecretPickup")]
public class GameItem_BlueprintPickupPlaceholder : GameItem
{
	public string heroItemName;
	public bool useRefParent;
	public int blueprintNumber = -1;

	private void Start()
	{
		GameObject pickup = FacadeManager.dataFacade.pickupsFacade.spawnPickup("blueprint", transform.position);
		GameItem_Pickup itemPickup = (GameItem_Pickup) pickup.GetComponent("GameItem_Pickup");
		itemPickup.blueprintId = heroItemName;
		itemPickup.blueprintNumber = blueprintNumber;
		itemPickup.checkIfHasBeenFound();
		if(useRefParent == true)
		{
			pickup.transform.parent = transform.parent;
		}
		DestroyImmediate(gameObject);
	}
}
