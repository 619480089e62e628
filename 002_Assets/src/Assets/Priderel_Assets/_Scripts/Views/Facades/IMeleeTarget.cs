/// <summary>
/// Implemented by objects that react to a melee hit's damage and velocity.
/// </summary>
public interface IMeleeTarget
{
	void HitByMeleeAttack(MeleeAttackInfo attackInfo);
}
