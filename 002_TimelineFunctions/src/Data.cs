/*
 * Serializable data shapes for the game: remote game config, match results, shop offers, owned
 * products and the wallet. Most classes only hold fields that a serializer fills.
 * GameAnnouncementConfig picks localized text for the current language. ShopData looks up offers
 * by id. WalletData copies between its saved fields and the reactive values other code observes.
 */
using System.Collections.Generic;
using System;
using Nakama;
using UnityEngine;

[Serializable]
public class GameConfigData
{
    public List<string> versions;
    public GameDownloadUrlConfig download_url;
    public GameShareConfig share;
    public List<GameAnnouncementConfig> announcement;
    public GameDiscussConfig discuss;
    public GameReviveConfig revive;
    public List<GameLeaderboardConfig> leaderboard;
    public float send_rate;
    public double change_name_gold;
    public double day_get_gem;
    public int day_get_gem_count;
    public List<NakamaConfigData> match_servers;
}

[Serializable]
public class GameDownloadUrlConfig
{
    public string normal;
    public string ios;
    public string android;
}

[Serializable]
public class GameDiscussConfig
{
    public string qq;
    public string discord;
}

[Serializable]
public class GameReviveConfig {
    public double gold;
}

[Serializable]
public class GameShareConfig
{
    public string url;
    public string message;
    public string subject;
}

[Serializable]
public class GameLeaderboardConfig {
    public string name;
    public string id;
}

[Serializable]
public class GameAnnouncementConfig
{
    public string id;
    public string version;
    public List<GameLeaderboardContentConfig> content;

    /// <summary>
    /// Takes the first content entry whose language equals I2's current language exactly and
    /// returns null when none matches; there is no fallback language.
    /// </summary>
    public string GetDesc()
    {
        GameLeaderboardContentConfig config = content.Find((GameLeaderboardContentConfig x) => I2.Loc.LocalizationManager.CurrentLanguage.Equals(x.language));
        if (config != null)
        {
            return config.desc;
        }
        return null;
    }

    /// <summary>
    /// Uses the same language lookup as GetDesc, returning that entry's url instead.
    /// </summary>
    public string GetURL()
    {
        GameLeaderboardContentConfig config = content.Find((GameLeaderboardContentConfig x) => I2.Loc.LocalizationManager.CurrentLanguage.Equals(x.language));
        if (config != null)
        {
            return config.url;
        }
        return null;
    }

}

[Serializable]
public class GameLeaderboardContentConfig
{
    public string language;
    public string desc;
    public string url;
}

[Serializable]
public class NakamaConfigData
{
    /// <summary>
    /// Defaults for a new instance, until the inspector or loaded data overwrite them.
    /// </summary>
    public string scheme = "http";
    public string server_key = "YOUR_SERVER_KEY";
    public string host = "127.0.0.1";
    public int port = 7350;
}

[Serializable]
public class GameResultData {
    public string mode;
    public int rank;
    public int score;
    public int kill;
    public int best;
    public double gold;
    public string gold_limit;
    public bool is_max_limit;
    public string[] products;
}

[System.Serializable]
public class PlayerData : ISerializationCallbackReceiver {

    public void OnAfterDeserialize() {

    }

    public void OnBeforeSerialize() {

    }
}

[Serializable]
public class PlayerProductData : ISerializationCallbackReceiver {
    [SerializeField]
    public List<string> products = new List<string>();

    public void Clear() {
        products.Clear();
    }

    public void OnAfterDeserialize() {

    }

    public void OnBeforeSerialize() {

    }
}

[System.Serializable]
public class PlaySceneData {
    public string sceneName;
    /// <summary>
    /// Defaults to 8 when not set.
    /// </summary>
    public int maxPlayers = 8;
}

/// <summary>
/// Asset created from Unity's Assets menu. Its category is what CurrentPlayerProductData.Select
/// uses to allow one selection per category.
/// </summary>
[CreateAssetMenu]
public class ProductData : ScriptableObject {
    public string id;
    public ProductCategory category;
    public Sprite icon;
    public Sprite item;
    public string diaplayName;
    public string desc;
    public string prefabPath = "Prefabs/Characters/";
}

public class ShopData {

    public List<ShopProductData> list = new List<ShopProductData>();

    /// <summary>
    /// Scans the list in order and returns the first offer with an equal id. A null or empty id, or
    /// no match, gives null.
    /// </summary>
    public ShopProductData GetShopProductData(string id) {
        if (string.IsNullOrEmpty(id)) {
            return null;
        }
        foreach (var item in list) {
            if (id.Equals(item.id)) {
                return item;
            }
        }
        return null;
    }

}

[System.Serializable]
public class ShopProductData {
    public string id;
    public BuyType buyType = BuyType.Free;
    public double amount;

    /// <summary>
    /// The explicit numbers are the stored values, so renumbering would change which type saved
    /// data refers to.
    /// </summary>
    public enum BuyType : int {
        Free = 0,
        Gold = 1,
        Gem = 2,
        WathAds = 3,
        Score = 4
    }
}

/// <summary>
/// Keeps gem and gold in reactive properties that observers subscribe to. The private serialized
/// fields hold the saved copies. Both callbacks copy only when GameDataManager.gameName is fxxker;
/// for any other name the reactive values and saved fields stay apart.
/// </summary>
[Serializable]
public class WalletData : ISerializationCallbackReceiver {
    [SerializeField]
    private double fxxker_gem;

    [SerializeField]
    private double fxxker_gold;

    public UniRx.ReactiveProperty<double> GemRx = new UniRx.ReactiveProperty<double>();
    public UniRx.ReactiveProperty<double> GoldRx = new UniRx.ReactiveProperty<double>();

    /// <summary>
    /// Loaded values reach subscribers through the Value setters.
    /// </summary>
    public void OnAfterDeserialize() {
        var gameName = Singleton<GameDataManager>.Instance.gameName;
        switch (gameName) {
            case "fxxker":
                GemRx.Value = fxxker_gem;
                GoldRx.Value = fxxker_gold;
            break;
        }
    }

    /// <summary>
    /// Writes the current reactive values into the serialized fields just before they are saved.
    /// </summary>
    public void OnBeforeSerialize() {
        var gameName = Singleton<GameDataManager>.Instance.gameName;
        switch (gameName) {
            case "fxxker":
                fxxker_gem = GemRx.Value;
                fxxker_gold = GoldRx.Value;
                break;
        }
    }

    /// <summary>
    /// Only the reactive values are zeroed here; the saved fields change at the next serialization.
    /// </summary>
    public void Clear() {
        GemRx.Value = 0;
        GoldRx.Value = 0;
    }
}
