/*
 * Lobby screen. Start binds the wallet's reactive gold and gem values to their labels, tied to
 * this component's lifetime by AddTo, and draws the mode button. Play opens a searching popup and
 * starts matchmaking for the selected mode. Mode button visuals refresh whenever an UpdateMode
 * game event arrives, and the listener is held only while the screen is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Doozy.Engine;
using Doozy.Engine.UI;
using I2.Loc;

/// <summary>
/// 大厅
/// </summary>
public class UIMain : MonoBehaviour {

    public Text GoldText;
    public Text GemText;

    public Text modeText;

    public Image modeImage;
    public Sprite singleSprite;
    public Sprite multiplaySprite;

    // Start is called before the first frame update
    void Start() {
        print("SubscribeToText");
        // Each label is optional; a missing one is skipped rather than subscribed.
        if (GoldText) {
            Singleton<GameDataManager>.Instance.wallet.GoldRx.SubscribeToText(GoldText).AddTo(this);
        }
        if (GemText) {
            Singleton<GameDataManager>.Instance.wallet.GemRx.SubscribeToText(GemText).AddTo(this);
        }

        UpdateModeButton();

    }

    public async void Play() {
        Singleton<FxxkerPlayManager>.Instance.Log("Play");
        var popup = Singleton<UIManager>.Instance.ShowNetworkTips("正在寻找对手");
        // The popup's button callback stops matchmaking and closes the popup. It is attached
        // before the matchmaking await, so the player can cancel while the search runs.
        popup.Data.SetButtonsCallbacks(new UnityEngine.Events.UnityAction[] { async () => {
            Debug.Log("Disconnect");
            await Singleton<MatchmakingManager>.Instance.StopMatchmakerAsync();
            popup.Hide();
        } });


        await Singleton<MatchmakingManager>.Instance.StartMatchmakerAsync(Singleton<ModeManager>.Instance.selectModeName);
    }


    /// <summary>
    /// 显示设置界面
    /// </summary>
    public void ShowSetting() {
        Singleton<UIManager>.Instance.ShowPopup("Setting");
    }

    public void ShowLeaderboard() {
        Singleton<UIManager>.Instance.ShowPopup("Leaderboard");
    }
    public void ShowGameList() {
        Singleton<UIManager>.Instance.ShowPopup("GameList");
    }

    public void ShowModeList() {
        Singleton<UIManager>.Instance.ShowPopup("ModeList");
    }

    /// <summary>
    /// 显示钻石
    /// </summary>
    public void ShowGemList() {
        Singleton<UIManager>.Instance.ShowPopup("GemList");
    }

    /// <summary>
    /// 根据当前模式 更新模式按钮显示
    /// </summary>
    public void UpdateModeButton() {
        print("UpdateModeText");
        if (modeImage) {
            bool singleton = Singleton<SettingManager>.Instance.GetSingletonPlay();
            // The sprite follows the single-play setting, and the label follows the selected
            // mode's display name.
            modeImage.sprite = singleton ? singleSprite : multiplaySprite;
        }
        if (modeText) {
            modeText.text = Singleton<ModeManager>.Instance.GetModeDisplayName(Singleton<ModeManager>.Instance.selectModeName);
        }
    }

    public void OnModeModifyLocalization() {
        // An empty main translation is left alone; otherwise it is replaced with the selected
        // mode's display name.
        if (string.IsNullOrEmpty(Localize.MainTranslation)) {
            return;
        }
        Localize.MainTranslation = Singleton<ModeManager>.Instance.GetModeDisplayName(Singleton<ModeManager>.Instance.selectModeName);
    }

    private void OnEnable() {
        // Added here and removed in OnDisable, so a disabled lobby does not react to events.
        Message.AddListener<GameEventMessage>(OnMessage);
    }

    private void OnDisable() {
        Message.RemoveListener<GameEventMessage>(OnMessage);
    }

    private void OnMessage(GameEventMessage message) {
        if ("UpdateMode".Equals(message.EventName)) {
            UpdateModeButton();
        } else if ("EnterLobby".Equals(message.EventName)) {
        }
    }
}
