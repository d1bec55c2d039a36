/*
 * Base class for game modes. In Start it subscribes to MessageBroker kill tuples and revive
 * tuples, forwarding them to the virtual OnBeKilled and OnRevive. OnDestroy disposes both
 * subscriptions. CountdownText lazily finds the Text on the object tagged CountdownText.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public class Mode : MonoBehaviour
{
    public int maxPlayers = 8;
    public string modeName = "endless";

    private IDisposable killDisposable;
    private IDisposable reviveDisposable;

    public Text _countdownText = null;
    public Text CountdownText
    {
        get
        {
            // Unity's bool test is also false for a destroyed Text, so a stale or missing
            // reference triggers a new tag lookup. If none is found, null is returned and the
            // search repeats on the next access.
            if (_countdownText)
            {
                return _countdownText;
            }

            GameObject countdownGO = GameObject.FindGameObjectWithTag("CountdownText");
            if (countdownGO)
            {
                _countdownText = countdownGO.GetComponent<Text>();
            }
            return _countdownText;
        }
    }

    protected virtual void Start()
    {
        Debug.Log("Mode Start");

        killDisposable = MessageBroker.Default.Receive<(NakamaFxxker fxxker, long touchUnitId1, long touchUnitId2)>()
        .Subscribe(x =>
        {
            OnBeKilled(x.fxxker, x.touchUnitId1, x.touchUnitId2);
        });

        reviveDisposable = MessageBroker.Default.Receive<(string type, NakamaFxxker fxxker)>()
        .Subscribe(x =>
        {
            if ("Revive".Equals(x.type))
            {
                OnRevive(x.fxxker);
            }
        });
    }

    public virtual void OnBeKilled(NakamaFxxker fxxker, long touchUnitId1, long touchUnitId2)
    {

    }

    public virtual void OnRevive(NakamaFxxker fxxker)
    {

    }

    void OnDestroy()
    {
        Debug.Log("Mode OnDestroy");
        if (killDisposable != null)
        {
            killDisposable.Dispose();
        }

        if (reviveDisposable != null)
        {
            reviveDisposable.Dispose();
        }
    }
}
