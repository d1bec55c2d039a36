/*
 * Ties a networked Fxxker fighter to its Unit. OnSpawn builds the body, weapon, name label and
 * score from four spawn arguments. Update then feeds joystick or bot input into Fxxker on the
 * client where unit.isMine holds. Input changes go out as match messages, throttled to sendRate
 * per second and optionally carrying a serialized Smooth state. Collisions, including those
 * forwarded by FxxkerWeapon, record the last two other units touched, and BeKilled publishes them.
 * Score messages rescale the fighter, while unit destruction fills GameOverData.
 */
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System;
using Smooth;
using Com.LuisPedroFonseca.ProCamera2D;
using UniRx;
using UnityEngine;
using Nakama;
using Doozy.Engine;
using Doozy.Engine.UI;
public class NakamaFxxker : MonoBehaviour
{

    public Fxxker fxxker;
    public Vector2 inputDirection;
    private VariableJoystick _joyStick;
    /// <summary>
    /// Lazily finds the scene's VariableJoystick and caches it. While none exists, each access
    /// searches again.
    /// </summary>
    public VariableJoystick joyStick
    {
        get
        {
            if (_joyStick != null)
            {
                return _joyStick;
            }
            _joyStick = FindObjectOfType<VariableJoystick>();
            return _joyStick;
        }
    }

    private Unit _unit;
    public Unit unit
    {
        get
        {
            if (_unit != null)
            {
                return _unit;
            }
            _unit = GetComponent<Unit>();
            return _unit;
        }
    }

    /// <summary>
    /// Maximum input messages per second. Zero or below disables sending.
    /// </summary>
    public float sendRate = 15;
    public float surviveTime = 0;

    public string displayName { get; private set; }
    public ScoreBehaviour score { get; private set; }
    public Smooth.NetworkStateNakama sendingTempState;
    /// <summary>
    /// When set, the next input message carries sendingTempState, and the flag is then cleared.
    /// </summary>
    public bool needSendState;

    public GameObject hud;

    /// <summary>
    /// Ids of the latest and previous other units touched. Zero means none.
    /// </summary>
    public long lastTouchUnitId;
    public long secondTouchUnitId;

    public byte canReviveCount = 0;
    public byte spawnCount = 0;

    public ProCamera2DPixelPerfect pixelPerfect;
    public float basePixelsPerUnit;

    IDisposable scoreDisposeable;

    public bool needShowAds = false;

    public bool isBot = default;
    private BotFxxker _botFxxker;
    private float captureTime;
    public BotFxxker botFxxker
    {
        get
        {
            if (_botFxxker != null)
            {
                return _botFxxker;
            }
            _botFxxker = GetComponent<BotFxxker>();
            return _botFxxker;
        }
    }
    private void Awake()
    {
        fxxker = GetComponent<Fxxker>();
    }

    public void OnSpawn(object[] args)
    {
        print("OnSpawn");
        // With fewer than four arguments, nothing is set up, so score stays null.
        if (args == null || args.Length < 4)
        {
            return;
        }
        string characterPrefab = (string)args[0];
        string weaponPrefab = (string)args[1];

        // Order matters: the body is rebuilt before the weapon is attached to it, and the name is
        // set before it is copied into the score.
        ChangeCharacter(characterPrefab);
        ChangeWeapon(weaponPrefab);
     
        SetDisplayName((string)args[2]);
        // The score is keyed by the unit's owner id, which the score subscription in Start matches
        // against.
        score = gameObject.AddComponent<ScoreBehaviour>();
        score.userId = unit.ownerId;
        score.displayName = displayName;
        score.isLocalPlayer = unit.isOwner;
        isBot = (bool)args[3];
        if (isBot)
        {
            gameObject.AddComponent<BotFxxker>();
        }

        // Passes the weapon Fxxker now holds back through SetWeapon, so it is tagged with a
        // FxxkerWeapon pointing here.
        SetWeapon(fxxker.weapon);
    }
    void Start()
    {
        // Only the owning client puts the fighter under the camera and records the base pixels per
        // unit used by UpdateScale.
        if (unit.isOwner)
        {
            ProCamera2D mainCamera = FindObjectOfType<ProCamera2D>();
            mainCamera.AddCameraTarget(fxxker.transform);
            pixelPerfect = mainCamera.GetComponent<ProCamera2DPixelPerfect>();
            basePixelsPerUnit = pixelPerfect.PixelsPerUnit;
        }

        unit.OnUnitDestroy += OnDestroyUnit;

        // Receives every published ScoreBehaviour and reacts only to those whose userId matches
        // this unit's owner.
        scoreDisposeable = MessageBroker.Default.Receive<ScoreBehaviour>().Subscribe(x =>
        {
            if(x.userId == unit.ownerId)
            {
                OnScoreChanged(x);
            }
            
        });
    }


