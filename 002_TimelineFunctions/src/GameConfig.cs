/*
 * Calls Configure on every ConfigBehaviour on its GameObject once per app run, in component order,
 * then destroys the object. The static flag makes any later copy destroy itself without
 * configuring. Order matters: AdvertisingConfig reads the platform PlatformConfig sets.
 */
using UnityEngine;

public class GameConfig : MonoBehaviour {
    private static bool needConfig = true;

    private void Awake() {
        if (!needConfig) {
            Destroy(this.gameObject);
            return;
        }
        needConfig = false;

        var behaviours = GetComponents<ConfigBehaviour>();

        foreach (var behaviour in behaviours) {
            behaviour.Configure();
        }

        Destroy(this.gameObject);
    }
}
