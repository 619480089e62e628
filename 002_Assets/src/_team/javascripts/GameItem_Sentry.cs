/*
 * A stationary turret that shoots at the player's Targetable and can be destroyed by projectiles.
 * Start resolves the attack data, muzzle and player, and registers the turret as the Shootable of
 * its own Targetable. Each Update measures the squared distance to the player and runs a two-state
 * machine: Idle switches to Attack inside range, and Attack fires every fireRate seconds and
 * returns to Idle slightly beyond range. HitByProjectile subtracts damage, and once energy falls
 * below zero it spawns wreckage and possibly a health pickup and sets the destroy flag, which the
 * next Update turns into a logged kill and destruction.
 */
using UnityEngine;

public class GameItem_Sentry : MonoBehaviour, IProjectileTarget
{
    public int attackLevel;
    public string attackProjectile = "";
    public float damage = 1;
    public float range = 12;
    /// <summary>
    /// Seconds between shots, not shots per second.
    /// </summary>
    public float fireRate = 1;
    public GameObject destroyedPrefab;
    public bool dropsHealth;

    private AttackItem attack;

    private Transform muzzle;
    private State state;

    private Targetable target;

    private float attackTimer;
    /// <summary>
    /// Death needs energy below zero, so a turret left with exactly 0 survives.
    /// </summary>
    public float energy = 10;
    private bool destroy;

    // Calculated whenever we look for the target
    private float sqrDistanceToTarget;

    private enum State
    {
        Idle,
        Attack
    }

    public AudioClip[] gunSounds;

    void Start()
    {
        // With an empty attackProjectile, attack stays null and Fire returns early, but the state
        // machine still runs.
        if(!string.IsNullOrEmpty(attackProjectile)) {
            attack = FacadeManager.dataFacade.attackFacade[attackProjectile];
        }
        muzzle = transform.Find("muzzle");
        target = FacadeManager.gameSceneFacade.findPlayer().GetComponent<Targetable>();
        attackTimer = 0;
        state = State.Idle;
        destroy = false;

        Targetable targetable = GetComponent<Targetable>();
        targetable.Shootable = this;
    }

    void Update()
    {
        // Destruction is deferred to here, so the kill is logged once from Update rather than
        // inside the hit callback.
        if (destroy) {
            FacadeManager.gameSceneFacade.gameStatsFacade.logKill(true);
            Destroy(gameObject);
            return;
        }

        Vector3 toTarget = target.BodyAimPosition - transform.position;
        sqrDistanceToTarget = toTarget.sqrMagnitude;

        switch (state) {

            case State.Idle:
                UpdateIdle();
                break;

            case State.Attack:
                UpdateAttack();
                break;
        }
    }

    private void UpdateIdle()
    {
        // Squares are compared to avoid a square root. With range 12, the player must be closer
        // than 144 squared units.
        if (sqrDistanceToTarget < range * range) {
            state = State.Attack;
            // The timer restarts on entry, so the first shot comes only after fireRate seconds in
            // range.
            attackTimer = 0;
        }
    }

    private void UpdateAttack()
    {
        attackTimer += Time.deltaTime;
        if (attackTimer > fireRate) {
            Fire();
            attackTimer = 0;
        }

        // If escaped, go to idle
        if (sqrDistanceToTarget >= range * range + 0.5f) {
            state = State.Idle;
        }
    }

    private void Fire()
    {
        if(attack == null) {
            return;
        }

        Projectile projectile = attack.projectileObject(attackLevel);
        projectile.heroItem = FacadeManager.dataFacade.heroItemFacade["noHeroItem"];
        projectile.damage = damage;
        projectile.attack = attack;
        // The projectile's layer is derived from the turret's own layer.
        projectile.gameObject.layer = ProjectileInf.GetProjectileLayerFromSource(this.gameObject.layer);
        projectile.Init(muzzle.position, range);
        projectile.transform.rotation = muzzle.rotation;

        Vector3 fireDirection = (target.BodyAimPosition - muzzle.position).normalized;
        // Velocity aims at the player's current aim point from the muzzle. The rotation only
        // copies the muzzle's.
        projectile.rigidbody.velocity = fireDirection * projectile.projectileSpeed;
        
		// Random.Range with ints excludes the upper bound, so each index into gunSounds is valid.
		int randomGunSound = Random.Range(0, gunSounds.Length);
		FacadeManager.audioFacade.setSFXClipOn(this.audio, gunSounds[randomGunSound]);
		
    }
    
    public void Fling(Vector3 velocity){
    	
		// Only has an effect when a Rigidbody is attached.
		if(rigidbody){
			if(Debug.isDebugBuild) Debug.Log("Flinging Rigidbodied Sentry");
	
			rigidbody.velocity = velocity;
		}
    }

	public void HitByProjectile(ProjectileInfo info)
	{
		energy -= info.damage;
		FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("enemyProjectileHitsTransient", 1);
		
		if(energy < 0){
			if(destroyedPrefab != null) {
				Instantiate(destroyedPrefab, transform.position, transform.rotation);
			}
            
            if (dropsHealth) {	                
                FacadeManager.dataFacade.pickupsFacade.spawnRandomPickups(1, transform.position + new Vector3(0, 1f, 0), PickupType.HEALTH);
			}
			
			destroy = true;
			
		}
	}

    /// <summary>
    /// These predict remaining energy without changing it. With energy 10 and projectiles of 4 and
    /// 7 damage, the result is -1.
    /// </summary>
    public float HealthAfterProjectileHit(Projectile projectile) {
        return energy - projectile.damage;
    }

    public float HealthAfterProjectileHits(Projectile[] projectiles) {
        float energyLeft = energy;
        foreach (Projectile projectile in projectiles) {
            energyLeft -= projectile.damage;
        }
        return energyLeft;
    }

    /// <summary>
    /// Draws the firing range in the editor when the turret is selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, range);
    }
}
