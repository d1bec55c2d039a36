using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Doozy.Engine.UI;
using Nakama;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class OnlineTests : GameTest
{
    readonly List<ISocket> sockets = new List<ISocket>();

    public override void Dispose()
    {
        // Each raw socket gets at most 2 seconds to close, before the base class ends the game.
        sockets.ForEach(s => Task.Run(() => s.CloseAsync()).Wait(2000));
        base.Dispose();
    }

    // Logs in and switches the lobby's single/multiplayer toggle (first row of the mode list) to online.
    void GoOnline()
    {
        Login();
        Until(() => NakamaManager.Instance.MatchSocket != null);
        lock (Server.State)
        {
            // The server is shared across tests, so tickets left by earlier tests are cleared
            // before this client queues.
            Server.State.Tickets.Clear();
        }
        Find<UIMain>().ShowModeList();
        Until(() => Find<UIMultiplayText>() != null);
        Find<UIMultiplayText>().button.onClick.Invoke();
        Assert.False(MatchCommunicationManager.Instance.isSingleton);
    }

    (ISession, ISocket) RawPlayer()
    {
        var client = new Client("http", Server.Host, Server.Port, "defaultkey");
        // A fresh Guid as the device id gives a new account each time. The socket joins sockets
        // before connecting, so Dispose closes it even if connecting throws.
        var session = Wait(() => client.AuthenticateDeviceAsync(Guid.NewGuid().ToString()));
        var socket = Socket.From(client);
        sockets.Add(socket);
        Wait(() => socket.ConnectAsync(session));
        return (session, socket);
    }

    /// <summary>
    /// Keeps the states of one op code and deserializes them; ToList fixes the result at call time.
    /// </summary>
    static IEnumerable<T> Received<T>(ConcurrentQueue<IMatchState> states, MatchMessageType opCode) =>
        states.Where(s => s.OpCode == (long)opCode).Select(s => MatchMessage.Deserialize<T>(s.State)).ToList();

    static int TicketsOf(string userId)
    {
        lock (Server.State)
        {
            return Server.State.Tickets.Count(t => t.Conn.Account.Id == userId && t.Property("mode") == "time");
        }
    }

    [Fact]
    public void NetworkTipsCancelStopsMatchmaking()
    {
        GoOnline();
        Find<UIMain>().Play();
        Until(() => MatchmakingManager.Instance.ticket != null && TicketsOf(GameDataManager.Instance.user.Id) == 1);
        // In multiplayer, Play queues one ticket and shows the searching popup. That popup's first
        // button cancels, removing the ticket on both the client and the server.
        Assert.StartsWith("正在寻找对手", Popup("NetworkTips"));
        Press("NetworkTips", 0);
        Until(() => Popup("NetworkTips") == null);
        Assert.Null(MatchmakingManager.Instance.ticket);
        Assert.Equal(0, TicketsOf(GameDataManager.Instance.user.Id));
    }

    // Matched with a raw client: queueing before start, host election, spawns both ways, leave, late join, leaving the game.
    [Fact]
    public void MatchedGameRelaysUnitsWithAnotherPlayer()
    {
        GoOnline();
        var (rawSession, raw) = RawPlayer();
        IMatchmakerMatched matched = null;
        raw.ReceivedMatchmakerMatched += m => matched = m;
        var states = new ConcurrentQueue<IMatchState>();
        raw.ReceivedMatchState += states.Enqueue;
        var props = new Dictionary<string, string> { { "mode", "time" }, { "version", Application.version }, { "game_name", GameDataManager.Instance.gameName } };
        // The raw player asks for the same mode, version and game name as the client, with 2 to 4
        // players, so the two are matched.
        Wait(() => raw.AddMatchmakerAsync($"+properties.mode:time +properties.version:{Application.version} +properties.game_name:{GameDataManager.Instance.gameName}", 2, 4, props));

        var mcm = MatchCommunicationManager.Instance;
        Find<UIMain>().Play();
        Until(() => matched != null && mcm.MatchId != null);
        Assert.NotNull(Find<UIPlay>());
        Assert.Null(Find<UIMain>());
        Assert.False(mcm.GameStarted);
        string me = mcm.MyUserId, other = rawSession.UserId;

        var early = new MatchMessageUnitSpawned { unitId = 77, ownerId = other, prefabPath = "NakamaFxxkerPlayer", pos = new Vector3(4, 4, 0), args = new object[] { "Prefabs/Characters/King", "Prefabs/Weapon/Sword", "Early", false } };
        // A spawn handed in and a score sent before the game starts are held back: unit 77 does
        // not exist yet. Both take effect once the raw player joins.
        mcm.ReceiveMatchStateHandle(MatchMessageType.UnitSpawned, MatchMessage.Serialize(early), null);
        mcm.SendMatchStateMessage(new MatchMessageSetScore { unitId = 5, score = 4242 }, MatchMessageTargetType.Others);
        Player.RunFor(0.2f);
        Assert.Null(UnitsManager.Instance.GetUnit(77));

        var match = Wait(() => raw.JoinMatchAsync(matched));
        MatchMessageUnitSpawned mine = null;
        Until(() => (mine = Received<MatchMessageUnitSpawned>(states, MatchMessageType.UnitSpawned).FirstOrDefault(m => m.ownerId == me)) != null
            && UnitsManager.Instance.GetUnit(77) != null);
        Assert.Contains(Received<MatchMessageSetScore>(states, MatchMessageType.SetScore), m => m.score == 4242);
        // The host is the member whose user id sorts first by ordinal comparison.
        Assert.Equal(string.CompareOrdinal(me, other) < 0 ? me : other, mcm.HostId);
        Assert.Equal("Prefabs/Characters/Kight", mine.args[0]);

        var rawUnit = new MatchMessageUnitSpawned { unitId = 88, ownerId = other, prefabPath = "NakamaFxxkerPlayer", pos = new Vector3(-4, 4, 0), args = new object[] { "Prefabs/Characters/Ninja", "Prefabs/Weapon/Sword", "Raw", false } };
        Wait(() => raw.SendMatchStateAsync(match.Id, (long)MatchMessageType.UnitSpawned, MatchMessage.Serialize(rawUnit)));
        Until(() => UnitsManager.Instance.GetUnit(88) != null);
        Assert.Equal("Raw", UnitsManager.Instance.GetUnit(88).GetComponent<NakamaFxxker>().displayName);
        Player.RunFor(1);
        // After a second, bots exist on this client exactly when it is the host.
        Assert.Equal(mcm.IsHost, UnityEngine.Object.FindObjectsOfType<BotFxxker>().Length > 0);

        Wait(() => raw.LeaveMatchAsync(match.Id));
        // When the raw player leaves, its units go, including 77, which was spawned early. The
        // client's own unit stays, and the client takes over as host with bots.
        Until(() => UnitsManager.Instance.GetUnit(88) == null && UnitsManager.Instance.GetUnit(77) == null);
        Assert.NotNull(UnitsManager.Instance.GetUnit(mine.unitId));
        Until(() => mcm.IsHost && UnityEngine.Object.FindObjectsOfType<BotFxxker>().Length > 0);

        states.Clear();
        Wait(() => raw.JoinMatchAsync(match.Id));
        // Clearing states first leaves only the messages sent after the rejoin. The client answers
        // with UnitsUpdated naming its own unit and at least one spawn whose fourth argument is
        // true, unlike the player spawns above.
        Until(() => Received<MatchMessageUnitsUpdated>(states, MatchMessageType.UnitsUpdated)
            .Any(u => u.spawnList.Any(s => s.unitId == mine.unitId) && u.spawnList.Any(s => (bool)s.args[3])));

        Find<UIPlay>().Disconnect();
        // Leaving asks for confirmation. Button 0 returns to the lobby, and the raw player sees
        // the client's unit removed.
        Assert.Equal("是否退出比赛", Popup("Confirm"));
        Press("Confirm", 0);
        Until(() => Find<UIMain>() != null && Received<MatchMessageUnitRemoved>(states, MatchMessageType.UnitRemoved).Any(m => m.unitId == mine.unitId));
        Until(() =>
        {
            lock (Server.State)
            {
                return Server.State.Matches[match.Id].Members.All(c => c.Account.Id != me);
            }
        });
        Player.RunFor(0.2f);
        // Regaining focus afterwards must not put the client back into the match.
        Player.SendApplicationMessage("OnApplicationFocus", true);
        Player.RunFor(0.5f);
        lock (Server.State)
        {
            Assert.DoesNotContain(Server.State.Matches[match.Id].Members, c => c.Account.Id == me);
        }
    }

    static T RoundTrip<T>(T message) where T : MatchMessage
    {
        var bytes = MatchMessage.Serialize(message);
        var copy = MatchMessage.Deserialize<T>(bytes);
        // Reserializing the copy must give the same bytes, so no field is lost or changed on the
        // way.
        Assert.Equal(bytes, MatchMessage.Serialize(copy));
        return copy;
    }

    [Fact]
    public void MatchMessagesRoundTrip()
    {
        // One message of each kind, covering nested spawn and save lists, object arguments mixing
        // strings and a bool, and Vector2 and Vector3 fields.
        var spawned = new MatchMessageUnitSpawned { unitId = 1, ownerId = "u", prefabPath = "p", pos = new Vector3(1, 2, 3), args = new object[] { "a", "b", "c", true } };
        Assert.Equal(new Vector3(1, 2, 3), RoundTrip(spawned).pos);
        Assert.True(RoundTrip(new MatchMessageUnitRemoved { unitId = 2, isSave = true }).isSave);
        var updated = RoundTrip(new MatchMessageUnitsUpdated { unitId = 3, spawnList = new List<MatchMessageUnitSpawned> { spawned }, saveList = new List<MatchMessagePack> { new MatchMessagePack(MatchMessageType.SetScore, new byte[] { 1, 2 }) } });
        Assert.Equal((MatchMessageType.SetScore, "c"), (updated.saveList[0].opCode, updated.spawnList[0].args[2]));
        Assert.Equal(new Vector2(0.5f, -0.25f), RoundTrip(new MatchMessageFxxkerUpdated { unitId = 4, input = new Vector2(0.5f, -0.25f), smoothSync = new byte[] { 9 } }).input);
        var teleport = RoundTrip(new MatchMessageSmoothSyncTeleport { unitId = 5, position = new Vector3(1, 2, 3), rotation = new Vector3(0, 0, 90), scale = new Vector3(2, 2, 1), tempOwnerTime = 1.5f });
        Assert.Equal((new Vector3(0, 0, 90), new Vector3(2, 2, 1)), (teleport.rotation, teleport.scale));
        Assert.Equal(34, RoundTrip(new MatchMessageSetScore { unitId = 6, score = 34, kill = 2 }).score);
    }

    // CheckConnect: refresh within a day of expiry, reconnect a closed socket, log out once expired.
    [Fact]
    public void CheckConnectRefreshesReconnectsAndLogsOut()
    {
        // A one-hour token lifetime puts every new token within a day of expiry, so CheckConnect
        // refreshes it.
        Server.State.TokenLifetime = TimeSpan.FromHours(1);
        try
        {
            Login();
            var nakama = NakamaManager.Instance;
            string first = nakama.authToken;
            Wait(() => nakama.Socket.CloseAsync());
            // With the socket closed, CheckConnect both refreshes the token and reconnects, and
            // the server then lists the new connection.
            nakama.CheckConnect();
            Until(() => nakama.authToken != first && nakama.Socket.IsConnected);
            Assert.Equal(nakama.authToken, nakama.Session.AuthToken);
            Assert.False(nakama.Session.IsExpired);
            lock (Server.State)
            {
                Assert.Contains(Server.State.Connections, c => c.Account.Id == nakama.Session.UserId);
            }

            // A negative lifetime issues tokens that are already expired. The first CheckConnect
            // still refreshes; the second finds an expired session and logs out, clearing the
            // session, socket and user.
            Server.State.TokenLifetime = TimeSpan.FromMinutes(-1);
            string second = nakama.authToken;
            nakama.CheckConnect();
            Until(() => nakama.authToken != second);
            nakama.CheckConnect();
            Until(() => Popup("Tips") == "断开连接");
            Assert.Null(nakama.Session);
            Assert.Null(nakama.Socket);
            Assert.Null(GameDataManager.Instance.user);
        }
        finally
        {
            // The lifetime is restored to seven days even when an assertion fails, as later tests
            // share the server.
            Server.State.TokenLifetime = TimeSpan.FromDays(7);
        }
    }
}
