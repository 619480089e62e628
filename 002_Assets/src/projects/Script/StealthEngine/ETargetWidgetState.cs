/// <summary>
/// Five states; OUT is zero, so an unset field holds OUT.
/// </summary>
public enum ETargetWidgetState
{
	OUT,
	IN,
	MOVING_IN,
	MOVING_OUT,
	MOVING_NEW_TARGET
}
