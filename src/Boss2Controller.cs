/*
 * Runs the boss as a state machine driven from Update. Start waits one frame, turns off collisions
 * between the boss and every Player-tagged collider, records the start position, locks player
 * controls and enters Intro. Intro counts down, then unlocks the players and begins a loop:
 * RandomFire, then PlusSpin, then Burrowing, then AttackUp, then Recovery, then RandomFire again.
 * Every transition goes through ChangeState, which resets the shared timers and the jump-hit flag,
 * picks the animation, and switches the Rigidbody and collider between physics and kinematic
 * movement. UpdateClosestTarget refreshes the closest player every frame, and the firing,
 * burrowing and idle checks all read it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Rigidbody))]
public class Boss2Controller : MonoBehaviour
{
    /// <summary>
    /// Intro runs only once. The other five states repeat in the order listed.
    /// </summary>
    public enum Boss2State { Intro, RandomFire, PlusSpin, Burrowing, AttackUp, Recovery }

    [Header("State Info")]
    public Boss2State currentState;
    /// <summary>
    /// Seconds since the last ChangeState. It grows in every state, but only Intro, RandomFire and
    /// PlusSpin read it.
    /// </summary>
    public float phaseTimer;
    public TextMeshProUGUI[] countdownTexts; 

    [Header("Intro Settings (Countdown)")]
    public float startDelay = 5f; 

    [Header("Phase Settings")]
    public float randomPhaseDuration = 10f;
    public float spinPhaseDuration = 8f;

    [Header("Combat Settings")]
    public float randomFireRate = 0.8f;
    /// <summary>
    /// Seconds between spin volleys, and each volley spawns one bullet per spin fire point. At most
    /// one volley can happen per frame, so at 0.05 s with four points the boss fires up to 80
    /// bullets a second when the frame rate allows it.
    /// </summary>
    public float spinFireRate = 0.05f;    
    /// <summary>
    /// Degrees per second of yaw applied while in PlusSpin.
    /// </summary>
    public float spinRotationSpeed = 45f; 

    [Header("References")]
    public GameObject bulletPrefab;
    public Transform[] spinFirePoints;
    public Transform mainFirePoint;
    public GameObject burrowIndicator;

    [Header("Burrow Settings")]
    public float burrowDuration = 5f;
    public float descendSpeed = 2f;
    /// <summary>
    /// Units below startPosition.y that the boss sinks to while burrowed. The chase only starts
    /// once it is more than 1 unit below, so values of 1 or less never chase.
    /// </summary>
    public float undergroundDepth = 3.5f;
    public float undergroundChaseSpeed = 6f;

    [Header("Attack Settings")]
    public float jumpAttackForce = 45f;
    public float jumpHitRadius = 2f;
    public float jumpDamage = 1f;
    public float knockbackPower = 10f;

    /// <summary>
    /// Seconds the target must stay within 0.01 units per frame during the chase before the jump
    /// fires early.
    /// </summary>
    public float idleTriggerDuration = 1.5f; 
    public float returnSpeed = 5f;            

    [Header("Animation Settings")]
    public Animator animator; 
    private const string ANIM_IDLE1 = "idle1";
    private const string ANIM_IDLE2 = "idle2";
    private const string ANIM_JUMP = "jump";

    private Rigidbody rb;
    private Collider bossCollider;
    private Transform currentTargetPlayer;
    /// <summary>
    /// Absolute Time.time of the next allowed shot. RandomFire and PlusSpin share it and
    /// ChangeState does not reset it, so the first shot of a phase fires at once if that time has
    /// already passed.
    /// </summary>
    private float fireTimer;
    /// <summary>
    /// Counts only the time spent in Burrowing. ChangeState resets it.
    /// </summary>
    private float stateTimer;
    private Vector3 startPosition;
    private Vector3 playerLastPos;
    private float playerIdleTimer;
    /// <summary>
    /// Limits jump damage to one hit for each entry into AttackUp.
    /// </summary>
    private bool hasHitPlayerInJump;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        bossCollider = GetComponent<Collider>();
        // X and Z rotation are frozen so physics can't tip the boss over. Yaw stays free for
        // LookAt and Rotate.
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

        if (burrowIndicator != null) burrowIndicator.SetActive(false);
        if (animator == null) animator = GetComponentInChildren<Animator>();
    }

    System.Collections.IEnumerator Start()
    {
        // Waiting one frame means the Player search below runs after every other Start of the
        // first frame has finished.
        yield return null; 

        GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
        if (bossCollider != null)
        {
            foreach (GameObject p in allPlayers)
            {
                Collider pCol = p.GetComponent<Collider>();
                if (pCol != null) Physics.IgnoreCollision(pCol, bossCollider, true);
            }
        }

        // Recovery moves back to this exact point, X and Z included.
        startPosition = transform.position;
        // Players stay locked until HandleIntroCountdown unlocks them at the end of the countdown.
        SetAllPlayersMobility(false);

        // Paksa untuk pertama kali masuk ke Intro
        ChangeState(Boss2State.Intro);
    }

    void Update()
    {
        // The target is picked before the state logic, so every handler this frame uses the
        // current closest player.
        UpdateClosestTarget();

        switch (currentState)
        {
            case Boss2State.Intro:
                HandleIntroCountdown();
                break;

            case Boss2State.RandomFire:
                HandleRandomFire();
                // ChangeState sets phaseTimer to 0, and the increment at the bottom of Update then
                // adds this frame's deltaTime.
                if (phaseTimer >= randomPhaseDuration) ChangeState(Boss2State.PlusSpin);
                break;

            case Boss2State.PlusSpin:
                HandlePlusSpin();
                if (phaseTimer >= spinPhaseDuration) ChangeState(Boss2State.Burrowing);
                break;

            case Boss2State.Burrowing:
                // Burrowing has no timer check here. It ends only through DoJumpAttack.
                HandleSharkMode();
                break;

            case Boss2State.AttackUp:
                CheckJumpAttackHit();
                // The test needs a strictly negative vertical speed. Right after the impulse the
                // velocity is zero or positive, so the state can't end before the boss has risen
                // and started to fall back within 1 unit of the start height.
                if (rb.linearVelocity.y < 0 && transform.position.y <= startPosition.y + 1.0f)
                {
                    ChangeState(Boss2State.Recovery);
                }
                break;

            case Boss2State.Recovery:
                HandleRecoveryLogic();
                break;
        }

        // This runs after the switch, so a state entered this frame starts at one deltaTime, not
        // zero.
        phaseTimer += Time.deltaTime;
        // Called after the state handler, so the indicator follows the boss position from this
        // frame.
        UpdateBurrowIndicator();
    }

    private void HandleIntroCountdown()
    {
        // Example with startDelay 5: at phaseTimer 3.2, remainingTime is 1.8 and Ceil shows "2".
        // Once remainingTime is 0 or less the text shows "FIGHT!".
        float remainingTime = startDelay - phaseTimer;
        string displayText = remainingTime > 0 ? Mathf.Ceil(remainingTime).ToString() : "FIGHT!";

        if (countdownTexts != null)
        {
            foreach (TextMeshProUGUI tmp in countdownTexts)
            {
                if (tmp != null)
                {
                    tmp.text = displayText;
                    tmp.gameObject.SetActive(true);
                }
            }
        }

        if (phaseTimer >= startDelay)
        {
            // On this frame the text already shows "FIGHT!". The state changes right after, so the
            // text keeps that value until the coroutine hides it one second later.
            StartCoroutine(HideCountdownText());
            SetAllPlayersMobility(true);
            ChangeState(Boss2State.RandomFire);
        }
    }

    private System.Collections.IEnumerator HideCountdownText()
    {
        yield return new WaitForSeconds(1.0f); 

        if (countdownTexts != null)
        {
            foreach (TextMeshProUGUI tmp in countdownTexts)
            {
                if (tmp != null) tmp.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateClosestTarget()
    {
        // Searches by tag every frame. The null check skips entries that have been destroyed.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        Transform closest = null;
        float minDistance = Mathf.Infinity;
        Vector3 currentPos = transform.position;

        foreach (GameObject p in players)
        {
            if (p == null) continue;
            float dist = Vector3.Distance(p.transform.position, currentPos);
            // Uses a strict less-than, so when two players are the same distance away the one
            // found first is kept.
            if (dist < minDistance)
            {
                minDistance = dist;
                closest = p.transform;
            }
        }

        // The idle baseline and timer reset only when the target changes, so time the old target
        // spent standing still is never counted against a new one. If no player is found, the
        // target becomes null and the idle values are left as they were.
        if (closest != currentTargetPlayer)
        {
            currentTargetPlayer = closest;
            if (currentTargetPlayer != null)
            {
                playerLastPos = currentTargetPlayer.position;
                playerIdleTimer = 0f;
            }
        }
    }

    private void UpdateBurrowIndicator()
    {
        if (currentState == Boss2State.Burrowing && burrowIndicator != null && burrowIndicator.activeSelf)
        {
            Vector3 indPos = burrowIndicator.transform.position;
            // The boss itself is underground, so the indicator is held 0.05 above the start height
            // and follows the boss only in X and Z.
            indPos.y = startPosition.y + 0.05f; 
            indPos.x = transform.position.x;
            indPos.z = transform.position.z;
            burrowIndicator.transform.position = indPos;
        }
    }

    private void CheckJumpAttackHit()
    {
        if (hasHitPlayerInJump) return;

        // Checks a sphere around the boss centre every AttackUp frame. The first Player-tagged
        // collider with PlayerMovements is hit, and the loop then stops.
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, jumpHitRadius);
        foreach (var col in hitColliders)
        {
            if (col.CompareTag("Player"))
            {
                PlayerMovements pMove = col.GetComponent<PlayerMovements>();
                if (pMove != null)
                {
                    // Example: a player straight along +X gives (1,0,0). Setting y to 1 makes
                    // (1,1,0), which normalizes to about (0.707,0.707,0), a push 45 degrees
                    // upward. If the two positions match, the direction is zero and becomes
                    // straight up.
                    Vector3 forceDir = (pMove.transform.position - transform.position).normalized;
                    forceDir.y = 1.0f;
                    forceDir.Normalize();
                    
                    pMove.ApplyKnockback(forceDir * knockbackPower);
                    pMove.TakeDamage(jumpDamage, true);
                    hasHitPlayerInJump = true;
                    break;
                }
            }
        }
    }

    private void HandleRandomFire()
    {
        if (currentTargetPlayer != null)
        {
            // The target is flattened to the boss height so LookAt only turns the boss around its
            // vertical axis.
            Vector3 targetPos = new Vector3(currentTargetPlayer.position.x, transform.position.y, currentTargetPlayer.position.z);
            transform.LookAt(targetPos);
        }

        if (Time.time >= fireTimer)
        {
            // Each shot gets its own random offset within ±10 degrees of the current yaw.
            float randomAngle = Random.Range(-10f, 10f);
            Quaternion burstRotation = Quaternion.Euler(0, transform.eulerAngles.y + randomAngle, 0);
            Transform firePoint = mainFirePoint != null ? mainFirePoint : transform;
            
            GameObject bulletObj = Instantiate(bulletPrefab, firePoint.position, burstRotation);
            Boss2Bullet bBullet = bulletObj.GetComponent<Boss2Bullet>();
            // Bullets from this phase fly at Boss2Bullet's normalSpeed.
            if (bBullet != null) bBullet.SetSpinMode(false);

            fireTimer = Time.time + randomFireRate;
        }
    }

    private void HandlePlusSpin()
    {
        transform.Rotate(Vector3.up * spinRotationSpeed * Time.deltaTime);
        if (Time.time >= fireTimer)
        {
            FireAllPoints();
            fireTimer = Time.time + spinFireRate;
        }
    }

    private void FireAllPoints()
    {
        if (spinFirePoints == null || spinFirePoints.Length == 0) return;
        foreach (Transform point in spinFirePoints)
        {
            if (point != null)
            {
                GameObject bulletObj = Instantiate(bulletPrefab, point.position, point.rotation);
                Boss2Bullet bBullet = bulletObj.GetComponent<Boss2Bullet>();
                // Spin mode makes Boss2Bullet use spinSpeed instead of normalSpeed.
                if (bBullet != null) bBullet.SetSpinMode(true);
            }
        }
    }

    private void HandleSharkMode()
    {
        float targetYPos = startPosition.y - undergroundDepth;
        Vector3 pos = transform.position;
        // MoveTowards never goes past the target, so the boss settles exactly at undergroundDepth
        // below the start height.
        pos.y = Mathf.MoveTowards(pos.y, targetYPos, descendSpeed * Time.deltaTime);
        transform.position = pos;

        if (transform.position.y < (startPosition.y - 1.0f) && currentTargetPlayer != null)
        {
            Vector3 chaseTarget = currentTargetPlayer.position;
            chaseTarget.y = transform.position.y; 
            // The Lerp factor is deltaTime times half the chase speed. With a speed of 6 at 60 fps
            // that is 0.05, so the boss closes 5% of the remaining distance each frame and slows
            // as it nears the target.
            transform.position = Vector3.Lerp(transform.position, chaseTarget, Time.deltaTime * (undergroundChaseSpeed / 2f));
            transform.LookAt(chaseTarget);
            CheckPlayerIdle();
        }
        // The burrow time also counts the descent. When it reaches burrowDuration the jump fires
        // even if the target kept moving.
        stateTimer += Time.deltaTime;
        if (stateTimer >= burrowDuration)
        {
            DoJumpAttack();
        }
    }

    private void CheckPlayerIdle()
    {
        if (currentTargetPlayer == null) return;
        // Any move of 0.01 units or more since the last frame resets the idle count.
        if (Vector3.Distance(currentTargetPlayer.position, playerLastPos) < 0.01f)
        {
            playerIdleTimer += Time.deltaTime;
            if (playerIdleTimer >= idleTriggerDuration) DoJumpAttack();
        }
        else
        {
            playerIdleTimer = 0f;
        }
        playerLastPos = currentTargetPlayer.position;
    }

    private void DoJumpAttack()
    {
        if (burrowIndicator != null) burrowIndicator.SetActive(false);
        Vector3 resetPos = transform.position;
        // The boss restarts from 2 units below the start height, whatever depth it actually
        // reached.
        resetPos.y = startPosition.y - 2f; 
        transform.position = resetPos;
        
        // These must be restored before the impulse. ChangeState to AttackUp does not touch the
        // Rigidbody or the collider.
        rb.isKinematic = false;
        bossCollider.enabled = true;
        // Turning the collider off for the burrow dropped the ignore pairs set in Start.
        foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player"))
        {
            Collider pCol = p.GetComponent<Collider>();
            if (pCol != null) Physics.IgnoreCollision(pCol, bossCollider, true);
        }
        ChangeState(Boss2State.AttackUp);
        // Clearing the velocity means the jump starts only from the impulse. The speed it gives
        // depends on the Rigidbody's mass.
        rb.linearVelocity = Vector3.zero;
        rb.AddForce(Vector3.up * jumpAttackForce, ForceMode.Impulse);
    }

    private void HandleRecoveryLogic()
    {
        float step = returnSpeed * Time.deltaTime;
        // MoveTowards moves on all three axes at returnSpeed units per second until the boss is
        // back at startPosition.
        transform.position = Vector3.MoveTowards(transform.position, startPosition, step);

        if (Vector3.Distance(transform.position, startPosition) < 0.1f)
        {
            // Snaps to the exact position once within 0.1 units, so the boss never stalls short of
            // it.
            transform.position = startPosition;
            // Kembali normal ke Random Fire
            ChangeState(Boss2State.RandomFire);
        }
    }

    private void ChangeState(Boss2State newState)
    {
        currentState = newState;
        phaseTimer = 0f;
        stateTimer = 0f;
        // Clearing this here lets each new AttackUp land one hit.
        hasHitPlayerInJump = false; 

        // TRIGGER ANIMATOR SETIAP KALI GANTI STATE
        UpdateAnimationState(newState);

        if (newState == Boss2State.Burrowing)
        {
            // Kinematic with the collider off, the boss can sink through the ground and be moved
            // directly by its transform while it chases.
            rb.isKinematic = true;
            bossCollider.enabled = false; 
            if (burrowIndicator != null) burrowIndicator.SetActive(true);
            
            playerIdleTimer = 0f;
            // Re-picks the target and resets the idle baseline, so idle time from before the
            // burrow does not trigger the jump early.
            UpdateClosestTarget();
            if(currentTargetPlayer != null) playerLastPos = currentTargetPlayer.position;
        }
        else if (newState == Boss2State.Recovery)
        {
            rb.isKinematic = false;
            bossCollider.enabled = true; 
            // Clears any leftover fall speed so MoveTowards alone controls the return.
            rb.linearVelocity = Vector3.zero;
        }
    }

    // Logika Pemanggilan Animasi Berdasarkan State
    private void UpdateAnimationState(Boss2State state)
    {
        // State changes still work without an animator; only the animation is skipped.
        if (animator == null) return;

        switch (state)
        {
            case Boss2State.Intro:
            case Boss2State.RandomFire:
            case Boss2State.Burrowing: // <--- Saat masuk tanah, kembali ke Idle 1
                // Animator.CrossFade takes its duration as a fraction of the state's length, not
                // in seconds.
                animator.CrossFade(ANIM_IDLE1, 0.2f);
                break;

            case Boss2State.PlusSpin:
            case Boss2State.Recovery:
                animator.CrossFade(ANIM_IDLE2, 0.2f);
                break;

            case Boss2State.AttackUp:
                animator.CrossFade(ANIM_JUMP, 0.1f);
                break;
        }
    }

    private void SetAllPlayersMobility(bool canMove)
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject p in players)
        {
            PlayerMovements pMove = p.GetComponent<PlayerMovements>();
            // The lock flag is the opposite of canMove.
            if (pMove != null) pMove.SetControlLock(!canMove);
        }
    }
}
