//Whether a laser is switched on at all
public enum ActiveState
{
	UNSPECIFIED,
	ACTIVE,
	INACTIVE
}
