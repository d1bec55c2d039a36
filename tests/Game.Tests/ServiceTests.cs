/*
 * Checks the services around play: daily reward ads for gems, redeem codes, ad scene ids, store
 * purchases and the per-object event helpers. Where a screen exists, tests log in and go through
 * the UI, then compare the client wallet with the in-process server's account. Logs captures
 * console output, so tests can assert on what asynchronous handlers wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Doozy.Engine.UI;
using EasyMobile;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ServiceTests : GameTest
{
    /// <summary>
    /// The server's stored balance for the logged-in user, looked up by currency name.
    /// </summary>
    double ServerWallet(string currency) => Server.State.Accounts[GameDataManager.Instance.user.Id].Wallet[currency];

    /// <summary>
    /// Redirects Console.Out while action runs and returns what was written; finally restores the
    /// previous writer even if action throws.
    /// </summary>
    static string Logs(Action action)
    {
        var old = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return log.ToString();
    }

    [Fact]
    public void RewardAdsGiveDailyGemsUntilNoneLeft()
    {
        Login();
        Find<UIMain>().ShowGemList();
        var gems = Find<UIGemList>();
        Until(() => gems.gemtCountText.text == "剩余次数3");
        Assert.Equal("<sprite=48> <sprite=3>+5", gems.gemText.text);
        double start = GameDataManager.Instance.wallet.GemRx.Value;
        // Three views each add 5 gems and count down 2, 1, 0. A fourth view is refused, so the
        // total gain is 15.
        for (int left = 2; left >= 0; left--)
        {
            gems.WatchRewardAd();
            Until(() => gems.gemtCountText.text == "剩余次数" + left);
            Assert.Equal("获得5钻石", Popup("Tips"));
        }
        gems.WatchRewardAd();
        Until(() => Popup("Tips") == "获得钻石失败");
        Assert.Equal(start + 15, GameDataManager.Instance.wallet.GemRx.Value);
        Assert.Equal(start + 15, ServerWallet(NakamaServer.ServerState.Gem));
    }

    // Entering the same code again: a valid one is then refused as used, an invalid one answers as before.
    [Theory]
    [InlineData(" welcome ", "获得100金币", 100, 0)]
    [InlineData("GEMS10", "获得10钻石", 0, 10)]
    [InlineData("NOPE", "暗号错误或已使用", 0, 0)]
    [InlineData("  ", "暗号不能为空", 0, 0)]
    public void CodesGiveTheirRewardOnce(string code, string tip, double gold, double gem)
    {
        Login();
        Find<UIMain>().ShowSetting();
        var setting = Find<UISetting>();
        double gold0 = GameDataManager.Instance.wallet.GoldRx.Value, gem0 = GameDataManager.Instance.wallet.GemRx.Value;
        for (int i = 0; i < 2; i++)
        {
            setting.codeInput.text = code;
            setting.enterButton.onClick.Invoke();
            // A code that paid anything is refused as used on the second try; a code that paid
            // nothing answers with the same tip both times.
            string expected = i == 1 && gold + gem > 0 ? "暗号错误或已使用" : tip;
            // Waits for the (i + 1)-th Tips popup, so the second round reads a new tip and not the
            // first one still on screen.
            Until(() => UIPopup.VisiblePopups.FindAll(p => p.PopupName == "Tips").Count == i + 1);
            Assert.Equal(expected, Popup("Tips"));
        }
        // The padded first code still pays, so spaces around a code are ignored. Only gold is
        // compared with the server.
        Assert.Equal(gold0 + gold, GameDataManager.Instance.wallet.GoldRx.Value);
        Assert.Equal(gem0 + gem, GameDataManager.Instance.wallet.GemRx.Value);
        Assert.Equal(gold0 + gold, ServerWallet(NakamaServer.ServerState.Gold));
    }

    [Fact]
    public void RewardAdsShowForTheirSceneIdOnly()
    {
        var ads = AdvertisingManager.Instance;
        var shown = new List<string>();
        // Each successful show reports its scene id.
        ads.OnShowAdsSuccess += shown.Add;
        Assert.True(ads.CanShowReviveAds() && ads.CanShowRewardAds());
        ads.ShowRewardAds();
        Assert.Equal(new[] { ads.rewardSceneId }, shown);
        // Once both scene ids are cleared, neither kind of ad can show and a further request
        // reports nothing.
        ads.reviveSceneId = ads.rewardSceneId = "";
        ads.ShowRewardAds();
        Assert.False(ads.CanShowReviveAds() || ads.CanShowRewardAds());
        Assert.Single(shown);
    }

    // Only a paid store answer reaches iap.purchase, and the server refuses the unverifiable receipt.
    [Fact]
    public void PurchasesAreRefusedAndUnverifiedReceiptsRejected()
    {
        Login();
        InAppPurchasingManager.Instance.Purchase("gems_100");
        Assert.Equal("购买失败", Popup("Tips"));
        double gem = GameDataManager.Instance.wallet.GemRx.Value;
        var log = Logs(() =>
        {
            InAppPurchasing.RaisePurchaseCompletedForTest(new IAPProduct("gems_100", "Gems"));
            // Purchase handling finishes over later frames, so a second of play runs inside the
            // capture.
            Player.RunFor(1);
        });
        // The log shows the receipt request with its product id and platform, then the
        // verification refusal, and no completion, so the gem balance stays the same.
        Assert.Contains("\"id\":\"gems_100\",\"platform\":\"google\"", log);
        Assert.Contains("Purchase could not be verified", log);
        Assert.DoesNotContain("Purchased Completed", log);
        Assert.Equal(gem, GameDataManager.Instance.wallet.GemRx.Value);
    }

    [Fact]
    public void NamedEventsReachOnlyTheirObjectsReceivers()
    {
        object a = new Data(), b = new Data();
        var got = new List<string>();
        a.ReceiveEvent("hit", e => got.Add("a:" + (e as RxEvent<int>)?.Data));
        a.ReceiveEvent(e => got.Add("a*:" + e.Name));
        b.ReceiveEvent("hit", e => got.Add("b:" + e.Name));
        a.PublishEvent("hit", 7);
        a.PublishEvent("miss");
        // A name built from a's hash code plus _eventAll reaches both of a's receivers. The typed
        // receiver finds no int data and adds "a:".
        a.PublishEvent(a.GetHashCode() + "_eventAll");
        a.DisposeEvent();
        // After DisposeEvent, a's receivers get nothing. b's receiver never fires, because events
        // stay with the object they are published on.
        a.PublishEvent("hit", 8);
        Assert.Equal(new[] { "a:7", "a*:hit", "a*:miss", "a:", "a*:" + a.GetHashCode() + "_eventAll" }, got);
        b.DisposeEvent();
    }

    [Fact]
    public void EventTestLogsItsEvents()
    {
        var log = Logs(() =>
        {
            new GameObject("EventTest").AddComponent<EventTest>();
            Player.Frame();
        });
        // Split returns one more piece than there are matches, so this counts three occurrences.
        Assert.Equal(3, log.Split("data = event").Length - 1);
        Assert.Contains("data = event1, 3, change", log);
    }
}
