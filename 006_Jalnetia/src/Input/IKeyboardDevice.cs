using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// A keyboard of an input system.
    /// </summary>
    public interface IKeyboardDevice
    {
        /// <summary>
        /// Raised when a key is pressed.
        /// </summary>
        event EventHandler<MouseKeyboardEventData> KeyboardPressEvent;

        /// <summary>
        /// Raised when a key is released.
        /// </summary>
        event EventHandler<MouseKeyboardEventData> KeyboardReleaseEvent;
    }
}
