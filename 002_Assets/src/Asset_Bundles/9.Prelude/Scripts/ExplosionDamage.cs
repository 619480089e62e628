/*
 * Models a growing explosion around transform.position plus center. Over explosionTime seconds its
 * radius and damage move from the start values to the end values, and the player takes damage
 * while inside the radius, at most once per dpsRate seconds. When time runs out, an optional
 * destroyed prefab is spawned and the object is destroyed.
 */
using UnityEngine;

public class ExplosionDamage : MonoBehaviour
{
    public float startRange = 0.1f;
    public float endRange = 20.0f;
    public float startDamage = 10.0f;
    public float endDamage;
    public float explosionTime = 2.0f;
    public float dpsRate;
    public Vector3 center = Vector3.zero;
    public GameObject destroyedPrefab;

    private ThirdPersonPlayerAttack attack;
    private float timer;
    private float range;
    private float lastDamageTime;

    void Start()
    {
        attack = FacadeManager.gameSceneFacade.findPlayer().GetComponent<ThirdPersonPlayerAttack>();
        timer = 0;
    }

    void Update()
    {
        timer += Time.deltaTime;
        Vector3 explosionCenter = transform.position + center;

        if (timer > explosionTime)
        {
            if (destroyedPrefab != null)
            {
                Instantiate(destroyedPrefab, explosionCenter, transform.rotation);
            }
            Destroy(gameObject);
            return;
        }

        float progress = timer / explosionTime;
        // Example with the defaults and explosionTime 2: at timer 1 progress is 0.5, range is 0.1
        // + 0.5 × 19.9 = 10.05 and damage is 10 + 0.5 × (0 − 10) = 5.
        range = Mathf.Lerp(startRange, endRange, progress);

        // Compares squared distances to avoid a square root; lastDamageTime starts at 0, so the
        // first hit needs timer above dpsRate.
        if ((explosionCenter - attack.transform.position).sqrMagnitude < range * range && timer > lastDamageTime + dpsRate)
        {
            attack.OnExplosionDamage(Mathf.Lerp(startDamage, endDamage, progress));
            lastDamageTime = timer;
        }
    }

    void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            Vector3 explosionCenter = transform.position + center;
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(explosionCenter, range);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (!Application.isPlaying)
        {
            Vector3 explosionCenter = transform.position + center;
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(explosionCenter, startRange);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(explosionCenter, endRange);
        }
    }
}
