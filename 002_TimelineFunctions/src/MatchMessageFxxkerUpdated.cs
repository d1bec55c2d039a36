/*
 * Applies a unit's input vector to its NakamaFxxker component. When sync bytes are present, it
 * decodes them into a fresh network state for that unit and passes that state to the state's own
 * smooth-sync component.
 */
using Smooth;
using UnityEngine;
using MessagePack;
using Nakama;
using System.IO;

[MessagePackObject]
public class MatchMessageFxxkerUpdated : MatchMessage
{
    [Key(2)] public Vector2 input;
    [Key(3)] public byte[] smoothSync;

    public override void OnInvoke(IUserPresence userPresence)
    {
        if (unit)
        {
            var fxxker = unit.GetComponent<NakamaFxxker>();
            if (fxxker.fxxker)
            {
                fxxker.fxxker.SetInput(input);
            }
            // A null or empty smoothSync skips the state update, so a message can carry input
            // alone.
            if (smoothSync != null && smoothSync.Length > 0)
            {
                var networkState = new NetworkStateNakama();
                var reader = new BinaryReader(new MemoryStream(smoothSync));
                networkState.Deserialize(reader, unit);
                networkState.smoothSync.needSmoothSync = true;
                networkState.smoothSync.OnSync(networkState);
            }
        }
    }
}
