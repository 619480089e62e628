using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A shot (or the hero's cuffs) in flight. It flies with its rigidbody's velocity, turns towards its homing target,
/// hits the first active Targetable its path reaches and is gone on a hit or once past its range.
/// </summary>
[AddComponentMenu("Attacks/Projectile")]
public class Projectile : MonoBehaviour
{
    private const float kHitRadius = 0.25f;         // how near a target's bounds the path must pass to hit it
    private const float kHomingTurnRate = 360.0f;   // degrees per second
    private const float kCuffsRange = 30.0f;
    private const float kKillCamWaitOnHit = 1.0f;   // how long the kill camera stays on the target after the hit
    
    public float projectileSpeed = 10.0f;
    public Targetable homingTarget;
    public HeroItem heroItem;
    public float damage;
    public AttackItem attack;
    
    private bool flying = false;
    private bool isCuffs = false;
    private float range;
    private float mass;
    private Vector3 velocity;
    private Vector3 startPosition;
    private Vector3 lastPosition;
    private List<Targetable> shooters = new List<Targetable>();
    
    public ProjectileInfo info
    {
        get
        {
            ProjectileInfo result = new ProjectileInfo();
            result.damage = damage;
            result.isCuffs = isCuffs;
            result.mass = mass;
            result.velocity = velocity;
            return result;
        }
    }
    
    public void Init(Vector3 start, float range)
    {
        transform.position = start;
        startPosition = lastPosition = start;
        this.range = range;
        mass = rigidbody != null ? rigidbody.mass : 0.0f;
        flying = true;
        
        // the shot leaves from inside its shooter: whatever it starts in is not hit
        shooters.Clear();
        float enter;
        foreach (Targetable target in FindObjectsOfType(typeof(Targetable)) as Targetable[])
        {
            if (reaches(target.bounds, start, start, out enter))
                shooters.Add(target);
        }
    }
    
    public void InitCuffs(Vector3 direction)
    {
        isCuffs = true;
        if (rigidbody == null)
        {
            Rigidbody body = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
            body.useGravity = false;
        }
        Init(transform.position, kCuffsRange);
        transform.rotation = Quaternion.LookRotation(direction);
        rigidbody.velocity = direction * projectileSpeed;
    }
    
    void Update()
    {
        if (!flying)
            return;
        
        Rigidbody body = rigidbody;
        if (body != null)
        {
            if (homingTarget != null && homingTarget.isActiveTarget)
                homeOn(body, homingTarget.BodyAimPosition);
            velocity = body.velocity;
        }
        
        Vector3 position = transform.position;
        Vector3 hitPoint;
        Targetable target = findTargetOnPath(lastPosition, position, out hitPoint);
        lastPosition = position;
        
        if (target != null)
        {
            transform.position = hitPoint;
            hit(target);
        }
        else if ((position - startPosition).sqrMagnitude > range * range)
        {
            end(0.0f);
        }
    }
    
    // Sent by the host when physics has the projectile touch something.
    void OnCollisionEnter(Collision collision)
    {
        struck(collision.gameObject, true);
    }
    
    void OnTriggerEnter(Collider other)
    {
        struck(other.gameObject, false);
    }
    
    private void struck(GameObject other, bool solid)
    {
        if (!flying)
            return;
        
        Targetable target = other.GetComponent(typeof(Targetable)) as Targetable;
        if (target != null ? canHit(target) : solid)
            hit(target);
    }
    
    private void homeOn(Rigidbody body, Vector3 aimPosition)
    {
        Vector3 toTarget = aimPosition - transform.position;
        if (toTarget == Vector3.zero)
            return;
        
        float speed = body.velocity.magnitude;
        Vector3 direction = speed > 0.0f ? body.velocity / speed : transform.forward;
        if (speed <= 0.0f)
            speed = projectileSpeed;
        
        // near the target it turns harder, so that it never circles a target inside its turning circle
        float turnRate = Mathf.Max(kHomingTurnRate * Mathf.Deg2Rad, 2.0f * speed / toTarget.magnitude);
        direction = Vector3.RotateTowards(direction, toTarget.normalized, turnRate * Time.deltaTime, 0.0f);
        body.velocity = direction * speed;
        transform.rotation = Quaternion.LookRotation(direction);
    }
    
    private bool canHit(Targetable target)
    {
        if (!target.isActiveTarget || shooters.Contains(target))
            return false;
        
        // shots pass their own side, as the physics layers have it
        int layer = target.gameObject.layer;
        if (gameObject.layer == FacadeManager.PLAYER_PROJECTILE_LAYER && layer == FacadeManager.PLAYER_LAYER)
            return false;
        if (gameObject.layer == FacadeManager.ENEMY_PROJECTILE_LAYER && layer == FacadeManager.ENEMY_LAYER)
            return false;
        
        return !isWithin(transform, target.transform) && !isWithin(target.transform, transform);
    }
    
    // The nearest target whose bounds the path from -> to reaches.
    private Targetable findTargetOnPath(Vector3 from, Vector3 to, out Vector3 hitPoint)
    {
        Targetable nearest = null;
        float nearestEnter = float.MaxValue;
        float enter;
        
        foreach (Targetable target in FindObjectsOfType(typeof(Targetable)) as Targetable[])
        {
            if (canHit(target) && reaches(target.bounds, from, to, out enter) && enter < nearestEnter)
            {
                nearest = target;
                nearestEnter = enter;
            }
        }
        
        hitPoint = nearest != null ? Vector3.Lerp(from, to, nearestEnter) : to;
        return nearest;
    }
    
    // Whether the path from -> to passes within kHitRadius of the box; enter is how far along the path (0..1) it gets there.
    private static bool reaches(Bounds box, Vector3 from, Vector3 to, out float enter)
    {
        Vector3 min = box.min - Vector3.one * kHitRadius;
        Vector3 max = box.max + Vector3.one * kHitRadius;
        Vector3 path = to - from;
        float exit = 1.0f;
        enter = 0.0f;
        return slab(from.x, path.x, min.x, max.x, ref enter, ref exit) &&
               slab(from.y, path.y, min.y, max.y, ref enter, ref exit) &&
               slab(from.z, path.z, min.z, max.z, ref enter, ref exit);
    }
    
    // Narrows [enter, exit], the part of the path inside the box, by one axis; false once nothing is left.
    private static bool slab(float start, float delta, float min, float max, ref float enter, ref float exit)
    {
        if (Mathf.Abs(delta) < 0.000001f)
            return start >= min && start <= max;
        
        float t0 = (min - start) / delta;
        float t1 = (max - start) / delta;
        if (t0 > t1)
        {
            float swap = t0;
            t0 = t1;
            t1 = swap;
        }
        enter = Mathf.Max(enter, t0);
        exit = Mathf.Min(exit, t1);
        return enter <= exit;
    }
    
    private static bool isWithin(Transform child, Transform root)
    {
        for (Transform t = child; t != null; t = t.parent)
        {
            if (t == root)
                return true;
        }
        return false;
    }
    
    private void hit(Targetable target)
    {
        if (target != null)
        {
            if (Debug.isDebugBuild)
                Debug.Log(name + " hit " + target.name);
            
            IProjectileTarget shootable = target.Shootable;
            if (shootable != null)
                shootable.HitByProjectile(info);
        }
        
        end(target != null ? kKillCamWaitOnHit : 0.0f);
        
        if (attack != null)
        {
            GameObject impactObject = attack.impactObject(heroItem != null && heroItem.state != null ? heroItem.state.level : 0);
            if (impactObject != null)
                impactObject.transform.position = transform.position;
        }
    }
    
    // The projectile is gone: hand the kill camera back if it was following this one.
    private void end(float killCamWait)
    {
        flying = false;
        Destroy(gameObject);
        
        GameItemReference reference = FacadeManager.gameSceneFacade.getGameItemReference("CameraManager");
        if (reference != null)
        {
            GameItem_CameraManager cameraManager = reference.Value.GameItem as GameItem_CameraManager;
            if (cameraManager != null)
                cameraManager.StopKillCam(this, killCamWait);
        }
    }
}
