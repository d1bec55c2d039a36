/*
 * Copies a score and kill count onto a unit's ScoreBehaviour and publishes them, doing nothing if
 * the unit isn't registered or lacks that component.
 */
using MessagePack;
using Nakama;
using UnityEngine;

[MessagePackObject]
public class MatchMessageSetScore : MatchMessage
{
    [Key(2)] public int score;
    [Key(3)] public int kill;

    public override void OnInvoke(IUserPresence userPresence)
    {
        if (unit)
        {
            var scoreBehaviour = unit.GetComponent<ScoreBehaviour>();
            if (scoreBehaviour)
            {
                // The received totals replace the local values rather than being added to them.
                scoreBehaviour.score = score;
                scoreBehaviour.kill = kill;
                scoreBehaviour.PublishScore();
            }
        }
    }
}
