// Replaces the Joystick Pack's VariableJoystick, in its default fixed mode (nothing switches it).
public class VariableJoystick : Joystick
{
}
