/*
 * Runs a three-phase boss fight, driven by currentState. An intro countdown locks the players.
 * Phase 1 spawns minions that orbit the boss. Phase 2 widens the orbit and fires lasers in waves.
 * Phase 3 hides the boss and sends every minion at the nearest player, and once the minion list is
 * empty the boss reappears and phase 1 starts again. Update does the per-frame work for the
 * current state, while the chain Phase1Sequence, Phase2Sequence, StartPhase3 sets the state and
 * the timing. The shared activeMinions list is pruned of destroyed entries each frame, refilled up
 * to the cap in phases 1 and 2, and re-spread evenly by RebalanceFormation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

/// <summary>
/// The required Rigidbody is made kinematic in Awake, so the boss moves only through transform
/// changes.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Boss3Controller : MonoBehaviour
{
    /// <summary>
    /// Update and the phase coroutines branch on these values; Respawing covers the two-second wait
    /// in RespawnBossDelay, during which Update only prunes the minion list.
    /// </summary>
    public enum Boss3State { Intro, Phase1_MinionOrbit, Phase2_LaserSequence, Phase3_Kamikaze, Respawing }
    [Header("Info Status")]
    public Boss3State currentState;
    public TextMeshProUGUI[] countdownTexts;
    /// <summary>
    /// Seconds spent in Intro, compared against startDelay by HandleIntroCountdown.
    /// </summary>
    private float introTimer = 0f;

    [Header("Pengaturan Intro (Baru)")]
    public float startDelay = 5f;

    [Header("Pengaturan Fase 1")]
    public Transform spawnPoint;
    public GameObject minionPrefab;
    /// <summary>
    /// Both the number of minions in the staggered initial spawn and the cap that
    /// HandleMinionRefill tops back up to.
    /// </summary>
    public int maxMinions = 6; 
    public float startDelayPhase1 = 2f; 
    [Tooltip("Jeda spawn saat pertama kali fase dimulai (Pelan)")]
    public float initialSpawnInterval = 1.5f; 
    [Tooltip("Jeda spawn pengganti jika ada minion hancur (Agak Cepat)")]
    public float refillSpawnInterval = 0.8f; // Refill lebih cepat
    public float phase1Radius = 3f;
    [Header("Pengaturan Fase 2")]
    public float phase2Radius = 6f;
    public float laserDuration = 1.5f;
    public float waveDelay = 0.5f; 

    [Header("Timings Fase")]
    public float phase1Duration = 10f;
    public float expansionDuration = 2f;

    [Header("Pengaturan Fase 3")]
    public float phase3MaxDuration = 8f; 

    [Header("Pengaturan Kedekatan")]
    public float proximityRange = 5f;
    public float proximityCooldown = 3f;
    /// <summary>
    /// Time.time before which HandleProximityAttack will not trigger panic fire again.
    /// </summary>
    private float nextProximityTime = 0f;
    // Perlindungan spawn ulang jika boss dikira mati
    private bool hasSplit = false;

    [Header("Komponen Visual")]
    public Renderer bossMesh;
    private Collider bossCollider;
    private Rigidbody bossRb;
    /// <summary>
    /// Captured in Start; RespawnBoss puts the boss back here.
    /// </summary>
    private Vector3 initialPosition;

    private List<MinionController> activeMinions = new List<MinionController>();
    /// <summary>
    /// Grows only while the list is below maxMinions and resets after each refill spawn, so time
    /// gathered before the cap was reached still counts toward the next refill.
    /// </summary>
    private float refillTimer = 0f;
    /// <summary>
    /// Stays false during the staggered initial spawn so refill does not add minions alongside it,
    /// and is cleared again in phase 3.
    /// </summary>
    private bool isInitialSpawnDone = false;

    void Awake()
    {
        // Falls back to the first Renderer among the children, which phase 3 hides and RespawnBoss
        // shows again.
        if (bossMesh == null) bossMesh = GetComponentInChildren<Renderer>();
        bossCollider = GetComponent<Collider>();
        bossRb = GetComponent<Rigidbody>();
        if (bossRb != null) {
            bossRb.isKinematic = true;
            bossRb.useGravity = false;
        }
        // Without an assigned spawn point, minions appear at the boss's own position.
        if (spawnPoint == null) spawnPoint = transform;
    }

    /// <summary>
    /// Player locking waits one frame after the countdown text is shown; assigning Intro here
    /// overrides any state picked in the Inspector.
    /// </summary>
    IEnumerator Start()
    {
        initialPosition = transform.position;
        UpdateCountdownUI("READY?");
        yield return null;
        SetAllPlayersMobility(false);
        currentState = Boss3State.Intro;
    }

    /// <summary>
    /// Compares squared distances, which keeps the same ordering as true distances without a square
    /// root; returns null when no object is tagged Player.
    /// </summary>
    Transform GetClosestPlayer()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        Transform closest = null;
        float minDst = Mathf.Infinity;
        Vector3 currentPos = transform.position;
        foreach (GameObject p in players)
        {
            if (p == null) continue;
            float d = (p.transform.position - currentPos).sqrMagnitude;
            if (d < minDst) { minDst = d; closest = p.transform; }
        }
        return closest;
    }

    void Update()
    {
        // The boss faces the nearest player only while it is visible; in phase 3 its mesh is
        // hidden.
        if (currentState == Boss3State.Intro || currentState == Boss3State.Phase1_MinionOrbit || currentState == Boss3State.Phase2_LaserSequence) {
            HandleBossRotation();
        }

        // The early return keeps all minion logic idle until the countdown ends.
        if (currentState == Boss3State.Intro) { HandleIntroCountdown(); return; }

        // Destroyed Unity objects compare equal to null, so pruning here keeps Count correct for
        // the refill cap, the formation spacing and the phase-3 end check.
        activeMinions.RemoveAll(m => m == null);
        
        if (isInitialSpawnDone) HandleMinionRefill();

        if (currentState == Boss3State.Phase1_MinionOrbit || currentState == Boss3State.Phase2_LaserSequence) 
            RebalanceFormation();
            
        if (currentState == Boss3State.Phase1_MinionOrbit) 
            HandleProximityAttack();

        // Phase 3 ends when every rushing minion is gone, whether they were destroyed in play or
        // cleared by Phase3Failsafe.
        if (currentState == Boss3State.Phase3_Kamikaze && activeMinions.Count == 0 && hasSplit && !IsInvoking("RespawnBossDelayHelper")) 
        {
            StartCoroutine(RespawnBossDelay());
            hasSplit = false; 
        }
    }

    void HandleBossRotation() {
        Transform target = GetClosestPlayer();
        if (target != null) {
            Vector3 direction = (target.position - transform.position).normalized;
            // The vertical part is removed so the boss only turns around its vertical axis; the
            // zero check skips a player standing straight above or below.
            direction.y = 0; 
            if (direction != Vector3.zero) {
                Quaternion lookRot = Quaternion.LookRotation(direction);
                // Each frame covers a fraction of the remaining turn equal to deltaTime times 5,
                // about 8% at 60 fps, so the turn eases in.
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, Time.deltaTime * 5f);
            }
        }
    }

    void HandleIntroCountdown() {
        introTimer += Time.deltaTime;
        float remaining = startDelay - introTimer;
        // With startDelay 5 and introTimer 0.3, remaining is 4.7 and the text shows "5"; at zero
        // or below it shows "FIGHT!".
        string msg = remaining > 0 ? Mathf.Ceil(remaining).ToString() : "FIGHT!";
        UpdateCountdownUI(msg);
        // StartCoroutine runs Phase1Sequence up to its first yield right away, which sets the
        // state away from Intro, so this block runs only once.
        if (introTimer >= startDelay) { StartCoroutine(HideCountdownText()); SetAllPlayersMobility(true); StartCoroutine(Phase1Sequence()); }
    }

    void UpdateCountdownUI(string msg) {
        // Also re-activates texts that HideCountdownText turned off.
        if (countdownTexts != null) foreach (var txt in countdownTexts) if (txt != null) { txt.text = msg; txt.gameObject.SetActive(true); }
    }

    IEnumerator HideCountdownText() {
        // Leaves "FIGHT!" visible for one second before hiding it.
        yield return new WaitForSeconds(1.0f);
        if (countdownTexts != null) foreach (var txt in countdownTexts) if (txt != null) txt.gameObject.SetActive(false);
    }

    void SetAllPlayersMobility(bool canMove) {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        // The lock flag is the inverse of canMove.
        foreach (GameObject p in players) { PlayerMovements pm = p.GetComponent<PlayerMovements>(); if (pm != null) pm.SetControlLock(!canMove); }
    }

    void HandleMinionRefill() {
        if (currentState == Boss3State.Phase1_MinionOrbit || currentState == Boss3State.Phase2_LaserSequence) {
            if (activeMinions.Count < maxMinions) {
                refillTimer += Time.deltaTime;
                // Menggunakan refillSpawnInterval (Lebih Cepat)
                if (refillTimer >= refillSpawnInterval) { SpawnSingleMinion(spawnPoint.position); refillTimer = 0f; }
            }
        }
    }

    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.CompareTag("Player")) {
            PlayerMovements pm = collision.gameObject.GetComponent<PlayerMovements>();
            if (pm != null) { 
                // The upward part is added after normalizing and the vector is not renormalized,
                // so a horizontal direction (1,0,0) becomes a push of (20,4,0).
                Vector3 knockbackDir = (collision.transform.position - transform.position).normalized;
                knockbackDir += Vector3.up * 0.2f; 
                pm.TakeDamage(2);
                pm.ApplyKnockback(knockbackDir * 20f); 
            }
        }
    }

    IEnumerator RespawnBossDelay() {
        currentState = Boss3State.Respawing;
        yield return new WaitForSeconds(2f);
        RespawnBoss();
    }

    /// <summary>
    /// Restores position, upright rotation, mesh and collider, then restarts the cycle at phase 1.
    /// </summary>
    void RespawnBoss() {
        transform.position = initialPosition;
        transform.rotation = Quaternion.identity;
        if (bossMesh != null) bossMesh.enabled = true;
        bossCollider.enabled = true;
        StartCoroutine(Phase1Sequence());
    }

    IEnumerator Phase1Sequence() {
        currentState = Boss3State.Phase1_MinionOrbit;
        hasSplit = false;
        isInitialSpawnDone = false;
        
        // Clears any minions left from an earlier cycle so the initial spawn starts from an empty
        // list.
        foreach(var m in activeMinions) { if (m != null) Destroy(m.gameObject); }
        activeMinions.Clear(); 
        
        yield return new WaitForSeconds(startDelayPhase1);

        // With maxMinions 6 and initialSpawnInterval 1.5, this loop takes 9 seconds, so phase 2
        // begins about 2 + 9 + 10 = 21 seconds after this coroutine starts, using the default
        // values.
        for (int i = 0; i < maxMinions; i++) {
            SpawnSingleMinion(spawnPoint.position);
            yield return new WaitForSeconds(initialSpawnInterval); 
        }

        isInitialSpawnDone = true; 

        yield return new WaitForSeconds(phase1Duration);
        StartCoroutine(Phase2Sequence());
    }

    void SpawnSingleMinion(Vector3 pos) {
        var m = Instantiate(minionPrefab, pos, Quaternion.identity).GetComponent<MinionController>();
        // Minions spawned during phase 3 also get phase1Radius.
        float rad = (currentState == Boss3State.Phase2_LaserSequence) ? phase2Radius : phase1Radius;
        m.SetupMinion(transform, rad); 
        activeMinions.Add(m); 
        RebalanceFormation();
    }

    IEnumerator Phase2Sequence() {
        currentState = Boss3State.Phase2_LaserSequence;
        // Minions already alive stop shooting and move out to the wider radius; minions that
        // refill later pick that radius in SpawnSingleMinion.
        foreach (var m in activeMinions) { if (m != null) { m.SetShooting(false); m.SetTargetRadius(phase2Radius); } }
        yield return new WaitForSeconds(expansionDuration);
        // Three waves of three random minions take 3 × (1.5 + 0.5) = 6 seconds with the defaults,
        // followed by one volley from every minion.
        int repeatCount = 3; 
        int minionsToFire = 3; 
        for (int w = 0; w < repeatCount; w++) {
            List<MinionController> shooters = GetRandomMinions(minionsToFire);
            foreach (var s in shooters) s.ToggleLaser(true);
            yield return new WaitForSeconds(laserDuration);
            // The null check matters because a shooter can be destroyed during the laser wait.
            foreach (var s in shooters) if (s != null) s.ToggleLaser(false);
            yield return new WaitForSeconds(waveDelay);
        }
        foreach (var m in activeMinions) if (m != null) m.ToggleLaser(true);
        yield return new WaitForSeconds(laserDuration + 1f);
        foreach (var m in activeMinions) if (m != null) m.ToggleLaser(false);
        StartPhase3();
    }

    List<MinionController> GetRandomMinions(int count) {
        // Sorting by a random key shuffles the list; Take returns fewer minions than requested
        // when fewer exist.
        return activeMinions.Where(m => m != null).OrderBy(x => Random.value).Take(count).ToList();
    }

    void StartPhase3() {
        currentState = Boss3State.Phase3_Kamikaze;
        hasSplit = true; 
        // Stops refill until the next phase 1 finishes its initial spawn.
        isInitialSpawnDone = false; 
        if (bossMesh != null) bossMesh.enabled = false;
        bossCollider.enabled = false;
        for (int i = 0; i < 3; i++) {
            // Each extra minion appears up to 1.5 units from the boss centre in any direction.
            Vector3 r = Random.insideUnitSphere * 1.5f;
            SpawnSingleMinion(transform.position + r);
        }
        Transform target = GetClosestPlayer();
        // The rush target is captured once for all minions; with no player present, they head for
        // the boss's own position.
        Vector3 targetPos = (target != null) ? target.position : transform.position;
        foreach (var m in activeMinions) if (m != null) m.ActivateKamikazeRush(targetPos);
        StartCoroutine(Phase3Failsafe());
    }

    /// <summary>
    /// If phase 3 is still running after phase3MaxDuration, clearing the list lets Update see an
    /// empty list with hasSplit still true and start the respawn.
    /// </summary>
    IEnumerator Phase3Failsafe() {
        yield return new WaitForSeconds(phase3MaxDuration);
        if (currentState == Boss3State.Phase3_Kamikaze) {
            foreach (var m in activeMinions) if (m != null) Destroy(m.gameObject);
            activeMinions.Clear(); 
        }
    }

    void HandleProximityAttack() {
        Transform target = GetClosestPlayer();
        if (target == null) return;

        if (Vector3.Distance(transform.position, target.position) <= proximityRange) {
            if (Time.time >= nextProximityTime) {
                foreach (var m in activeMinions) if (m != null) m.PanicFire();
                // With a 3-second cooldown, a player who stays in range causes panic fire at most
                // once every 3 seconds.
                nextProximityTime = Time.time + proximityCooldown;
            }
        }
    }

    /// <summary>
    /// Called after every spawn and every frame in phases 1 and 2, so the survivors close gaps: six
    /// minions get angles 0, 60, ... 300, and five get 72-degree steps.
    /// </summary>
    void RebalanceFormation() {
        if (activeMinions.Count == 0) return;
        float angleStep = 360f / activeMinions.Count;
        for (int i = 0; i < activeMinions.Count; i++) if (activeMinions[i] != null) activeMinions[i].UpdateFormationAngle(i * angleStep);
    }
}
