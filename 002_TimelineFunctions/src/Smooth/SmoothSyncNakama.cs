using UnityEngine;

namespace Smooth
{
    /// <summary>
    /// Syncs a fighter's transform: the controlling client snapshots it for NakamaFxxker to send at
    /// its send rate; the others apply what they receive.
    /// </summary>
    public class SmoothSyncNakama : MonoBehaviour
    {
        public bool needSmoothSync;
        public Rigidbody2D rb;
        private NakamaFxxker fxxker;
        private float lastStateTime;

        void Awake()
        {
            rb = GetComponent<Rigidbody2D>();
            fxxker = GetComponent<NakamaFxxker>();
        }

        void Update()
        {
            // Only the controlling client snapshots; a sendRate of 0 or less stops sending and
            // keeps the division from running.
            if (fxxker.unit.isMine && fxxker.sendRate > 0 && Time.time - lastStateTime >= 1 / fxxker.sendRate)
            {
                lastStateTime = Time.time;
                var networkState = new NetworkStateNakama { smoothSync = this };
                networkState.state.copyFromSmoothSync(this);
                // The snapshot is handed over; needSendState marks it for NakamaFxxker to send.
                fxxker.sendingTempState = networkState;
                fxxker.needSendState = true;
            }
        }

        public void OnSync(NetworkStateNakama networkState)
        {
            // A received state applies once per setting of needSmoothSync; later ones are dropped
            // until it is set again.
            if (!needSmoothSync)
            {
                return;
            }
            needSmoothSync = false;
            ApplyState(networkState.state);
        }

        /// <summary>
        /// Tells the other clients to move this unit without blending.
        /// </summary>
        public void teleport()
        {
            // Only the others get it, since this client already stands at this transform.
            GetComponent<Unit>().SendMatchStateMessage(new MatchMessageSmoothSyncTeleport
            {
                position = transform.position,
                rotation = transform.rotation.eulerAngles,
                scale = transform.localScale,
                tempOwnerTime = Time.time
            }, MatchMessageTargetType.Others);
        }

        public void addTeleportState(StateNakama state)
        {
            // A teleport lands with zero velocity, so the body does not carry old motion.
            state.velocity = Vector2.zero;
            ApplyState(state);
        }

        void ApplyState(StateNakama state)
        {
            transform.position = state.position;
            transform.rotation = state.rotation;
            // Unity's bool test skips a missing or destroyed Rigidbody2D.
            if (rb)
            {
                rb.velocity = state.velocity;
            }
        }
    }
}
