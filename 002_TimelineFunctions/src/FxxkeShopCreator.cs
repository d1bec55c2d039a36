/*
 * Builds a preview character, with its weapon, at this object's position from the products chosen
 * per category. UpdateCurrentCharacter resolves the ids held in GameDataManager through
 * ShopManager and feeds each one to UpdateCharacter. UpdateCharacter records the choice in
 * productDic and compares it with lastProductDic, which holds what was last instantiated, so
 * unchanged products are not rebuilt. Requests come from the "UpdateCurrentCharacter" Doozy event
 * and from ("UpdateCharacter", ProductData) tuples on the UniRx MessageBroker; these subscriptions
 * exist only between OnEnable and OnDisable.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using Doozy.Engine;
public class FxxkeShopCreator : MonoBehaviour
{

    /// <summary>
    /// Selected product per category, whether or not it has been instantiated yet.
    /// </summary>
    public Dictionary<ProductCategory, ProductData> productDic = new Dictionary<ProductCategory, ProductData>();
    /// <summary>
    /// Product last instantiated per category; it is compared by id to skip rebuilding the same
    /// item.
    /// </summary>
    private Dictionary<ProductCategory, ProductData> lastProductDic = new Dictionary<ProductCategory, ProductData>();

    IDisposable disposable;
    // Start is called before the first frame update
    void Start()
    {
    }

    public GameObject characterObj = default;
    public void UpdateCurrentCharacter()
    {
        print("UpdateCurrentCharacter");
        // Ids that ShopManager does not know are skipped.
        foreach (string p in Singleton<GameDataManager>.Instance.currentProductData.products)
        {
            if (Singleton<ShopManager>.Instance.productDatas.TryGetValue(p, out ProductData data))
            {
                UpdateCharacter(data);
            }
        }
    }

    /// <summary>
    /// 更换角色
    /// </summary>
    public void UpdateCharacter(ProductData data = null)
    {
        // With a null argument, the call only re-applies what productDic already holds.
        if(data != null)
        {
            productDic[data.category] = data;
        }
        bool hasNewCharacter = false;
        if (productDic.TryGetValue(ProductCategory.Character, out ProductData characterData))
        {
            if (!isLastProduct(characterData))
            {
                // The old character's weapon is removed before the character itself is destroyed.
                if (characterObj != default)
                {
                    characterObj.GetComponent<Fxxker>().DestoryWeapon();
                    Destroy(characterObj);
                }

                var character = Resources.Load(characterData.prefabPath);
                characterObj = (GameObject)Instantiate(character, transform.position, Quaternion.identity);
                // 144/100 gives a uniform scale of 1.44.
                characterObj.transform.localScale = Vector3.one * 144f / 100f;
                lastProductDic[characterData.category] = characterData;
                hasNewCharacter = true;
            }

        }
        else
        {
            if (characterObj != default)
            {
                characterObj.GetComponent<Fxxker>().DestoryWeapon();
                Destroy(characterObj);
            }
            return;
        }

        if (productDic.TryGetValue(ProductCategory.Weapon, out ProductData weaponData))
        {
            // A new character always gets a fresh weapon, even when the weapon id is unchanged.
            // The non-short-circuit | evaluates both sides, and that has no effect here.
            if (!isLastProduct(weaponData) | hasNewCharacter)
            {
                var weapon = Resources.Load(weaponData.prefabPath);
                // The weapon is spawned rotated -90 degrees about z.
                var weaponObj = (GameObject)Instantiate(weapon, transform.position, Quaternion.Euler(new Vector3(0, 0, -90)));
                weaponObj.transform.localScale = Vector3.one * 144f / 100f;
                // The Fxxker component is added to the character if its prefab lacks one.
                Fxxker fxxker = GameUtil.GetOrAddComponent<Fxxker>(characterObj);
                fxxker.DestoryWeapon();
                fxxker.SetWeapon(weaponObj.GetComponent<Rigidbody2D>());
                lastProductDic[weaponData.category] = weaponData;
            }
        }
    }

    public bool isLastProduct(ProductData data)
    {
        // True only when the last instantiated product in the same category has an equal id. A
        // category never instantiated gives false.
        return lastProductDic.TryGetValue(data.category, out ProductData lastProductData) && lastProductData.id.Equals(data.id);
    }

    private void OnEnable()
    {
        Message.AddListener<GameEventMessage>(OnMessage);
        // The subscription is kept so that OnDisable can dispose it.
        disposable = MessageBroker.Default.Receive<(string, ProductData)>().Subscribe(x =>
            {
                if ("UpdateCharacter".Equals(x.Item1))
                {
                    UpdateCharacter(x.Item2);
                }
            }
        );
    }
    private void OnDisable()
    {
        Message.RemoveListener<GameEventMessage>(OnMessage);
        disposable.Dispose();

    }
    private void OnMessage(GameEventMessage message)
    {
        if ("UpdateCurrentCharacter".Equals(message.EventName))
        {
            UpdateCurrentCharacter();
        }
    }
}
