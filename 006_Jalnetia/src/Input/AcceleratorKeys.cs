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
        Ctrl = 1
    }
}
