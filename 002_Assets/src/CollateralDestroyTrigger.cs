/*
 * Registers itself as the shootable of the object's Targetable, adding one if there is none, and
 * counts projectile hits down to destruction.
 */
using UnityEngine;

/// <summary>
/// Scenery that the player's shots can break: it takes initialNumHits projectile hits and is then destroyed.
/// </summary>
[AddComponentMenu("Triggers/Collateral Destroy Trigger")]
public class CollateralDestroyTrigger : MonoBehaviour, IProjectileTarget
{
	public int initialNumHits = 1;
	
	private int hitsRemaining;
	
	void Start()
	{
		hitsRemaining = initialNumHits;
		
		Targetable t = gameObject.GetComponent<Targetable>();
		if(t == null) t = gameObject.AddComponent<Targetable>();
		t.Shootable = this;
	}
	
	public float hitsRemainingDecimal
	{
		// Fraction of hits left: 2 of 4 gives 0.5.
		get { return (float)hitsRemaining / initialNumHits; }
	}
	
	public void HitByProjectile(ProjectileInfo info)
	{
		// Hits after the count reaches zero are ignored, so Destroy is requested only once.
		if(hitsRemaining <= 0) return;
		
		if(--hitsRemaining == 0) {
			if(Debug.isDebugBuild)
				Debug.Log("Destroying: " + gameObject.name);
			Destroy(gameObject);
		}
	}
	
	public float HealthAfterProjectileHit(Projectile projectile)
	{
		// Predicts the remaining hits without changing any state; with several projectiles the
		// result can be negative.
		return hitsRemaining - 1;
	}
	
	public float HealthAfterProjectileHits(Projectile[] projectiles)
	{
		return hitsRemaining - projectiles.Length;
	}
}
