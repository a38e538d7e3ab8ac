using UnityEngine;

/// <summary>
/// Projectile that flies straight along its forward and damages the player it hits; it passes
/// through other bullets and the boss, and anything else absorbs it.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class BossBullet : MonoBehaviour
{
    [Header("Settings")]
    public float speed = 15f;
    public float lifeTime = 5f;
    public float damage = 0.5f;

    private Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Start()
    {
        // Speed and lifeTime may be set by the spawner right after Instantiate, before this runs.
        rb.useGravity = false;
        rb.linearVelocity = transform.forward * speed;
        Destroy(gameObject, lifeTime);
    }

    void OnCollisionEnter(Collision collision)
    {
        GameObject target = collision.gameObject;

        if (target.CompareTag("Player"))
        {
            PlayerMovements player = target.GetComponent<PlayerMovements>();
            if (player != null) player.TakeDamage(damage);
            Destroy(gameObject);
            return;
        }

        if (target.CompareTag("BossLumpur") || target.CompareTag("Bullet"))
        {
            Physics.IgnoreCollision(GetComponent<Collider>(), collision.collider);
            return;
        }

        Destroy(gameObject);
    }
}
