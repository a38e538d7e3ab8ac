/*
 * While a player-tagged collider stays in this trigger, it deals damageAmount with the laser flag
 * set, at most once every damageInterval seconds.
 */
using UnityEngine;

public class LaserDamage : MonoBehaviour
{
    [Header("Settings")]
    public float damageInterval = 0.5f;

    [Tooltip("Besar damage laser per tick. 0.5 = setengah hati.")]
    public float damageAmount = 0.5f; // <--- Set di Inspector!

    /// <summary>
    /// One deadline for all players: a tick on any player delays the next tick for everyone, and it
    /// advances even when no PlayerMovements component is found.
    /// </summary>
    private float nextDamageTime;

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (Time.time >= nextDamageTime)
            {
                PlayerMovements player = other.GetComponent<PlayerMovements>();

                if (player != null)
                {
                    // Panggil fungsi dengan damageAmount
                    // isLaserDamage = true, karena ini tipe damage continuous
                    player.TakeDamage(damageAmount, true);
                    Debug.Log($"Player terbakar Laser! Damage: {damageAmount}");
                }

                nextDamageTime = Time.time + damageInterval;
            }
        }
    }
}
