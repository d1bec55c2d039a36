// Stand-in for Unity's 2D physics components and Rigidbody: data only, no simulation.
using System;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float mass { get; set; } = 1;
        public Vector2 velocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1;
    }

    public class Collider2D : Behaviour
    {
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] _points = new Vector2[0];

        // Copied both ways, as Unity does.
        public Vector2[] points
        {
            get => (Vector2[])_points.Clone();
            set => _points = (Vector2[])value.Clone();
        }
    }

    [Serializable]
    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    [Serializable]
    public struct JointTranslationLimits2D
    {
        public float min;
        public float max;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
    }

    // jointAngle is what the physics engine would report; nothing simulates it, so callers may set a pose.
    public class HingeJoint2D : Joint2D
    {
        public JointMotor2D motor { get; set; }
        public bool useMotor { get; set; }
        public float jointAngle { get; set; }
    }

    // jointTranslation is what the physics engine would report; callers may set a pose.
    public class SliderJoint2D : Joint2D
    {
        public JointMotor2D motor { get; set; }
        public JointTranslationLimits2D limits { get; set; }
        public float jointTranslation { get; set; }
    }

    public static class Physics2D
    {
        // Nothing simulates contacts, so there is nothing to filter.
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { }
    }

    // What the physics engine passes to OnCollisionEnter2D; the sender builds it with the collider hit.
    public class Collision2D
    {
        readonly Collider2D collider;

        public Collision2D(Collider2D collider) => this.collider = collider;

        public GameObject gameObject => collider.gameObject;
    }

    // The one mode the game uses.
    public enum ForceMode { VelocityChange = 2 }

    // No simulation: the velocity change is applied at once.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }
}
