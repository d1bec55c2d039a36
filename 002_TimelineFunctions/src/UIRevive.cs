/*
 * Revive panel: each time it is enabled it works out whether gold and ad revives are available and
 * restarts a countdown tween on numberText. The gold button pays through a server RPC and the ads
 * button raises a Doozy game event, and both end by sending a named game event.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class UIRevive : MonoBehaviour
{
    public Button adsButton;
    public Button goldButton;
    public Text goldText;
    public TextMeshProUGUI numberText;
    /// <summary>
    /// Number of loops in the countdown; with 9, the sequence runs nine loops of about 1.1 seconds
    /// each (0.1 s punch plus 1 s wait).
    /// </summary>
    public int totalSecond = 9;
    private int lastSecond;
    private Sequence tickerSequence;

    private void Awake()
    {
        adsButton.onClick.AddListener(ReviveByAds);
        goldButton.onClick.AddListener(ReviveByGold);
    }

    private void OnEnable()
    {
        if (Singleton<GameDataManager>.Instance.gameConfig != null)
        {
            goldText.text = Singleton<GameDataManager>.Instance.gameConfig.revive.gold.ToString();
            // Gold revive is enabled only when the wallet holds at least the configured cost, e.g.
            // 120 gold against a cost of 100; with no config loaded it stays disabled.
            goldButton.interactable = Singleton<GameDataManager>.Instance.wallet.GoldRx.Value >= Singleton<GameDataManager>.Instance.gameConfig.revive.gold;
        }
        else
        {
            goldButton.interactable = false;
        }

        adsButton.interactable = Singleton<AdvertisingManager>.Instance.CanShowReviveAds();
        // The previous sequence is killed first so re-enabling the panel never leaves two
        // countdowns writing to numberText.
        if (tickerSequence != null)
        {
            tickerSequence.Kill();
        }

        tickerSequence = CreateTickerSequence();
    }

    private void OnDisable()
    {
        if (tickerSequence != null)
        {
            tickerSequence.Kill();
        }
    }

    public Sequence CreateTickerSequence()
    {
        Sequence s = DOTween.Sequence();
        s.AppendCallback(ChangeText);
        s.Append(numberText.transform.DOPunchScale(Vector3.one * 0.5f, 0.1f, 10, 1.0f));
        s.AppendInterval(1);
        s.SetLoops(totalSecond);
        // Resets lastSecond when the sequence starts so ChangeText counts down from totalSecond
        // again; ChangeText decrements it once per loop.
        s.OnStart(() => { lastSecond = totalSecond; });
        s.SetAutoKill();
        return s;
    }

    public void ChangeText()
    {
        print("ChangeText");
        numberText.text = lastSecond.ToString();
        lastSecond--;
    }

    public void ReviveByAds()
    {
        Singleton<UIManager>.Instance.ShowTips("广告将在此局游戏结束后播放");
        Doozy.Engine.GameEventMessage.SendEvent("ReviveByAds");
    }

    public async void ReviveByGold()
    {
        try
        {
            // The ReviveByGold event is sent only after the RPC returns without error, and an
            // exception from either await ends in the failure tip.
            await Singleton<NakamaManager>.Instance.RpcAsync(Singleton<GameDataManager>.Instance.gameName + ".revive_by_gold", string.Empty);
            Doozy.Engine.GameEventMessage.SendEvent("ReviveByGold");
            await Singleton<GameDataManager>.Instance.GetAccountData();
        }
        catch (Exception)
        {
            Singleton<UIManager>.Instance.ShowTips("扣除金币失败");
        }
    }

    public void Disconnect()
    {

    }
}
