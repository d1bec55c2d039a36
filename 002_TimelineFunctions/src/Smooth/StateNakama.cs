using UnityEngine;

namespace Smooth
{
    /// <summary>
    /// One snapshot of a synced transform.
    /// </summary>
    public class StateNakama
    {
        public float ownerTimestamp;
        public Vector3 position;
        public Quaternion rotation;
        public Vector2 velocity;
        public bool teleport;

        public void copyFromSmoothSync(SmoothSyncNakama smoothSync)
        {
            // Stamped with the owner's Time.time, not a shared clock.
            ownerTimestamp = Time.time;
            position = smoothSync.transform.position;
            rotation = smoothSync.transform.rotation;
            // A unit without a Rigidbody2D reports zero velocity.
            velocity = smoothSync.rb ? smoothSync.rb.velocity : Vector2.zero;
        }
    }
}
