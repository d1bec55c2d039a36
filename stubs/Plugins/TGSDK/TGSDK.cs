// Stand-in for the Together (TGSDK) ad service: no network; ads load on PreloadAd and "show" at once.
using System;
using UnityEngine;

namespace Together
{
    public enum TGPayingUser { TGMediumPaymentUser }

    public static class TGSDK
    {
        public static Action<string> SDKInitFinishedCallback;
        public static Action<string> PreloadAdSuccessCallback;
        public static Action<string> PreloadAdFailedCallback;
        public static Action<string> InterstitialLoadedCallback;
        public static Action<string> InterstitialVideoLoadedCallback;
        public static Action<string> AwardVideoLoadedCallback;
        public static Action<string, string> AdShowSuccessCallback;
        public static Action<string, string, string> AdShowFailedCallback;
        public static Action<string, string, bool> AdCloseCallback;
        public static Action<string, string> AdClickCallback;

        static string appId;
        static bool loaded;
        static bool debug;
        static string gdprConsent = "";
        static string ageRestricted = "";

        public static void SetDebugModel(bool on)
        {
            debug = on;
        }

        public static void Initialize(string appid)
        {
            appId = appid;
            Log("Initialize " + appid);
            // The init callback runs before Initialize returns, where the TGSDK reports init
            // later, from its native side.
            SDKInitFinishedCallback?.Invoke("init " + appid);
        }

        public static void PreloadAd()
        {
            if (appId == null)
            {
                PreloadAdFailedCallback?.Invoke("not initialized");
                return;
            }
            // Every ad type reports loaded at once, inside PreloadAd, instead of later as each ad
            // actually arrives.
            loaded = true;
            PreloadAdSuccessCallback?.Invoke(appId);
            InterstitialLoadedCallback?.Invoke(appId);
            InterstitialVideoLoadedCallback?.Invoke(appId);
            AwardVideoLoadedCallback?.Invoke(appId);
        }

        public static bool CouldShowAd(string sceneId)
        {
            return loaded && !string.IsNullOrEmpty(sceneId);
        }

        // The ad is watched to its end at once: shown, then closed with the award.
        public static void ShowAd(string sceneId)
        {
            if (!CouldShowAd(sceneId))
            {
                AdShowFailedCallback?.Invoke(sceneId, "show", "ad not ready");
                return;
            }
            Log("ShowAd " + sceneId);
            AdShowSuccessCallback?.Invoke(sceneId, "show");
            AdCloseCallback?.Invoke(sceneId, "close", true);
        }

        public static void ShowTestView(string sceneId)
        {
            Log("ShowTestView");
            ShowAd(sceneId);
        }

        public static void ShowAdScene(string sceneId)
        {
            Log("ShowAdScene " + sceneId);
        }

        public static void ReportAdRejected(string sceneId)
        {
            Log("ReportAdRejected " + sceneId);
        }

        public static void TagPayingUser(TGPayingUser user, string currency, float currentAmount, float totalAmount)
        {
            Log($"TagPayingUser {user} {currency} {currentAmount} {totalAmount}");
        }

        public static string GetUserGDPRConsentStatus()
        {
            return gdprConsent;
        }

        public static void SetUserGDPRConsentStatus(string status)
        {
            gdprConsent = status;
        }

        public static string GetIsAgeRestrictedUser()
        {
            return ageRestricted;
        }

        public static void SetIsAgeRestrictedUser(string status)
        {
            ageRestricted = status;
        }

        public static void SetBannerConfig(string scene, string type, float x, float y, float width, float height, int interval)
        {
            Log($"SetBannerConfig {scene} {type} ({x}, {y}, {width}, {height}) {interval}s");
        }

        static void Log(string message)
        {
            if (debug)
                Debug.Log("TGSDK: " + message);
        }
    }
}
