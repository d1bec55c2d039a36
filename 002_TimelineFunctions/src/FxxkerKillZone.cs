/*
 * Kills a fighter entering this 2D trigger, but only on the client that controls it.
 */
using UnityEngine;

public class FxxkerKillZone : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        // The NakamaFxxker must sit on the collider's own object. Parents are not searched.
        NakamaFxxker character = other.gameObject.GetComponent<NakamaFxxker>();
        if (character != null && character.unit.isMine)
        {
            character.BeKilled();
        }
    }
}
