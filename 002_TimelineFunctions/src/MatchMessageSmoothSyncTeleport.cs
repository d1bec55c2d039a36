/*
 * Turns a teleport message into a teleport state queued on the unit's SmoothSyncNakama. The state
 * starts as a copy of the component's current state, then takes the sent position, rotation and
 * owner timestamp and is flagged as a teleport.
 */
using MessagePack;
using Nakama;
using Smooth;
using UnityEngine;

[MessagePackObject]
public class MatchMessageSmoothSyncTeleport : MatchMessage
{
    [Key(2)] public Vector3 position;
    [Key(3)] public Vector3 rotation;
    [Key(4)] public Vector3 scale;
    [Key(5)] public float tempOwnerTime;

    public override void OnInvoke(IUserPresence userPresence)
    {

        if (unit)
        {
            Debug.Log("MatchMessageSmoothSyncTeleport");

            var smoothSync = unit.GetComponent<SmoothSyncNakama>();
            var teleportState = new StateNakama();
            teleportState.copyFromSmoothSync(smoothSync);
            teleportState.position = position;
            // Rotation travels as Euler angles in degrees and is converted to a quaternion here.
            teleportState.rotation = Quaternion.Euler(rotation);
            teleportState.ownerTimestamp = tempOwnerTime;
            teleportState.teleport = true;
            smoothSync.addTeleportState(teleportState);
        }
    }
}
