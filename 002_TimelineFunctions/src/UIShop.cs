/*
 * Shop screen: rebuilds one toggle grid per product category from ShopManager data, and each icon
 * reports its selection back through SetCurrentProduct. The buy button then either uses the
 * selected product if it is owned or buys it, and its label follows the owned state and buy type.
 * The gold and gem labels track the wallet's reactive values, and AddTo(this) disposes those
 * subscriptions when this component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using TMPro;

public class UIShop : MonoBehaviour
{
    public Text GoldText;
    public Text GemText;
    public ToggleGroup[] categoryGrids;
    public UIProductIcon iconPrefab;

    public Button buyButton;
    public TextMeshProUGUI amountText;

    private ProductData currentProduct;
    private ShopProductData currentShopProductData;
    /// <summary>
    /// Icon of the selected product; BuyItemAsync and UpdateBuyButtonText read its isOwned flag,
    /// and UpdateBuyButtonText expects it to be set.
    /// </summary>
    private UIProductIcon icon;

    private void Start()
    {
        if (buyButton != null)
        {
            buyButton.onClick.AddListener(BuyItemAsync);
        }

        if (GoldText != null)
        {
            Singleton<GameDataManager>.Instance.wallet.GoldRx.SubscribeToText(GoldText).AddTo(this);
        }

        if (GemText != null)
        {
            Singleton<GameDataManager>.Instance.wallet.GemRx.SubscribeToText(GemText).AddTo(this);
        }
    }

    public async void BuyItemAsync()
    {
        if (icon != null && icon.isOwned)
        {
            try
            {
                // Owned products are used instead of bought, and the grids are rebuilt so the
                // selection marks show the change.
                await Singleton<ShopManager>.Instance.UseProduct(currentProduct);
                updateGrids();
            }
            catch (System.Exception exp)
            {
                Singleton<UIManager>.Instance.ShowTips("使用失败");
                Debug.LogError(exp);
            }

            return;
        }

        if (currentProduct == null || currentShopProductData == null)
        {
            return;
        }

        // Score products are unlocked by reaching the high score, so for them the button only
        // shows a tip.
        if (currentShopProductData.buyType == ShopProductData.BuyType.Score)
        {
            Singleton<UIManager>.Instance.ShowTips("达到最高分免费获得");
            return;
        }

        try
        {
            // The icon is captured before the await so the one that was bought is marked owned
            // even if the player selects another product while the purchase is pending.
            UIProductIcon tempIcon = icon;
            await Singleton<ShopManager>.Instance.BuyProduct(currentProduct.id);
            tempIcon.isOwned = true;
            UpdateBuyButtonText();
        }
        catch (System.Exception exp)
        {
            Singleton<UIManager>.Instance.ShowTips("购买失败");
            Debug.LogError(exp);
        }
    }

    public void SetCurrentProduct(ProductData product, ShopProductData shopProductData, UIProductIcon icon)
    {
        currentProduct = product;
        currentShopProductData = shopProductData;
        this.icon = icon;
        UpdateBuyButtonText();
    }

    public void UpdateBuyButtonText()
    {
        if (icon.isOwned)
        {
            amountText.text = GameUtil.GetTranslation("使用");
            return;
        }

        string text = GameUtil.GetTranslation("未知");
        // Gem and gold amounts are formatted into a translated pattern after a TextMeshPro sprite
        // tag; a buy type not listed keeps the unknown label.
        switch (currentShopProductData.buyType)
        {
            case ShopProductData.BuyType.Free:
                text = GameUtil.GetTranslation("免费获得");
                break;
            case ShopProductData.BuyType.Gem:
                text = GameUtil.GetTranslation("<sprite=3>{0}", currentShopProductData.amount);
                break;
            case ShopProductData.BuyType.Gold:
                text = GameUtil.GetTranslation("<sprite=2>{0}", currentShopProductData.amount);
                break;
            case ShopProductData.BuyType.WathAds:
                text = "<sprite=48>" + GameUtil.GetTranslation("观看广告");
                break;
            case ShopProductData.BuyType.Score:
                text = GameUtil.GetTranslation("最高分{0}", currentShopProductData.amount);
                break;
        }

        amountText.text = text;
    }

    public async void LoadProductData()
    {
        try
        {
            await Singleton<ShopManager>.Instance.LoadProductData();
            updateGrids();
        }
        catch(System.Exception)
        {
            Singleton<UIManager>.Instance.ShowTips("加载商店信息失败");
        }
    }

    public void updateGrids()
    {
        foreach(var grid in categoryGrids)
        {
            // Destroyed children are removed at the end of the frame, so the old icons still exist
            // while the new ones are added below.
            grid.transform.Clear();
        }

        var allProducts = Singleton<ShopManager>.Instance.productDatas.Values;
        ShopData shopData = Singleton<ShopManager>.Instance.shopData;
        foreach(var grid in categoryGrids)
        {
            // Switch-off is allowed while icons are built so each toggle can take its saved on or
            // off state, including none on, and it is turned off again afterwards.
            grid.transform.GetComponent<ToggleGroup>().allowSwitchOff = true;
        }
        foreach (var product in allProducts)
        {
            var shopProductData = shopData.GetShopProductData(product.id);
            if (shopProductData == null)
            {
                continue;
            }

            // The category enum value indexes categoryGrids, so the array order must match the
            // enum; products absent from shopData are skipped.
            InstantiateIcon(product, shopProductData, categoryGrids[(int)product.category].transform);
        }

        foreach(var grid in categoryGrids)
        {
            grid.transform.GetComponent<ToggleGroup>().allowSwitchOff = false;
        }
    }

    public void InstantiateIcon(ProductData product, ShopProductData shopProductData, Transform parent)
    {
        UIProductIcon icon = Instantiate(iconPrefab, parent);
        icon.shop = this;

        var toggle = icon.GetComponent<Toggle>();
        toggle.group = parent.GetComponent<ToggleGroup>();
        icon.SetData(product, shopProductData, Singleton<GameDataManager>.Instance.IsOwnedProduct(product.id));
        bool IsSelected = Singleton<GameDataManager>.Instance.currentProductData.IsSelected(product.id);
        icon.selectedImage.gameObject.SetActive(IsSelected);
        toggle.isOn = IsSelected;
        // Toggle raises onValueChanged only when isOn actually changes, so the event is invoked
        // explicitly to make listeners run for every new icon; an icon whose value did change gets
        // it twice.
        toggle.onValueChanged.Invoke(IsSelected);
    }
}
