/*
 * Runs a timed sludge hazard. SpawnSludge picks a random lifetime, turns on the decal and smoke,
 * and can rotate the sludge away from a target. Update then ramps the decal alpha up and down over
 * the fade window and disables the decal at expiry. While the decal is enabled, OnChildTriggerStay
 * damages a Targetable in the child trigger at most every half second, scaled by the current
 * alpha. Start must run before SpawnSludge, because Start creates the decal and finds the smoke
 * emitter.
 */
using UnityEngine;

public class GameItem_ToxicSludge : MonoBehaviour {

 	private const float kFadeTime = 2.0f;
	
	private float									expiryTime;
	private float									startTime;
	
	private SludgeDecal 							decal;
	private float 									sludgeDamage;
	public float									placementRadius;
	
	private Transform 								sludgeCollider;
	private ParticleEmitter 						smoke;
	
	private float 									lastDamageTime;
	
	private Vector3 								basePosition;
	
	//----------
	
	public Vector3 Center
	{ 
		get{ 
			return sludgeCollider.position; 
		} 
	}
	
	public float Length
	{ 
		get{ 
			return sludgeCollider.localScale.z; 
		} 
	}
	
	public float Width
	{ 
		get{ 
			return sludgeCollider.localScale.x; 
		} 
	}
	
	//----------
	
	void Start()
	{
		decal = new SludgeDecal(gameObject);
		
		basePosition = transform.position;
		
		sludgeCollider = transform.FindChild("SludgeCollider");
		
		smoke = transform.FindChild("Smoke").GetComponent(typeof(ParticleEmitter)) as ParticleEmitter;
		smoke.emit = false;
	}
	
	//----------

	public bool HasSludge()
	{
		return Time.time < expiryTime;
	}
	
	//----------
	
	public bool IsInRange(Vector3 point)
	{
		if(Vector3.Distance(basePosition, point) < placementRadius)
		{
			return true;
		}
		
		return false;
	}
	
	//----------
	
	public void OnChildTriggerStay(ChildTriggerInfo trigger)
	{
		if(decal.Enabled && Time.time > lastDamageTime + 0.5f)
		{
			lastDamageTime = Time.time;
			Targetable target = trigger.other.gameObject.GetComponent(typeof(Targetable)) as Targetable;
			if(target != null)
			{
				IProjectileTarget shootable = target.Shootable;
				
				ProjectileInfo info = new ProjectileInfo();
				// With damage 10 and the decal half faded in (alpha 0.5), each tick deals 5
				// damage.
				info.damage = sludgeDamage * decal.Alpha;
				info.isCuffs = false;
				info.mass = 0;
				info.velocity = Vector3.zero;
				
				if (shootable != null)
				{
					shootable.HitByProjectile(info);
				}
			}
		}
	}
	
	//----------
	
	public void SpawnSludge(float minTime, float maxTime, float damage, Transform target)
	{
		startTime = Time.time;
		expiryTime = Time.time + Random.Range(minTime, maxTime);
		
		if(target != null)
		{
			// Points from the target to the sludge and is flattened to the ground plane, so the
			// sludge faces away from the target.
			Vector3 vecToTarget = transform.position - target.position;
			vecToTarget.y = 0;
			vecToTarget = vecToTarget.normalized;
			transform.rotation = Quaternion.LookRotation(vecToTarget);
		}
		
		sludgeDamage = damage;
		decal.Enabled = true;
		smoke.emit = true;
	}
	
	//----------

	void Update()
	{
		if(Time.time < startTime + kFadeTime)
		{
			decal.Alpha = (Time.time - startTime) / kFadeTime;
		}
		else if(Time.time > expiryTime - kFadeTime && Time.time < expiryTime)
		{
			// With expiry at 10 s, alpha is 0.25 at 9.5 s, and smoke stays off for the whole
			// fade-out.
			decal.Alpha = (expiryTime-Time.time) / kFadeTime;
			smoke.emit = false;
		}
		else if(Time.time >= expiryTime)
		{
			transform.position = basePosition;
			decal.Enabled = false;
		}
	}
}
