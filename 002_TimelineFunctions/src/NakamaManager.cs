/*
 * Manages two Nakama connections: a main client, session and socket for login and RPC, and a match
 * client, session and socket for matchmaking and match traffic. ConectMatchServer connects to a
 * random configured match server. If none are configured or that connection throws, it reuses the
 * main objects as the match ones. A login method must set _session before createWebSocket or the
 * main-server fallback, since both use it. CheckConnect runs periodically and on focus: it drops
 * an invalid session, refreshes a token that expires within a day, and reconnects any dropped
 * socket.
 */
using UnityEngine;
using Nakama;
using System;
using UniRx;
using System.Threading.Tasks;
using Nakama.TinyJson;

public class NakamaManager : Singleton<NakamaManager>
{
    private IClient _client;
    private ISession _session;
    private ISocket _socket;

    public IClient Client { get { return _client; } }
    public ISession Session { get { return _session; } }
    public ISocket Socket { get { return _socket; } }

    public bool IsSessionValid { get { return _session != null && !_session.IsExpired; } }
    /// <summary>
    /// Reads _socket directly, so callers check Socket for null first, as CheckConnect does.
    /// </summary>
    public bool IsSocketConnected { get { return _socket.IsConnected; } }

    public IClient MatchClient { get; private set; }
    public ISession MatchSession { get; private set; }
    public ISocket MatchSocket { get; private set; }

    public const string PrefKeyName = "nakama.session";

    public string authToken;

    public NakamaConfigData mainServerConfig;

    private Action OnSocketConnected;
    private Action OnSocketDisConnected;
    public Action OnSessionDisConnected;

    private void Start()
    {
        // SampleFrame passes on the latest Update tick once every 600 frames, so CheckConnect runs
        // about every 600 frames.
        Observable.SampleFrame(this.gameObject.GetOrAddComponent<UniRx.Triggers.ObservableUpdateTrigger>().UpdateAsObservable(), 600).Subscribe(
          x =>
          {
              CheckConnect();
          });
    }

    public void newClient(NakamaConfigData config)
    {
        mainServerConfig = config;
        newClient(config.scheme, config.host, config.port, config.server_key);
    }

    public void newClient(string scheme, string host, int port, string serverKey)
    {
        _client = new Client(scheme, host, port, serverKey);
    }

    public async Task ConectMatchServer(string username)
    {
        try
        {
            var serverConfigs = GameDataManager.Instance.gameConfig.match_servers;
            if (serverConfigs != null && serverConfigs.Count > 0)
            {
                // Random.Range excludes the upper bound: with 4 servers the index is 0 to 3.
                await ConnectMatchServer(serverConfigs[UnityEngine.Random.Range(0, serverConfigs.Count)], username);
                return;
            }
            else
            {
                Debug.Log("设置主服务器为多人服务器");
                // With no match servers configured, the match properties point at the same objects
                // as the main connection, so match traffic uses the main socket.
                MatchClient = _client;
                MatchSession = _session;
                MatchSocket = _socket;
                return;
            }
        }
        catch (Exception e1)
        {
            Debug.LogError(e1);
            Debug.Log("设置主服务器为多人服务器");
            MatchClient = _client;
            MatchSession = _session;
            MatchSocket = _socket;
            return;
        }
        
    }

    public async Task ConnectMatchServer(NakamaConfigData config,string username)
    {
        if (MatchSocket != null && MatchSocket.IsConnected)
            MatchSocket.CloseAsync();
        Log("Connecting:"+config.host);
        MatchClient = new Client(config.scheme, config.host, config.port, config.server_key);
        // Authenticate with the Nakama server using Device Authentication.
        MatchSession = await MatchClient.AuthenticateDeviceAsync(username);
        MatchSocket = MatchClient.NewSocket();
        MatchSocket.Connected += () =>
        {
            Debug.Log("多人服务器连接成功");
        };

        MatchSocket.ReceivedError += Debug.LogError;
        MatchSocket.Closed += () =>
        {
            Debug.Log("多人服务器断开连接");
        };
        // Connects with appearOnline false and a 10-second connect timeout.
        await MatchSocket.ConnectAsync(MatchSession, false, 10);
    }

