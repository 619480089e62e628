/*
 * Bundles a melee hit's damage amount and velocity for IMeleeTarget receivers.
 */
using UnityEngine;

public struct MeleeAttackInfo
{
	public float damage;
	public Vector3 velocity;
	
	public MeleeAttackInfo(float damage, Vector3 velocity)
	{
		this.damage = damage;
		this.velocity = velocity;
	}
}
