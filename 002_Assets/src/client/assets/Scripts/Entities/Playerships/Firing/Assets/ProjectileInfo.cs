using UnityEngine;

// What a target is told about the projectile that hit it.
public struct ProjectileInfo
{
    public float damage;
    public bool isCuffs;
    public float mass;
    public Vector3 velocity;
}