    public async Task createWebSocket()
    {
        Log("createWebSocket======");

        // The old socket is closed, and the new one gets fresh handlers.
        if (_socket != null)
        {
            await _socket.CloseAsync();
        }
        _socket = _client.NewSocket();

        // The connected and closed handlers forward to the optional OnSocketConnected and
        // OnSocketDisConnected callbacks.
        _socket.Connected += () =>
        {
            Log("Socket connected.");
            if (OnSocketConnected != null)
                OnSocketConnected();
        };
        _socket.Closed += () =>
        {
            Log("Socket disconnected.");
            if (OnSocketDisConnected != null)
                OnSocketDisConnected();
        };

        await _socket.ConnectAsync(_session,false,10);
    }

    public void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
            CheckConnect();
    }

    [System.Serializable]
    public class ReconnectPayload
    {
        public string token;
    }

    public async void CheckConnect()
    {
        // A missing or expired session tears everything down through SessionDisConnect instead of
        // reconnecting.
        if (!IsSessionValid)
        {
            SessionDisConnect();
            return;
        }
        var expiredTime = DateTime.UtcNow.AddDays(1);
        // HasExpired(now + 1 day) is true when the token expires within the next day. The server's
        // "connect.reconnect" RPC then returns a new token, which replaces the session and
        // authToken.
        if (Session.HasExpired(expiredTime))
        {
            var data = await Client.RpcAsync(Session, "connect.reconnect", "{}");

            ReconnectPayload playload = JsonUtility.FromJson<ReconnectPayload>(data.Payload);
            
            authToken = playload.token;
            _session = Nakama.Session.Restore(playload.token);
        }
        // Each socket is reconnected only if it exists and has dropped. The match socket reuses
        // MatchSession, not the refreshed _session.
        if (Socket != null && !IsSocketConnected)
        {
            await Socket.ConnectAsync(Session ,false, 10);
        }

        if(MatchSocket != null && !MatchSocket.IsConnected)
        {
            await MatchSocket.ConnectAsync(MatchSession, false, 10);
        }
    }

    public async Task LoginWithDevice()
    {
        // The platform's device identifier is the account key, so the same device authenticates as
        // the same user.
        string deviceId = SystemInfo.deviceUniqueIdentifier;

        _session = await _client.AuthenticateDeviceAsync(deviceId);
        authToken = _session.AuthToken;

        Log(_session.ToString());
    }
    public async Task LoginWithCustom(string id)
    {
        _session = await _client.AuthenticateCustomAsync(id);
        authToken = _session.AuthToken;
        Log(_session.ToString());
    }

    public async Task LoginWithGameCenter(string bundleId, string playerId, string publicKeyUrl, string salt, string signature, string timestampSeconds)
    {
        _session = await _client.AuthenticateGameCenterAsync(bundleId, playerId, publicKeyUrl, salt, signature, timestampSeconds);
        authToken = _session.AuthToken;
        Log(_session.ToString());
    }
    public async Task LoginWithGoogle(string oauthToken)
    {
        _session = await _client.AuthenticateGoogleAsync(oauthToken);
        authToken = _session.AuthToken;
        Log(_session.ToString());
    }

    /// <summary>
    /// Closes only the main socket, clears the socket callbacks and the session, and fires
    /// OnSessionDisConnected once before clearing it, so listeners must register again. The match
    /// connection is left as it is.
    /// </summary>
    public async void SessionDisConnect()
    {
        Debug.Log("SessionDisConnect");
        if (_socket != null)
        {
            await _socket.CloseAsync();
            _socket = null;
        }
        OnSocketConnected = null;
        OnSocketDisConnected = null;

        _session = null;

        if(OnSessionDisConnected != null)
        {
            OnSessionDisConnected();
        }
        OnSessionDisConnected = null;
    }

    public async Task<IApiRpc> RpcAsync(string id, string payload)
    {
        return await _client.RpcAsync(_session, id, payload);
    }

    /// <summary>
    /// Same cleanup as SessionDisConnect, but OnSessionDisConnected is cleared without being
    /// invoked.
    /// </summary>
    private async void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
        if (_socket != null)
        {
            await _socket.CloseAsync();
            _socket = null;
        }
        OnSocketConnected = null;
        OnSocketDisConnected = null;
        _session = null;
        OnSessionDisConnected = null;
    }
}
