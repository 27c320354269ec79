namespace Jalnetia.Input
{
    /// <summary>
    /// Keys that an input system reports in its keyboard events.
    /// </summary>
    public enum KeyConstant
    {
        /// <summary>
        /// Key 0 on the numeric keypad.
        /// </summary>
        KP_0,

        /// <summary>
        /// Keys 1 to 9 on the numeric keypad.
        /// </summary>
        KEY_SP_KP1,
        KEY_SP_KP2,
        KEY_SP_KP3,
        KEY_SP_KP4,
        KEY_SP_KP5,
        KEY_SP_KP6,
        KEY_SP_KP7,
        KEY_SP_KP8,
        KEY_SP_KP9,

        /// <summary>
        /// The space bar.
        /// </summary>
        Space,

        /// <summary>
        /// Letter keys.
        /// </summary>
        d,
        t,

        /// <summary>
        /// Function keys.
        /// </summary>
        F2,
        F12,

        /// <summary>
        /// The left and right Windows keys and the context menu key.
        /// </summary>
        LeftMeta,
        RightMeta,
        Menu
    }
}
