/*
 * Drives the game-over screen and settles the match with the server. ShowGameResult clears the
 * labels, then either plays the revive ad when the pending result asks for one, or requests the
 * summary through ShowGameResult0. A successful revive ad returns through OnShowAdsSuccess and
 * calls GameOver(1), which posts the game_over RPC, applies unlocked products and gold locally,
 * then raises ExitGame. Both RPC paths store the server reply in gameData, which ShareGameResult
 * reads to build the share card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 游戏结束界面
/// </summary>
public class UIGameOver : MonoBehaviour {
    public Text titleText;
    public Text numberText;
    public Text subText1;
    public Text subText2;

    public TextMeshProUGUI goldText;
    public TextMeshProUGUI goldWatchAdText;

    /// <summary>
    /// Holds the last server reply. ShowGameResult sets it to null and it stays null until an RPC
    /// succeeds; ShareGameResult refuses to share while it is null.
    /// </summary>
    public GameResultData gameData;

    public Button shareButton;

    public Button goldWatchAdButton;

    public Text goldLimitText;

    /// <summary>
    /// The button is enabled only if a revive ad can be shown now. The handler is attached here and
    /// removed in OnDisable, so a hidden screen ignores ads.
    /// </summary>
    private void OnEnable() {
        goldWatchAdButton.interactable = Singleton<AdvertisingManager>.Instance.CanShowReviveAds();
        Singleton<AdvertisingManager>.Instance.OnShowAdsSuccess += OnShowAdsSuccess;
    }

    private void OnDisable() {
        Singleton<AdvertisingManager>.Instance.OnShowAdsSuccess -= OnShowAdsSuccess;
    }

    private void OnShowAdsSuccess(string sceneId) {
        print("OnShowAdsSuccess:" + sceneId);

        // Only the revive placement counts here; successes from other placements, such as the
        // reward ad, are ignored.
        if (Singleton<AdvertisingManager>.Instance.reviveSceneId.Equals(sceneId)) {
            GameOver(1);
        }
    }

    public void ReportAdRejected() {
        Singleton<AdvertisingManager>.Instance.ReportAdRejected(Singleton<AdvertisingManager>.Instance.reviveSceneId);
    }

    public void ShowGameResult() {
        gameData = null;
        shareButton.interactable = false;
        titleText.text = "";
        numberText.text = "";
        subText1.text = "";
        subText2.text = "";
        goldText.text = "";
        goldWatchAdText.text = "";

        // A null gameOver skips the ad and goes straight to the summary request.
        if (Singleton<GameDataManager>.Instance.gameOver != null && Singleton<GameDataManager>.Instance.gameOver.needWatchAd) {
            Singleton<AdvertisingManager>.Instance.ShowReviveAds();
        } else {
            ShowGameResult0();
        }
    }

    /// <summary>
    /// 显示游戏结果
    /// </summary>
    public async void ShowGameResult0() {
        try {
            string jsonString = JsonUtility.ToJson(Singleton<GameDataManager>.Instance.gameOver);
            var result = await Singleton<NakamaManager>.Instance.RpcAsync(Singleton<GameDataManager>.Instance.gameName + ".show_result", jsonString);
            Debug.Log(result.Payload);
            gameData = JsonUtility.FromJson<GameResultData>(result.Payload);
            // Any mode other than endless or time leaves the four headline labels blank.
            if ("endless".Equals(gameData.mode)) {
                titleText.text = GameUtil.GetTranslation("得分");
                numberText.text = gameData.score.ToString();
                subText1.text = GameUtil.GetTranslation("击杀{0}", gameData.kill.ToString());
                subText2.text = GameUtil.GetTranslation("最高分{0}", gameData.best.ToString());
            } else if ("time".Equals(gameData.mode)) {
                titleText.text = GameUtil.GetTranslation("排名");
                numberText.text = gameData.rank.ToString();
                subText1.text = GameUtil.GetTranslation("得分{0}", gameData.score.ToString());
                subText2.text = GameUtil.GetTranslation("击杀{0}", gameData.kill.ToString());
            }

            // When the daily gold cap is reached, the limit value is wrapped in a rich-text color
            // tag to set it apart.
            if (gameData.is_max_limit) {
                goldLimitText.text = GameUtil.GetTranslation("今日金币{0}", "<color=#e43b44>" + gameData.gold_limit + "</color>");
            } else {
                goldLimitText.text = GameUtil.GetTranslation("今日金币{0}", gameData.gold_limit);
            }
            goldText.text = GameUtil.GetTranslation("<sprite=2>+{0}", gameData.gold.ToString());
            // The ad reward is shown as three times the base gold, so a reply with gold 20 shows
            // +60.
            goldWatchAdText.text = GameUtil.GetTranslation("<sprite=48> <sprite=2>+{0}", (gameData.gold * 3).ToString());
            // Sharing is enabled only once a gameplay screenshot path exists.
            shareButton.interactable = !string.IsNullOrEmpty(Singleton<ShareManager>.Instance.gameMomentScreenshotFilePath);
        } catch (System.Exception e) {
            Singleton<UIManager>.Instance.ShowTips("游戏结算失败");
            Debug.LogError(e.ToString());
        }
    }

    public void WatchAd() {
        Singleton<AdvertisingManager>.Instance.ShowReviveAds();
    }


    /// <summary>
    /// 死亡
    /// </summary>
    public async void GameOver(int watchAd = 0) {
        // Stored on the shared gameOver object before it is serialized, so the request carries 1
        // after a revive ad and the default 0 otherwise.
        Singleton<GameDataManager>.Instance.gameOver.watchAd = watchAd;
        try {
            string jsonString = JsonUtility.ToJson(Singleton<GameDataManager>.Instance.gameOver);
            var result = await Singleton<NakamaManager>.Instance.RpcAsync(Singleton<GameDataManager>.Instance.gameName + ".game_over", jsonString);
            gameData = JsonUtility.FromJson<GameResultData>(result.Payload);
            // Each product id from the reply is added to the local product list and announced with
            // its own popup.
            if (gameData.products != null) {
                foreach (string productId in gameData.products) {
                    Singleton<GameDataManager>.Instance.productData.products.Add(productId);
                    Singleton<UIManager>.Instance.ShowProduct(productId);
                }
            }
            // Gold is added to the reactive wallet value, so subscribed labels update without
            // another server read.
            if (gameData.gold != 0) {
                Singleton<GameDataManager>.Instance.wallet.GoldRx.Value += gameData.gold;
            }
        } catch (System.Exception e) {
            // Failures are swallowed here, so execution still reaches the ExitGame event below.
            Singleton<UIManager>.Instance.ShowTips("游戏结算失败");
            Debug.LogError(e.ToString());
        }


        // Sent only after the game_over request has returned or failed.
        Doozy.Engine.GameEventMessage.SendEvent("ExitGame");
    }

    public void ShareGameResult() {
        // Needs both a settled result and a screenshot; otherwise only a tip is shown.
        if (gameData != null && !string.IsNullOrEmpty(Singleton<ShareManager>.Instance.gameMomentScreenshotFilePath)) {
            string rankText = "";
            string scoreText = "";
            if ("endless".Equals(gameData.mode)) {
                rankText = GameUtil.GetTranslation("得分{0}", gameData.score.ToString());
                scoreText = GameUtil.GetTranslation("最高分{0}", gameData.best.ToString());
            } else if ("time".Equals(gameData.mode)) {
                rankText = GameUtil.GetTranslation("排名{0}", gameData.rank.ToString());
                scoreText = GameUtil.GetTranslation("得分{0}", gameData.score.ToString());
            }
            string name = string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.user.DisplayName) ? Singleton<GameDataManager>.Instance.user.Username : Singleton<GameDataManager>.Instance.user.DisplayName;

            Singleton<UIManager>.Instance.ShowScreenshots(Singleton<ShareManager>.Instance.gameMomentScreenshotFilePath, Singleton<GameDataManager>.Instance.gameConfig.share.url, name, rankText, scoreText);
        } else {
            Singleton<UIManager>.Instance.ShowTips("碰都没碰到还好意思去分享");
        }
    }
}

/// <summary>
/// Fields are serialized by JsonUtility under their exact names, so renaming one changes its JSON
/// key.
/// </summary>
[System.Serializable]
public class GameOverData {
    public string game_type;
    public bool needWatchAd;
    public int watchAd;
    public int score;
    public int kill;
    public float time;
    public int rank;
}
