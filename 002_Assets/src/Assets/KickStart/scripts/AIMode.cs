/// <summary>
/// Names the behaviour modes an AI character can be set to.
/// </summary>
public enum AIMode
{
	None,
	Idle,
	Attack,
	Flee,
	Furniture,
	Defend
}
