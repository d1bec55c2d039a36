/*
 * Forwards the weapon's collisions to the fighter that holds it.
 */
using UnityEngine;

public class FxxkerWeapon : MonoBehaviour
{
    public NakamaFxxker character;
    public float captureTime = 0f;
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Until SetWeapon assigns character, collisions are ignored.
        if(character == null){
            return;
        }
        character.OnTouchOther(other.gameObject);

    }
}
