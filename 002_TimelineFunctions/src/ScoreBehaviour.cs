/*
 * Per-player score record. PublishScore sends the component itself on UniRx's
 * MessageBroker.Default to ScoreBehaviour subscribers.
 */
using UniRx;
using UnityEngine;

public class ScoreBehaviour : MonoBehaviour {

    public string userId;
    public string displayName;
    public int score;
    public int kill;
    public int rank;
    public bool isLocalPlayer;

    public void PublishScore() {
        MessageBroker.Default.Publish(this);
    }

    /// <summary>
    /// Example: P1[abc]:120,3,2 is name, id, score, kill, rank.
    /// </summary>
    public override string ToString() {
        return $"{displayName}[{userId}]:{score},{kill},{rank}";
    }
}
