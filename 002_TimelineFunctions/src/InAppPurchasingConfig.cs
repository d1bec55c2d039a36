/*
 * Subscribes to InAppPurchasingManager's purchase events. On success it sends the product id and
 * platform to the iap.purchase RPC over the current Nakama session, awaits that, reloads account
 * data and logs the reply. On failure it shows a tip and logs the product name.
 */
using EasyMobile;
using Nakama;
using System;
using UnityEngine;

public class InAppPurchasingConfig : ConfigBehaviour {

    public override void Configure() {
        Singleton<InAppPurchasingManager>.Instance.PurchaseCompleted += OnPurchaseCompleted;
        Singleton<InAppPurchasingManager>.Instance.PurchaseFailed += OnPurchaseFailed;
    }

    /// <summary>
    /// Being async void, any exception from the RPC or the reload is not returned to the code that
    /// raised the event.
    /// </summary>
    private async void OnPurchaseCompleted(IAPProduct product) {
        //串行发布内购后的事件
        var platform = "google";
        // Built by string concatenation: product id p1 gives {"id":"p1","platform":"google"}.
        var payload = "{\"id\":\"" + product.Id + "\",\"platform\":\"" + platform + "\"}";
        Singleton<InAppPurchasingManager>.Instance.Log(payload);
        IApiRpc result = await Singleton<NakamaManager>.Instance.Client.RpcAsync(Singleton<NakamaManager>.Instance.Session, "iap.purchase", payload);
        // Awaited after the RPC, so the reload starts only once the server has replied.
        await Singleton<GameDataManager>.Instance.GetAccountData();
        Singleton<InAppPurchasingManager>.Instance.Log("Purchased Completed:" + result.Payload);
    }

    private void OnPurchaseFailed(IAPProduct product) {
        Singleton<UIManager>.Instance.ShowTips("购买失败");
        Singleton<InAppPurchasingManager>.Instance.Log("Purchased Failed:The purchase of product " + product.Name + " has failed.");
    }
}
