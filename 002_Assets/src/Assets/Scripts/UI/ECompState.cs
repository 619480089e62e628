/// <summary>
/// Whether a component is standing still or currently moving.
/// </summary>
public enum ECompState
{
	STATIC,
	MOVING
}
