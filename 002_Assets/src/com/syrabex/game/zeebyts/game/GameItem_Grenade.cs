/*
 * Implements a thrown grenade. init sets radius, damage, fuse and gravity, and Fire turns a
 * distance and arc height into launch velocities. Update then moves the grenade along that arc by
 * hand until its first collision with layer 0. That collision either explodes it at once (zero
 * fuse) or starts the fuse, hands falling to the rigidbody and blinks the light ever faster. On
 * exploding, the player is damaged and knocked back only when the grenade is not the player's own.
 */
using UnityEngine;

public class GameItem_Grenade : GameItem {

	public GameObject explosionPrefab;
	public bool isPlayerProjectile = false;
	private bool hasFired;
	
	public  float damageRadius = 5f;
	public  float damage = 30f;
	public  bool doKnockback=true;
	public string knockBackEventLocation="events.CommonGame.knockbackPlayer";

	public  float fuseTime = 5f; 
	public  float gravity = 20f;
	
	private float verticalSpeed;
	private Vector3 firingVelocity;
		
	private bool isTicking = false;
	private float toggleTimer = 0f;
	private float fuseTimer = 0f;
	private bool isLightsOn=true;
	
			
	public GameItem_Grenade ()
	{
	}
	
	public override void receiveEvent(TreeItem treeItem){}
	
	public void init(float damageRadius, float damage, float fuseTime, bool isPlayerprojectile){
		// The four-argument form uses a gravity of 20.
		init(damageRadius, damage, fuseTime, isPlayerprojectile, 20f);
	}
	
	public void init(float damageRadius, float damage, float fuseTime, bool isPlayerprojectile, float gravity){
		this.damageRadius = damageRadius;
		this.damage = damage;
		this.fuseTime = fuseTime;
		this.isPlayerProjectile = isPlayerprojectile;
		this.gravity = gravity;
	}
	
	public void Fire(Vector3 direction, float distance, float height)
	{
		// Work out our vertical speed from the specified height
		verticalSpeed = Mathf.Sqrt(2f * height * gravity);

		// Travel distance based on height, vertical speed, and gravity
		float airtime = 2f * (verticalSpeed / gravity);
		// Example: height 5 and gravity 20 give a launch speed of sqrt(200), about 14.1, and an
		// airtime of about 1.41 s; distance 10 then needs about 7.1 horizontally, further scaled
		// by direction's length.
		float horizSpeed = distance / airtime;

		// Final firing velocity is the horizontal component
		firingVelocity = direction * horizSpeed;

		hasFired = true;
	}

	void Update()
	{
		if (!hasFired) return;
		
		if (!isTicking) {
			verticalSpeed -= gravity * Time.deltaTime;
			
			transform.position += (firingVelocity + new Vector3(0, verticalSpeed, 0)) * Time.deltaTime;
		}
		else {
			fuseTimer += Time.deltaTime;
			
			if (fuseTimer >= fuseTime) {
				explode();
			}
			else if (toggleTimer > (fuseTime - fuseTimer)/10) {
				if (isLightsOn) {
					turnOff();
				}
				else {
					turnOn();
				}
				toggleTimer = 0f;
			}
			else {
				toggleTimer += Time.deltaTime;
			}
		}
	}

	private void turnOff()
	{
		isLightsOn = false;
		light.enabled = false;
	}

	private void turnOn()
	{
		isLightsOn = true;
		light.enabled = true;
	}

	public void OnCollisionEnter(Collision collision)
	{
		// Only the first collision with layer 0 counts; later ones are ignored once the fuse is
		// ticking.
		if (collision.gameObject.layer != 0 || isTicking) return;

		if (fuseTime == 0f) {
			explode();
		} 
		else {
			fuseTimer = 0f;
			isTicking = true;
			rigidbody.useGravity = true;
		}		
	}

	private void explode()
	{
		if (explosionPrefab != null) {
			// The explosion instance is destroyed 1.5 s after it is spawned.
			GameObject.Destroy(Instantiate(explosionPrefab, transform.position, transform.rotation),1.5F);
		}
		else {
			if (Debug.isDebugBuild) Debug.LogWarning("Grenade explosion prefab was null!");
		}

		if(!isPlayerProjectile){	
			ThirdPersonController player = FacadeManager.gameSceneFacade.findPlayer();
			Vector3 hitDirection = this.transform.position - player.gameObject.transform.position;
			// flatten out the vertical component of hit direction vector
			hitDirection.y = 0f; 
			float distance = (float)Mathf.Sqrt(hitDirection.sqrMagnitude);
			
			if (distance < damageRadius)  {
				((ThirdPersonPlayerAttack)player.gameObject.GetComponent(typeof(ThirdPersonPlayerAttack))).HitByDamage(damage);
				TreeItem knockbackEvent = FacadeManager.Instance.getItem(knockBackEventLocation);
				// The knockback direction is the flattened vector from grenade to player, scaled
				// to length 2.
				knockbackEvent.getItem("direction").Value.Vector3 = hitDirection.normalized * -2f;					
				FacadeManager.Instance.publicDispatchEvent(knockbackEvent);	
			}
		}
		Destroy(this.gameObject);
	}
}
