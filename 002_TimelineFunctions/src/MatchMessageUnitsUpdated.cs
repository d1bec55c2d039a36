/*
 * Replays a units snapshot. Each spawn message runs with a null presence, so already-known units
 * are skipped, and then each saved message goes back through the match receive handler.
 */
using MessagePack;
using Nakama;
using System.Collections.Generic;

[MessagePackObject]
public class MatchMessageUnitsUpdated : MatchMessage
{
    [Key(2)] public IList<MatchMessageUnitSpawned> spawnList;
    [Key(3)] public IList<MatchMessagePack> saveList;

    public override void OnInvoke(IUserPresence userPresence)
    {
        foreach (var item in spawnList)
        {
            // Spawns run first so that the saved messages find their units registered.
            item.OnInvoke(null);
        }
        foreach (var item in saveList)
        {
            MatchCommunicationManager.Instance.ReceiveMatchStateHandle(item.opCode, item.message, null);
        }
    }
}
