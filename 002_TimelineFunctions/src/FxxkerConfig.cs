/*
 * Copies the inspector's product list into the shared shop registries when Configure runs. Each
 * product is registered by id in ShopManager.productDatas and appended to its category's list,
 * keeping array order. The game name is also set on GameDataManager.
 */
using UnityEngine;
using System.Collections.Generic;
public class FxxkerConfig : ConfigBehaviour
{
    public ProductData[] products;
    public string gameName = "fxxker";
    public override void Configure()
    {
        Singleton<GameDataManager>.Instance.gameName = gameName;
        foreach(ProductData data in products)
        {
            Singleton<ShopManager>.Instance.productDatas.Add(data.id,data);

            List<ProductData> ls = null;
           // The first product of a category creates and registers that category's list. Later
           // products reuse it.
           if(!Singleton<ShopManager>.Instance.categoryProductDatas.TryGetValue(data.category, out ls))
            {
                ls = new List<ProductData>();
                Singleton<ShopManager>.Instance.categoryProductDatas.Add(data.category, ls);

            }
            ls.Add(data);
        }
    }
}
