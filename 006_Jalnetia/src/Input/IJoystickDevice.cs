namespace Jalnetia.Input
{
    /// <summary>
    /// A joystick of an input system.
    /// </summary>
    public interface IJoystickDevice
    {
    }
}
