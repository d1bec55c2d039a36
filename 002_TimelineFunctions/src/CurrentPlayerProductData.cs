/*
 * Holds the ids of the player's selected products. Select keeps at most one id per
 * ProductCategory, looking categories up in ShopManager.productDatas.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

[System.Serializable]
public class CurrentPlayerProductData: ISerializationCallbackReceiver {
    [SerializeField]
    public List<string> products = new List<string>();

    public void Clear() {
        products.Clear();
    }

    public bool IsSelected(string id) {
        return products.Contains(id);
    }

    /// <summary>
    /// An unknown selectId changes nothing. Ids missing from productDatas survive the removal.
    /// Re-selecting an id already present removes it and appends it again, so it never appears
    /// twice.
    /// </summary>
    public void Select(string selectId) {
        if (Singleton<ShopManager>.Instance.productDatas.TryGetValue(selectId, out var selectProduct)) {
            products.RemoveAll((id) => {
                return Singleton<ShopManager>.Instance.productDatas.ContainsKey(id)
                && Singleton<ShopManager>.Instance.productDatas[id].category 
                == selectProduct.category;
            });
            products.Add(selectId);
        }
    }

    public void OnAfterDeserialize() {

    }

    public void OnBeforeSerialize() {

    }
}
