// Stand-in for the Nakama server's data: accounts, session tokens, storage, friends, notifications, leaderboards (in memory).
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace NakamaServer;

// An error answered as Nakama does: HTTP status and gRPC code (realtime errors use only the code).
public sealed class ApiException(int status, int code, string message) : Exception(message)
{
    public int Status { get; } = status;
    public int Code { get; } = code;
}

public sealed class Account
{
    public string Id = Guid.NewGuid().ToString();
    public string Username, DisplayName;
    public Dictionary<string, string> Ids = new(); // custom, device, google, gamecenter
    public Dictionary<string, double> Wallet = new();
    public Dictionary<string, (int State, DateTime Time)> Friends = new(); // other user id -> state seen from this account
    public List<Notification> Notifications = new(); // persistent ones
    // Kept by the game's modules.
    public Dictionary<string, int> Best = new();
    public string Day;
    public double DayGold;
    public int DayGems;
    public HashSet<string> UsedCodes = new();
}

public sealed class Notification
{
    public string Id = Guid.NewGuid().ToString(), Subject, Content, SenderId;
    public long Seq;
    public int Code;
}

public sealed class StorageObject
{
    public string Collection, Key, UserId, Value;
    public int Write;
}

public sealed class LeaderboardRecord
{
    public string OwnerId, Username;
    public long Score, Subscore;
    public DateTime Update;
}

public sealed partial class ServerState
{
    public const string ServerKey = "defaultkey";
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// Session tokens last 7 days here and refresh tokens 30 days (see IssueToken). Nakama's
    /// defaults, token_expiry_sec and refresh_token_expiry_sec, are 60 and 3600 seconds.
    /// </summary>
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(7);
    public Dictionary<string, Account> Accounts { get; } = new();
    public Dictionary<(string Collection, string Key, string UserId), StorageObject> Storage { get; } = new();
    public Dictionary<string, Dictionary<string, LeaderboardRecord>> Leaderboards { get; } = new();
    public JsonObject GameConfig { get; }
    public JsonObject Products { get; }
    public JsonObject Codes { get; }
    public JsonObject StartAccount { get; }

    /// <summary>
    /// A new random key is made on each start, so tokens from an earlier run fail ValidateToken.
    /// Nakama signs with its configured encryption_key.
    /// </summary>
    private readonly byte[] secret = RandomNumberGenerator.GetBytes(32);
    private long notificationSeq;

