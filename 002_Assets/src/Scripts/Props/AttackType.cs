/// <summary>
/// Kinds of attack: long range, short range or melee.
/// </summary>
public enum AttackType
{
	LongRange,
	ShortRange,
	Melee
}
