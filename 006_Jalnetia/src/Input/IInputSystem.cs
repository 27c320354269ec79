using System.Collections;

namespace Jalnetia.Input
{
    /// <summary>
    /// A set of input devices that is polled once a simulation step.
    /// </summary>
    public interface IInputSystem
    {
        /// <summary>
        /// The devices of one type, such as "keyboard", "mouse", "joystick" or "spacemouse".
        /// </summary>
        IList GetDevices(string aDeviceType);

        /// <summary>
        /// Polls the devices and raises their events.
        /// </summary>
        void Update();

        void SetFullscreen(bool aFullscreen);

        void OnLostFocus();

        void OnSetFocus();
    }
}
