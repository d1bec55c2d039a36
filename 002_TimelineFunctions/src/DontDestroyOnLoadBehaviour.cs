/*
 * Keeps the first instance's GameObject across scene loads. A later instance destroys its own
 * GameObject in Awake, so only one survives.
 */
using UnityEngine;

public class DontDestroyOnLoadBehaviour : MonoBehaviour {
    public static GameObject Instance;

    private void Awake() {
        if (Instance != null) {
            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this);
        Instance = this.gameObject;
    }

}
