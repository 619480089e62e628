using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Projectile triggers that can be activated/deactivated via scene events. Activation means the object shows up in the Player's radar and will be activated by a projectile. Activated projectile triggers can be destroyed by projectiles. They can fire off scene events when hit, and can also fire off different scene events when destroyed. Unlike regular scene triggers, Projectile Triggers can have multiple targets. 
/// </summary>
[AddComponentMenu("Triggers/Projectile Trigger")]
public class ProjectileTrigger : MonoBehaviour, IProjectileTarget {
	
	/// <summary>
	/// List of targets (game objects) that this object should send events to when hit with a projectile. 
	/// </summary>
	public List<SceneEventTarget> targetList = new List<SceneEventTarget>();//< the trigger objects to which we will send events when hit the first time
	
	public List<SceneEventTarget> onDeathTargetList = new List<SceneEventTarget>();
	
	/// <summary>
	/// How many projectiles this trigger needs to be hit with to be activated.
	/// </summary>
	public float targetHealth = 1;
	/// <summary>
	/// How many times can this object be triggered
	/// </summary>
	public int timesCanBeTriggered;
	/// <summary>
	/// What should happen to this projectile trigger if it has reached the max number of times that it can be triggered. 
	/// </summary>
	public TriggerDeactivation deactivationType;
	/// <summary>
	/// Whether or not this object is active in the scene
	/// </summary>
	public bool isEnabled = true;
	/// <summary>
	/// Internal flag that determines if this object should be destroyed
	/// </summary>
	private bool destroy = false;
	/// <summary>
	/// Initial value of targetHealth for this object. Saved out for later when this object is activated/deactivated
	/// </summary>
	private float originalHealth;
	/// <summary>
	/// Initial value for timesCanBeTriggered for this object. Saved out for later when this object is activated/deactivated
	/// </summary>
	private int originalTimesCanBeTriggered;
	
	private void Start() {
		Targetable t = gameObject.GetComponent<Targetable>();
		// Adds Targetable if missing. Activate and Deactivate read it with GetComponent and expect
		// it to exist.
		if(t == null) t = gameObject.AddComponent<Targetable>();
		t.isActiveTarget = this.isEnabled;
		t.isVisibleTarget = this.isEnabled;
		t.Shootable = this;
		
		// Inspector values are captured once here and used to restore health and uses after each
		// firing.
		this.originalHealth = targetHealth;
		this.originalTimesCanBeTriggered = timesCanBeTriggered;
	}
	
	void Update() {
		if(!isEnabled) return;
		if(destroy == true) {
			GameObject.DestroyImmediate(gameObject);
			destroy = false;
		}
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent) {
		switch(gameSceneEvent.eventType) {
			case "Activate":
				Activate();
				break;
			
			case "Deactivate":
			// Both spellings of the event type deactivate.
			case "Dectivate":
				Deactivate();
				break;
		}
	}
	
	public void Activate() {
		if(Debug.isDebugBuild)
			Debug.Log("Activating: " + gameObject.name);
		this.isEnabled = true;
		Targetable t = GetComponent<Targetable>();
		t.isActiveTarget = true;
		t.isVisibleTarget = true;
	}
	
