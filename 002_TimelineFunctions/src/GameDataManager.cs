/*
 * Holds the signed-in player's data loaded from the Nakama server: game config, user account,
 * wallet, owned products and currently selected products. OnLoginSucceeded loads them in order
 * (config, account, products), and an exception at any step stops the later ones. Loading the
 * config also enforces a version check and shows unread announcements. Storage reads and writes go
 * through ReadDataFromServer and SaveDataToServer as JSON; OnLogouted empties the cached data in
 * place so existing references stay valid.
 */
using Doozy.Engine;
using Doozy.Engine.UI;
using Nakama;
using System;
using System.Threading.Tasks;
using UnityEngine;

public class GameDataManager : Singleton<GameDataManager>
{
    public string gameName = "gamedata";

    public AndroidPlatform androidPlatform;
    public GameConfigData gameConfig;
    public IApiUser user;
    public GameOverData gameOver;
    public WalletData wallet = new WalletData();
    public PlayerProductData productData = new PlayerProductData();
    public CurrentPlayerProductData currentProductData = new CurrentPlayerProductData();

    private void Awake()
    {

    }

    public void OnLogouted()
    {
        user = null;
        wallet.Clear();
        productData.Clear();
        currentProductData.Clear();
    }

    private void OnApplicationPause(bool pauseStatus)
    {

    }

    public async Task SetDisplayName(string displayName)
    {
        // Backslashes are escaped before quotes; reversing the order would double the backslashes
        // added for the quotes. For example, a"b becomes a\"b. A null name stays null and is
        // concatenated as an empty string.
        var escapedName = displayName?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        await NakamaManager.Instance.RpcAsync(
            $"{GameDataManager.Instance.gameName}.change_name", 
            "{\"display_name\":\"" + escapedName + "\",\"lang_tag\":\"" + I2.Loc.LocalizationManager.CurrentLanguageCode + "\"}");
        // The account is reloaded so that user reflects the new name.
        await GetAccountData();
    }

    public async Task OnLoginSucceeded()
    {
        await LoadGameConfigData();
        await GetAccountData();
        await GetProductData();
    }

    public async Task LoadGameConfigData()
    {
        try
        {
            var rpc = await NakamaManager.Instance.RpcAsync($"{GameDataManager.Instance.gameName}.load_game_config", string.Empty);
            gameConfig = JsonUtility.FromJson<GameConfigData>(rpc.Payload);
            // Starts from the normal URL and overrides it on Android or iOS; the URL is only used
            // by the outdated-version popup.
            var download = gameConfig.download_url.normal;
            if (Application.platform == RuntimePlatform.Android)
            {
                download = gameConfig.download_url.android;
            }
            else if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                download = gameConfig.download_url.ios;
            }
            // The running version must be listed in the config. If not, a confirm popup offers
            // only its first button (download, then quit), and the exception stops the login
            // sequence.
            if (!gameConfig.versions.Contains(Application.version))
            {
                var popup = Singleton<UIManager>.Instance.ShowConfirm("游戏版本过旧");
                popup.Data.SetButtonsCallbacks(() => {
                    Application.OpenURL(download);
                    Application.Quit();
                }, () => {
                    Application.Quit();
                });
                popup.Data.Buttons[1].gameObject.SetActive(false);
                throw new System.Exception("版本过旧");
            }
            foreach (var announcement in gameConfig.announcement)
            {
                var prefName = "announcement_" + announcement.id;
                // An announcement is shown when it targets this exact version or '*', and its
                // PlayerPrefs flag is still 0.
                if(Application.version.Equals(announcement.version) || "*".Equals(announcement.version))
                {
                    if (PlayerPrefs.GetFloat(prefName, 0) == 0)
                    {
                        var desc = announcement.GetDesc();
                        if (!string.IsNullOrEmpty(desc))
                        {
                            var popup = Singleton<UIManager>.Instance.ShowConfirm(desc);
                            popup.Data.SetButtonsCallbacks(() => {
                                // Only the first button marks the announcement as read; dismissing
                                // with the other button leaves the flag at 0, so the announcement
                                // shows again on the next config load.
                                PlayerPrefs.SetFloat(prefName, 1);
                                var url = announcement.GetURL();
                                if (!string.IsNullOrEmpty(url))
                                {
                                    Application.OpenURL(url);
                                }
                                popup.Hide(false);
                            }, () => {
                                popup.Hide(false);
                            });
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    public async Task GetAccountData()
    {
        try
        {
            var account = await NakamaManager.Instance.Client.GetAccountAsync(NakamaManager.Instance.Session);
            user = account.User;
            // Overwrites the existing wallet instance, keeping any fields the JSON leaves out.
            JsonUtility.FromJsonOverwrite(account.Wallet, wallet);
        }
        catch (Exception e)
        {
            // Any failure is replaced by an exception with a fixed message; the original exception
            // is not kept.
            throw new Exception("读取账号失败");
        }
    }

    public async Task GetProductData()
    {
        try
        {
            await ReadDataFromServer(gameName, "product", productData);
            await ReadDataFromServer(gameName, "current_product", currentProductData);
        }
        catch (Exception e)
        {
            throw new Exception("更新产品数据失败");
        }
    }

    /// <summary>
    /// Reads the object stored under this collection and key for the current session user. Only the
    /// first result is used, and when nothing is stored obj keeps its current values.
    /// </summary>
    public async Task ReadDataFromServer(string Collection, string Key, object obj)
    {
        var readResult = await NakamaManager.Instance.Client.ReadStorageObjectsAsync(NakamaManager.Instance.Session, new[] { new StorageObjectId
        {
            Collection = Collection,
            Key = Key,
            UserId = NakamaManager.Instance.Session.UserId,
        } });
        var objEnum = readResult.Objects.GetEnumerator();
        if (objEnum.MoveNext())
        {
            JsonUtility.FromJsonOverwrite(objEnum.Current.Value, obj);
        }
    }

    public async Task<IApiStorageObjectAcks> SaveDataToServer<T>(string Collection, string Key, T obj)
    {
        // Returns null without writing when there is nothing to save or no client or session.
        if(obj == null || NakamaManager.Instance.Client == null || NakamaManager.Instance.Session == null)
        {
            return null;
        }
        string v = JsonUtility.ToJson(obj);
        return await NakamaManager.Instance.Client.WriteStorageObjectsAsync(NakamaManager.Instance.Session, new[] { new WriteStorageObject
        {
            Collection = Collection,
            Key = Key,
            Value = v,
        } });
    }

    public bool IsOwnedProduct(string id)
    {
        return productData.products.Contains(id);
    }

    public ProductData GetCurrentProductData(ProductCategory type)
    {
        foreach(var pid in currentProductData.products)
        {
            // Ids unknown to the shop are skipped, and the first product whose category matches is
            // returned. Null is returned when none matches.
            if(Singleton<ShopManager>.Instance.productDatas.TryGetValue(pid, out var data))
            {
                if(data.category == type)
                {
                    return data;
                }
            }
        }
        return null;
    }

    public bool IsMine(string id)
    {
        // False when no user is loaded, for example after OnLogouted.
        return !string.IsNullOrEmpty(id)
            && Singleton<GameDataManager>.Instance.user != null
            && id.Equals(Singleton<GameDataManager>.Instance.user.Id);
    }
}