    public ServerState(string dataDir)
    {
        JsonObject Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name))).AsObject();
        GameConfig = Load("game_config.json");
        Products = Load("products.json");
        Codes = Load("codes.json");
        StartAccount = Load("account.json");
        foreach (var lb in GameConfig["leaderboard"].AsArray())
        {
            Leaderboards[(string)lb["id"]] = new();
        }
    }

    public static string Json(object o) => JsonSerializer.Serialize(o, JsonOptions);

    // ---- accounts and sessions ----

    public (Account Account, bool Created) Authenticate(string kind, string id)
    {
        // Only an empty ID is refused here. Nakama also requires device IDs of 10 to 128 bytes and
        // custom IDs of 6 to 128.
        if (string.IsNullOrEmpty(id))
        {
            throw new ApiException(400, 3, "An ID is required.");
        }
        var account = Accounts.Values.FirstOrDefault(a => a.Ids.GetValueOrDefault(kind) == id);
        if (account != null)
        {
            return (account, false);
        }
        account = new Account { Username = NewUsername() };
        account.Ids[kind] = id;
        foreach (var (k, v) in StartAccount["wallet"].AsObject())
        {
            account.Wallet[k] = (double)v;
        }
        Accounts[account.Id] = account;
        var products = StartAccount["products"].Deserialize<List<string>>();
        WriteProducts(account, "product", products, 0);
        WriteProducts(account, "current_product", products, 1);
        return (account, true);
    }

    private string NewUsername()
    {
        string name;
        do
        {
            name = new string(Enumerable.Range(0, 10).Select(_ => (char)('a' + Random.Shared.Next(26))).ToArray());
        }
        while (Accounts.Values.Any(a => a.Username == name));
        return name;
    }

    public string IssueToken(Account a, bool refresh = false)
    {
        // tid keeps two tokens issued in the same second apart (a Kickout names the new one).
        var payload = Json(new
        {
            tid = Guid.NewGuid(), uid = a.Id, usn = a.Username, vrs = new { },
            exp = (DateTimeOffset.UtcNow + (refresh ? TimeSpan.FromDays(30) : TokenLifetime)).ToUnixTimeSeconds(),
        });
        var body = B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8.ToArray()) + "." + B64(Encoding.UTF8.GetBytes(payload));
        return body + "." + B64(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(body)));
    }

    public Account ValidateToken(string token)
    {
        // Refresh tokens pass as session tokens too, since both carry the same claims and key
        // here. Nakama signs refresh tokens with a separate refresh_encryption_key.
        var parts = token?.Split('.');
        if (parts?.Length == 3 && B64(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]))) == parts[2])
        {
            var p = JsonNode.Parse(Convert.FromBase64String(Pad(parts[1].Replace('-', '+').Replace('_', '/'))));
            if ((long)p["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() && Accounts.TryGetValue((string)p["uid"], out var a))
            {
                return a;
            }
        }
        throw new ApiException(401, 16, "Auth token invalid");
    }

    private static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    private static string Pad(string s) => s + new string('=', (4 - s.Length % 4) % 4);

    public object User(Account a) => new { id = a.Id, username = a.Username, display_name = a.DisplayName };

    public object AccountJson(Account a) => new { user = User(a), wallet = Json(a.Wallet) };

    // ---- storage ----

    // The game reads only its own objects.
    public object ReadStorage(Account a, JsonArray ids) => new
    {
        objects = ids.Where(id => (string)id["user_id"] == a.Id)
            .Select(id => Storage.GetValueOrDefault(((string)id["collection"], (string)id["key"], a.Id))).Where(o => o != null)
            .Select(o => new { collection = o.Collection, key = o.Key, user_id = o.UserId, value = o.Value }).ToList(),
    };

    // Objects that the server wrote with permission_write 0 (the owned products) can't be overwritten.
    public object WriteStorage(Account a, JsonArray objects)
    {
        // The version field is ignored, so no conditional write fails as it can in Nakama, and
        // permission_read is not stored.
        if (objects.Any(o => Storage.GetValueOrDefault(((string)o["collection"], (string)o["key"], a.Id))?.Write == 0))
        {
            throw new ApiException(400, 3, "Storage write rejected.");
        }
        return new
        {
            acks = objects.Select(o => Put(a, (string)o["collection"], (string)o["key"], (string)o["value"], (int)o["permission_write"]))
                .Select(o => new { collection = o.Collection, key = o.Key, user_id = o.UserId }).ToList(),
        };
    }

    public StorageObject Put(Account a, string collection, string key, string value, int write) =>
        Storage[(collection, key, a.Id)] = new StorageObject { Collection = collection, Key = key, UserId = a.Id, Value = value, Write = write };

    // ---- friends ----

    public void AddFriends(Account a, IEnumerable<Account> others)
    {
        foreach (var o in others.Where(o => o != a).Distinct())
        {
            var mine = a.Friends.TryGetValue(o.Id, out var m) ? m.State : -1;
            var theirs = o.Friends.TryGetValue(a.Id, out var t) ? t.State : -1;
            if (mine == 2)
            {
                SetEdge(a, o, 0);
                SetEdge(o, a, 0);
                Notify(o, -3, a.Username + " accepted your friend invite", new { username = a.Username }, a.Id, true);
            }
            else if (mine == -1 && theirs == -1)
            {
                SetEdge(a, o, 1);
                SetEdge(o, a, 2);
                Notify(o, -2, a.Username + " wants to add you as a friend", new { username = a.Username }, a.Id, true);
            }
        }
    }

    public void DeleteFriends(Account a, IEnumerable<Account> others, bool block)
    {
        foreach (var o in others.Where(o => o != a))
        {
            if (block)
            {
                SetEdge(a, o, 3);
            }
            else
            {
                a.Friends.Remove(o.Id);
            }
            if (o.Friends.TryGetValue(a.Id, out var t) && t.State != 3)
            {
                o.Friends.Remove(a.Id);
            }
        }
    }

    private static void SetEdge(Account from, Account to, int state) => from.Friends[to.Id] = (state, DateTime.UtcNow);

    public object ListFriends(Account a, int limit) => new
    {
        friends = a.Friends.OrderBy(f => f.Value.Time).Take(limit).Select(f => new { user = User(Accounts[f.Key]), state = f.Value.State }).ToList(),
    };

    // ---- notifications ----

    public void Notify(Account to, int code, string subject, object content, string senderId, bool persistent)
    {
        var n = new Notification { Seq = ++notificationSeq, Code = code, Subject = subject, Content = Json(content), SenderId = senderId };
        if (persistent)
        {
            to.Notifications.Add(n);
        }
        Send(conns.Where(c => c.Account == to), new { notifications = new { notifications = new[] { NotificationJson(n) } } });
    }

    private static object NotificationJson(Notification n) => new { id = n.Id, subject = n.Subject, content = n.Content, code = n.Code, sender_id = n.SenderId };

    // The cacheable cursor is the sequence number of the last listed notification: listing with it gives only newer ones.
    public object ListNotifications(Account a, int limit, string cursor)
    {
        var after = long.TryParse(cursor, out var c) ? c : 0;
        var list = a.Notifications.Where(n => n.Seq > after).Take(limit).ToList();
        return new { notifications = list.Select(NotificationJson).ToList(), cacheable_cursor = list.Count > 0 ? list[^1].Seq.ToString() : cursor };
    }

    // ---- leaderboards ----

    public void WriteRecord(string leaderboardId, Account a, long score, long subscore)
    {
        var board = Leaderboards[leaderboardId];
        if (!board.TryGetValue(a.Id, out var r))
        {
            board[a.Id] = r = new LeaderboardRecord { OwnerId = a.Id, Score = score, Subscore = subscore };
        }
        else if (score > r.Score)
        {
            (r.Score, r.Subscore) = (score, subscore);
        }
        r.Username = string.IsNullOrEmpty(a.DisplayName) ? a.Username : a.DisplayName;
        r.Update = DateTime.UtcNow;
    }

    public object ListRecords(string leaderboardId, int limit)
    {
        if (!Leaderboards.TryGetValue(leaderboardId, out var board))
        {
            throw new ApiException(404, 5, "Leaderboard not found.");
        }
        return new
        {
            records = board.Values.OrderByDescending(r => r.Score).ThenByDescending(r => r.Subscore).ThenBy(r => r.Update).Take(limit)
                .Select((r, i) => new
                {
                    leaderboard_id = leaderboardId, owner_id = r.OwnerId, username = r.Username, score = r.Score.ToString(),
                    subscore = r.Subscore.ToString(), rank = (i + 1).ToString(),
                }).ToList(),
        };
    }
}
