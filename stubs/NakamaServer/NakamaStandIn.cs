// Stand-in for the Nakama server process: the REST (/v2/...) and realtime (/ws) endpoints that the game's client uses, on loopback.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NakamaServer;

public sealed class NakamaStandIn : IAsyncDisposable
{
    private readonly WebApplication app;

    public string Host { get; }
    public int Port { get; private set; }
    public ServerState State { get; }

    private NakamaStandIn(WebApplication app, string host, ServerState state)
    {
        (this.app, Host, State) = (app, host, state);
    }

    // Port 0 takes a free port; the data files default to the "data" folder beside the program.
    public static async Task<NakamaStandIn> StartAsync(string host = "127.0.0.1", int port = 0, string dataDir = null)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://{host}:{port}");
        var server = new NakamaStandIn(builder.Build(), host, new ServerState(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data")));
        server.Map();
        await server.app.StartAsync();
        server.Port = new Uri(server.app.Urls.First()).Port;
        return server;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    private void Map()
    {
        app.Use(async (c, next) =>
        {
            try
            {
                await next(c);
            }
            catch (Exception e) when (!c.Response.HasStarted)
            {
                var error = e as ApiException ?? new ApiException(400, 3, e.Message);
                c.Response.StatusCode = error.Status;
                await c.Response.WriteAsync(ServerState.Json(new { error = error.Message, code = error.Code, message = error.Message }));
            }
        });
        app.UseWebSockets();

        // Any non-empty ID signs in here, and an unknown one always gets a new account. The create
        // and username query parameters are ignored, and a Game Center player_id is taken without
        // the signature check that Nakama makes.
        Api("POST", "/v2/account/authenticate/{kind}", (c, _, body) =>
        {
            var kind = (string)c.Request.RouteValues["kind"];
            var id = kind switch
            {
                "custom" or "device" => (string)body?["id"],
                "google" => (string)body?["token"], // no Google here: the token stands for the account
                "gamecenter" => (string)body?["player_id"],
                _ => throw new ApiException(404, 5, "Not found"),
            };
            var (account, created) = State.Authenticate(kind, id);
            return Session(account, created, true);
        }, true);
        // Any token this server signed can refresh here, a session token too. Nakama accepts only
        // a refresh token for this call.
        Api("POST", "/v2/account/session/refresh", (c, _, body) => Session(State.ValidateToken((string)body?["token"]), false, false), true);
        Api("GET", "/v2/account", (c, a, body) => State.AccountJson(a));
        Api("POST", "/v2/rpc/{id}", (c, a, body) =>
        {
            var id = (string)c.Request.RouteValues["id"];
            return new { id, payload = State.Rpc(a, id, (string)body) }; // the client sends the payload as a JSON string
        });
        Api("POST", "/v2/storage", (c, a, body) => State.ReadStorage(a, body["object_ids"].AsArray()));
        Api("PUT", "/v2/storage", (c, a, body) => State.WriteStorage(a, body["objects"].AsArray()));
        // Only limit is read here. Nakama also takes cursor and owner_ids and answers with
        // owner_records and paging cursors.
        Api("GET", "/v2/leaderboard/{id}", (c, a, body) => State.ListRecords((string)c.Request.RouteValues["id"], Int(c, "limit") ?? 10));
        Api("POST", "/v2/friend", (c, a, body) => State.AddFriends(a, Users(c)));
        // The state and cursor query parameters are ignored here, unlike Nakama, which can filter
        // friends by state and page through them.
        Api("GET", "/v2/friend", (c, a, body) => State.ListFriends(a, Int(c, "limit") ?? 1000));
        Api("DELETE", "/v2/friend", (c, a, body) => State.DeleteFriends(a, Users(c), false));
        Api("POST", "/v2/friend/block", (c, a, body) => State.DeleteFriends(a, Users(c), true));
        Api("GET", "/v2/notification", (c, a, body) => State.ListNotifications(a, Int(c, "limit") ?? 100, c.Request.Query["cacheable_cursor"]));
        app.Map("/ws", Socket);
    }

    private void Api(string method, string pattern, Action<HttpContext, Account, JsonNode> handler) =>
        Api(method, pattern, (c, a, body) => { handler(c, a, body); return null; });

    // Authenticate calls carry the server key (HTTP Basic); the others a session token (Bearer). State changes one call at a time.
    private void Api(string method, string pattern, Func<HttpContext, Account, JsonNode, object> handler, bool serverKey = false)
    {
        app.MapMethods(pattern, [method], async c =>
        {
            var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
            var auth = c.Request.Headers.Authorization.ToString();
            object result;
            lock (State)
            {
                Account account = null;
                if (serverKey)
                {
                    var basic = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])) : "";
                    if (basic.Split(':')[0] != ServerState.ServerKey)
                    {
                        throw new ApiException(401, 16, "Server key invalid");
                    }
                }
                else
                {
                    account = State.ValidateToken(auth.StartsWith("Bearer ") ? auth[7..] : null);
                }
                result = handler(c, account, body);
            }
            c.Response.ContentType = "application/json";
            await c.Response.WriteAsync(ServerState.Json(result ?? new { }));
        });
    }

    // A new login tells the account's open sockets, with the new token as subject (Kickout).
    private object Session(Account a, bool created, bool kick)
    {
        var token = State.IssueToken(a);
        if (kick)
        {
            State.Notify(a, 2, token, new { }, "", false);
        }
        return new { created, token, refresh_token = State.IssueToken(a, true) };
    }

    private static int? Int(HttpContext c, string name) => int.TryParse(c.Request.Query[name], out var i) ? i : null;

    private List<Account> Users(HttpContext c) =>
        State.Accounts.Values.Where(a => c.Request.Query["ids"].Contains(a.Id) || c.Request.Query["usernames"].Contains(a.Username)).ToList();

    private async Task Socket(HttpContext c)
    {
        Account account;
        lock (State)
        {
            account = State.ValidateToken(c.Request.Query["token"]);
        }
        using var ws = await c.WebSockets.AcceptWebSocketAsync();
        Conn conn;
        lock (State)
        {
            conn = State.Connect(account, ws);
        }
        var writer = conn.WriteLoop();
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, app.Lifetime.ApplicationStopping);
        try
        {
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            while (true)
            {
                var r = await ws.ReceiveAsync(buffer, stop.Token);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (r.EndOfMessage)
                {
                    var envelope = JsonNode.Parse(message.ToArray()).AsObject();
                    message.SetLength(0);
                    lock (State)
                    {
                        State.Handle(conn, envelope);
                    }
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or JsonException)
        {
        }
        finally
        {
            lock (State)
            {
                State.Disconnect(conn);
            }
            try
            {
                await writer;
                if (ws.State == WebSocketState.CloseReceived)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
            }
        }
    }
}
