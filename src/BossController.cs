/*
 * Runs a boss as a state machine driven from Update. It opens with an intro countdown that locks
 * player control, then cycles through random fire, spiral fire, a short pause, a bouncing dash, a
 * return to the spawn point, and back to random fire. If a tagged player comes within chaseRange
 * during either fire phase, the boss chases them, and it switches to returning once the target
 * leaves range or disappears. phaseTimer spans the intro and both fire phases, while stateTimer
 * times the pause and the dash. A dash bounces off walls using the velocity recorded in
 * FixedUpdate. Hitting a player damages them, knocks them back and sends the boss home with player
 * collisions ignored until it leaves the returning state.
 */
using UnityEngine;
using System.Collections;
using TMPro; // WAJIB: Untuk tipe data Text

/// <summary>
/// Awake fetches the Rigidbody and uses it without a null check, so this attribute keeps one on the
/// object.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class BossController : MonoBehaviour
{
    [Header("State Info (Read Only)")]
    public BossState currentState;
    /// <summary>
    /// Reset to zero on entering Intro or RandomFire but not on entering SpiralFire, so it keeps
    /// counting across both fire phases.
    /// </summary>
    public float phaseTimer;

    // --- BAGIAN INTRO ---
    [Header("Intro Settings (Countdown)")]
    public float startDelay = 5f;

    /// <summary>
    /// Every non-null entry shows the same countdown text; a null array or null slots are skipped.
    /// </summary>
    public TextMeshProUGUI[] countdownTexts; // Array/List agar bisa banyak layar

    // --- SISA VARIABEL ---
    [Header("Shooting Settings")]
    public GameObject bulletPrefab;
    public Transform firePoint;

    /// <summary>
    /// Seconds between shots: at the defaults, one bullet per second at random headings in the
    /// random phase, against ten per second in the spiral phase.
    /// </summary>
    public float randomFireRate = 1f;
    public float spiralFireRate = 0.1f;
    /// <summary>
    /// Degrees per second the spiral angle advances; at 180 with a 0.1 second fire rate, successive
    /// spiral bullets are 18 degrees apart, giving 20 bullets per full turn.
    /// </summary>
    public float rotationSpeed = 180f;

    [Header("Dash & Move Settings")]
    public float dashSpeed = 20f;
    public float returnSpeed = 10f;
    public float chaseSpeed = 8f;
    /// <summary>
    /// Serves three roles: the radius searched for players, the distance that starts a chase, and
    /// the distance beyond which a chase ends.
    /// </summary>
    public float chaseRange = 10f;

    [Header("Phase Duration")]
    public float randomPhaseDuration = 15f;
    public float spiralPhaseDuration = 15f;
    public float prepareDuration = 3f;
    public float dashDuration = 10f;

    [Header("Knockback Settings")]
    public float knockbackForce = 50f;

    private Rigidbody rb;
    private Collider bossCollider;
    private Animator anim;
    /// <summary>
    /// Captured once in Awake; returning always heads back to this point.
    /// </summary>
    private Vector3 startPosition;

    /// <summary>
    /// Absolute Time.time at which the next shot is allowed; it starts at zero, so the first fire
    /// phase shoots immediately.
    /// </summary>
    private float fireTimer;
    private float currentSpiralAngle;
    private float stateTimer;
    private Transform currentTargetPlayer;
    /// <summary>
    /// Saved every physics step before contacts are resolved, because by the time OnCollisionEnter
    /// runs the Rigidbody velocity may already reflect the impact.
    /// </summary>
    private Vector3 lastVelocity;
    /// <summary>
    /// Limits the alert animation trigger to once per cycle; it is cleared only when a return
    /// completes.
    /// </summary>
    private bool hasAlerted;

    public enum BossState
    {
        Intro,
        RandomFire,
        SpiralFire,
        PrepareDash,
        Dashing,
        Returning,
        Chasing
    }

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        bossCollider = GetComponent<Collider>();
        anim = GetComponentInChildren<Animator>();

        // Keeps the boss on a horizontal plane and lets only the script turn it, through LookAt
        // and forward.
        rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;

        startPosition = transform.position;
    }

    void Start()
    {
        currentState = BossState.Intro;
        // Locks every player-tagged object present at Start; HandleIntroCountdown releases them
        // when the delay runs out.
        SetAllPlayersMobility(false);
    }

    void FixedUpdate()
    {
        lastVelocity = rb.linearVelocity;
    }

    void Update()
    {
        // Null whenever no player-tagged collider lies within chaseRange, because the search
        // sphere uses that radius.
        currentTargetPlayer = GetClosestPlayer();

        switch (currentState)
        {
            case BossState.Intro:
                HandleIntroCountdown();
                break;

            case BossState.RandomFire:
                CheckPlayerDistance();
                HandlePhaseTimer();
                HandleShooting(true);
                if (phaseTimer >= randomPhaseDuration)
                {
                    ChangeState(BossState.SpiralFire);
                }
                break;

            case BossState.SpiralFire:
                CheckPlayerDistance();
                HandlePhaseTimer();
                HandleSpiralLogic();
                HandleShooting(false);
                if (phaseTimer >= (randomPhaseDuration + spiralPhaseDuration))
                {
                    ChangeState(BossState.PrepareDash);
                }
                break;

            case BossState.PrepareDash:
                // Zeroed every frame so the boss stays still for the whole pause before the dash.
                rb.linearVelocity = Vector3.zero;
                stateTimer += Time.deltaTime;
                // StartDash resets stateTimer itself, so the dash duration counts from zero.
                if (stateTimer >= prepareDuration) StartDash();
                break;

            case BossState.Dashing:
                stateTimer += Time.deltaTime;
                if (stateTimer >= dashDuration) ChangeState(BossState.Returning);
                break;

            case BossState.Returning:
                MoveToStart();
                // The 0.5 margin lets the boss stop even though each frame moves it a whole step
                // that can pass the exact point; the position then snaps to the start.
                if (Vector3.Distance(transform.position, startPosition) < 0.5f)
                {
                    rb.linearVelocity = Vector3.zero;
                    transform.position = startPosition;
                    // Leaving Returning through ChangeState restores player collisions and resets
                    // phaseTimer, so the next random phase runs its full length.
                    ChangeState(BossState.RandomFire);
                    hasAlerted = false;
                }
                break;

            case BossState.Chasing:
                if (currentTargetPlayer != null)
                {
                    if (Vector3.Distance(transform.position, currentTargetPlayer.position) > chaseRange)
                    {
                        // The state is set directly here rather than through ChangeState, so
                        // collision ignoring is switched on by hand on the next line.
                        currentState = BossState.Returning;
                        ToggleCollisionWithPlayers(true);
                    }
                    else
                    {
                        ChasePlayer();
                    }
                }
                else
                {
                    currentState = BossState.Returning;
                    ToggleCollisionWithPlayers(true);
                }
                break;
        }
        UpdateAnimation();
    }

    void HandleIntroCountdown()
    {
        phaseTimer += Time.deltaTime;
        float timeLeft = startDelay - phaseTimer;
        // Example: with startDelay 5 and phaseTimer 3.2, timeLeft is 1.8 and the text shows "2";
        // once timeLeft reaches zero it shows "FIGHT!".
        string textToShow = (timeLeft > 0) ? Mathf.Ceil(timeLeft).ToString() : "FIGHT!";

        // Update Teks TextMeshPro
        if (countdownTexts != null)
        {
            foreach (TextMeshProUGUI txt in countdownTexts)
            {
                if (txt != null)
                {
                    // Set teks dan pastikan objeknya nyala
                    txt.text = textToShow;
                    txt.gameObject.SetActive(true);
                }
            }
        }

        // This block runs only once, on the frame that shows "FIGHT!": players are unlocked, and
        // ChangeState resets phaseTimer for the random phase.
        if (phaseTimer >= startDelay)
        {
            StartCoroutine(HideCountdownText());
            SetAllPlayersMobility(true);
            ChangeState(BossState.RandomFire);
        }
    }

    IEnumerator HideCountdownText()
    {
        // Leaves "FIGHT!" visible for one second before hiding every countdown text.
        yield return new WaitForSeconds(1f);
        if (countdownTexts != null)
        {
            foreach (TextMeshProUGUI txt in countdownTexts)
            {
                if (txt != null) txt.gameObject.SetActive(false);
            }
        }
    }

    void CheckPlayerDistance()
    {
        if (currentTargetPlayer != null)
        {
            // The state guard lets only the fire phases switch to chasing.
            if (Vector3.Distance(transform.position, currentTargetPlayer.position) <= chaseRange &&
                currentState != BossState.Dashing &&
                currentState != BossState.PrepareDash &&
                currentState != BossState.Returning &&
                currentState != BossState.Chasing)
            {
                currentState = BossState.Chasing;
                if (!hasAlerted && anim != null)
                {
                    anim.SetTrigger("alertPlayer");
                    hasAlerted = true;
                }
            }
        }
    }

    void UpdateAnimation()
    {
        if (anim == null) return;
        // The rolling animation plays in every state where the boss moves under its own velocity.
        bool movingState = (currentState == BossState.Dashing || currentState == BossState.Returning || currentState == BossState.Chasing);
        anim.SetBool("isRolling", movingState);
    }

    Transform GetClosestPlayer()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, chaseRange);
        Transform closestPlayer = null;
        float closestDistance = Mathf.Infinity;
        Vector3 currentPosition = transform.position;

        foreach (var hitCollider in hitColliders)
        {
            if (hitCollider.CompareTag("Player"))
            {
                Vector3 diff = hitCollider.transform.position - currentPosition;
                // Squared distances give the same order as real distances without a square root;
                // on a tie, the first collider found is kept.
                float distance = diff.sqrMagnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPlayer = hitCollider.transform;
                }
            }
        }
        return closestPlayer;
    }

    void StartDash()
    {
        currentState = BossState.Dashing;
        stateTimer = 0f;
        // Builds a horizontal direction by normalizing random x and z values in [-1, 1]. Velocity
        // is set once here, and only wall bounces change it before dashDuration ends.
        Vector3 randomDir = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)).normalized;
        rb.linearVelocity = randomDir * dashSpeed;
    }

    void MoveToStart()
    {
        Vector3 directionToStart = (startPosition - transform.position).normalized;
        rb.linearVelocity = directionToStart * returnSpeed;
    }

    void ChasePlayer()
    {
        if (currentTargetPlayer == null) return;
        Vector3 directionToPlayer = (currentTargetPlayer.position - transform.position).normalized;
        rb.linearVelocity = directionToPlayer * chaseSpeed;
        // Looking at a point at the boss's own height keeps it upright while it turns.
        transform.LookAt(new Vector3(currentTargetPlayer.position.x, transform.position.y, currentTargetPlayer.position.z));
    }

    void HandlePhaseTimer()
    {
        phaseTimer += Time.deltaTime;
    }

    void HandleSpiralLogic()
    {
        currentSpiralAngle += rotationSpeed * Time.deltaTime;
        // Keeps the angle below 360 as it grows; for example, 350 + 18 = 368 wraps to 8.
        currentSpiralAngle %= 360f;
    }

    void HandleShooting(bool isRandom)
    {
        // At most one bullet fires per frame, so a frame longer than spiralFireRate yields fewer
        // bullets than the rate implies.
        if (Time.time >= fireTimer)
        {
            float angle = isRandom ? Random.Range(0f, 360f) : currentSpiralAngle;
            float currentRate = isRandom ? randomFireRate : spiralFireRate;
            SpawnBullet(angle);
            // Scheduled from the current time rather than the previous deadline, so delays are not
            // made up later.
            fireTimer = Time.time + currentRate;
        }
    }

    void SpawnBullet(float angle)
    {
        if (bulletPrefab == null) return;
        // Rotates only around Y, so each bullet spawns facing the chosen heading on the ground
        // plane.
        Quaternion rotation = Quaternion.Euler(0, angle, 0);
        Vector3 spawnPos = (firePoint != null) ? firePoint.position : transform.position;
        Instantiate(bulletPrefab, spawnPos, rotation);
    }

    void ChangeState(BossState newState)
    {
        // Player collisions are ignored while Returning and restored only when ChangeState moves
        // to another state from Returning.
        if (newState == BossState.Returning)
        {
            ToggleCollisionWithPlayers(true);
        }
        else
        {
            if (currentState == BossState.Returning)
            {
                ToggleCollisionWithPlayers(false);
            }
        }

        currentState = newState;

        if (newState == BossState.RandomFire) phaseTimer = 0f;
        // SpiralFire and Dashing reset nothing here; StartDash handles stateTimer for the dash.
        if (newState == BossState.PrepareDash) stateTimer = 0f;
        if (newState == BossState.Intro) phaseTimer = 0f;
    }

    void ToggleCollisionWithPlayers(bool ignore)
    {
        if (bossCollider == null) return;
        // Searches all player-tagged objects on every call and changes only their pairing with the
        // boss collider.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject p in players)
        {
            Collider pCol = p.GetComponent<Collider>();
            if (pCol != null) Physics.IgnoreCollision(bossCollider, pCol, ignore);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (currentState == BossState.Dashing)
        {
            // Reflects the pre-impact direction off the first contact normal, flattens it and
            // restores full dashSpeed; for example, travel along +x into a wall with normal (-1,
            // 0, 0) comes back along -x.
            if (lastVelocity.magnitude > 0.1f)
            {
                Vector3 incomingVec = lastVelocity.normalized;
                Vector3 wallNormal = collision.contacts[0].normal;
                Vector3 newVelocity = Vector3.Reflect(incomingVec, wallNormal);

                newVelocity.y = 0;
                newVelocity.Normalize();

                rb.linearVelocity = newVelocity * dashSpeed;
                transform.forward = newVelocity;
            }
        }

        // This runs in every state, including after a bounce. A player directly along +x is pushed
        // along (1, 0.5, 0) normalized, about (0.894, 0.447, 0), times knockbackForce.
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerMovements player = collision.gameObject.GetComponent<PlayerMovements>();
            if (player != null)
            {
                player.TakeDamage(1);

                Vector3 direction = (collision.transform.position - transform.position).normalized;
                direction.y = 0.5f;

                player.ApplyKnockback(direction.normalized * knockbackForce);
            }
            // Sends the boss home from whatever state it was in, with player collisions ignored
            // until it arrives.
            ChangeState(BossState.Returning);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Shows chaseRange in the editor, which is both the player search radius and the chase
        // limit.
        Gizmos.DrawWireSphere(transform.position, chaseRange);
    }

    void SetAllPlayersMobility(bool canMove)
    {
        GameObject[] playerObjects = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject p in playerObjects)
        {
            PlayerMovements pm = p.GetComponent<PlayerMovements>();
            if (pm != null)
            {
                // SetControlLock takes the inverse, so true locks control.
                pm.SetControlLock(!canMove);
            }
        }
    }
}
