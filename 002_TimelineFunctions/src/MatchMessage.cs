/*
 * Declares the opcodes used for match state, the four delivery targets, and the struct that binds
 * one opcode to its message class and its receive handler.
 */
using Nakama;
using System;
using UnityEngine;

public enum MatchMessageType
{
    /// <summary>
    /// The values are implicit, 0 to 5 in this order. They travel as the socket opcode, so
    /// reordering changes what peers decode.
    /// </summary>
    UnitSpawned,
    UnitRemoved,
    UnitsUpdated,
    FxxkerUpdated,
    SmoothSyncTeleport,
    SetScore,
}

public enum MatchMessageTargetType
{
    All,
    AllSaved,
    Others,
    OthersSaved,
}

public struct MatchMessageStruct
{
    public MatchMessageType matchMessageType;
    public Type messageType;
    public System.Action<byte[], IUserPresence> action;

    public MatchMessageStruct(MatchMessageType matchMessageType, Type messageType, System.Action<byte[], IUserPresence> action)
    {
        this.matchMessageType = matchMessageType;
        this.messageType = messageType;
        this.action = action;
    }
}
