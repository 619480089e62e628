/*
 * Bundles the visual parts of one attack prototype and creates their objects for a given attack
 * level. Ranged attacks get a muzzle flare and a projectile, melee attacks get a trail, and every
 * attack gets an impact.
 */
using UnityEngine;

public class AttackItem
{
	public AttackType attackType;
	public MuzzleFlare muzzleFlareItem;
	public ProjectileInf projectileItem;
	public MeleeTrail meleeTrailItem;
	public Impact impactItem;
	
	public AttackItem(TreeItem attackItem, AttackType type)
	{
		attackType = type;
		
		// These parts stay null for melee attacks, so muzzleFlashObject and projectileObject only
		// work on ranged items.
		if(type != AttackType.Melee)
		{
			muzzleFlareItem = new MuzzleFlare(attackItem.getItem("muzzleFlare") as TreeItem);
			projectileItem = new ProjectileInf(attackItem.getItem("projectile") as TreeItem);
		}
		
		impactItem = new Impact(attackItem.getItem("impact") as TreeItem);
		
		// The trail stays null for ranged attacks, so meleeTrailObject only works on melee items.
		if(type == AttackType.Melee)
		{
			meleeTrailItem = new MeleeTrail(attackItem.getItem("meleeTrail") as TreeItem);
		}
	}
	
	public GameObject muzzleFlashObject(int attackLevel) {
		return muzzleFlareItem.makeMuzzleFlare(attackLevel);
	}
	
	public TrailRenderer meleeTrailObject(int attackLevel) {
		return meleeTrailItem.makeMeleeTrail(attackLevel);
	}
	
	public Projectile projectileObject(int attackLevel) {
		return projectileItem.makeProjectile(attackLevel);
	}
	
	public GameObject impactObject(int attackLevel) {
		return impactItem.makeImpact(attackLevel);
	}
}
