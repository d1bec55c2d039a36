/*
 * Popup for a daily ad-funded gem reward. Enabling it subscribes to ad successes and asks the
 * server for the remaining daily count. A successful reward ad, matched by rewardSceneId, calls
 * the day_get_gem RPC, credits any gold and gems to the wallet with a tip for each, then refreshes
 * the count.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIGemList : MonoBehaviour {
    public TextMeshProUGUI gemText;
    public Button gemButton;
    public Text gemtCountText;

    void Awake() {

    }

    // Start is called before the first frame update
    void Start() {
    }

    private void OnEnable() {
        Singleton<AdvertisingManager>.Instance.OnShowAdsSuccess += OnShowAdsSuccess;
        UpdateUI();
    }
    private void OnDisable() {
        Singleton<AdvertisingManager>.Instance.OnShowAdsSuccess -= OnShowAdsSuccess;
    }

    private async void OnShowAdsSuccess(string sceneId) {
        print("OnShowAdsSuccess:" + sceneId);

        if (Singleton<AdvertisingManager>.Instance.rewardSceneId.Equals(sceneId)) {
            try {
                var result = await Singleton<NakamaManager>.Instance.RpcAsync(Singleton<GameDataManager>.Instance.gameName + ".day_get_gem", string.Empty);

                print(result.Payload);
                GameCodeData codeData = JsonUtility.FromJson<GameCodeData>(result.Payload);
                // Zero amounts are skipped, so a reply that grants only gems shows just the gem
                // tip.
                if (codeData.gold != 0) {
                    Singleton<GameDataManager>.Instance.wallet.GoldRx.Value += codeData.gold;
                    Singleton<UIManager>.Instance.ShowTips("获得{0}金币", codeData.gold.ToString());
                }
                if (codeData.gem != 0) {
                    Singleton<GameDataManager>.Instance.wallet.GemRx.Value += codeData.gem;
                    Singleton<UIManager>.Instance.ShowTips("获得{0}钻石", codeData.gem.ToString());
                }
            } catch (System.Exception) {
                Singleton<UIManager>.Instance.ShowTips("获得钻石失败");
            }

            // Runs after both success and failure, so the button state follows the server's new
            // count.
            UpdateUI();
        }
    }


    public void WatchRewardAd() {
        // Development builds skip the ad and run the success handler directly with the reward
        // scene id.
        if (GameUtil.IsUnityDevelopmentBuild()) {
            OnShowAdsSuccess(Singleton<AdvertisingManager>.Instance.rewardSceneId);
        } else {
            Singleton<AdvertisingManager>.Instance.ShowRewardAds();
        }
    }

    public async void UpdateUI() {
        var result = await Singleton<NakamaManager>.Instance.RpcAsync(Singleton<GameDataManager>.Instance.gameName + ".day_get_gem_count", string.Empty);
        GameCodeData codeData = JsonUtility.FromJson<GameCodeData>(result.Payload);
        int count = codeData.count;

        gemText.text = "<sprite=48> <sprite=3>+" + Singleton<GameDataManager>.Instance.gameConfig.day_get_gem;

        gemtCountText.text = GameUtil.GetTranslation("剩余次数{0}", count);
        // Development builds always enable the button. Otherwise it needs an available ad and a
        // count above zero, so a count of 0 disables it.
        gemButton.interactable = GameUtil.IsUnityDevelopmentBuild() || (Singleton<AdvertisingManager>.Instance.CanShowRewardAds() && count > 0);
    }


}
