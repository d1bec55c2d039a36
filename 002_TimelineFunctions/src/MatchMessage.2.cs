/*
 * Base type for match messages carried as MessagePack bytes: keys 0 and 1 hold the save flag and
 * unit id, and the subclasses here add their fields from key 2 up. GetDeserializeAction builds one
 * handler per message type that decodes the bytes, stores them for the unit when isSave is set,
 * and then runs OnInvoke.
 */
using MessagePack;
using Nakama;
using System;
using UnityEngine;


[MessagePackObject]
public abstract class MatchMessage
{
    /// <summary>
    /// 是否可保存
    /// </summary>
    [Key(0)] public bool isSave;
    [Key(1)] public long unitId;

    /// <summary>
    /// Looked up on every access; null when no unit with unitId is registered.
    /// </summary>
    [IgnoreMember]
    public Unit unit { get { return UnitsManager.Instance.GetUnit(unitId); } }
    public static T Deserialize<T>(byte[] bytes)
    {
        return MessagePackSerializer.Deserialize<T>(bytes);
    }

    public static byte[] Serialize<T>(T obj)
    {
        return MessagePackSerializer.Serialize(obj);
    }

    public virtual void OnInvoke(IUserPresence userPresence)
    {

    }

    public static Action<byte[], IUserPresence> GetDeserializeAction<T>(MatchMessageType opCode) where T : MatchMessage
    {
        return (bytes, userPresence) =>
        {
            T matchMessage = Deserialize<T>(bytes);
            if (matchMessage.isSave)
            {
                // The raw bytes are stored by unit and opCode, so a newer saved message of the
                // same type replaces the older one.
                UnitsManager.Instance.SaveUnitMatchMessage(matchMessage.unitId, opCode, bytes);
            }
            matchMessage.OnInvoke(userPresence);
        };
    }
}
