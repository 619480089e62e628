using UnityEngine;

[AddComponentMenu ("Items/Two State Object")]
/**
 * This is a Game Item to automatically:
	- save and restore the transform for the active and inactive states
	- dispatch an event when the object is clicked
 */
public class GameItem_TwoStateObject : GameItem 
{
	private Vector3 activePosition;
	private Quaternion activeRotation;
	private Vector3 activeScale;
	
	public Transform inactiveLocation;
	
	public string mouseEvent;
	
	void Start ()
	{
		//initialise all the fields
		activePosition = this.gameObject.transform.position;
		activeRotation = this.gameObject.transform.rotation;
		activeScale = this.gameObject.transform.localScale;
	}

	public override void receiveEvent(TreeItem treeItem)
	{
		string curEvent = treeItem.getItem("event").Value.String;
		
		switch(curEvent)
		{
		case "activate":
			this.gameObject.transform.position = this.activePosition;
			this.gameObject.transform.rotation = this.activeRotation;
			this.gameObject.transform.localScale = this.activeScale;
		break;
		
		case "deactivate":
			// inactiveLocation must be assigned. Position and rotation are world space, but the
			// copied scale is the target's local scale.
			this.gameObject.transform.position = this.inactiveLocation.position;
			this.gameObject.transform.rotation = this.inactiveLocation.rotation;
			this.gameObject.transform.localScale = this.inactiveLocation.localScale;
		break;
		}
	}
	
	void OnMouseDown()
	{
		if (mouseEvent != null)
			treeItemReference.dispatchEvent(mouseEvent);
	}
}
