using System;

// What a target and the player can see of each other, as the player's targeting last found it.
[Flags]
public enum PlayerSightline
{
	None = 0,
	TargetCanSeePlayer = 1,
	PlayerCanSeeTarget = 2
}
