/*
 * Relies entirely on the Joystick base class, adding no members of its own.
 */
using UnityEngine;

public class FixedJoystick : Joystick
{
}
