/*
 * Forwards mouse queries to a MouseManager component that the constructor attaches to the
 * kickStart object, so its per-frame Update keeps the position and speed read here current.
 */
using UnityEngine;

public class MouseFacade : TreeItem
{
	private MouseManager mouseManager;
	
	public MouseFacade ()
	{
		mouseManager = (MouseManager)FacadeManager.kickStart.transform.gameObject.AddComponent("MouseManager");
	}
	
	
	/*	x1, y1 -------
	 * 		| 		|
	 * 		| 		|
	 * 		|		|
				 ----|
				x2,y2
	 */
	public bool isMouseOver(Rect areaToTest)
	{
		// The Rect is read with y as its top edge; see MouseManager.isMouseOver.
		return mouseManager.isMouseOver(areaToTest);
	}
	
	public Vector2 getMousePos()
	{
		return mouseManager.currentPos;
	}
	
	public Vector2 getMouseSpeed()
	{
		return mouseManager.currentSpeed;
	}
	
	public bool isMousePress()
	{
		return mouseManager.isMousePress();
	}
}
