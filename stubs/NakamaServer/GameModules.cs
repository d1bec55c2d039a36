// Stand-in for the game's server modules: its RPCs, computed from their input, the account and the data files.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NakamaServer;

public sealed partial class ServerState
{
    public const string Game = "fxxker";
    public const string Gold = Game + "_gold", Gem = Game + "_gem";

    public string Rpc(Account a, string id, string payload)
    {
        var p = payload == "" ? new JsonObject() : JsonNode.Parse(payload).AsObject();
        return id switch
        {
            Game + ".load_game_config" => GameConfig.ToJsonString(JsonOptions),
            Game + ".load_product_data" => Products.ToJsonString(JsonOptions),
            Game + ".change_name" => ChangeName(a, ((string)p["display_name"])?.Trim()),
            Game + ".buy_product" => BuyProduct(a, (string)p["id"]),
            Game + ".show_result" => Json(GameResult(a, p, false)),
            Game + ".game_over" => Json(GameResult(a, p, true)),
            Game + ".day_get_gem_count" => CodeData(0, 0, GemsLeft(a)),
            Game + ".day_get_gem" => DayGetGem(a),
            Game + ".enter_code" => EnterCode(a, ((string)p["code"])?.Trim().ToUpperInvariant()),
            Game + ".revive_by_gold" => Json(new { gold = -Charge(a, Gold, (double)GameConfig["revive"]["gold"]) }),
            "iap.purchase" => throw new ApiException(400, 3, "Purchase could not be verified: no store to check the receipt with."),
            "connect.reconnect" => Json(new { token = IssueToken(a) }),
            _ => throw new ApiException(404, 5, "RPC function not found"),
        };
    }

    private static ApiException Refused(string message) => new(400, 9, message);

    private static double Charge(Account a, string currency, double amount)
    {
        if (a.Wallet.GetValueOrDefault(currency) < amount)
        {
            throw Refused("Not enough " + currency + ".");
        }
        Credit(a, currency, -amount);
        return amount;
    }

    private static void Credit(Account a, string currency, double amount) => a.Wallet[currency] = a.Wallet.GetValueOrDefault(currency) + amount;

    // Product lists kept in the player's storage as the game reads them: {"products":[...]}.
    public List<string> ReadProducts(Account a, string key) =>
        Storage.TryGetValue((Game, key, a.Id), out var o) ? JsonNode.Parse(o.Value)["products"].Deserialize<List<string>>() : new List<string>();

    private void WriteProducts(Account a, string key, List<string> products, int write) => Put(a, Game, key, Json(new { products }), write);

    private string ChangeName(Account a, string name)
    {
        if (string.IsNullOrEmpty(name) || name.Length < 4 || name.Length > 8)
        {
            throw new ApiException(400, 3, "A name has 4 to 8 characters.");
        }
        if (!string.IsNullOrEmpty(a.DisplayName) && a.DisplayName != name)
        {
            Charge(a, Gold, (double)GameConfig["change_name_gold"]);
        }
        a.DisplayName = name;
        return "{}";
    }

    private string BuyProduct(Account a, string id)
    {
        var product = Products["list"].AsArray().FirstOrDefault(x => (string)x["id"] == id) ?? throw new ApiException(404, 5, "No such product.");
        var owned = ReadProducts(a, "product");
        if (owned.Contains(id))
        {
            throw Refused("Product already owned.");
        }
        var price = (double)product["amount"];
        switch ((int)product["buyType"])
        {
            case 1: Charge(a, Gold, price); break;
            case 2: Charge(a, Gem, price); break;
            case 4: throw Refused("Granted by the best score, not sold.");
        }
        owned.Add(id);
        WriteProducts(a, "product", owned, 0);
        return Json(new { id });
    }

    private void NewDay(Account a)
    {
        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        if (a.Day != today)
        {
            (a.Day, a.DayGold, a.DayGems) = (today, 0, 0);
        }
    }

    // Gold is score / 10, three times that after an ad, within the daily limit; game_over applies it, show_result only tells it.
    private object GameResult(Account a, JsonObject p, bool apply)
    {
        NewDay(a);
        var mode = (string)p["game_type"] ?? "";
        int score = (int?)p["score"] ?? 0, kill = (int?)p["kill"] ?? 0;
        var limit = (double)GameConfig["day_gold_limit"];
        var gold = Math.Max(0, Math.Min(score / 10 * ((int?)p["watchAd"] == 1 ? 3 : 1), limit - a.DayGold));
        var best = Math.Max(a.Best.GetValueOrDefault(mode), score);
        var owned = ReadProducts(a, "product");
        var granted = Products["list"].AsArray().Where(x => (int)x["buyType"] == 4 && (double)x["amount"] <= best && !owned.Contains((string)x["id"]))
            .Select(x => (string)x["id"]).ToList();
        if (apply)
        {
            Credit(a, Gold, gold);
            a.DayGold += gold;
            a.Best[mode] = best;
            var board = GameConfig["leaderboard"].AsArray().FirstOrDefault(x => (string)x["name"] == Game + "_" + mode);
            if (board != null)
            {
                WriteRecord((string)board["id"], a, score, kill);
            }
            if (granted.Count > 0)
            {
                WriteProducts(a, "product", owned.Concat(granted).ToList(), 0);
            }
        }
        var dayGold = a.DayGold + (apply ? 0 : gold);
        return new
        {
            mode, rank = (int?)p["rank"] ?? 0, score, kill, best, gold, gold_limit = dayGold + "/" + limit,
            is_max_limit = dayGold >= limit, products = granted,
        };
    }

    private int GemsLeft(Account a)
    {
        NewDay(a);
        return Math.Max(0, (int)GameConfig["day_get_gem_count"] - a.DayGems);
    }

    private string DayGetGem(Account a)
    {
        if (GemsLeft(a) <= 0)
        {
            throw Refused("No reward left today.");
        }
        var gem = (double)GameConfig["day_get_gem"];
        a.DayGems++;
        Credit(a, Gem, gem);
        return CodeData(0, gem, GemsLeft(a));
    }

    private string EnterCode(Account a, string code)
    {
        var reward = Codes[code ?? ""] ?? throw new ApiException(404, 5, "Unknown code.");
        if (!a.UsedCodes.Add(code))
        {
            throw Refused("Code already used.");
        }
        double gold = (double?)reward["gold"] ?? 0, gem = (double?)reward["gem"] ?? 0;
        Credit(a, Gold, gold);
        Credit(a, Gem, gem);
        return CodeData(gold, gem, 0);
    }

    // The answer that the game reads as GameCodeData.
    private static string CodeData(double gold, double gem, int count) => Json(new { gold, gem, count });
}
