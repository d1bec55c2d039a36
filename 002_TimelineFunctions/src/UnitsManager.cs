/*
 * Registry of live units keyed by id, plus, for each unit, the latest saved message of each type.
 * Units enter through AddUnit and leave when their OnUnitDestroy event fires. Leaving drops their
 * saved messages, and for locally owned units it also tells other players to remove them.
 * GetMatchMessageUnitsUpdated packs the spawn and saved messages of units that are local or
 * unowned into one snapshot for replay.
 */
using MessagePack;
using System.Collections.Generic;
using Smooth;
using UnityEngine;

public class UnitsManager : Singleton<UnitsManager>
{
    private Dictionary<long, Unit> unitsDictionary = new Dictionary<long, Unit>();
    private Dictionary<long, Dictionary<MatchMessageType, MatchMessagePack>> unitsMessagePacksDictionary = new Dictionary<long, Dictionary<MatchMessageType, MatchMessagePack>>();

    public long NewUnitId()
    {
        var result = GameUtil.NewGuidLong();
        // Each of the four checks draws a new id if the current one is taken. If all four collide,
        // the fifth id drawn is returned without a check.
        for (int i = 0; i < 4; i++)
        {
            if (unitsDictionary.ContainsKey(result))
            {
                result = GameUtil.NewGuidLong();
            }
            else
                return result;
        }

        return result;
    }

    public void AddUnit(string ownerId, long unitId, Unit unit)
    {
        Unit ownerUnit;
        // On a duplicate id, the registered unit is kept and the new unit is neither given ids nor
        // subscribed; only a warning is logged.
        if (!unitsDictionary.TryGetValue(unitId, out ownerUnit))
        {
            unit.unitId = unitId;
            unit.ownerId = ownerId;
            unitsDictionary[unitId] = unit;
            // This subscription ties removal from the registry to the unit's destroy event.
            unit.OnUnitDestroy += RemoveUnit;
        }
        else
        {
            Debug.LogWarning("already has unit:" + unitId);
        }
    }

    public bool ContainsUnits(long unitId)
    {
        return unitsDictionary.ContainsKey(unitId);
    }

    public Unit GetUnit(long unitId)
    {
        Unit unit;
        if (unitsDictionary.TryGetValue(unitId, out unit))
        {
            return unit;
        }
        return null;
    }

    private void RemoveUnit(Unit unit)
    {
        // Only the local owner announces the removal, so other players destroy their copies
        // through MatchMessageUnitRemoved.
        if (unit.isMine)
        {
            MatchCommunicationManager.Instance.SendMatchStateMessage(new MatchMessageUnitRemoved
            {
                unitId = unit.unitId
            }, MatchMessageTargetType.Others);
        }

        Dictionary<MatchMessageType, MatchMessagePack> dictionary;
        // Saved messages are dropped only if the unit was still registered.
        if (unitsDictionary.Remove(unit.unitId))
        {
            if (unitsMessagePacksDictionary.TryGetValue(unit.unitId, out dictionary))
            {
                dictionary.Clear();
                unitsMessagePacksDictionary.Remove(unit.unitId);
            }
        }
    }
    public void RemovePlayerUnit(string ownerId)
    {
        // Matching units are collected first, so no object is destroyed while the dictionary is
        // being enumerated.
        List<Unit> units = new List<Unit>();
        foreach (var unit in unitsDictionary.Values)
        {
            if (unit.ownerId == ownerId)
            {
                units.Add(unit);
            }
        }
        foreach (var item in units)
        {
            Destroy(item.gameObject);
        }
        units.Clear();
    }
    public void RemoveAllPlayerUnits()
    {
        List<Unit> units = new List<Unit>();
        foreach (var unit in unitsDictionary.Values)
        {
        }
        foreach (var item in units)
        {
            Destroy(item.gameObject);
        }
        units.Clear();
    }
    /// <summary>
    /// Keeps one pack per opCode per unit; for example, two saved score messages for the same unit
    /// leave only the second.
    /// </summary>
    public void SaveUnitMatchMessage(long unitId, MatchMessageType opCode, byte[] bytes)
    {
        Dictionary<MatchMessageType, MatchMessagePack> dictionary;
        if (!unitsMessagePacksDictionary.TryGetValue(unitId, out dictionary))
        {
            dictionary = new Dictionary<MatchMessageType, MatchMessagePack>();
            unitsMessagePacksDictionary[unitId] = dictionary;
        }
        var msgPack = new MatchMessagePack(opCode, bytes);
        dictionary[opCode] = msgPack;
    }

    public MatchMessageUnitsUpdated GetMatchMessageUnitsUpdated()
    {
        var msg = new MatchMessageUnitsUpdated();

        List<MatchMessageUnitSpawned> spawnMessages = new List<MatchMessageUnitSpawned>();
        List<MatchMessagePack> saveMessages = new List<MatchMessagePack>();

        foreach (var unit in unitsDictionary.Values)
        {
            // Only units that are not destroyed and are either owned here or have no owner go into
            // the snapshot.
            if (!unit.IsDestroyed && (unit.isMine || string.IsNullOrEmpty(unit.ownerId)))
            {
                var spawnedMatchMessage = unit.matchMessageSpawned;
                if (spawnedMatchMessage != null)
                {
                    // The stored spawn message is updated in place, so a replay spawns the unit
                    // where it is now rather than where it first appeared.
                    spawnedMatchMessage.pos = unit.transform.position;
                    spawnMessages.Add(spawnedMatchMessage);
                }

                Dictionary<MatchMessageType, MatchMessagePack> dictionary;
                if (unitsMessagePacksDictionary.TryGetValue(unit.unitId, out dictionary))
                {
                    foreach (var item in dictionary.Values)
                    {
                        saveMessages.Add(item);
                    }
                }
            }
        }

        // Spawns come before saved messages in the snapshot, and MatchMessageUnitsUpdated replays
        // them in that order.
        msg.spawnList = spawnMessages;
        msg.saveList = saveMessages;
        return msg;
    }
}
