namespace Jalnetia.Input
{
    /// <summary>
    /// The modes a window can be shown in.
    /// </summary>
    public enum WindowMode
    {
        /// <summary>
        /// A window of its own size.
        /// </summary>
        Window,

        /// <summary>
        /// The window covers the whole screen.
        /// </summary>
        FullScreen
    }
}
