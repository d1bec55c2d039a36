/*
 * Spawns a unit by loading the prefab at prefabPath from Resources and placing it at pos. Its Unit
 * component is then tagged with this message, the unit id and the owner, and its scripts receive
 * OnSpawn with args.
 */
using MessagePack;
using Nakama;
using UnityEngine;
using System;

[MessagePackObject]
public class MatchMessageUnitSpawned : MatchMessage
{
    [Key(2)] public string ownerId;
    [Key(3)] public string prefabPath;
    [Key(4)] public Vector3 pos;
    [Key(5)] public object[] args;

    public override void OnInvoke(IUserPresence userPresence)
    {
        Debug.Log("MatchMessageUnitSpawned.OnInvoke:" + ownerId + "," + unitId);

        // A null presence marks a replay from a units snapshot, and in that case an id that is
        // already registered is skipped to avoid a duplicate. Messages with a presence spawn
        // without this check.
        if (userPresence == null && UnitsManager.Instance.ContainsUnits(unitId))
        {
            Debug.LogWarning("[UpdateSpawned]alreadly has units:" + unitId);
            return;
        }

        var unit = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath), pos, Quaternion.identity).GetOrAddComponent<Unit>();
        // Keeping the message on the unit lets UnitsManager resend it in later snapshots.
        unit.matchMessageSpawned = this;
        unit.unitId = unitId;
        unit.ownerId = ownerId;
        unit.SendMessage("OnSpawn", args, SendMessageOptions.DontRequireReceiver);
    }
}
