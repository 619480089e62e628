/*
 * Keeps a rolling window of 2D positions for one tracked object, fed through update, and derives
 * two vectors from it: an average per-step velocity and the offset from the start position. Either
 * vector can then be reduced to a unit step along its dominant axis, or scaled so its absolute
 * components sum to one. Velocity and position each use their own stationary threshold, below
 * which the result is zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlanarTracker 
{
	public string id;
	
	private int numFramesToTrack;
	
	private Vector2 startPos;
	private Vector2 currentPos;
	private Queue<Vector2> previousPos;
	
	public float stationaryPositionThreshold = 5.0f;
	public float stationaryVelocityThreshold = 1.0f;

	public PlanarTracker( string id, Vector2 startPos, int numFramesToTrack ) 
	{
		this.id = id;
		this.startPos = startPos;
		
		this.numFramesToTrack = numFramesToTrack;
		// The queue starts with the start position, so that entry counts toward the
		// numFramesToTrack limit.
		previousPos = new Queue<Vector2>( numFramesToTrack );
		previousPos.Enqueue( startPos );
    }
	
	public void update( Vector2 currentPos )
	{
		this.currentPos = currentPos;
		// Drops the oldest entry once full, so the window never holds more than numFramesToTrack
		// positions.
		if ( previousPos.Count == numFramesToTrack ) previousPos.Dequeue();
		previousPos.Enqueue( currentPos );
	}
	
	// returns an average Vector2 for the velocity of this tracked object
	public Vector2 getAverageVelocity()
	{
		Vector2 velocity = Vector2.zero;
		Vector2 prev = Vector2.zero;
		
		foreach ( Vector2 pos in previousPos )
		{
			if (prev != Vector2.zero)
				velocity += (pos - prev);
			
			prev = pos;
		}
		// Deltas between consecutive stored positions are summed and averaged; x values 1, 4, 10
		// give (3 + 6) / 2 = 4.5.
		return velocity / (float)(previousPos.Count - 1);
	}
	
	// returns a Vector2 representing the distance from where this tracked object started
	public Vector2 getDistanceFromStart()
	{
		// Before the first update, currentPos is still the default zero vector.
		return currentPos - startPos;
	}
	
	public Vector2 getMostProminantVelocityDirection()
	{
		Vector2 averageVelocityVect = getAverageVelocity();
		return calculateMostProminantDirection(averageVelocityVect, stationaryVelocityThreshold);
	}
	
	public Vector2 getMostProminantPositionDirection()
	{
		Vector2 distanceFromStartVect = getDistanceFromStart();
		return calculateMostProminantDirection(distanceFromStartVect, stationaryPositionThreshold);
	}
	
	/// <summary>
	/// Example with threshold 5: (12,-3) gives |15| &gt; 5, and x has the larger magnitude, so the
	/// result is (1,0).
	/// </summary>
	private static Vector2 calculateMostProminantDirection(Vector2 direction, float threshold)
	{
		// only occurs if stationary
		if ( Mathf.Abs(direction.x - direction.y) <= threshold ) return new Vector2(0, 0);
		
		//horizontal dominant
		if ( Mathf.Abs(direction.x) > Mathf.Abs(direction.y) )
		{
			direction.y = 0;
			
			direction.x = direction.x / Mathf.Abs(direction.x);
		}
		else
		{
			direction.x = 0;
			
			direction.y = direction.y / Mathf.Abs(direction.y);
		}
		
		return direction;
	}
	
	public Vector2 getDecimalVelocityDirection()
	{
		Vector2 averageVelocityVect = getAverageVelocity();
		return calculateDecimalDirection(averageVelocityVect, stationaryVelocityThreshold);
	}
	
	public Vector2 getDecimalPositionDirection()
	{
		Vector2 distanceFromStartVect = getDistanceFromStart();
		return calculateDecimalDirection(distanceFromStartVect, stationaryPositionThreshold);
	}
	
	private static Vector2 calculateDecimalDirection( Vector2 direction, float threshold )
	{
		// Example with threshold 1: (3,-1) has Manhattan distance 4 and returns (0.75,-0.25).
		float manhatanDist = Mathf.Abs(direction.x) + Mathf.Abs(direction.y);
		if ( manhatanDist < threshold )
		{
			return Vector2.zero;
		}
		else
		{
			return direction/manhatanDist;
		}
	}
}
