/*
 * Runs a boss that loops forever after an intro, picking one of three attacks at random: sniper
 * shots at the nearest player while players are slowed, a spinning bullet storm from several fire
 * points, and a chase that speeds up toward the nearest player. IntroSequence locks the players,
 * counts down, unlocks them and then starts BossLogicLoop. BossLogicLoop runs each attack
 * coroutine to completion and pauses between attacks, so attacks never overlap. isIntroFinished
 * keeps the sniper slow from being toggled before the fight starts, and OnDisable removes it.
 * Touching a player knocks them back and then deals damage two seconds later.
 */
using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// The Rigidbody is set kinematic in Awake; the attack coroutines move and turn the boss through
/// its transform.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Boss4Controller : MonoBehaviour
{
    /// <summary>
    /// Written by each attack coroutine as it starts.
    /// </summary>
    public enum BossPhase { Sniper, BulletStorm, Chase }
    [Header("Current State")]
    public BossPhase currentPhase;
    public bool isActing;
    public TextMeshProUGUI[] countdownTexts;
    /// <summary>
    /// Set only after the intro finishes; until then ApplySniperSlowToAllPlayers does nothing.
    /// </summary>
    private bool isIntroFinished = false;

    [Header("Intro Settings")]
    public float startDelay = 3f;

    [Header("Phase 1: Sniper Settings")]
    public float sniperPhaseDuration = 10f;
    public float sniperShotInterval = 5f;
    /// <summary>
    /// Used both as the BossBullet speed and as the starting Rigidbody velocity of a sniper shot.
    /// </summary>
    public float sniperBulletSpeed = 80f; 

    [Header("Phase 2: Bullet Storm Settings")]
    public float stormPhaseDuration = 8f;
    /// <summary>
    /// Seconds between waves rather than waves per second; 0.1 allows up to ten waves a second, but
    /// never more than one per frame.
    /// </summary>
    public float stormFireRate = 0.1f; 
    public float stormBulletSpeed = 15f;
    public float stormRotationSpeed = 180f;
    public float stormBulletLifetime = 8f;
    /// <summary>
    /// Random yaw range for each storm bullet; pitch uses half of it, so 30 gives ±30° yaw and ±15°
    /// pitch.
    /// </summary>
    public float stormSpreadAngle = 30f; 
    public int stormBulletsPerWave = 1; 

    [Header("Phase 3: Chase Settings")]
    public float chasePhaseDuration = 12f; 
    public float startChaseSpeed = 5f;
    public float maxChaseSpeed = 25f;      
    /// <summary>
    /// Used only as the knockback multiplier in OnCollisionEnter: 10 × 5 gives a force scale of 50.
    /// </summary>
    public float bossCollisionDamage = 10f;

    [Header("References")]
    public GameObject bulletPrefab;
    [Tooltip("Titik tembak utama untuk Sniper (Phase 1)")]
    public Transform mainFirePoint; 
    [Tooltip("Masukkan 4 titik tembak (atau lebih) untuk Bullet Storm (Phase 2) di sini")]
    public Transform[] stormFirePoints; 

    private Rigidbody rb;
    private Collider bossCollider;
    private Transform currentTarget;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        bossCollider = GetComponent<Collider>();
        
        rb.isKinematic = true;
        rb.useGravity = false;
    }

    void Start()
    {
        StartCoroutine(IntroSequence());
    }

    /// <summary>
    /// Removes the sniper slow if the boss is disabled mid-attack; because of the intro guard,
    /// nothing happens before the intro ends.
    /// </summary>
    void OnDisable() {
        ApplySniperSlowToAllPlayers(false);
    }

    /// <summary>
    /// With startDelay 3, the per-frame countdown shows 3, 2, 1. "START!" appears as controls
    /// unlock, is blanked after one second, and only then does the attack loop begin.
    /// </summary>
    IEnumerator IntroSequence()
    {
        SetAllPlayersControl(false);
        float timer = startDelay;
        while(timer > 0)
        {
            UpdateCountdownUI(Mathf.CeilToInt(timer).ToString());
            timer -= Time.deltaTime;
            yield return null;
        }
        UpdateCountdownUI("START!");
        SetAllPlayersControl(true);
        yield return new WaitForSeconds(1f);
        UpdateCountdownUI("");
        isIntroFinished = true;
        StartCoroutine(BossLogicLoop());
    }

    void UpdateCountdownUI(string text)
    {
        if (countdownTexts != null)
        {
            foreach(var t in countdownTexts) if(t != null) t.text = text;
        }
    }

    /// <summary>
    /// Sets the player's isControlLocked field directly, inverted from isActive.
    /// </summary>
    void SetAllPlayersControl(bool isActive)
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject p in players) {
            if (p == null) continue;
            PlayerMovements pm = p.GetComponent<PlayerMovements>();
            if (pm != null) pm.isControlLocked = !isActive;
        }
    }

    /// <summary>
    /// Returns null when no object is tagged Player, which makes the sniper skip aiming and ends
    /// the chase early.
    /// </summary>
    Transform GetClosestPlayer()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        GameObject closest = null;
        float minDistance = Mathf.Infinity;
        Vector3 currentPos = transform.position;

        foreach (GameObject p in players)
        {
            if (p == null) continue;
            float dist = Vector3.Distance(p.transform.position, currentPos);
            if (dist < minDistance)
            {
                closest = p;
                minDistance = dist;
            }
        }
        return closest != null ? closest.transform : null;
    }

    void ApplySniperSlowToAllPlayers(bool isActive) {
        if (!isIntroFinished) return;
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject p in players) {
            if (p == null) continue;
            PlayerMovements pm = p.GetComponent<PlayerMovements>();
            if (pm != null) pm.SetSniperModeSlow(isActive);
        }
    }

    /// <summary>
    /// Random.Range with integers excludes the upper bound, so the pick is 0, 1 or 2; yielding the
    /// nested coroutine waits for that attack to finish before the 1.5-second pause.
    /// </summary>
    IEnumerator BossLogicLoop()
    {
        yield return new WaitForSeconds(1f);
        while (true)
        {
            int randomAttack = Random.Range(0, 3);
            switch (randomAttack)
            {
                case 0: yield return StartCoroutine(Phase1_Sniper()); break;
                case 1: yield return StartCoroutine(Phase2_BulletStorm()); break;
                case 2: yield return StartCoroutine(Phase3_Chase()); break;
            }
            yield return new WaitForSeconds(1.5f);
        }
    }

    // --- PHASE 1: SNIPER DENGAN PENGATURAN FIRE POINT ---
    IEnumerator Phase1_Sniper()
    {
        currentPhase = BossPhase.Sniper;
        // Players stay slowed for the whole sniper phase, and the slow is removed when the loop
        // ends.
        ApplySniperSlowToAllPlayers(true);
        
        float timer = 0f;
        float cooldown = 0f;

        while (timer < sniperPhaseDuration)
        {
            currentTarget = GetClosestPlayer();
            // LookAt also tilts the boss up or down toward the target.
            if (currentTarget != null) transform.LookAt(currentTarget);

            // The cooldown starts at zero, so the first shot fires on the first frame; with the
            // defaults of 10 and 5, this gives about two shots per phase.
            if (cooldown <= 0)
            {
                FireSniperShot();
                cooldown = sniperShotInterval;
            }
            cooldown -= Time.deltaTime;
            timer += Time.deltaTime;
            yield return null;
        }
        ApplySniperSlowToAllPlayers(false);
    }

    void FireSniperShot()
    {
        // Menggunakan mainFirePoint jika ada, jika tidak gunakan pusat boss
        Transform sp = (mainFirePoint != null) ? mainFirePoint : transform;

        if (bulletPrefab != null) {
            GameObject b = Instantiate(bulletPrefab, sp.position, sp.rotation);
            IgnoreBulletCollision(b);
            BossBullet bb = b.GetComponent<BossBullet>();
            Rigidbody bulletRb = b.GetComponent<Rigidbody>();

            if (bb != null) bb.speed = sniperBulletSpeed;
            if (bulletRb != null) {
                // Continuous detection lets a fast bullet, 80 by default, register hits instead of
                // passing through thin colliders between frames.
                bulletRb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                bulletRb.linearVelocity = sp.forward * sniperBulletSpeed; 
            }
        }
    }

    // --- PHASE 2: BULLET STORM DENGAN PENGATURAN MULTIPLE FIRE POINTS ---
    IEnumerator Phase2_BulletStorm()
    {
        currentPhase = BossPhase.BulletStorm;
        // Clears any sniper slow at the start of this attack.
        ApplySniperSlowToAllPlayers(false);
        
        float timer = 0f;
        float nextFire = 0f;

        while (timer < stormPhaseDuration)
        {
            transform.Rotate(Vector3.up * stormRotationSpeed * Time.deltaTime);
            // Comparing against Time.time fires at most one wave per frame.
            if (Time.time >= nextFire) {
                FireStormWave();
                nextFire = Time.time + stormFireRate;
            }
            timer += Time.deltaTime;
            yield return null;
        }
    }

    void FireStormWave()
    {
        // Without a prefab or any fire points, the storm phase only spins the boss.
        if (bulletPrefab == null || stormFirePoints == null || stormFirePoints.Length == 0) return;

        // Looping melalui daftar titik tembak yang telah Anda susun di Inspector
        foreach (Transform fp in stormFirePoints)
        {
            if (fp == null) continue;

            // Each wave spawns one set per fire point; four points with stormBulletsPerWave 1 give
            // four bullets.
            for (int i = 0; i < stormBulletsPerWave; i++)
            {
                float xAngle = Random.Range(-stormSpreadAngle, stormSpreadAngle);
                // xAngle becomes the yaw in the Euler rotation and yAngle the pitch.
                float yAngle = Random.Range(-stormSpreadAngle / 2, stormSpreadAngle / 2);
                
                // Rotasi disesuaikan dengan arah hadap titik tembak tertentu
                Quaternion randomRotation = fp.rotation * Quaternion.Euler(yAngle, xAngle, 0);
                GameObject b = Instantiate(bulletPrefab, fp.position, randomRotation);
                IgnoreBulletCollision(b);

                BossBullet bb = b.GetComponent<BossBullet>();
                if (bb != null) {
                    bb.speed = stormBulletSpeed;
                    bb.lifeTime = stormBulletLifetime;
                }

                Rigidbody bulletRb = b.GetComponent<Rigidbody>();
                // Velocity follows the randomized rotation, so each bullet travels in the
                // direction it was spawned facing.
                if (bulletRb != null) bulletRb.linearVelocity = randomRotation * Vector3.forward * stormBulletSpeed;
            }
        }
    }

    /// <summary>
    /// Bullets spawn at fire points on the boss; ignoring the boss collider keeps them from hitting
    /// the boss itself.
    /// </summary>
    void IgnoreBulletCollision(GameObject bullet) {
        Collider bulletCol = bullet.GetComponent<Collider>();
        if (bulletCol != null && bossCollider != null) {
            Physics.IgnoreCollision(bulletCol, bossCollider);
        }
    }

    /// <summary>
    /// Speed grows linearly over the phase: with 5 to 25 over 12 seconds, it is 15 at the 6-second
    /// mark. The chase ends early if no player is found.
    /// </summary>
    IEnumerator Phase3_Chase()
    {
        currentPhase = BossPhase.Chase;
        ApplySniperSlowToAllPlayers(false);
        
        float timer = 0f;
        while (timer < chasePhaseDuration)
        {
            currentTarget = GetClosestPlayer();
            if (currentTarget == null) break;

            float t = timer / chasePhaseDuration;
            float currentSpeed = Mathf.Lerp(startChaseSpeed, maxChaseSpeed, t);
            
            Vector3 direction = (currentTarget.position - transform.position).normalized;
            // Moves straight toward the target at currentSpeed units per second through the
            // transform, with no physics step.
            transform.position += direction * currentSpeed * Time.deltaTime;
            transform.LookAt(currentTarget);
            
            timer += Time.deltaTime;
            yield return null;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerMovements pm = collision.gameObject.GetComponent<PlayerMovements>();
            if (pm != null)
            {
                Vector3 knockbackDir = (collision.transform.position - transform.position).normalized;
                // A full unit of upward push is added after normalizing, so a horizontal (1,0,0)
                // becomes a push of (50,50,0) with the default multiplier.
                knockbackDir += Vector3.up * 1.0f;
                float finalForce = bossCollisionDamage * 5f;
                pm.ApplyKnockback(knockbackDir * finalForce);
                // Each contact starts its own delayed damage coroutine, so repeated contacts
                // stack.
                StartCoroutine(KillPlayerAfterDelay(pm));
            }
        }
    }

    /// <summary>
    /// After two seconds, deals ten separate 1-point hits; the null check skips a player object
    /// destroyed in the meantime.
    /// </summary>
    IEnumerator KillPlayerAfterDelay(PlayerMovements pm) {
        yield return new WaitForSeconds(2f);
        if (pm != null) for(int i=0; i<10; i++) pm.TakeDamage(1);
    }
}
