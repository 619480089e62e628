/*
 * Sends mouse clicks and trigger entries on this object to the GameItem_Switch on its parent,
 * which Start caches once.
 */
using UnityEngine;



[AddComponentMenu("Items/Switch Trigger")]
public class GameItem_SwitchTrigger : MonoBehaviour
{
	private GameItem_Switch parent;
	
	void Start()
	{
		parent = (GameItem_Switch) transform.parent.gameObject.GetComponent("GameItem_Switch");	
	}
	
	void OnMouseDown()
	{
		parent.hit();	
	}
	
	void OnTriggerEnter(Collider other)
	{
		parent.hit();
		
	}
}
