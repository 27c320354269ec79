using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// A mouse of an input system.
    /// </summary>
    public interface IMouseDevice
    {
        /// <summary>
        /// Raised when the mouse moves or its wheel turns.
        /// </summary>
        event EventHandler<MouseKeyboardEventData> MouseMoveEvent;
    }
}
