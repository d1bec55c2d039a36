using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The marker sprite stays visible only in development builds.
        if (!GameUtil.IsUnityDevelopmentBuild())
        {
            GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    // Check this spawn point to see if a player can be spawned here
    public bool canSpawned()
    {
        // Check to see if there's any player in a certain range
        GameObject[] bodies = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject body in bodies)
        {
            // The point is blocked if any Player-tagged object is within 4 units, inclusive,
            // measured in 3D.
            if (Vector3.Distance(transform.position, body.transform.position) <= 4)
            {
                return false;
            }
        }
        return true;
    }
}
