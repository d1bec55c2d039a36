// Stand-in for Unity's 2D physics components and Rigidbody: data only, no simulation.
using System;
using System.Collections.Generic;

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

    public class AnchoredJoint2D : Joint2D
    {
    }

    // jointAngle is what the physics engine would report; nothing simulates it, so callers may set a pose.
    public class HingeJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor { get; set; }
        public bool useMotor { get; set; }
        public float jointAngle { get; set; }
    }

    // jointTranslation is what the physics engine would report; callers may set a pose.
    public class SliderJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor { get; set; }
        public JointTranslationLimits2D limits { get; set; }
        public float jointTranslation { get; set; }
    }

    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => ignored.Contains((collider1, collider2));
    }

    // What the physics engine passes to OnCollisionEnter2D; the sender builds it with the collider hit.
    public class Collision2D
    {
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;

        public Collision2D(Collider2D collider)
        {
            this.collider = collider;
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    // No simulation: a force changes the velocity as one fixed step would.
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }
}
