//Door states
public enum EState
{
	OPEN,
	CLOSED,
	OPENING,
	CLOSING
}
