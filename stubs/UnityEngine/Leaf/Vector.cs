// Stand-in for Unity's UnityEngine.Vector2 and Vector3 (MessagePack arrays of their floats, as MessagePack's Unity support writes them).
using System;
using MessagePack;

namespace UnityEngine
{
    [MessagePackObject]
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        [Key(0)] public float x;
        [Key(1)] public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        [IgnoreMember] public static Vector2 zero => new Vector2(0, 0);
        [IgnoreMember] public float sqrMagnitude => x * x + y * y;
        [IgnoreMember] public float magnitude => MathF.Sqrt(sqrMagnitude);
        [IgnoreMember] public Vector2 normalized
        {
            get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public bool Equals(Vector2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is Vector2 v && Equals(v);
        /// <summary>
        /// Unlike Unity's fixed formula over the components' hashes, HashCode.Combine is seeded per
        /// process, so these hashes differ from run to run; the same holds for Vector3 below.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    [MessagePackObject]
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        [Key(0)] public float x;
        [Key(1)] public float y;
        [Key(2)] public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        [IgnoreMember] public static Vector3 zero => new Vector3(0, 0, 0);
        [IgnoreMember] public static Vector3 one => new Vector3(1, 1, 1);
        [IgnoreMember] public static Vector3 up => new Vector3(0, 1, 0);
        [IgnoreMember] public static Vector3 forward => new Vector3(0, 0, 1);
        [IgnoreMember] public static Vector3 right => new Vector3(1, 0, 0);
        [IgnoreMember] public float sqrMagnitude => x * x + y * y + z * z;
        [IgnoreMember] public float magnitude => MathF.Sqrt(sqrMagnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public bool Equals(Vector3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }
}
