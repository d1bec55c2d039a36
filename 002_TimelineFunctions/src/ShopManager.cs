/*
 * Fetches and buys shop products through server RPCs whose names start with the game name. It
 * looks up product data in two caches, productDatas by id and categoryProductDatas by category.
 * Buying records the id locally, opens the product popup and refreshes account data. Using a
 * product selects it and saves the current selection to server storage under the key
 * current_product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Nakama;
using UniRx;
using UnityEngine;

public class ShopManager : Singleton<ShopManager>
{
    public string goldProductId = "game.base.gold";
    public string gemProductId = "game.base.gem";


    public Dictionary<string, ProductData> productDatas = new Dictionary<string, ProductData>();
    public Dictionary<ProductCategory, List<ProductData>> categoryProductDatas = new Dictionary<ProductCategory, List<ProductData>>();
    public ShopData shopData;
    void Awake()
    {

    }


    #region common
    /// <summary>
    /// load product data
    /// </summary>
    /// <returns>获取的产品数据</returns>
    public async Task LoadProductData()
    {
        // Shop data is fetched once; later calls return without an RPC while shopData is set.
        if (shopData == null)
        {
            var rpcResult = await NakamaManager.Instance.RpcAsync(GameDataManager.Instance.gameName + ".load_product_data", string.Empty);
            Log(rpcResult.Payload);
            shopData = JsonUtility.FromJson<ShopData>(rpcResult.Payload);
        }
    }

    public void UpdateCharacter(ProductData data)
    {
        // Publishes on UniRx's default MessageBroker, which reaches subscribers of the (string,
        // ProductData) tuple type; the string tags the event.
        MessageBroker.Default.Publish<(string, ProductData)>(("UpdateCharacter", data));
    }

    public async Task BuyProduct(string id)
    {
        // The payload is JSON built by concatenation; for id hat it is {"id":"hat"}.
        await NakamaManager.Instance.RpcAsync(GameDataManager.Instance.gameName + ".buy_product", "{\"id\":\"" + id + "\"}");
        // These steps run only after the RPC completes; if it throws, nothing is recorded or
        // shown.
        GameDataManager.Instance.productData.products.Add(id);
        UIManager.Instance.ShowProduct(id);
        await GameDataManager.Instance.GetAccountData();
    }

    public async Task UseProduct(ProductData data)
    {
        GameDataManager.Instance.currentProductData.Select(data.id);
        await GameDataManager.Instance.SaveDataToServer(GameDataManager.Instance.gameName, "current_product", GameDataManager.Instance.currentProductData);
    }

    /// <summary>
    /// 由类别随机获取产品
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public ProductData RandomProductByCategory(ProductCategory category)
    {
        List<ProductData> productDatas;
        if (categoryProductDatas.TryGetValue(category, out productDatas))
        {
            // The integer Random.Range excludes its upper bound, so for Count 3 the index is 0, 1
            // or 2.
            return productDatas[UnityEngine.Random.Range(0, productDatas.Count)];
        }
        // Null when the category has no entry.
        return null;
    }


    /// <summary>
    /// 由id获取产品
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public ProductData GetProductById(string id)
    {
        ProductData productData;
        if (ShopManager.Instance.productDatas.TryGetValue(id, out productData))
        {
            return productData;
        }
        // Null for an unknown id.
        return null;
    }

    #endregion
}
