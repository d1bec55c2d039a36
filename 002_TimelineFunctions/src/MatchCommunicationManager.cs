/*
 * Runs a networked match over the match socket, or a local single-player game when isSingleton is
 * set. LoadPlayScene picks a play scene from the mode, loads it on top of the main scene, unloads
 * the main scene and then calls JoinMatchAsync. JoinMatchAsync subscribes to presence and state
 * events, joins the match, records the players and elects a host. StartGame runs once, and only
 * after both _matchJoined and _allPlayersAdded are true. Until then, multiplayer messages in both
 * directions wait in queues, and StartGame flushes them. Messages are routed by MatchMessageType
 * opcode through two dictionaries built from messageStructs, and LeaveGame unhooks the events,
 * reloads the main scene and leaves the match.
 */
using Nakama;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MatchCommunicationManager : Singleton<MatchCommunicationManager>
{
    public IMatch match { get; private set; }
    public string MatchId => match?.Id;
    public string HostId { get; private set; }
    /// <summary>
    /// In single-player this is true whatever HostId holds; otherwise it compares the elected
    /// HostId with this session's user id.
    /// </summary>
    public bool IsHost => isSingleton || HostId == Session.UserId;
    /// <summary>
    /// While true, nothing is sent or received over the socket, and the flow runs entirely on this
    /// client.
    /// </summary>
    public bool isSingleton = true;
    public string MyUserId => Session.UserId;
    /// <summary>
    /// Set from the matchmaker's user count, or to 1 in single-player; StartGame waits until
    /// Players reaches it.
    /// </summary>
    public int PlayerCount { get; private set; } = 1;
    /// <summary>
    /// For example, with PlayerCount 4 and three presences recorded this is false, and the game
    /// does not start yet.
    /// </summary>
    public bool AllPlayersJoined => Players.Count == PlayerCount;
    public bool GameStarted { get; private set; }
    private bool _allPlayersAdded = false;
    private bool _matchJoined = false;
    public event System.Action OnGameStarted;
    public List<IUserPresence> Players = new List<IUserPresence>();
    public string mainScene = "FxxkerMaster";
    public string playScene = "Fxxker_Nakama";
    public ISocket Socket => Singleton<NakamaManager>.Instance.MatchSocket;
    public ISession Session => Singleton<NakamaManager>.Instance.MatchSession;
    public bool IsGameOver { get; private set; } = false;
    public ModeData mode { get; private set; }
    /// <summary>
    /// Multiplayer messages that arrive before GameStarted are parked here, and StartGame replays
    /// them in arrival order.
    /// </summary>
    private Queue<MatchMessagePack> _incommingMessages = new Queue<MatchMessagePack>();
    /// <summary>
    /// Multiplayer messages sent before GameStarted are parked here, and StartGame sends them in
    /// order before replaying incoming ones.
    /// </summary>
    private Queue<MatchMessagePack> _sendingMessages = new Queue<MatchMessagePack>();
    /// <summary>
    /// Maps an opcode to the action that deserializes the payload and handles it for the sending
    /// presence.
    /// </summary>
    private Dictionary<MatchMessageType, System.Action<byte[], IUserPresence>> matchMessageActionDictionary = new Dictionary<MatchMessageType, System.Action<byte[], IUserPresence>>();
    /// <summary>
    /// Maps a message class to its opcode; SendMatchStateMessage looks up the object's runtime type
    /// here.
    /// </summary>
    private Dictionary<System.Type, MatchMessageType> matchMessageTypeDictionary = new Dictionary<System.Type, MatchMessageType>();

    /// <summary>
    /// Each entry ties one opcode to its message class and handler. A message type with no entry
    /// here cannot be sent or received: the dictionary lookup throws and the error is only logged.
    /// </summary>
    public MatchMessageStruct[] messageStructs = new MatchMessageStruct[]
    {
    new MatchMessageStruct(MatchMessageType.UnitSpawned, typeof(MatchMessageUnitSpawned), MatchMessage.GetDeserializeAction<MatchMessageUnitSpawned>(MatchMessageType.UnitSpawned)),
    new MatchMessageStruct(MatchMessageType.UnitRemoved, typeof(MatchMessageUnitRemoved), MatchMessage.GetDeserializeAction<MatchMessageUnitRemoved>(MatchMessageType.UnitRemoved)),
    new MatchMessageStruct(MatchMessageType.UnitsUpdated, typeof(MatchMessageUnitsUpdated), MatchMessage.GetDeserializeAction<MatchMessageUnitsUpdated>(MatchMessageType.UnitsUpdated)),
    new MatchMessageStruct(MatchMessageType.FxxkerUpdated, typeof(MatchMessageFxxkerUpdated), MatchMessage.GetDeserializeAction<MatchMessageFxxkerUpdated>(MatchMessageType.FxxkerUpdated)),
    new MatchMessageStruct(MatchMessageType.SmoothSyncTeleport, typeof(MatchMessageSmoothSyncTeleport), MatchMessage.GetDeserializeAction<MatchMessageSmoothSyncTeleport>(MatchMessageType.SmoothSyncTeleport)),
    new MatchMessageStruct(MatchMessageType.SetScore, typeof(MatchMessageSetScore), MatchMessage.GetDeserializeAction<MatchMessageSetScore>(MatchMessageType.SetScore))
    };

    public MatchCommunicationManager()
    {
        // Field initializers run before this body, so messageStructs is already filled when the
        // maps are built.
        InitDictionary();
    }

    void Start()
    {

    }

    /// <summary>
    /// Rebuilds both maps from messageStructs. If two entries share a key, the later entry
    /// overwrites the earlier one.
    /// </summary>
    public void InitDictionary()
    {
        matchMessageActionDictionary.Clear();
        matchMessageTypeDictionary.Clear();
        foreach (var messageStruct in messageStructs)
        {
            matchMessageActionDictionary[messageStruct.matchMessageType] = messageStruct.action;
            matchMessageTypeDictionary[messageStruct.messageType] = messageStruct.matchMessageType;
        }
    }

    /// <summary>
    /// Clears the per-match flags and both queues. Players is set to null here, so the multiplayer
    /// join assigns a fresh list right after calling this.
    /// </summary>
    public void Reset()
    {
        GameStarted = false;
        _allPlayersAdded = false;
        _matchJoined = false;
        IsGameOver = false;
        IsGameOver = false;
        Players = null;
        _incommingMessages.Clear();
        _sendingMessages.Clear();
    }

    /// <summary>
    /// Coroutine that swaps to the play scene before joining. Each async scene operation is polled
    /// once per frame until it is done.
    /// </summary>
    public IEnumerator LoadPlayScene(IMatchmakerMatched matched, ModeData mode)
    {
        Log("LoadPlayScene");

        if (!isSingleton)
        {
            this.mode = mode;
            Debug.Log("matched:" + matched.MatchId);
            Debug.Log("matched.Ticket:" + matched.Ticket);
            Debug.Log("matched.Token:" + matched.Token);
            PlayerCount = matched.Users.Count();
            // Seeding from the token's hash makes the pick below depend only on the match token.
            // Clients that compute the same hash pick the same scene.
            Random.InitState(matched.Token.GetHashCode());
            // Random.Range with ints excludes the upper bound: with 3 play scenes the index is 0,
            // 1 or 2. playSceneData needs at least one entry.
            PlaySceneData playSceneData = mode.playSceneData[Random.Range(0, mode.playSceneData.Length)];
            playScene = playSceneData.sceneName;

            // The play scene is loaded additively and finished before the main scene is unloaded.
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(playScene, LoadSceneMode.Additive);

            while (!asyncLoad.isDone)
            {
                yield return null;
            }
            asyncLoad = SceneManager.UnloadSceneAsync(mainScene);
            while (!asyncLoad.isDone)
            {
                yield return null;
            }
            // Joining happens only after the scene swap, so the mode prefab is instantiated once
            // the play scene is loaded.
            MatchCommunicationManager.Instance.JoinMatchAsync(matched);

        }
        else
        {
            this.mode = mode;
            PlayerCount = 1;
            // This path does not reseed Random, so the pick follows whatever state Random is in.
            // The matched argument may be null here.
            PlaySceneData playSceneData =  mode.playSceneData[Random.Range(0, mode.playSceneData.Length)];
            playScene = playSceneData.sceneName;
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(playScene, LoadSceneMode.Additive);

            while (!asyncLoad.isDone)
            {
                yield return null;
            }
            asyncLoad = SceneManager.UnloadSceneAsync(mainScene);
            while (!asyncLoad.isDone)
            {
                yield return null;
            }
            MatchCommunicationManager.Instance.JoinMatchAsync(matched);
        }
    }

    /// <summary>
    /// async void: callers cannot await this method or observe its exceptions.
    /// </summary>
    public async void JoinMatchAsync(IMatchmakerMatched matched)
    {
        Log("JoinMatchAsync");
        if (!isSingleton)
        {
            Reset();
            Players = new List<IUserPresence>();
            // Handlers are attached before the join is awaited, so presence events that arrive
            // during the await are still handled. Both handlers hop to the main thread.
            Socket.ReceivedMatchPresence += OnMatchPresence;
            Socket.ReceivedMatchState += ReceiveMatchStateMessage;
            match = await Socket.JoinMatchAsync(matched);

            Log($"Joined match with id: {match.Id}; presences count: {match.Presences.Count()}");
            // Presences from the join result are merged into any that presence events already
            // added. StartGame still waits for _allPlayersAdded.
            if (AddConnectedPlayers(match))
            {
                _matchJoined = true;
                StartGame();
            }
            else
            {
                // There is a player with the same device id already connected; leaving
                LeaveGame();
            }
            // The host is recomputed from the merged list, and the units state is sent to the
            // others. Before GameStarted, the units state is queued instead of sent.
            ChangeHost();
            SendMatchMessageUnitsUpdated();
        }
        else
        {
            Reset();
            // Both flags are forced and this client is made host, so StartGame proceeds at once.
            _matchJoined = true;
            _allPlayersAdded = true;
            HostId = MyUserId;
            StartGame();
        }
    }

    /// <summary>
    /// Leaves the socket match while paused. This only applies when a match is joined in
    /// multiplayer.
    /// </summary>
    async void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && MatchId != null && !isSingleton)
            await Socket.LeaveMatchAsync(MatchId);
    }

    /// <summary>
    /// Rejoins by the stored match id when focus returns. Nothing happens after LeaveMatch has
    /// cleared match.
    /// </summary>
    async void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus && MatchId != null && !isSingleton)
            await Socket.JoinMatchAsync(MatchId);
    }

    /// <summary>
    /// The P and O keys trigger the pause-leave and focus-rejoin paths by hand.
    /// </summary>
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.P))
        {
            OnApplicationPause(true);
            return;
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            OnApplicationFocus(true);
            return;
        }
    }

    /// <summary>
    /// The host is the smallest user id after sorting: for "b2" and "a9", "a9" becomes host.
    /// Clients with the same player list agree without exchanging messages. With Players empty
    /// there is no host.
    /// </summary>
    void ChangeHost()
    {
        List<string> sortUser = new List<string>();
        foreach (var user in Players)
        {
            sortUser.Add(user.UserId);
        }
        sortUser.Sort();
        HostId = sortUser.FirstOrDefault();
        Debug.Log("IsHost:"+IsHost);
    }

    /// <summary>
    /// Presence events come from the socket and are handled on the main thread through the
    /// dispatcher. The try/catch covers only the Enqueue call, not the queued body.
    /// </summary>
    void OnMatchPresence(IMatchPresenceEvent e)
    {
        try
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                Log("OnMatchPresence");
                if (e.Joins.Count() > 0)
                {
                    foreach (var user in e.Joins)
                    {
                        // A user id that is already recorded is skipped, so repeated join events
                        // do not add duplicates.
                        if (Players.FindIndex(x => x.UserId == user.UserId) == -1)
                        {
                            Log($"User {user.Username} joined the game");
                            Players.Add(user);
                            // When the count reaches PlayerCount, StartGame is called. It stays a
                            // no-op until _matchJoined is also set.
                            if (AllPlayersJoined)
                            {
                                _allPlayersAdded = true;
                                StartGame();
                            }
                        }
                    }
                }

                if (e.Leaves.Count() > 0)
                {
                    foreach (var user in e.Leaves)
                    {
                        Log($"User {user.Username} left the game");
                        Players.Remove(user);
                        // The leaving user's units are removed locally.
                        UnitsManager.Instance.RemovePlayerUnit(user.UserId);
                    }
                    if (Players.Count() == 0)
                    {
                        Debug.LogWarning($"All Users leaves the game. Exiting");
                        // With no players left, LeaveGame is queued on the dispatcher instead of
                        // being called inline.
                        UnityMainThreadDispatcher.Instance().Enqueue(LeaveGame);
                    }
                }
                // On every presence event, the host is re-elected and the units state is
                // rebroadcast to the others.
                ChangeHost();
                SendMatchMessageUnitsUpdated();
            });
        }
        
        catch (System.Exception e1)
        {
            Debug.LogError(e1.ToString());
        }
        

    }

    void SendMatchMessageUnitsUpdated()
    {
        Log("SendMatchMessageUnitsUpdated");

        SendMatchStateMessage(UnitsManager.Instance.GetMatchMessageUnitsUpdated(),MatchMessageTargetType.Others);
    }

    void StartGame()
    {
        // Returns if the game has already started or either precondition is still missing.
        if (GameStarted)
        {
            return;
        }
        if (!_allPlayersAdded || !_matchJoined)
        {
            return;
        }
        // The flag is set before the work is queued, so a second call returns even if the queued
        // body has not run yet.
        GameStarted = true;

        // This is main thread operation
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            Log("StartGame");
            Instantiate(mode.prefab);
            OnGameStarted?.Invoke();

            if (!isSingleton)
            {
                // Queued sends go out first and are not awaited. Queued incoming messages are then
                // replayed with a null presence; because GameStarted is now true, they reach their
                // handlers instead of being queued again.
                while (_sendingMessages.Count > 0)
                {
                    var pack = _sendingMessages.Dequeue();
                    Socket.SendMatchStateAsync(MatchId, (long)pack.opCode, pack.message);
                }
                while (_incommingMessages.Count > 0)
                {
                    var pack = _incommingMessages.Dequeue();
                    ReceiveMatchStateHandle(pack.opCode, pack.message, null);
                }   
            }

        });
    }


    /// <summary>
    /// IsGameOver makes repeated calls no-ops until Reset.
    /// </summary>
    public void LeaveGame()
    {
        Log("LeaveGame");
        if (IsGameOver)
        {
            Log("Already leaving");
            return;
        }

        IsGameOver = true;

        UnitsManager.Instance.RemoveAllPlayerUnits();

        if (!isSingleton)
        {
            Socket.ReceivedMatchPresence -= OnMatchPresence;
            // Unsubscribing stops state and presence events from reaching this object while the
            // menu loads.
            Socket.ReceivedMatchState -= ReceiveMatchStateMessage;
        }

        StartCoroutine(LoadMenuCoroutine());
    }

    IEnumerator LoadMenuCoroutine()
    {
        // LoadSceneMode.Single replaces every loaded scene, including the play scene, with the
        // main scene.
        var operation = SceneManager.LoadSceneAsync(mainScene, LoadSceneMode.Single);
        while (!operation.isDone)
        {
            yield return null;
        }

        // The match is left only after the menu scene has finished loading.
        LeaveMatch();
    }

    async void LeaveMatch()
    {
        if (!isSingleton)
        {
            Log("Leaving match with id: " + MatchId);
            await Socket.LeaveMatchAsync(MatchId);
            // A finished match is not rejoined when focus returns.
            match = null;
        }
    }

    /// <summary>
    /// Returns false and stops adding at the first user id already in Players under another session;
    /// one that a presence event added while the join was awaited is kept. _allPlayersAdded is set
    /// only when the count reaches PlayerCount.
    /// </summary>
    bool AddConnectedPlayers(IMatch match)
    {
        // A presence whose user id is new is added. If the id is known with the same session, it
        // is skipped; if the id is known with a different session, adding stops.
        foreach (var user in match.Presences)
        {
            if (Players.FindIndex(x => x.UserId == user.UserId) == -1)
            {
                Log($"User {user.Username} joined match");
                Players.Add(user);
                if (AllPlayersJoined)
                {
                    _allPlayersAdded = true;
                }
            }
            else if (Players.FindIndex(x => x.SessionId == user.SessionId) == -1)
            {
                // Player with same device id is already in the game; this should not happen for production purposes
                Debug.LogError("Two devices uses the same account, this is not allowed");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Socket callback: the message is handed to the main thread. ReceiveMatchStateHandle then
    /// enqueues it again, so the handler runs on a later dispatcher pass.
    /// </summary>
    private void ReceiveMatchStateMessage(object sender, IMatchState matchState)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            ReceiveMatchStateMessage(matchState);
        });
    }

    private void ReceiveMatchStateMessage(IMatchState matchState)
    {
        // The raw opcode is cast to the enum. An opcode with no entry makes the dictionary lookup
        // throw, and the error is only logged.
        ReceiveMatchStateHandle((MatchMessageType)matchState.OpCode, matchState.State, matchState.UserPresence);
    }

    public void ReceiveMatchStateHandle(MatchMessageType opCode, byte[] message, IUserPresence userPresence)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            try
            {
                // In multiplayer, messages that arrive before GameStarted are buffered, and
                // StartGame replays them.
                if (!isSingleton && !GameStarted)
                {
                    _incommingMessages.Enqueue(new MatchMessagePack(opCode, message));
                }
                else
                    matchMessageActionDictionary[opCode].Invoke(message, userPresence);
            }
            catch(System.Exception e)
            {
                Debug.LogError("ReceiveMatchStateHandle Error:" + e.ToString());
            }
        });
    }

    /// <summary>
    /// targetType decides two things: the isSave flag on the message, and whether the sender's own
    /// handler runs first through OnInvoke(null). For example, OthersSaved sets isSave true and
    /// skips the local call, while All sets isSave false and runs it.
    /// </summary>
    public async void SendMatchStateMessage<T> (T obj, MatchMessageTargetType targetType = MatchMessageTargetType.All) where T : MatchMessage
    {
        try
        {
            bool isSave = false;
            bool invokeLocal = false;
            switch (targetType)
            {
                case MatchMessageTargetType.All:
                    isSave = false;
                    invokeLocal = true;
                    break;
                case MatchMessageTargetType.AllSaved:
                    isSave = true;
                    invokeLocal = true;
                    break;
                case MatchMessageTargetType.Others:
                    isSave = false;
                    invokeLocal = false;
                    break;
                case MatchMessageTargetType.OthersSaved:
                    isSave = true;
                    invokeLocal = false;
                    break;
            }
            obj.isSave = isSave;
            if (invokeLocal)
                obj.OnInvoke(null);
            // The opcode is looked up by the object's runtime type, which must have an entry in
            // messageStructs.
            MatchMessageType opCode = matchMessageTypeDictionary[obj.GetType()];
            var message = MatchMessage.Serialize(obj);

            // In multiplayer, messages sent before GameStarted are queued, and StartGame sends
            // them later.
            if (!isSingleton && !GameStarted)
            {
                _sendingMessages.Enqueue(new MatchMessagePack(opCode, message));
            }
            else
            {
                // In single-player nothing goes over the socket. There, All and AllSaved act only
                // through the local OnInvoke, and Others and OthersSaved have no effect.
                if (!isSingleton)
                    await Socket.SendMatchStateAsync(MatchId, (long)opCode, message);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error while sending match state: {ex.Message}");
        }
    }
}
