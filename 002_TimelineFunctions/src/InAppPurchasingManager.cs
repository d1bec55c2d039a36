/*
 * Connects the EasyMobile in-app purchasing service to this singleton. Awake initialises the
 * EasyMobile runtime once if needed. While the component is enabled, its PurchaseCompleted and
 * PurchaseFailed delegates are subscribed to the library's events, and they are removed on
 * disable. Purchase requests are passed straight to the library.
 */
using EasyMobile;
using UnityEngine;

public class InAppPurchasingManager : Singleton<InAppPurchasingManager>
{
    public event System.Action<IAPProduct> PurchaseCompleted;
    public event System.Action<IAPProduct> PurchaseFailed;

    private void Awake()
    {
        if (!RuntimeManager.IsInitialized())
        {
            RuntimeManager.Init();
        }
    }

    private void OnEnable()
    {
        InAppPurchasing.PurchaseCompleted += PurchaseCompleted;
        InAppPurchasing.PurchaseFailed += PurchaseFailed;
    }

    private void OnDisable()
    {
        InAppPurchasing.PurchaseCompleted -= PurchaseCompleted;
        InAppPurchasing.PurchaseFailed -= PurchaseFailed;
    }

    public void Purchase(string productName)
    {
        InAppPurchasing.Purchase(productName);
    }
    public void PurchaseWithId(string productId)
    {
        InAppPurchasing.PurchaseWithId(productId);
    }
}
