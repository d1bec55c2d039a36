/*
 * Wraps the TGSDK advertising SDK in a singleton that the game asks to show revive and reward
 * video ads. Initialize must run first: it registers the init-finished handler, starts the SDK,
 * and then calls PreloadAd to register the ad callbacks and begin preloading. Show requests pass
 * through ShowAds, which checks availability first and opens the SDK test view instead of a real
 * ad in development builds. A successful show is reported back through OnShowAdsSuccess with the
 * scene id.
 */
using Together;
using UnityEngine;

public class AdvertisingManager : Singleton<AdvertisingManager>
{
    /// <summary>
    /// Scene ids are set from outside; an empty or null id makes the Show and CanShow methods below
    /// log and do nothing or return false.
    /// </summary>
    public string reviveSceneId;
    public string rewardSceneId;

    /// <summary>
    /// Raised with the scene id each time the SDK reports an ad shown successfully; the SDK gives
    /// no separate reward signal here.
    /// </summary>
    public System.Action<string> OnShowAdsSuccess;

    private void Awake()
    {
        if(GameUtil.IsUnityDevelopmentBuild())
        {
            TGSDK.SetDebugModel(true);
        }
    }
    public void Initialize(string appid)
    {
        // Assigned before TGSDK.Initialize so it is in place when initialisation completes; the
        // assignment replaces any earlier handler.
        TGSDK.SDKInitFinishedCallback = (msg) =>
        {
            TGSDK.TagPayingUser(TGPayingUser.TGMediumPaymentUser, "CNY", 0.0f, 0.0f);
            Log("TGSDK finished : " + msg);

            Debug.Log("TGSDK GetUserGDPRConsentStatus = " + TGSDK.GetUserGDPRConsentStatus());
            TGSDK.SetUserGDPRConsentStatus("yes");
            Debug.Log("TGSDK GetIsAgeRestrictedUser = " + TGSDK.GetIsAgeRestrictedUser());
            TGSDK.SetIsAgeRestrictedUser("no");

            // Three banners stack up from the bottom edge, each one 12.3% of the screen height
            // tall. With a screen height of 1000 the offset is 123, so banner0, banner1 and
            // banner2 start at y = systemHeight minus 123, 246 and 369.
            float bannerSystemHeightOffset = Screen.height * 0.123f;
            TGSDK.SetBannerConfig("banner0", "TGBannerNormal", 0f, Display.main.systemHeight - bannerSystemHeightOffset, Display.main.systemWidth, bannerSystemHeightOffset, 30);
            TGSDK.SetBannerConfig("banner1", "TGBannerNormal", 0f, Display.main.systemHeight - 2f * bannerSystemHeightOffset, Display.main.systemWidth, bannerSystemHeightOffset, 30);
            TGSDK.SetBannerConfig("banner2", "TGBannerNormal", 0f, Display.main.systemHeight - 3f * bannerSystemHeightOffset, Display.main.systemWidth, bannerSystemHeightOffset, 30);
        };
        TGSDK.Initialize(appid);
        // Runs right after Initialize without waiting for the init-finished callback.
        PreloadAd();
    }

    public void PreloadAd()
    {
        // Every callback is set with '=', so each call to PreloadAd replaces the previous handlers
        // rather than adding more.
        TGSDK.PreloadAdSuccessCallback = (msg) =>
        {
            Log("PreloadAdSuccessCallback : " + msg);
        };
        TGSDK.PreloadAdFailedCallback = (msg) =>
        {
            Log("PreloadAdFailedCallback : " + msg);
        };
        TGSDK.InterstitialLoadedCallback = (msg) =>
        {
            Log("InterstitialLoadedCallback : " + msg);
        };
        TGSDK.InterstitialVideoLoadedCallback = (msg) =>
        {
            Log("InterstitialVideoLoadedCallback : " + msg);
        };
        TGSDK.AwardVideoLoadedCallback = (msg) =>
        {
            Log("AwardVideoLoadedCallback : " + msg);
        };
        TGSDK.AdShowSuccessCallback = (scene, msg) =>
        {
            Log($"AdShow : {scene} SuccessCallback : " + msg);

            OnShowAdsSuccess?.Invoke(scene);
        };
        TGSDK.AdShowFailedCallback = (scene, msg, error) =>
        {
            Log($"AdShow : {scene} FailedCallback : " + msg + ", " + error);
        };
        TGSDK.AdCloseCallback = (scene, msg, isAward) =>
        {
            Log($"AdClose : {scene} Callback : " + msg + " Award : " + isAward.ToString());
        };
        TGSDK.AdClickCallback = (scene, msg) =>
        {
            Log($"AdClick : {scene} Callback : " + msg);
        };
        TGSDK.PreloadAd();
    }
    public void ShowReviveAds()
    {
        if (string.IsNullOrEmpty(reviveSceneId))
        {
            Log("NormalSceneId Is Null Or Empty");
            return;
        }
        ShowAds(reviveSceneId);
    }
    public void ShowRewardAds()
    {
        if (string.IsNullOrEmpty(rewardSceneId))
        {
            Log("NormalSceneId Is Null Or Empty");
            return;
        }
        ShowAds(rewardSceneId);
    }
    public bool CanShowReviveAds()
    {
        if (string.IsNullOrEmpty(reviveSceneId))
        {
            Log("reviveSceneId Is Null Or Empty");
            return false;
        }
        return TGSDK.CouldShowAd(reviveSceneId);
    }
    public bool CanShowRewardAds()
    {
        if (string.IsNullOrEmpty(rewardSceneId))
        {
            Log("rewardSceneId Is Null Or Empty");
            return false;
        }
        return TGSDK.CouldShowAd(rewardSceneId);
    }
    public void ShowAds(string sceneid)
    {
        // Ads are only requested when the SDK reports one ready; otherwise the request is only
        // logged.
        if (TGSDK.CouldShowAd(sceneid))
        {
            if (GameUtil.IsUnityDevelopmentBuild())
            {
                TGSDK.ShowTestView(sceneid);
            }
            else
            {
                TGSDK.ShowAd(sceneid);
            }
        }
        else
        {
            Log($"Scene {sceneid} could not to show");
        }
    }
    public bool CouldShowAd(string sceneid)
    {
        return TGSDK.CouldShowAd(sceneid);
    }
    public void ShowAdScene(string sceneid)
    {
        TGSDK.ShowAdScene(sceneid);
    }
    public void ReportAdRejected(string sceneid)
    {
        TGSDK.ReportAdRejected(sceneid);
    }
}
