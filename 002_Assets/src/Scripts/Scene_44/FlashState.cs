//Whether a flashing laser is currently in its on or off phase
public enum FlashState
{
	UNSPECIFIED,
	ON,
	OFF
}
