/*
 * Pushes a 3D rigidbody on the ground plane from joystick input.
 */
using UnityEngine;

public class JoystickPlayerExample : MonoBehaviour
{
    public float speed;
    public VariableJoystick variableJoystick;
    public Rigidbody rb;

    public void FixedUpdate()
    {
        // Vertical maps to world z and horizontal to world x.
        Vector3 direction = Vector3.forward * variableJoystick.Vertical + Vector3.right * variableJoystick.Horizontal;
        // Scaling by fixedDeltaTime makes speed the velocity gained per second of held input. For
        // example, speed 10 at full right adds 0.2 per step at a 0.02 s step.
        rb.AddForce(direction * speed * Time.fixedDeltaTime, ForceMode.VelocityChange);
    }
}
