// Stand-in for EasyMobile's billing: no store here, so every purchase answers unpaid through PurchaseFailed.
using System;
using UnityEngine;

namespace EasyMobile
{
    public class IAPProduct
    {
        public string Id { get; }
        public string Name { get; }

        public IAPProduct(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    public static class InAppPurchasing
    {
        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct> PurchaseFailed;

        // No catalog is shipped: the product is known by the one key the caller gives.
        public static void Purchase(string productName)
        {
            Fail(productName);
        }

        public static void PurchaseWithId(string productId)
        {
            Fail(productId);
        }

        // For tests only: what the store would report after a paid purchase.
        public static void RaisePurchaseCompletedForTest(IAPProduct product)
        {
            PurchaseCompleted?.Invoke(product);
        }

        static void Fail(string key)
        {
            Debug.Log("InAppPurchasing: purchase of " + key + " failed: billing unavailable");
            PurchaseFailed?.Invoke(new IAPProduct(key, key));
        }
    }
}
