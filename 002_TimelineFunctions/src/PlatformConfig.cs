/*
 * Stores the inspector-chosen Android store in GameDataManager, where AdvertisingConfig reads it.
 */
using UnityEngine;

public class PlatformConfig : ConfigBehaviour {

    public AndroidPlatform androidPlatform;

    public override void Configure() {
        Singleton<GameDataManager>.Instance.androidPlatform = androidPlatform;
    }
}
