/// <summary>
/// Takes a projectile hit and reports health after given projectiles.
/// </summary>
public interface IProjectileTarget
{
    void HitByProjectile(ProjectileInfo info);
    float HealthAfterProjectileHit(Projectile projectile);
    float HealthAfterProjectileHits(Projectile[] projectiles);
}
