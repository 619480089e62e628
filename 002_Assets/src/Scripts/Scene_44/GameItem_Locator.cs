/*
 * Marks a scene location and draws a magenta arrow along its forward direction in the editor.
 */
using UnityEngine;

[AddComponentMenu("Items/Locator")]
public class GameItem_Locator : GameItem
{
	public GameItem_Locator ()
	{
	}
	
	void OnDrawGizmos() 
	{
		Gizmos.color = Color.magenta;
		GizmosPlus.DrawArrow(
			transform.position,
			transform.forward,
			transform.right,
			0.5f,0.75f,0.75f,1.0f
		);
	}
}
