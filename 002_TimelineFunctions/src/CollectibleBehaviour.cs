/*
 * Collects the object once when a Player-tagged collider stays in its smart trigger, then plays
 * its sound, hides it and destroys it after the clip ends.
 */
using CreativeSpore.SmartColliders;
using UnityEngine;

public class CollectibleBehaviour : MonoBehaviour
{
    private bool m_isCollected = false;
    private AudioSource m_audioSource;

    private void Start()
    {
        m_audioSource = GetComponent<AudioSource>();
    }

    void OnSmartTriggerStay2D(SmartContactPoint smartContactPoint)
    {
        if (m_isCollected == false && smartContactPoint.otherCollider.CompareTag("Player"))
        {
            m_isCollected = true;
            
            if(m_audioSource != null)
                m_audioSource.Play();
            
            GetComponent<Collider2D>().enabled = false;
            GetComponent<Renderer>().enabled = false;

            // The delay equals the clip length so the sound is not cut off; with no source or clip
            // the object goes at once.
            Destroy(gameObject, m_audioSource != null && m_audioSource.clip != null ? m_audioSource.clip.length : 0f);
        }
    }
}
