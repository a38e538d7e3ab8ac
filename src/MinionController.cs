using UnityEngine;

/// <summary>
/// Orbits the boss in a formation set by Boss3Controller, switching between rockets, laser and
/// kamikaze through public calls from the boss.
/// </summary>
public class MinionController : MonoBehaviour
{
    [Header("State")]
    public MinionState currentState;

    [Header("Movement Settings")]
    public float moveSpeed = 5f;
    public float orbitSpeed = 40f; // Lebih cepat, arahnya diatur dari Boss
    public float formationAdjustSpeed = 2f; // Seberapa cepat posisi diubah (delay)
    public float kamikazeRushSpeed = 15f;

    [Header("References")]
    public GameObject rocketPrefab;
    public Transform firePoint;
    public float fireRate = 2f;
    public GameObject laserObject; // RAYCAST LASER PREFAB
    private bool canShoot = true;

    // Data Formasi
    private Transform bossCenter;
    private float currentRadius;
    private float targetRadius;
    private float targetFormationAngle; // Sudut target dari Boss
    private float currentFormationAngle; // Sudut saat ini (smooth)
    private float nextFireTime;

    public enum MinionState
    {
        Deploying, // Keluar pelan-pelan
        Orbiting,  // Melayang standar (Rocket)
        Lasering, // Mode laser
        Kamikaze    // Menabrak player terdekat
    }

    void Awake()
    {
        if (laserObject != null) laserObject.SetActive(false);
    }

    void Start()
    {

    }
    /// <summary>
    /// Searches the whole scene each call, with no range limit, unlike the boss's sphere search;
    /// returns null when no player exists.
    /// </summary>
    private Transform GetClosestPlayer()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        Transform closest = null;
        float minDistance = Mathf.Infinity;
        Vector3 currentPosition = transform.position;

        foreach (GameObject player in players)
        {
            if (player == null) continue;

            // Hitung jarak kuadrat
            float distance = (player.transform.position - currentPosition).sqrMagnitude;

            if (distance < minDistance)
            {
                minDistance = distance;
                closest = player.transform;
            }
        }

