/*
 * Start caches the GameItem_Door on targetDoor, and hit toggles that door with a null argument;
 * receiveEvent and OnCollisionEnter do nothing.
 */
using UnityEngine;



[AddComponentMenu("Items/Switch")]
public class GameItem_Switch : GameItem
{
	public GameObject targetDoor;
	
	private GameItem_Door targetDoorScript;
	
	public override void receiveEvent(TreeItem treeItem)
	{
		
	}
	
	void Start()
	{
		targetDoorScript = (GameItem_Door) targetDoor.GetComponent("GameItem_Door");
	}
	
	public void hit()
	{
		targetDoorScript.toggle(null);
		
	}
	
	void OnCollisionEnter(Collision collision)
	{
	}
}