	public void Deactivate() {
		if(Debug.isDebugBuild)
			Debug.Log("Deactivating: " + gameObject.name);
		this.isEnabled = false;
		Targetable t = GetComponent<Targetable>();
		t.isActiveTarget = false;
		t.isVisibleTarget = false;
	}
	
	
	/// <summary>
	/// Called by projectiles in the scene that hit this object. Subtracts projectile damage from targetHealth. If targetHealth is below 0, Projectile Trigger will fire off any game events in targetList and if there are no remaining "uses" (for lack of a better word), the object will be destroyed or disabled. 
	/// </summary>
	/// <param name="info">
	/// ProjectileInfo struct from projectile that hit this objet. 
	/// </param>
	public void HitByProjectile(ProjectileInfo info) {
		if(isEnabled == false) return;
		if(destroy == true) return;
		
		this.targetHealth -= info.damage;
		// Strictly below zero. With health 1, a hit of 1 leaves 0 and fires nothing; the next hit
		// reaches -1 and fires.
		if(targetHealth < 0) {
			foreach(SceneEventTarget t in targetList) {
				FacadeManager.gameSceneFacade.triggerGameSceneEvent(this.gameObject, t.eventToSend, t.receivers);
			}
		
			// Pre-decrement compared to 0. A starting value of 0 or less never reaches 0 again, so
			// the trigger fires without limit.
			if(--this.timesCanBeTriggered == 0) {
				//Destroy or disable depending on what we set this it
				if(this.deactivationType == TriggerDeactivation.Destroy) {
					// Only flagged here. Update destroys the object, and only while isEnabled. The
					// flag also makes HitByProjectile ignore further hits.
					destroy = true;
				}
				else if(this.deactivationType == TriggerDeactivation.Disable) {
					this.Deactivate();
					// The disable path restores health and uses, so a later Activate starts fresh.
					this.targetHealth = this.originalHealth;
					this.timesCanBeTriggered = this.originalTimesCanBeTriggered;
				}
				// Death events fire for both Destroy and Disable.
				foreach(SceneEventTarget t in onDeathTargetList) {
					FacadeManager.gameSceneFacade.triggerGameSceneEvent(this.gameObject, t.eventToSend, t.receivers);
				}
			} else {
				// With uses remaining, health refills so the next firing needs the full damage
				// again.
				this.targetHealth = this.originalHealth;
			}
		}
	}
	
	public float HealthAfterProjectileHit(Projectile projectile) {
		// Predicts the result of a hit without changing targetHealth.
		return this.targetHealth - projectile.info.damage;
	}
	
	public float HealthAfterProjectileHits(Projectile[] projectiles) {
		float health = this.targetHealth;
		foreach(Projectile projectile in projectiles) {
			health -= projectile.info.damage;
		}
		return health;
	}
	
	
	void OnDrawGizmos() {
		Gizmos.color = this.isEnabled ? Color.blue : Color.gray;
		if(collider is SphereCollider) {
			Gizmos.DrawWireSphere(transform.position, ((SphereCollider)collider).radius);
		} else {
			// For non-sphere colliders the box is sized from localScale, not from the collider.
			Bounds localBounds = new Bounds(Vector3.zero, this.transform.localScale);
			GizmosPlus.DrawBoundingBox(transform.position, transform.rotation, localBounds);
		}
	}
	
	void OnDrawGizmosSelected() {
		Gizmos.color = this.isEnabled ? Color.blue : Color.gray;
		foreach(SceneEventTarget t in targetList) {
			foreach(GameObject o in t.receivers) {
				Gizmos.DrawLine(this.transform.position, o.transform.position);
			}
		}
		
		Gizmos.color = this.isEnabled ? Color.red : Color.gray;
		foreach(SceneEventTarget t in onDeathTargetList) {
			foreach(GameObject o in t.receivers) {
				Gizmos.DrawLine(this.transform.position, o.transform.position);
			}
		}
	}
	
}

public static class GizmosPlus {
	
	public static void DrawArc(Vector3 center, Vector3 dir, float angle, float distance) {
		float circumference = 2 * distance * Mathf.PI * (angle / 360f);
		// Roughly one vertex per 0.25 units of arc, at least 2. Distance 2 and angle 90 give an
		// arc length of about 3.14, so 12 vertices with steps of 90/11 ≈ 8.2°.
		int verticeCount = Mathf.Max((int) (circumference / .25f), 2);
		
		// Turns about Y, so the arc lies in the XZ plane and starts half the angle to one side of
		// dir.
		Quaternion startRotation = Quaternion.Euler(0, -angle/2, 0);
		Quaternion deltaRotation = Quaternion.Euler(0, angle/(verticeCount-1), 0);
		
		Vector3 currentPoint = dir * distance;
		currentPoint = startRotation * currentPoint;
		
		for(int i=0; i < verticeCount; i++) {
			Vector3 nextPoint = deltaRotation * currentPoint;
			Gizmos.DrawLine(center + currentPoint, center + nextPoint);
			currentPoint = nextPoint;
		}
	}
	
