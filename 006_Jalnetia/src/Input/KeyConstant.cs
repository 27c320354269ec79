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
        KP_0
    }
}
