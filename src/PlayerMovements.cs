using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Moves the player with its gamepad's stick, takes damage into the hearts and handles the slows
/// and knockback that the bosses apply.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PlayerMovements : MonoBehaviour
{
    [Header("Movement")]
    public float moveSpeed = 6f;
    public bool isControlLocked;
    public bool isShieldActive;

    [Header("Health")]
    public float maxHealth = 3f;
    public float currentHealth;
    public HealthUI healthUI;

    [Header("Stacking Slow")]
    [Tooltip("Potongan kecepatan per tumpukan. 0.1 = 10%.")]
    public float slowPerStack = 0.1f;
    public int maxSlowStacks = 5;
    [Tooltip("Tumpukan hilang setelah sekian detik tanpa kena peluru")]
    public float slowDuration = 2f;

    [Header("Sniper Slow")]
    public float sniperSlowMultiplier = 0.5f;

    [Header("Knockback")]
    [Tooltip("Selama ini input tidak menimpa dorongan")]
    public float knockbackDuration = 0.3f;

    private Rigidbody rb;
    private PlayerInput playerInput;
    private int slowStacks;
    private float slowEndTime;
    private bool isSniperSlowed;
    private float knockbackEndTime;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        playerInput = GetComponent<PlayerInput>();
        currentHealth = maxHealth;
    }

    void Start()
    {
        if (healthUI != null) healthUI.UpdateHealthUI(currentHealth);
    }

    void FixedUpdate()
    {
        if (slowStacks > 0 && Time.time >= slowEndTime) slowStacks = 0;
        // Knockback keeps its push until it wears off; vertical velocity is always left to physics.
        if (Time.time < knockbackEndTime) return;

        Vector2 input = Vector2.zero;
        if (!isControlLocked && playerInput != null) input = playerInput.actions["Move"].ReadValue<Vector2>();

        float speed = moveSpeed * (1f - slowStacks * slowPerStack);
        if (isSniperSlowed) speed *= sniperSlowMultiplier;
        rb.linearVelocity = new Vector3(input.x * speed, rb.linearVelocity.y, input.y * speed);
    }

    public void SetControlLock(bool locked)
    {
        isControlLocked = locked;
    }

    // isLaserDamage marks continuous damage (laser, jump hit, Boss2 bullets); it is dealt the same way.
    public void TakeDamage(float amount = 1f, bool isLaserDamage = false)
    {
        if (currentHealth <= 0) return;
        currentHealth = Mathf.Max(currentHealth - amount, 0f);
        if (healthUI != null) healthUI.UpdateHealthUI(currentHealth);
        if (currentHealth <= 0) Die();
    }

    public void Die()
    {
        Destroy(gameObject);
    }

    public void ApplyKnockback(Vector3 force)
    {
        rb.AddForce(force, ForceMode.Impulse);
        knockbackEndTime = Time.time + knockbackDuration;
    }

    // Each hit adds a stack up to the cap; the stacks wear off together after slowDuration.
    public void ApplyStackingSlow()
    {
        if (slowStacks < maxSlowStacks) slowStacks++;
        slowEndTime = Time.time + slowDuration;
    }

    public void SetSniperModeSlow(bool active)
    {
        isSniperSlowed = active;
    }
}