	public static void DrawArrow(Vector3 position, Vector3 forward, Vector3 right, float shaftWidth, float headWidth, float headLen, float length) {
		// The shaft spans length − headLen along forward. The head fans out to headWidth and meets
		// at the tip.
		Vector3 shaftOffset = (length - headLen) * forward;
		Vector3 end = position + (length * forward);
		
		Vector3 shaftRightOffset = shaftWidth * right;
		Vector3 headRightOffset = headWidth * right;
		
		Gizmos.DrawLine(position + shaftRightOffset, position + shaftRightOffset + shaftOffset);
		Gizmos.DrawLine(position - shaftRightOffset, position - shaftRightOffset + shaftOffset);
		Gizmos.DrawLine(position - shaftRightOffset, position + shaftRightOffset);
		Gizmos.DrawLine(position + shaftRightOffset + shaftOffset, position + headRightOffset + shaftOffset);
		Gizmos.DrawLine(position - shaftRightOffset + shaftOffset, position - headRightOffset + shaftOffset);
		Gizmos.DrawLine(position + headRightOffset + shaftOffset, end);
		Gizmos.DrawLine(position - headRightOffset + shaftOffset, end);
	}
	
	public static void DrawBoundingBox(Vector3 position, Quaternion rotation, Bounds _bounds) {
		// Find the four points at the end of the local vectors for the given bounding box.  Each of
		// these points needs to be transformed by the rotation then the position.
		
		// First four:
		Vector3 p0 = (rotation * new Vector3(_bounds.min.x, _bounds.max.y, _bounds.min.z)) + position;
		Vector3 p1 = (rotation * new Vector3(_bounds.min.x, _bounds.max.y, _bounds.max.z)) + position;
		Vector3 p2 = (rotation * new Vector3(_bounds.max.x, _bounds.max.y, _bounds.max.z)) + position;
		Vector3 p3 = (rotation * new Vector3(_bounds.max.x, _bounds.max.y, _bounds.min.z)) + position;
  
		// Second four:
		Vector3 p4 = (rotation * new Vector3(_bounds.min.x, _bounds.min.y, _bounds.min.z)) + position;
		Vector3 p5 = (rotation * new Vector3(_bounds.min.x, _bounds.min.y, _bounds.max.z)) + position;
		Vector3 p6 = (rotation * new Vector3(_bounds.max.x, _bounds.min.y, _bounds.max.z)) + position;
		Vector3 p7 = (rotation * new Vector3(_bounds.max.x, _bounds.min.y, _bounds.min.z)) + position;
		
		// Top plane:
		Gizmos.DrawLine(p0, p1); // F-L
		Gizmos.DrawLine(p1, p2); // L-B
		Gizmos.DrawLine(p2, p3); // B-R
		Gizmos.DrawLine(p3, p0); // R-F
		
		// Bottom plane:
		Gizmos.DrawLine(p4, p5); // F-L
		Gizmos.DrawLine(p5, p6); // L-B
		Gizmos.DrawLine(p6, p7); // B-R
		Gizmos.DrawLine(p7, p4); // R-F
		
		// Edges connecting the top plane with the bottom plane.
		Gizmos.DrawLine(p0, p4); // F-F
		Gizmos.DrawLine(p1, p5); // L-L
		Gizmos.DrawLine(p2, p6); // B-B
		Gizmos.DrawLine(p3, p7); // R-R
	}
	
}
