/*
 * Tracks the mouse as a MonoBehaviour. Update stores the current screen position each frame and,
 * from a rolling buffer of the last five in-window positions, an average per-frame speed. Other
 * code reads currentPos and currentSpeed, or tests hover and button release through the public
 * methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseManager : MonoBehaviour {
	
	private static int NUMBER_OF_PREVIOUS_FRAMES_TO_CHECK = 5;
	
	private List<Vector2> previousMousePositions;
	
	public Vector2 currentPos;
	public Vector2 currentSpeed;
	
	public MouseManager ()
	{
		previousMousePositions = new List<Vector2>();
	}
	
	public void init()
	{
		
	}

	public bool isMousePress()
	{
		// GetMouseButtonUp(0) is true only on the frame the left button is released.
		return Input.GetMouseButtonUp(0);
	}
	
	
		/*	x1, y1 -------
		 * 		| 		|
		 * 		| 		|
		 * 		|		|
					 ----|
					x2,y2
		 */
	
	public bool isMouseOver( Rect areaToCheck )
	{
		// Reads y as the top edge and y minus height as the bottom, matching screen coordinates
		// that grow upward; points exactly on an edge count as outside.
		float x1 = areaToCheck.y - areaToCheck.height;
		float x2 = areaToCheck.x + areaToCheck.width;
		
		return ( currentPos.x < x2 && currentPos.x > areaToCheck.x && currentPos.y < areaToCheck.y && currentPos.y > x1 );
	}
	

	
	private void Update() 
	{
		currentPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		// Leaving the window empties the buffer, so speed stays zero until five fresh positions
		// have been collected.
		if (currentPos.x < 0 || currentPos.x > Screen.width || currentPos.y < 0 || currentPos.y > Screen.height)
		{
			// outwith window
			previousMousePositions.Clear();
			currentSpeed = new Vector2(0,0);
			return;
		}
		
		previousMousePositions.Add( currentPos );
		
		// keep a buffer of recent positions, so you can "breathe."
		if (previousMousePositions.Count > NUMBER_OF_PREVIOUS_FRAMES_TO_CHECK )
		{
			previousMousePositions.RemoveAt(0);
		}
		
		if (previousMousePositions.Count == NUMBER_OF_PREVIOUS_FRAMES_TO_CHECK)
		{
			Vector2 speed = new Vector2(0,0);
			// The -10 marker only flags the first pass, since positions reaching this loop are
			// never negative.
			Vector2 prev = new Vector2(-10,-10);

			foreach ( Vector2 pos in previousMousePositions )
			{
				if (prev.x == -10)
					prev = pos;
				else
					speed += (pos - prev);
				prev = pos;
			}
			
			// Five positions give four deltas; x moving 0,2,4,6,8 sums to 8, so speed.x is 2 per
			// frame.
			currentSpeed = new Vector2(speed.x / 4.0f, speed.y / 4.0f);
		}
		
		
	}
}
