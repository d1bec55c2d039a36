/*
 * Runs a timed match on top of Mode. A DOTween sequence ticks once per second, counting lastSecond
 * down from totalSecond, shows it in the shared countdown text and leaves the game once it reaches
 * zero. As in endless mode, the host tops players up to maxPlayers every 30th frame and kills
 * score for the two touching units. Here the killed player respawns instead of ending, and revive
 * messages do nothing because OnRevive is not overridden.
 */
using DG.Tweening;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;


public class TimeMode : Mode
{
    /// <summary>
    /// Match length in seconds; the sequence loops totalSecond + 1 times, one second per loop.
    /// </summary>
    public int totalSecond = 150;

    public int lastSecond = 0;

    private Sequence tickerSequence;

    void Awake()
    {
        modeName = "time";
    }

    protected override void Start()
    {
        base.Start();

        if (tickerSequence != null)
        {
            // Kill(false) stops an earlier sequence without completing it first, so its remaining
            // callbacks do not fire.
            tickerSequence.Kill(false);
        }
        tickerSequence = CreateTickerSequence();

        this.UpdateAsObservable()
        .SampleFrame(30) // 0.5s
        .Subscribe(x =>
        {
            Check();
        });
    }

    /// <summary>
    /// Disabling kills the ticker, and Start runs only once per object, so the countdown does not
    /// resume on re-enable.
    /// </summary>
    void OnDisable()
    {
        if (tickerSequence != null)
        {
            tickerSequence.Kill(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (CountdownText)
        {
            CountdownText.enabled = true;
        }
    }

    public Sequence CreateTickerSequence()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(ChangeText);
        // Each loop runs ChangeText first and then waits one second, so ticks come at 0, 1, 2 and
        // so on seconds after the sequence starts.
        sequence.AppendInterval(1);
        sequence.SetLoops(totalSecond + 1);
        // Resets the counter when the sequence first plays, so each new sequence counts down from
        // the full totalSecond.
        sequence.OnStart(delegate () { lastSecond = totalSecond; });
        sequence.SetAutoKill();
        return sequence;
    }

    public void ChangeText()
    {
        lastSecond--;
        OnSecondChanged(lastSecond);
    }

    public void OnSecondChanged(int value)
    {
        if (CountdownText)
        {
            // Values below zero are shown as 0.
            CountdownText.text = GameUtil.ToMinuteSecondString(Mathf.Max(0, value));
        }

        // Every tick at or below zero calls LeaveGame, not only the first one.
        if (value <= 0)
        {
            Singleton<MatchCommunicationManager>.Instance.LeaveGame();
        }
    }

    public void Check()
    {
        if (Singleton<MatchCommunicationManager>.Instance.IsGameOver || !Singleton<MatchCommunicationManager>.Instance.IsHost)
        {
            return;
        }
        GameObject[] units = GameObject.FindGameObjectsWithTag("Player");
        int need = maxPlayers - units.Length;
        if (need > 0)
        {
            for (int i = 0; i < need; i++)
            {
                string prefabPath = "Prefabs/Characters/Kight";
                string weaponPath = "Prefabs/Weapon/Hammer";
                ProductData character = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Character);
                ProductData weapon = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Weapon);

                if (character == null || weapon == null)
                {
                    Debug.LogError("no character or no weapon");
                }
                else
                {
                    prefabPath = character.prefabPath;
                    weaponPath = weapon.prefabPath;
                }

                Singleton<FxxkerPlayManager>.Instance.CreateFxxker(
                    prefabPath,
                    weaponPath,
                    NameUtils.GenerateName(),
                    null,
                    true);
            }
        }
        else if (need < 0)
        {
            foreach (var item in units)
            {
                BotFxxker body = item.GetComponent<BotFxxker>();
                if (body != null)
                {
                    Destroy(body.gameObject);
                    break;
                }
            }
        }
    }

    public override void OnBeKilled(NakamaFxxker fxxker, long touchUnitId1, long touchUnitId2)
    {
        print("OnBeKilled");
        Unit unit1 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId1);
        if (unit1 != null)
        {
            ScoreBehaviour sb = unit1.GetComponent<ScoreBehaviour>();
            MatchMessageSetScore mess1 = new MatchMessageSetScore
            {
                score = sb.score + 10 + Mathf.RoundToInt(fxxker.score.score * 0.2f),
                kill = sb.kill + 1
            };
            unit1.SendMatchStateMessage(mess1, MatchMessageTargetType.All);
        }
        Unit unit2 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId2);
        if (unit2 != null)
        {
            ScoreBehaviour sb = unit2.GetComponent<ScoreBehaviour>();

            MatchMessageSetScore mess1 = new MatchMessageSetScore
            {
                score = sb.score + 10 + Mathf.RoundToInt(fxxker.score.score * 0.1f),
                kill = sb.kill + 1
            };
            unit2.SendMatchStateMessage(mess1, MatchMessageTargetType.All);
        }
        // Respawn is unconditional here; no revive count is checked.
        fxxker.Respawn();
    }
}
