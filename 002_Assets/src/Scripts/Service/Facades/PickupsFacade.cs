using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pickups facade: holds the kinds of pickup described under it and spawns them into the scene, either placed at a point
/// (level pickups, secrets, blueprints) or dropped with a random fling (enemies, sentries, bosses).
/// </summary>
public class PickupsFacade : TreeItem
{
	private const float DROP_SPREAD_SPEED = 2.0f;
	private const float DROP_MIN_UP_SPEED = 4.0f;
	private const float DROP_MAX_UP_SPEED = 6.0f;

	private Dictionary<string, Pickup> pickups = new Dictionary<string, Pickup>();
	private Dictionary<PickupType, List<Pickup>> droppablePickups = new Dictionary<PickupType, List<Pickup>>();

	public override void init()
	{
		base.init();

		foreach(TreeItem pickupItem in items)
		{
			Pickup pickup = new Pickup(pickupItem);
			pickups[pickup.id] = pickup;

			// only pickups with a type can be dropped at random
			if(pickupItem.getItem("type") == null)
			{
				continue;
			}
			if(!droppablePickups.ContainsKey(pickup.type))
			{
				droppablePickups.Add(pickup.type, new List<Pickup>());
			}
			droppablePickups[pickup.type].Add(pickup);
		}
		if(Debug.isDebugBuild) Debug.Log("PickupsFacade: " + pickups.Count + " pickups");
	}

	// places a still pickup (its rigidbody without gravity, for a caller to fling); null if there is no pickup with this id
	public GameObject spawnPickup(string id, Vector3 pos)
	{
		if(!pickups.ContainsKey(id))
		{
			return null;
		}
		GameObject pickupObject = spawn(pickups[id], pos, Vector3.zero, true);
		pickupObject.rigidbody.useGravity = false;
		return pickupObject;
	}

	// scatters count random pickups of the type from pos; they fall, and time out if their timeout is set
	public void spawnRandomPickups(int count, Vector3 pos, PickupType type)
	{
		if(!droppablePickups.ContainsKey(type))
		{
			if(count > 0 && Debug.isDebugBuild) Debug.LogWarning("No pickups of type " + type + " to drop");
			return;
		}
		List<Pickup> choices = droppablePickups[type];
		for(int i = 0; i < count; i++)
		{
			Vector3 vel = new Vector3(Random.Range(-DROP_SPREAD_SPEED, DROP_SPREAD_SPEED),
			                          Random.Range(DROP_MIN_UP_SPEED, DROP_MAX_UP_SPEED),
			                          Random.Range(-DROP_SPREAD_SPEED, DROP_SPREAD_SPEED));
			spawn(choices[Random.Range(0, choices.Count)], pos, vel, true);
		}
	}

	private GameObject spawn(Pickup pickup, Vector3 pos, Vector3 vel, bool usePhysics)
	{
		GameObject pickupObject = new GameObject(pickup.id);
		pickupObject.AddComponent(typeof(Rigidbody));
		if(usePhysics)
		{
			pickupObject.AddComponent(typeof(SphereCollider));	// lets a dropped pickup land; it is collected through its prefab's trigger
		}
		GameItem_Pickup pickupScript = (GameItem_Pickup)pickupObject.AddComponent(typeof(GameItem_Pickup));
		pickupScript.init(pickup, pos, vel, usePhysics);
		return pickupObject;
	}
}
