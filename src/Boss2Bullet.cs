using UnityEngine;

/// <summary>
/// Projectile that flies straight at a fixed speed, damages an unshielded player, bounces off
/// shields and, once reflected, keeps bouncing off walls instead of being destroyed.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Boss2Bullet : MonoBehaviour
{
    [Header("Speed Settings")]
    public float normalSpeed = 15f; // Kecepatan biasa saat proyektil lurus
    public float spinSpeed = 10f;   // Kecepatan melambat saat proyektil berputar (sesuai request)
    
    [Header("Other Settings")]
    public float lifeTime = 5f;
    public float damage = 0.5f;

    private float currentSpeed;
    private Rigidbody rb;
    
    // Variabel untuk melacak kecepatan terakhir sebelum pemantulan
    private Vector3 lastVelocity;
    private bool isReflected = false;
    private float destroyTime;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Default speed for bullets whose spawner never calls SetSpinMode.
        currentSpeed = normalSpeed;
    }

    // Fungsi ini bisa dipanggil saat peluru dibuat untuk membedakan kecepatan
    public void SetSpinMode(bool isSpinning)
    {
        // Must be called right after Instantiate and before Start, which is when currentSpeed is
        // turned into velocity.
        currentSpeed = isSpinning ? spinSpeed : normalSpeed;
    }

    void Start()
    {
        rb.useGravity = false; 
        // Continuous detection keeps fast bullets from tunnelling through thin shields or walls.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.linearVelocity = transform.forward * currentSpeed;
        destroyTime = Time.time + lifeTime;
    }

    void Update()
    {
        if (Time.time >= destroyTime) Destroy(gameObject);

        // Selalu catat kecepatan aktif terakhir
        if (rb.linearVelocity.sqrMagnitude > 0.1f)
        {
            lastVelocity = rb.linearVelocity;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        GameObject target = collision.gameObject;

        // 1. KONDISI MEMANTUL: Menabrak Shield Anak Pemain (BUBBLE)
        if (target.CompareTag("Shield"))
        {
            ReflectProjectile(collision.contacts[0].normal);
            return;
        }

        // 2. KONDISI DAMAGE: Langsung mengenai badan karakter pemain tanpa pelindung
        if (target.CompareTag("Player"))
        {
            PlayerMovements playerMove = target.GetComponent<PlayerMovements>();
            if (playerMove != null)
            {
                // A reflected bullet hitting a player does nothing, so it can't hurt the players
                // it was bounced back at.
                if (playerMove.isShieldActive && !isReflected)
                {
                    // Jika shield pemain aktif, peluru memantul balik
                    ReflectProjectile(collision.contacts[0].normal);
                }
                else if (!isReflected)
                {
                    playerMove.TakeDamage(damage, true);
                    playerMove.ApplyStackingSlow();
                    Destroy(gameObject);
                }
            }
            return;
        }

        // 3. ABAIKAN: Jangan sampai peluru meledak di badan boss atau lumpur boss sendiri
        if (target.CompareTag("BossLumpur") || target.CompareTag("Bullet"))
        {
            // Only this pair stops colliding from now on; the first contact still happened, so the
            // bullet may already have been nudged.
            Physics.IgnoreCollision(GetComponent<Collider>(), collision.collider);
            return;
        }

        // 4. ABSORB: Menabrak tembok atau lantai
        if (!isReflected)
        {
            Destroy(gameObject);
        }
        else
        {
            ReflectProjectile(collision.contacts[0].normal);
        }
    }

    // --- KALKULASI PEMANTULAN ---
    private void ReflectProjectile(Vector3 hitNormal)
    {
        // Hitung arah pantulan
        float speed = lastVelocity.magnitude;
        Vector3 reflectForward = Vector3.Reflect(lastVelocity.normalized, hitNormal);

        transform.forward = reflectForward;
        
        // Ambil nilai maksimum dari kecepatan terakhir dan kecepatan dasar
        rb.linearVelocity = reflectForward * Mathf.Max(speed, currentSpeed);
        
        isReflected = true;

        CancelInvoke();
        // Replaces the original lifetime, so each reflection restarts a 3 s countdown.
        destroyTime = Time.time + 3f; // Cukup terbang 3 detik ke depan sebelum auto hapus
    }
}
