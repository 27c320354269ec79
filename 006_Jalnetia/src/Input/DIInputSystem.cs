// Stand-in for the DirectInput keyboard, mouse and joystick: see InputSystem. It reports no device
// unless one is connected.
namespace Jalnetia.Input
{
    /// <summary>
    /// The input system of the DirectInput keyboard, mouse and joystick.
    /// </summary>
    public class DIInputSystem : InputSystem<DIInputSystem>
    {
    }
}
