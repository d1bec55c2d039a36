/*
 * Covers the shop: listing products, buying with gold or gems, equipping what is owned, refused
 * purchases, the buy button's text and how the wallet serializes. OpenShop logs in, dismisses the
 * confirm popup, sets the server balance, loads the products and selects one icon. It leaves the
 * UIShop in the shop field for the test to use. Owned and every server write take the lock on
 * Server.State before touching it.
 */
using System.Linq;
using NakamaServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    UIShop shop;

    UIProductIcon OpenShop(string select, string currency, double amount)
    {
        Login();
        // Single throws unless exactly one Confirm popup is open; its first button dismisses it.
        Doozy.Engine.UI.UIPopup.VisiblePopups.Single(p => p.PopupName == "Confirm").Data.Buttons[0].ExecuteClick();
        // Setting the balance to exactly the price, or one short of it, shows whether a purchase
        // empties the wallet or is refused.
        lock (Server.State) Server.State.Accounts[GameDataManager.Instance.user.Id].Wallet[currency] = amount;
        shop = Find<UIShop>();
        shop.LoadProductData();
        Until(() => Object.FindObjectsOfType<UIProductIcon>().Length == 5);
        // Turning the toggle on makes this product the shop's current one, which drives the buy
        // button and the preview.
        var icon = Object.FindObjectsOfType<UIProductIcon>().Single(i => i.product.id == select);
        icon.GetComponent<Toggle>().isOn = true;
        return icon;
    }

    /// <summary>
    /// The ids the server holds under key, such as product or current_product, joined with commas.
    /// </summary>
    static string Owned(string key)
    {
        lock (Server.State) return string.Join(",", Server.State.ReadProducts(Server.State.Accounts[GameDataManager.Instance.user.Id], key));
    }

    [Theory]
    [InlineData("character_2", ServerState.Gold, 200, "<sprite=2>200")]
    [InlineData("weapon_2", ServerState.Gem, 20, "<sprite=3>20")]
    public void ShopBuysAndUsesProduct(string id, string currency, double price, string buyText)
    {
        var icon = OpenShop(id, currency, price);
        Assert.Equal(new[] { 3, 2 }, shop.categoryGrids.Select(g => g.transform.childCount));
        Assert.Equal(new[] { "character_1", "weapon_1" }, Object.FindObjectsOfType<UIProductIcon>()
            .Where(i => i.selectedImage.gameObject.activeSelf).Select(i => i.product.id).OrderBy(x => x));
        Assert.Equal(buyText, shop.amountText.text);
        // ownedImage is active before the purchase and hidden after it.
        Assert.True(icon.ownedImage.gameObject.activeSelf);
        var preview = Find<FxxkeShopCreator>();
        Assert.True(preview.isLastProduct(icon.product));
        Assert.NotNull(preview.characterObj.GetComponent<Fxxker>().weapon);

        shop.buyButton.onClick.Invoke();
        Until(() => shop.amountText.text == "使用");
        // The balance was set to exactly the price, so it shows 0 after the purchase.
        Until(() => (currency == ServerState.Gold ? shop.GoldText : shop.GemText).text == "0");
        Assert.False(icon.ownedImage.gameObject.activeSelf);
        Assert.Contains(id, Owned("product"));
        Assert.NotNull(Popup("Product"));

        shop.buyButton.onClick.Invoke();
        Until(() => Owned("current_product").Contains(id));
        // A second press equips the product; afterwards the equipped list holds exactly two ids.
        Assert.Equal(2, Owned("current_product").Split(',').Length);
    }

    [Theory]
    [InlineData("character_2", ServerState.Gold, 199, "购买失败")]
    [InlineData("weapon_2", ServerState.Gem, 19, "购买失败")]
    [InlineData("character_3", ServerState.Gold, 1000, "达到最高分免费获得")]
    public void RefusedPurchaseShowsTip(string id, string currency, double amount, string tip)
    {
        OpenShop(id, currency, amount);
        var text = shop.amountText.text;
        shop.buyButton.onClick.Invoke();
        Until(() => Popup("Tips") != null);
        Assert.Equal(tip, Popup("Tips"));
        // A refusal changes nothing: the button text, the owned list and the server balance all
        // stay as they were.
        Assert.Equal(text, shop.amountText.text);
        Assert.DoesNotContain(id, Owned("product"));
        lock (Server.State) Assert.Equal(amount, Server.State.Accounts[GameDataManager.Instance.user.Id].Wallet[currency]);
    }

    [Theory]
    [InlineData(ShopProductData.BuyType.Free, false, "免费获得")]
    [InlineData(ShopProductData.BuyType.Gold, false, "<sprite=2>7")]
    [InlineData(ShopProductData.BuyType.Gem, false, "<sprite=3>7")]
    [InlineData(ShopProductData.BuyType.WathAds, false, "<sprite=48>观看广告")]
    [InlineData(ShopProductData.BuyType.Score, false, "最高分7")]
    [InlineData(ShopProductData.BuyType.Gem, true, "使用")]
    public void BuyButtonTextFollowsBuyType(ShopProductData.BuyType type, bool owned, string text)
    {
        var shop = Find<UIShop>();
        var icon = Object.Instantiate(shop.iconPrefab);
        icon.isOwned = owned;
        // Pairs weapon_2's product with buy data built here with amount 7. An owned icon shows the
        // same text whatever the buy type.
        shop.SetCurrentProduct(ShopManager.Instance.productDatas["weapon_2"], new ShopProductData { buyType = type, amount = 7 }, icon);
        Assert.Equal(text, shop.amountText.text);
    }

    [Theory]
    [InlineData("fxxker", 5, 6, 9)]
    [InlineData("gamedata", 0, 0, 5)]
    public void WalletSerializesForItsGame(string gameName, double gold, double gem, double savedGold)
    {
        GameDataManager.Instance.gameName = gameName;
        var wallet = new WalletData();
        JsonUtility.FromJsonOverwrite("{\"fxxker_gold\":5,\"fxxker_gem\":6}", wallet);
        Assert.Equal(gold, wallet.GoldRx.Value);
        Assert.Equal(gem, wallet.GemRx.Value);
        wallet.GoldRx.Value = 9;
        var json = System.Text.Json.JsonDocument.Parse(JsonUtility.ToJson(wallet));
        // Under fxxker the JSON keys feed GoldRx and GemRx, and the 9 is saved. Under gamedata
        // they do not reach GoldRx, and fxxker_gold is written back as 5, not 9.
        Assert.Equal(savedGold, json.RootElement.GetProperty("fxxker_gold").GetDouble());
    }
}
