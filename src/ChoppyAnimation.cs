using UnityEngine;

/// <summary>
/// Steps the Animator by hand at a fixed rate so animation looks stop-motion; at 12 FPS it advances
/// about every 0.083 s in one jump of the elapsed time.
/// </summary>
public class ChoppyAnimation : MonoBehaviour
{
    private Animator animator;
    private float lastUpdateTime;
    private float frameInterval;

    [Header("Settings")]
    [Tooltip("Target FPS untuk animasi (contoh: 8 atau 12 untuk gaya stop-motion)")]
    [Range(1, 30)]
    public int animationFPS = 12;

    void Start()
    {
        animator = GetComponent<Animator>();
        
        // Matikan Animator secara otomatis agar bisa di-update secara manual
        if (animator != null)
        {
            // Disabled so Unity stops its own per-frame update; Update below is the only thing
            // that advances it.
            animator.enabled = false;
        }
    }

    void Update()
    {
        if (animator == null) return;

        // Hitung seberapa lama jeda antar frame animasi
        frameInterval = 1f / animationFPS;

        // Periksa apakah sudah waktunya untuk memajukan frame animasi
        if (Time.time - lastUpdateTime >= frameInterval)
        {
            // Majukan animasi secara manual dengan sisa waktu deltanya
            animator.Update(Time.time - lastUpdateTime);
            lastUpdateTime = Time.time;
        }
    }
}
