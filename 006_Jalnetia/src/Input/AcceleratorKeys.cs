using System;

namespace Jalnetia.Input
{
    /// <summary>
    /// Modifier keys held down with a key; several may be combined.
    /// </summary>
    [Flags]
    public enum AcceleratorKeys
    {
        /// <summary>
        /// No modifier key.
        /// </summary>
        None = 0,

        /// <summary>
        /// The control key.
        /// </summary>
        Ctrl = 1,

        /// <summary>
        /// The shift key.
        /// </summary>
        Shift = 2,

        /// <summary>
        /// The alt key.
        /// </summary>
        Alt = 4
    }
}