    public void ChangeCharacter(string prefabPath)
    {
        // The new character prefab is instantiated as a child. GameUtil.GetCopyOf is then handed
        // this object's SpriteRenderer, Rigidbody2D and PolygonCollider2D with the matching
        // components of the instance.
        GameObject newPattern = (GameObject)Instantiate(Resources.Load(prefabPath), gameObject.transform);
        
        GameUtil.GetCopyOf(gameObject.GetComponent<SpriteRenderer>(), newPattern.GetComponent<SpriteRenderer>());
        GameUtil.GetCopyOf(gameObject.GetComponent<Rigidbody2D>(), newPattern.GetComponent<Rigidbody2D>());
        GameUtil.GetCopyOf(gameObject.GetComponent<PolygonCollider2D>(), newPattern.GetComponent<PolygonCollider2D>());
        var sourceTransforms = GameUtil.getAllChildren(newPattern.transform);
        // Children are moved onto this transform first, so destroying the emptied instance does
        // not take them with it.
        foreach (Transform child in sourceTransforms)
        {
            child.parent = transform;
        }

        Destroy(newPattern);
    }

    protected void ChangeWeapon(string prefabPath)
    {
        // A null or empty path only removes the current weapon.
        if (string.IsNullOrEmpty(prefabPath))
        {
            fxxker.DestoryWeapon();
            return;
        }
        GameObject weapon = (GameObject)Instantiate(Resources.Load(prefabPath), gameObject.transform);
        // Runs before SetWeapon, so it acts on the weapon held until now.
        fxxker.DestoryWeapon();
        SetWeapon(weapon.GetComponent<Rigidbody2D>());
    }

    public void SetWeapon(Rigidbody2D weapon)
    {
        fxxker.SetWeapon(weapon);
        // A null or destroyed weapon is still passed to Fxxker but gets no FxxkerWeapon link.
        if (weapon)
        {
            GameUtil.GetOrAddComponent<FxxkerWeapon>(weapon.gameObject).character = this;
        }
    }

    public void SetDisplayName(string displayName)
    {
        this.displayName = displayName;
        if(hud != null)
        {
            // Any previous name label is replaced, not stacked.
            Destroy(hud);
        }
        Color hudColor = Color.white;
        if (this.unit.isOwner)
        {
            // The owner's own label is drawn in yellow, while everyone else's is white.
            hudColor = new Color(254 / 255f, 231 / 255f, 97 / 255f);
        }

        hud = NameUtils.CreateHudText(displayName, 0.8f, transform, hudColor);
    }


    public void OnScoreChanged(ScoreBehaviour score)
    {
        // Example: with scoerScale 0.1 and score 30, the scale is sqrt(1+3) = 2.
        float scale = Mathf.Sqrt(1+Singleton<MatchCommunicationManager>.Instance.mode.scoerScale * score.score);
        fxxker.SetScale(scale);
    }

    void Update()
    {
        // Only the controlling client simulates input. Owners read the joystick, local bots read
        // BotFxxker, and anything else gets zero.
        if (unit.isMine)
        {
            Vector2 input = Vector2.zero;
            if (unit.isOwner)
            {
                input = joyStick.Direction;
            }else if (isBot)
            {
                input = botFxxker.GetInputDirection();
            }
            // The comparison uses the previous frame's direction, so it must happen before
            // inputDirection is overwritten.
            bool dirUnchanged = (input == inputDirection);
            inputDirection = input;

            fxxker.SetInput(inputDirection);
            // isNeedSend runs first and restarts its interval even when no change is then sent.
            if (isNeedSend())
            {
                if (!dirUnchanged || needSendState)
                {
                    SendInputDirection(inputDirection);
                }
            }
        }
        UpdateScale();
        surviveTime += Time.deltaTime;
    }

    private void UpdateScale()
    {
        if (unit.isOwner && pixelPerfect)
        {
            // Example: a base of 32 at scale 2 gives 16 pixels per unit, so the view covers more
            // world units as the fighter grows.
            pixelPerfect.PixelsPerUnit = basePixelsPerUnit / fxxker.currentScale;
            pixelPerfect.ResizeCameraToPixelPerfect();
        }
    }

    private void SendInputDirection(Vector2 input)
    {
        var matchState = new MatchMessageFxxkerUpdated()
        {
            unitId = unit.unitId,
            input = input
        };
        if (needSendState)
        {
            // The Smooth state is serialized into a byte array attached to this message only.
            MemoryStream buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);

            sendingTempState.Serialize(writer, unit);
            var result = buffer.ToArray();
            matchState.smoothSync = result;

            needSendState = false;
        }

