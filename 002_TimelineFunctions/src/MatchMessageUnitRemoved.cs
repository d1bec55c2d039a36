/*
 * Destroys the local game object of the named unit, if that unit is registered.
 */
using MessagePack;
using Nakama;
using UnityEngine;

[MessagePackObject]
public class MatchMessageUnitRemoved : MatchMessage
{
    public override void OnInvoke(IUserPresence userPresence)
    {
        if (unit)
        {
            Object.Destroy(unit.gameObject);
        }
    }
}
