/// <summary>
/// Click type.
/// </summary>
namespace Jalnetia
{
    /// <summary>
    /// Click type enum.
    /// </summary>
    public enum ClickType
    {
        /// <summary>
        /// It's a single click.
        /// </summary>
        SingleClick,

        /// <summary>
        /// It's a double click.
        /// </summary>
        DoubleClick
    }
}