        // Goes to the other players with the OthersSaved target.
        Singleton<MatchCommunicationManager>.Instance.SendMatchStateMessage(matchState,MatchMessageTargetType.OthersSaved);

    }

    public float lastTime = 0;
    public bool forceSend = false;
    public bool isNeedSend()
    {
        var now = Time.time;
        if(sendRate <= 0)
        {
            return false;
        }
        // The first call (lastTime 0) and forced calls always pass. Otherwise the interval is
        // 1/sendRate, about 0.067 s at 15.
        if (forceSend || lastTime == 0 || now - lastTime >= 1/sendRate)
        {
            lastTime = now;
            forceSend = false;
            return true;
        }
        else
        {
            return false;
        }
    }

    public void BeKilled()
    {
        // Publishes this fighter with the two last toucher ids.
        MessageBroker.Default.Publish((this, lastTouchUnitId, secondTouchUnitId));
    }
    private void OnEnable()
    {
        Message.AddListener<GameEventMessage>(OnMessage);
    }
    private void OnDisable()
    {
        Message.RemoveListener<GameEventMessage>(OnMessage);
    }
    private void OnMessage(GameEventMessage message)
    {
        if ("ReviveByAds".Equals(message.EventName))
        {
            // Remembers an ad revive so OnDestroyUnit can report needWatchAd.
            needShowAds = true;
            Revive();
        }
        else if ("ReviveByGold".Equals(message.EventName))
        {
            Revive();
        }
    }

    public void Revive()
    {
        Debug.Log("Revive" + canReviveCount);
        // Only the owner publishes a revive request.
        if (unit.isOwner)
        {
            MessageBroker.Default.Publish(("Revive", this));
        }
    }

    public void Respawn()
    {
        spawnCount++;
        var spawnPoint = GameUtil.getSpawnPoint();
        fxxker.Spawn(spawnPoint);
        // Touch history is cleared so kills after respawning are not credited to earlier touchers.
        ClearLastTouchUnitId();
        var syncScript = GetComponent<Smooth.SmoothSyncNakama>();
        // Without SmoothSyncNakama, no teleport is signalled.
        if (syncScript)
        {
            syncScript.teleport();
        }
    }

    public void GameOver()
    {
        print("GameOver");
        if (unit.isMine)
        {
            // The owner leaves the match. A unit controlled here but owned elsewhere is simply
            // destroyed.
            if (unit.isOwner)
            {
                Singleton<MatchCommunicationManager>.Instance.LeaveGame();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// 最后一个触碰的Unit的id
    /// </summary>
    /// <param name="unitId"></param>
    public void SetLastTouchUnitId(long unitId)
    {
        // Ignores repeats of the latest toucher and touches by itself. Example: touches by 5, 5,
        // then 7 leave last 7 and second 5.
        if (unitId != lastTouchUnitId && unitId != unit.unitId)
        {
            secondTouchUnitId = lastTouchUnitId;
            lastTouchUnitId = unitId;
        }
    }
    public void ClearLastTouchUnitId()
    {
        secondTouchUnitId = 0;
        lastTouchUnitId = 0;
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        OnTouchOther(other.gameObject);
    }

    public void OnTouchOther(GameObject other)
    {
        //该object是否为一个Fxxker
        NakamaFxxker otherFxxker = other.GetComponentInParent<NakamaFxxker>();
        // GetComponentInParent finds the fighter owning a weapon collider, and GetComponent is a
        // second lookup on the same object.
        if (otherFxxker == null)
        {
            otherFxxker = other.GetComponent<NakamaFxxker>();
        }
        if (otherFxxker != null)
        {
            SetLastTouchUnitId(otherFxxker.unit.unitId);
            // The local player's touches save the game moment for sharing, at most once a second.
            if (unit.isOwner && Time.time - captureTime >= 1)
            {
                captureTime = Time.time;
                Singleton<ShareManager>.Instance.SaveGameMomentScreenshot();
            }
        }

        // Any collision forces the next throttle check to pass.
        if (unit.isMine)
        {
            forceSend = true;
        }
    }

    private void OnDestroy()
    {
        // scoreDisposeable is created in Start, which a fighter destroyed before its first frame never ran.
        scoreDisposeable?.Dispose();
    }

    void OnDestroyUnit(Unit unit)
    {
        print("OnDestroyUnit:" + unit.unitId);
        // Only the owner fills GameOverData from survive time and score, then raises the
        // "GameOver" UI event.
        if (unit.isOwner)
        {
            Singleton<GameDataManager>.Instance.gameOver = new GameOverData { game_type = Singleton<MatchCommunicationManager>.Instance.mode.modeName, time = surviveTime, needWatchAd = needShowAds, watchAd = 0, score = score.score, kill = score.kill,rank =score.rank };
            GameEventMessage.SendEvent("GameOver");
        }
        // Announces destruction by this object's name.
        MessageBroker.Default.Publish(("OnDestroy", this.name));
    }
}
