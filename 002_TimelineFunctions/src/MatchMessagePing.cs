/*
 * Carries a user id and a ping value; receiving it does nothing because OnInvoke is empty.
 */
using UnityEngine;
using MessagePack;
using Nakama;

[MessagePackObject]
public class MatchMessagePing : MatchMessage
{
    [Key(2)] public string userId;
    [Key(3)] public int ping;

    public override void OnInvoke(IUserPresence userPresence)
    {
    }
}
