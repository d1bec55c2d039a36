/*
 * Shop item icon on a Toggle. SetData fills its icon, product data and ownership. Switching the
 * toggle on makes it the shop's current product and updates the character preview.
 */
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine;
using Doozy.Engine.UI;

public class UIProductIcon : MonoBehaviour
{
    public Image icon;
    public Image selectedImage;
    public Image ownedImage;
    public UIShop shop;

    public ProductData product;
    public ShopProductData shopProductData;

    private bool _isOwned;
    public bool isOwned {
        get {
            return _isOwned;
        }
        set {
            _isOwned = value;
            // The ownedImage object is active only while the item is not owned.
            ownedImage.gameObject.SetActive(!_isOwned);
        }
    }

    private void Awake() {
        GetComponent<Toggle>().onValueChanged.AddListener(OnToggle);
    }

    public void SetData(ProductData product, ShopProductData shopProductData, bool isOwned) {
        this.icon.sprite = product.icon;

        this.product = product;
        this.shopProductData = shopProductData;
        this.isOwned = isOwned;
    }


    public void OnToggle(bool isOn) {
        if (isOn) {
            // Turning the toggle off does nothing. The shop field must be assigned before the
            // toggle is first turned on.
            shop.SetCurrentProduct(product, shopProductData, this);
            Singleton<ShopManager>.Instance.UpdateCharacter(product);
        }
    }

}
