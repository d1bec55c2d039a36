using System.IO;
using UnityEngine;

namespace Smooth
{
    /// <summary>
    /// A state with the SmoothSyncNakama it belongs to, written to and read from the bytes of
    /// MatchMessageFxxkerUpdated.
    /// </summary>
    public class NetworkStateNakama
    {
        public SmoothSyncNakama smoothSync;
        public StateNakama state = new StateNakama();

        /// <summary>
        /// Writes ten floats (40 bytes) in the exact order Deserialize reads them; adding or moving
        /// a field must change both.
        /// </summary>
        public void Serialize(BinaryWriter writer, Unit unit)
        {
            writer.Write(state.ownerTimestamp);
            writer.Write(state.position.x);
            writer.Write(state.position.y);
            writer.Write(state.position.z);
            writer.Write(state.rotation.x);
            writer.Write(state.rotation.y);
            writer.Write(state.rotation.z);
            writer.Write(state.rotation.w);
            // Only x and y are sent, because velocity is a 2D rigidbody's velocity.
            writer.Write(state.velocity.x);
            writer.Write(state.velocity.y);
        }

        public void Deserialize(BinaryReader reader, Unit unit)
        {
            // smoothSync comes from the receiving unit, not from the bytes.
            smoothSync = unit.GetComponent<SmoothSyncNakama>();
            state.ownerTimestamp = reader.ReadSingle();
            // C# evaluates arguments left to right, so the reads fill x, y and z in written order.
            state.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            state.rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            state.velocity = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }
    }
}
