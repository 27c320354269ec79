using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// A 3D mouse of an input system.
    /// </summary>
    public interface ISpaceMouseDevice
    {
        /// <summary>
        /// Raised when the cap is pushed, pulled or turned.
        /// </summary>
        event EventHandler<SpacemouseEventData> SpacemouseMoveEvent;

        /// <summary>
        /// Raised when a button is pressed.
        /// </summary>
        event EventHandler<SpacemouseEventData> SpacemousePressEvent;
    }
}
