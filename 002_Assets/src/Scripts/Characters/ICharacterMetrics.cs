using UnityEngine;

// How a character moves, as its animation reads it.
public interface ICharacterMetrics
{
	/// <summary>
	/// Every member here returns a value; none of them sets movement.
	/// </summary>
	float GetWalkSpeed();
	float GetSpeed();
	float GetOnTheSpotRotationalSpeed();
	Vector3 GetDirection();
	int GetStrafeDirection();
	bool IsJumping();
	bool IsGrounded();
	bool IsMovingBackwards();
	bool HasJumpReachedApex();
	bool IsGroundedWithTimeout();
	bool IsControlledDescent();
	bool IsTargeting();
	bool IsSelfAnimating();
	bool IsFacingOpposite();
	bool IsDead();
}
