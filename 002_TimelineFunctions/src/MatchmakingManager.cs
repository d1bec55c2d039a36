/*
 * Enters the matchmaker with a query built from the mode, app version and game name. When a match
 * is found, it hands the result to MatchCommunicationManager.LoadPlayScene. A non-null ticket
 * marks a pending queue entry; it is cleared when a match arrives or matchmaking stops. In
 * single-player, matchmaking is skipped and the play scene loads directly. UserPing scores a
 * user's recorded pings.
 */
using Nakama;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class UserPing
{
    public static int PingMaxCount = 3;
    public string userId;
    public int totalCount;
    /// <summary>
    /// Starts from 2000*2000*PingMaxCount (12,000,000 with 3) and subtracts the square of max(0,
    /// 2000 - p) for each ping. A negative ping counts as 100. For example, one ping of 100
    /// subtracts 1900² = 3,610,000, and a ping of 2000 or more subtracts nothing.
    /// </summary>
    public int quality
    {
        get
        {
            int ping = 2000 * 2000 * PingMaxCount;
            foreach (var p in pings)
            {
                int count = p < 0 ? 100 : p;
                int badpoint = Mathf.Max(0, 2000 - count);
                ping -= badpoint * badpoint;
            }
            return ping;
        }
    }
    public Queue<int> pings = new Queue<int>();
}

public class MatchmakingParams
{
    /// <summary>
    /// "*" matches any ticket; StartMatchmakerAsync(string) replaces it with a property query.
    /// </summary>
    public string query = "*";
    public int minUserCount = 2;
    public int maxUserCount = 4;
    public Dictionary<string, string> stringProperties;
    public Dictionary<string, double> numericProperties;
}

public class MatchmakingManager : Singleton<MatchmakingManager>
{
    public IMatchmakerTicket ticket;

    public bool IsSingleton => MatchCommunicationManager.Instance && MatchCommunicationManager.Instance.isSingleton;
    public bool isMathed;
    public ModeData mode;
    public async Task<bool> StartMatchmakerAsync(string modeName)
    {
        mode = ModeManager.Instance.GetMode(modeName);
        MatchmakingParams param = new MatchmakingParams();
        // In the query, "+" marks each term as required, so only tickets with the same mode,
        // version and game name match. stringProperties publishes the same three values for other
        // players' queries.
        param.query = $"+properties.mode:{mode.modeName} +properties.version:{Application.version} +properties.game_name:{GameDataManager.Instance.gameName}";
        param.stringProperties = new Dictionary<string, string> { { "mode", mode.modeName }, { "version", Application.version }, { "game_name", GameDataManager.Instance.gameName } };
        param.maxUserCount = mode.maxPlayers;
        param.minUserCount = mode.minPlayers;
        return await StartMatchmakerAsync(param);
    }

    public async Task<bool> StartMatchmakerAsync(MatchmakingParams param)
    {
        Debug.Log("StartMatchmakerAsync");
        if(!IsSingleton)
        {
            // A non-null ticket means a queue entry is already pending, so a second request is
            // refused with a tip.
            if (ticket != null)
            {
                Debug.Log("Matchmaker already started");
                UIManager.Instance.ShowTips("正在匹配中");
                return false;
            }

            var socket = NakamaManager.Instance.MatchSocket;

            if(socket == null)
            {
                Debug.Log("MatchSocket is null");
                UIManager.Instance.ShowTips("连接多人服务器失败");
                return false;
            }
            if(socket.IsConnecting)
            {
                Debug.Log("MatchSocket Is Connecting");
                UIManager.Instance.ShowTips("正在连接多人服务器");
                return false;
            }
            isMathed = false;
            // The handler is attached before the ticket is requested, so a match that arrives
            // during the await is not missed.
            socket.ReceivedMatchmakerMatched += OnMatchmakerMatched;

            ticket = await EnterQueueAsync(socket, param);

            if (ticket == null)
            {
                Debug.Log("Couldn't start matchmaker" + Environment.NewLine + "Try again later");
                socket.ReceivedMatchmakerMatched -= OnMatchmakerMatched;
                return false;
            }
            // If the match event fired during the await, the handler has already cleared ticket,
            // but the assignment above set it again. It is cleared here once more.
            if(isMathed)
                ticket = null;
            return true;
        }
        else
        {
            // Single-player passes a null match result straight to the scene load.
            StartCoroutine(MatchCommunicationManager.Instance.LoadPlayScene(null, mode));
            return true;
        }
    }
    public async Task<IMatch> CreateMatchaAsync()
    {
        return await NakamaManager.Instance.MatchSocket.CreateMatchAsync();
    }

    /// <summary>
    /// Runs on the socket's thread and only sets isMathed there. The unsubscribe, ticket reset and
    /// scene load run on the main thread.
    /// </summary>
    public void OnMatchmakerMatched(IMatchmakerMatched e)
    {
        try
        {
            Log("OnMatchmakerMatched");
            isMathed = true;
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                NakamaManager.Instance.MatchSocket.ReceivedMatchmakerMatched -= OnMatchmakerMatched;
                Log(">>>>>>>>>>>>>>Ticket is Null");
                ticket = null;

                StartCoroutine(MatchCommunicationManager.Instance.LoadPlayScene(e,mode));

            });
        }
        catch (System.Exception e1)
        {
            Debug.LogError(e1.ToString());
        }
        
    }
    public async Task<bool> StopMatchmakerAsync()
    {
        if (ticket == null)
        {
            Debug.Log("Couldn't stop matchmaker; matchmaking hasn't been started yet");
            return false;
        }

        var socket = NakamaManager.Instance.MatchSocket;

        var success = await LeaveQueueAsync(socket, ticket);
        // The ticket and handler are cleared even when the removal request failed.
        ticket = null;
        socket.ReceivedMatchmakerMatched -= OnMatchmakerMatched;
        return success;
    }

    /// <summary>
    /// Returns null for null params or any matchmaker error, and callers treat null as failure.
    /// </summary>
    public async Task<IMatchmakerTicket> EnterQueueAsync(ISocket socket, MatchmakingParams matchmakingParams)
    {
        if (matchmakingParams == null)
        {
            Debug.LogError($"Matchmaking params cannot be null");
            return null;
        }
        try
        {
            return await socket.AddMatchmakerAsync(matchmakingParams.query, matchmakingParams.minUserCount, matchmakingParams.maxUserCount, matchmakingParams.stringProperties, matchmakingParams.numericProperties);
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"An error has occured while joining the matchmaker: {ex}");
            return null;
        }
    }

    private async Task<bool> LeaveQueueAsync(ISocket socket, IMatchmakerTicket ticket)
    {
        try
        {
            await socket.RemoveMatchmakerAsync(ticket);
            return true;
        }
        catch (Exception ex)
        {
            Debug.Log($"An exception has occured while leaving matchamaker: {ex}");
            return false;
        }
    }
}
