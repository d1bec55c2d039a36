// Stand-in for Nakama's realtime side: sockets, matchmaker, relayed matches (JSON envelopes).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace NakamaServer;

public sealed class Conn(Account account, WebSocket socket)
{
    public string Id { get; } = Guid.NewGuid().ToString();
    public Account Account { get; } = account;
    public WebSocket Socket { get; } = socket;
    public Channel<string> Out { get; } = Channel.CreateUnbounded<string>();

    public void Send(string envelope) => Out.Writer.TryWrite(envelope);

    public object Presence => new { user_id = Account.Id, session_id = Id, username = Account.Username };

    // Writes queued envelopes in order, one at a time, as a WebSocket requires.
    public async Task WriteLoop()
    {
        await foreach (var s in Out.Reader.ReadAllAsync())
        {
            await Socket.SendAsync(Encoding.UTF8.GetBytes(s), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}

public sealed class Ticket
{
    public string Id = Guid.NewGuid().ToString();
    public Conn Conn;
    public List<(string Key, string Value)> Terms;
    public int Min, Max;
    public JsonObject Strings;

    public string Property(string key) => (string)Strings?[key];

    // Every '+properties.k:v' term must hold on the other ticket.
    public bool Accepts(Ticket other) => Terms.All(t => other.Property(t.Key) == t.Value);
}

public sealed class Match
{
    public string Id = Guid.NewGuid() + ".";
    public List<Conn> Members = new();
}

public sealed partial class ServerState
{
    private readonly List<Conn> conns = new();
    public List<Ticket> Tickets { get; } = new();
    public Dictionary<string, Match> Matches { get; } = new();
    private readonly Dictionary<string, Match> matchTokens = new();

    public IReadOnlyList<Conn> Connections => conns;

    public Conn Connect(Account a, WebSocket ws)
    {
        var c = new Conn(a, ws);
        conns.Add(c);
        return c;
    }

    public void Disconnect(Conn c)
    {
        conns.Remove(c);
        Tickets.RemoveAll(t => t.Conn == c);
        foreach (var m in Matches.Values.Where(m => m.Members.Contains(c)).ToList())
        {
            Leave(c, m);
        }
        c.Out.Writer.TryComplete();
    }

    public void Handle(Conn c, JsonObject envelope)
    {
        var cid = (string)envelope["cid"];
        var (name, node) = envelope.FirstOrDefault(p => p.Key != "cid");
        var body = node as JsonObject;
        try
        {
            switch (name)
            {
                case "matchmaker_add":
                    // numeric_properties and count_multiple are dropped here, though Nakama's
                    // matchmaker uses both.
                    var ticket = new Ticket
                    {
                        Conn = c, Min = (int)body["min_count"], Max = (int)body["max_count"], Terms = ParseQuery((string)body["query"]),
                        Strings = body["string_properties"] as JsonObject,
                    };
                    Tickets.Add(ticket);
                    Reply(c, cid, "matchmaker_ticket", new { ticket = ticket.Id });
                    TryMatch(ticket);
                    break;
                case "matchmaker_remove":
                    Tickets.RemoveAll(t => t.Conn == c && t.Id == (string)body["ticket"]);
                    Reply(c, cid);
                    break;
                case "match_join":
                    Reply(c, cid, "match", Join(c, body));
                    break;
                case "match_leave":
                    if (Matches.TryGetValue((string)body["match_id"], out var left))
                    {
                        Leave(c, left);
                    }
                    Reply(c, cid);
                    break;
                case "match_data_send":
                    Relay(c, body);
                    break;
                // Envelopes other than these five get error code 1 here. That includes ping, which
                // Nakama answers with pong, and match_create, which Nakama serves.
                default:
                    throw new ApiException(0, 1, "Unrecognized message.");
            }
        }
        catch (ApiException e)
        {
            Reply(c, cid, "error", new { code = e.Code, message = e.Message });
        }
    }

    private static void Reply(Conn c, string cid, string name = null, object value = null)
    {
        var envelope = new Dictionary<string, object> { ["cid"] = cid };
        if (name != null)
        {
            envelope[name] = value;
        }
        Send([c], envelope);
    }

    /// <summary>
    /// Only '+properties.key:value' terms are kept here, so other clauses, ranges and numeric
    /// matches are ignored. Nakama evaluates the full query string.
    /// </summary>
    private static List<(string, string)> ParseQuery(string query) =>
        query.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(t => t.StartsWith("+properties.") && t.Contains(':'))
            .Select(t => t.Split(':', 2)).Select(t => (t[0]["+properties.".Length..], t[1])).ToList();

    // Gathers agreeing tickets of other users around the new one; matched once the minimum count is reached.
    private void TryMatch(Ticket ticket)
    {
        // Matching runs at once on each new ticket here, while Nakama's matchmaker runs on an
        // interval (matchmaker.interval_sec) over all waiting tickets.
        var group = new List<Ticket> { ticket };
        foreach (var t in Tickets)
        {
            if (group.Count >= group.Min(g => g.Max))
            {
                break;
            }
            if (group.All(g => g.Conn.Account != t.Conn.Account && g.Accepts(t) && t.Accepts(g)))
            {
                group.Add(t);
            }
        }
        if (group.Count < group.Max(g => g.Min))
        {
            return;
        }
        var token = Guid.NewGuid().ToString("N");
        var match = new Match();
        Matches[match.Id] = match;
        matchTokens[token] = match;
        var users = group.Select(g => new { presence = g.Conn.Presence }).ToList();
        foreach (var g in group)
        {
            Tickets.Remove(g);
            Send([g.Conn], new { matchmaker_matched = new { ticket = g.Id, token, users } });
        }
    }

    // The answer lists every presence, the joiner's too; the others get a presence event.
    private object Join(Conn c, JsonObject body)
    {
        var token = (string)body["token"];
        var match = token == null ? Matches.GetValueOrDefault((string)body["match_id"]) : matchTokens.GetValueOrDefault(token);
        if (match == null)
        {
            throw new ApiException(0, 4, "Match not found");
        }
        if (!match.Members.Contains(c))
        {
            Send(match.Members, new { match_presence_event = new { match_id = match.Id, joins = new[] { c.Presence } } });
            match.Members.Add(c);
        }
        return new { match_id = match.Id, presences = match.Members.Select(m => m.Presence).ToList() };
    }

    private static void Leave(Conn c, Match match)
    {
        if (match.Members.Remove(c))
        {
            Send(match.Members, new { match_presence_event = new { match_id = match.Id, leaves = new[] { c.Presence } } });
        }
    }

    // One serialization for all receivers.
    private static void Send(IEnumerable<Conn> to, object message)
    {
        var envelope = Json(message);
        foreach (var c in to)
        {
            c.Send(envelope);
        }
    }

    // Relays match data to the other members (the game names no presences), op code as a string, data as sent (base64).
    private void Relay(Conn c, JsonObject body)
    {
        if (Matches.TryGetValue((string)body["match_id"], out var match) && match.Members.Contains(c))
        {
            Send(match.Members.Where(m => m != c),
                new { match_data = new { match_id = match.Id, presence = c.Presence, op_code = (string)body["op_code"], data = (string)body["data"] } });
        }
    }
}
