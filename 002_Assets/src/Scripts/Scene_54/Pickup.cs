using UnityEngine;

/// <summary>
/// The description of one kind of pickup, read from its entry under the pickups facade: the prefab shown inside the pickup,
/// what collecting it gives and how long a dropped one lasts. GameItem_Pickup is initialised with it.
/// </summary>
public class Pickup
{
	public string id;
	public PickupType type;
	public string prefabItemString;	//lookUp id of the prefab
	public int score;
	public int health;
	public int gamepoints;
	public int special;
	public int timeout;				//milliseconds, dropped pickups only
	public string pickupSFX;

	public Pickup(TreeItem pickupItem)
	{
		id = pickupItem.getId();
		TreeItem typeItem = pickupItem.getItem("type");
		if(typeItem != null)
		{
			type = (PickupType)System.Enum.Parse(typeof(PickupType), typeItem.Value.String, true);
		}
		prefabItemString = getString(pickupItem, "prefab");
		score = getInt(pickupItem, "score");
		health = getInt(pickupItem, "health");
		gamepoints = getInt(pickupItem, "gamepoints");
		special = getInt(pickupItem, "special");
		timeout = getInt(pickupItem, "timeout");
		pickupSFX = getString(pickupItem, "pickupSFX");
	}

	public GameObject prefab
	{
		get
		{
			TreeItem lookUp = FacadeManager.Instance.getItem("lookUp." + prefabItemString);
			if(lookUp == null || lookUp.Value.TreeItem == null)
			{
				return null;
			}
			return lookUp.Value.TreeItem.Value.GameObject;
		}
	}

	private static int getInt(TreeItem pickupItem, string key)
	{
		TreeItem item = pickupItem.getItem(key);
		return item == null ? 0 : item.Value.Int;
	}

	private static string getString(TreeItem pickupItem, string key)
	{
		TreeItem item = pickupItem.getItem(key);
		return item == null ? string.Empty : item.Value.String;
	}
}
