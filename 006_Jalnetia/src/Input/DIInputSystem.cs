// Stand-in for the DirectInput keyboard, mouse and joystick: see InputSystem. A desktop has a
// keyboard and a mouse, so those two are connected from the start; a joystick is reported only
// once one is connected.
using Jalnetia.Timing;

namespace Jalnetia.Input
{
    /// <summary>
    /// The input system of the DirectInput keyboard, mouse and joystick.
    /// </summary>
    public class DIInputSystem : InputSystem<DIInputSystem>
    {
        static DIInputSystem()
        {
            Connect("keyboard");
            Connect("mouse");
        }

        public static new DIInputSystem Create(Timer aTimer)
        {
            return InputSystem<DIInputSystem>.Create(aTimer);
        }
    }
}