        return closest;
    }
    // Dipanggil oleh Boss saat Spawn
    public void SetupMinion(Transform center, float radius)
    {
        bossCenter = center;
        targetRadius = radius;
        currentRadius = 0; // Mulai dari 0 untuk animasi keluar
        currentState = MinionState.Deploying;
        canShoot = true;
    }
    public void SetShooting(bool allow)
    {
        canShoot = allow;
    }
    // Dipanggil oleh Boss setiap frame untuk update posisi formasi
    public void UpdateFormationAngle(float newAngle)
    {
        targetFormationAngle = newAngle;
    }

    // Dipanggil oleh Boss untuk mengubah jarak (Lasering jarak jauh)
    public void SetTargetRadius(float newRadius)
    {
        targetRadius = newRadius;
    }

    /// <summary>
    /// Radius and angle smoothing run before the state switch so every orbiting state uses this
    /// frame's values; Kamikaze skips them because it no longer follows the formation.
    /// </summary>
    void Update()
    {
        // --- SMOOTH RADIUS ---
        // Jangan lakukan ini jika sedang Kamikaze (Kamikaze punya logikanya sendiri)
        if (currentState != MinionState.Kamikaze)
        {
            // Geser radius pelan-pelan menuju targetRadius
            currentRadius = Mathf.MoveTowards(currentRadius, targetRadius, moveSpeed * Time.deltaTime);

            // Geser Sudut Formasi Pelan-pelan (Smooth Tracking)
            // Ini yang bikin minion tertinggal sedikit (delay) di belakang arah hadap Boss
            currentFormationAngle = Mathf.LerpAngle(currentFormationAngle, targetFormationAngle, formationAdjustSpeed * Time.deltaTime);
        }

        switch (currentState)
        {
            case MinionState.Deploying:
                UpdateOrbitPosition();
                FaceClosestPlayer();
                // Cek apakah sudah sampai posisi
                if (Mathf.Abs(currentRadius - targetRadius) < 0.1f)
                {
                    currentState = MinionState.Orbiting;
                }
                break;

            case MinionState.Orbiting:
                UpdateOrbitPosition();
                FaceClosestPlayer();
                HandleShooting();
                break;

            case MinionState.Lasering:
                UpdateOrbitPosition();
                FaceCenter();
                break;

            case MinionState.Kamikaze:
                HandleKamikazeRush();
                break;
        }
    }

    void UpdateOrbitPosition()
    {
        if (bossCenter == null) return;

        // Logikanya: Sudut target Boss + Sudut putaran diri sendiri

        // Kita gunakan currentFormationAngle yang sudah di-smooth

        // Kita bisa tambahkan speed orbit ke angle
        float rotationOffset = Time.time * orbitSpeed;

        // Gabungkan
        float finalAngle = currentFormationAngle + rotationOffset;

        // Hitung Posisi
        float x = Mathf.Sin(finalAngle * Mathf.Deg2Rad) * currentRadius;
        float z = Mathf.Cos(finalAngle * Mathf.Deg2Rad) * currentRadius;

        // Y offset is zero, so minions stay at the boss center's height.
        transform.position = bossCenter.position + new Vector3(x, 0, z);
    }

    /// <summary>
    /// Ramming a player costs one default TakeDamage hit plus knockback along the minion's facing,
    /// and the minion is always destroyed.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        GameObject hitObj = collision.gameObject;

        // 1. Player Check
        if (hitObj.CompareTag("Player"))
        {
            PlayerMovements player = hitObj.GetComponent<PlayerMovements>();
            if (player != null)
            {
                player.TakeDamage();
                player.ApplyKnockback(transform.forward * 10f);
            }
            Destroy(gameObject);
            return;
        }

        // 2. Cek Tabrakan dengan sesama Minion saat Kamikaze
        if (hitObj.CompareTag("Minion") && currentState == MinionState.Kamikaze)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Trigger contact damages but does not destroy the minion.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerMovements player = other.GetComponent<PlayerMovements>();
            if (player != null)
            {
                player.TakeDamage();
            }

            
        }
    }

    #region Metode Library MinionController.cs
    /// <summary>
    /// Switching the laser also sets the state, so turning it off always returns to Orbiting even
    /// from Deploying.
    /// </summary>
    public void ToggleLaser(bool isActive)
    {
        if (isActive)
        {
            // Paksa minion menghadap pusat agar laser lurus/akurat ke boss
            FaceCenter();
        }

        if (laserObject != null)
        {
            laserObject.SetActive(isActive);
        }

        // Update state logic
        currentState = isActive ? MinionState.Lasering : MinionState.Orbiting;
    }
    void FaceClosestPlayer()
    {
        Transform target = GetClosestPlayer();
        if (target != null)
        {
            // Ambil posisi player, tapi Y-nya kita samakan (ratakan) dengan minion
            // Supaya minion tidak miring ke atas/bawah saat melihat player
            Vector3 targetPos = new Vector3(target.position.x, transform.position.y, target.position.z);
            transform.LookAt(targetPos);
        }
    }

    // 2. Fungsi Lihat ke Tengah
    void FaceCenter()
    {
        if (bossCenter != null)
        {
            Vector3 targetPos = new Vector3(bossCenter.position.x, transform.position.y, bossCenter.position.z);
            transform.LookAt(targetPos);
        }
    }

    /// <summary>
    /// fireRate is seconds between rockets, not shots per second: 2 means one rocket every 2
    /// seconds.
    /// </summary>
    void HandleShooting()
    {
        if (!canShoot) return;
        // Normal Fire Logic
        if (Time.time >= nextFireTime)
        {
            // Pastikan rocketPrefab tidak null
            if (rocketPrefab != null)
            {
                Instantiate(rocketPrefab, firePoint.position, firePoint.rotation);
            }
            nextFireTime = Time.time + fireRate;
        }
    }
    /// <summary>
    /// Skips the cooldown and leaves nextFireTime unchanged, so a normal shot can follow right
    /// after.
    /// </summary>
    public void PanicFire()
    {
        // Hanya tembak jika boleh menembak dan tidak sedang mode Laser
        if (!canShoot || currentState == MinionState.Lasering) return;

        if (rocketPrefab != null)
        {
            // Langsung spawn peluru detik ini juga (Tanpa cek nextFireTime)
            Instantiate(rocketPrefab, firePoint.position, firePoint.rotation);
        }
    }


    #endregion
    #region Metode Kamikaze
    /// <summary>
    /// Direction is fixed once here; the rush does not steer afterwards, so a moving player can
    /// dodge it.
    /// </summary>
    public void ActivateKamikazeRush(Vector3 bossTargetPosition)
    {
        // bossTargetPosition hanya dipakai jika tidak ada player
        currentState = MinionState.Kamikaze;

        if (laserObject != null) laserObject.SetActive(false);

        // Cari Player Terdekat
        Transform target = GetClosestPlayer();
        Vector3 finalTarget = (target != null) ? target.position : bossTargetPosition;

        // Arahkan minion ke player
        Vector3 targetFlat = new Vector3(finalTarget.x, transform.position.y, finalTarget.z);
        transform.LookAt(targetFlat);
    }

    void HandleKamikazeRush()
    {
        // Gerak maju polos (seperti peluru)
        // Karena semuanya sudah diarahkan ke player saat trigger ditarik,
        // "Forward" otomatis akan mengarah ke player terdekat.

        transform.Translate(Vector3.forward * kamikazeRushSpeed * Time.deltaTime);
    }

    #endregion
}
