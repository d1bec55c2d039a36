/*
 * Reads the Android store already set in GameDataManager.androidPlatform (PlatformConfig sets it)
 * and gives AdvertisingManager that store's app id, plus its revive and reward scene ids. For
 * Googleplay it uses the google fields and for Taptap the taptap fields. Any other platform value
 * matches no case, so AdvertisingManager is neither initialized nor given scene ids.
 */
using UnityEngine;

public class AdvertisingConfig : ConfigBehaviour{
    public string appleAppId = "YOUR_APPLE_APP_ID";
    public string appleReviveSceneId = "YOUR_APPLE_REVIVE_SCENE_ID";
    public string appleRewardSceneId = "YOUR_APPLE_REWARD_SCENE_ID";

    public string googleAppId = "YOUR_GOOGLE_APP_ID";
    public string googleReviveSceneId = "YOUR_GOOGLE_REVIVE_SCENE_ID";
    public string googleRewardSceneId = "YOUR_GOOGLE_REWARD_SCENE_ID";

    public string taptapAppId = "YOUR_TAPTAP_APP_ID";
    public string taptapReviveSceneId = "YOUR_TAPTAP_REVIVE_SCENE_ID";
    public string taptapRewardSceneId = "YOUR_TAPTAP_REWARD_SCENE_ID";

    public override void Configure() {
        switch (Singleton<GameDataManager>.Instance.androidPlatform)
        {
            case AndroidPlatform.Googleplay:
                // Initialize receives the app id before the two scene ids are assigned.
                Singleton<AdvertisingManager>.Instance.Initialize(googleAppId);
                Singleton<AdvertisingManager>.Instance.reviveSceneId = googleReviveSceneId;
                Singleton<AdvertisingManager>.Instance.rewardSceneId = googleRewardSceneId;
                break;
            case AndroidPlatform.Taptap:
                Singleton<AdvertisingManager>.Instance.Initialize(taptapAppId);
                Singleton<AdvertisingManager>.Instance.reviveSceneId = taptapReviveSceneId;
                Singleton<AdvertisingManager>.Instance.rewardSceneId = taptapRewardSceneId;
                break;
        }
    }
}
