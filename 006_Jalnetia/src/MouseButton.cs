/// <summary>
/// Mouse button class.
/// </summary>
namespace Jalnetia
{
    /// <summary>
    /// Mouse button enum.
    /// </summary>
    public enum MouseButton
    {
        /// <summary>
        /// No button.
        /// </summary>
        None,

        /// <summary>
        /// Left mouse button.
        /// </summary>
        Left,

        /// <summary>
        /// Middle mouse button.
        /// </summary>
        Middle,

        /// <summary>
        /// Right mouse button.
        /// </summary>
        Right
    }
}
