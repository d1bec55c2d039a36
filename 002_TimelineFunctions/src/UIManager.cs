/*
 * Shows Doozy popups by name. Tips, network tips and confirm popups get translated label text,
 * while product and screenshot popups get sprites. Confirm and product popups pass true as
 * ShowPopup's second argument, as ShowQueuedPopup does, and the others pass only the name. Update
 * also opens a quit confirmation whenever Escape, the Android back key, is pressed.
 */
using System.IO;
using Doozy.Engine.UI;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;
public class UIManager : Singleton<UIManager>
{
    #region ShowInfo Name
    public string popupTipsName = "Tips";
    public string popupNetworkTipsName = "NetworkTips";
    public string popupConfirmName = "Confirm";
    public string popupProduct = "Product";
    public string popupScreenshot = "Screenshot";

    #endregion

    public void ShowScreenshots(string filePath, string qrcode, params string[] labels)
    {
        // A missing path logs an error and returns before any popup opens.
        if (string.IsNullOrEmpty(filePath))
        {
            Debug.LogError("not found screenshot filePath");
            return;
        }

        var popup = UIPopupManager.ShowPopup(popupScreenshot);
        Texture2D tex = GameUtil.LoadTexture(filePath);
        // The sprite spans the whole texture, with its pivot at the bottom-left corner.
        Sprite myImages = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
        Sprite qrImages = GameUtil.GenerateQR(qrcode);

        // The screenshot sprite is passed first and the QR sprite second.
        popup.Data.SetImagesSprites(myImages, qrImages);
        popup.Data.SetLabelsTexts(labels);
    }

    #region ShowTips Confirm NetworkTips
    public void ShowTips(string desc, params string[] args)
    {
        var handle = UIPopupManager.ShowPopup(popupTipsName).Data;
        // The description is translated with args before being set as the label text.
        handle.SetLabelsTexts(GameUtil.GetTranslation(desc, args));
    }

    public UIPopup ShowNetworkTips(string desc, params string[] args)
    {
        var popup = UIPopupManager.ShowPopup(popupNetworkTipsName);
        var handle = popup.Data;
        handle.SetLabelsTexts(GameUtil.GetTranslation(desc, args));
        return popup;
    }

    public UIPopup ShowConfirm(string desc, params string[] args)
    {
        var popup = UIPopupManager.ShowPopup(popupConfirmName, true);
        var handle = popup.Data;
        handle.SetLabelsTexts(GameUtil.GetTranslation(desc, args));
        return popup;
    }
    #endregion

    public void ShowProduct(string productId)
    {
        // An unknown id only logs; a known id goes to the ProductData overload.
        if (ShopManager.Instance.productDatas.TryGetValue(productId, out var data))
        {
            ShowProduct(data);
        }
        else
        {
            Log("not found product:" + productId);
        }
    }

    public void ShowProduct(ProductData product)
    {
        var popup = UIPopupManager.ShowPopup(popupProduct, true);
        // With a null product, the popup still opens but no image is set.
        if (product != null)
        {
            popup.Data.SetImagesSprites(product.item);
        }
    }

    public UIPopup ShowPopup(string popupName)
    {
        return UIPopupManager.ShowPopup(popupName);
    }
    public UIPopup ShowQueuedPopup(string popupName)
    {
        return UIPopupManager.ShowPopup(popupName, true);
    }
    public void HidePopup(string popupName)
    {
        UIPopup.HidePopup(popupName);
    }

    void Update()
    {
        //Android 按下返回键退出 
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            var popup = Instance.ShowConfirm("是否退出游戏");
            // The first button quits the application, and the second hides this confirmation.
            popup.Data.SetButtonsCallbacks(() => Application.Quit(), () => popup.Hide());
        }
    }
}
