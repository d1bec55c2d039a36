/*
 * Waiting popup whose label gets animated trailing dots. Enabling it starts an endless DOTween
 * sequence that calls ChangeText every half second and listens for game events. StartGame,
 * GameOver, EnterLobby, MatchUpError or Disconnect hides the popup. Disabling it kills the
 * sequence and drops the listener.
 */
using UnityEngine;
using Doozy.Engine;
using Doozy.Engine.UI;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class UINetworkTips : MonoBehaviour {
    public UIPopup popup;
    public Text text;

    public Sequence tickerSequence;

    public string baseText;
    public int index = -1;

    private void Awake() {
        popup = GetComponent<UIPopup>();
        // The animated label is the popup's first label.
        text = popup.Data.Labels[0].GetComponent<Text>();

    }

    private void OnEnable() {
        tickerSequence = CreateTickerSequence();
        Message.AddListener<GameEventMessage>(OnMessage);
    }

    private void OnDisable() {
        if (tickerSequence != null) {
            tickerSequence.Kill(false);
        }

        Message.RemoveListener<GameEventMessage>(OnMessage);
    }

    private void OnMessage(GameEventMessage message) {
        if ("StartGame".Equals(message.EventName) || "GameOver".Equals(message.EventName) || "EnterLobby".Equals(message.EventName) || "MatchUpError".Equals(message.EventName) || "Disconnect".Equals(message.EventName)) {
            popup.Hide();
        }
    }


    public Sequence CreateTickerSequence() {
        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(ChangeText);
        sequence.AppendInterval(0.5f);
        sequence.SetLoops(-1);
        sequence.SetAutoKill();
        return sequence;
    }


    /// <summary>
    /// Adds one more dot to the popup's text on each call, up to three, then starts over.
    /// </summary>
    public void ChangeText() {
        // A negative index marks the first call, which captures the label text as the base. After
        // that, index stays in the range 0 to 3.
        if (index < 0) {
            baseText = text.text;
        }
        // Cycles 0, 1, 2, 3, 0, so the label shows zero to three dots.
        index = (index + 1) % 4;
        text.text = baseText + new string('.', index);
    }
}
