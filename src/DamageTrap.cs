/*
 * Kills at once any player-tagged collider that enters this trigger with a PlayerMovements
 * component, logging each kill.
 */
using UnityEngine;

public class DamageTrap : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerMovements player = other.GetComponent<PlayerMovements>();

            if (player != null)
            {

                player.Die();
                Debug.Log("Player terkena Instant Kill!");
            }
        }
    }
}
