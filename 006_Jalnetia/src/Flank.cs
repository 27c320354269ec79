/// <summary>
/// Flank class.
/// </summary>
namespace Jalnetia
{
    /// <summary>
    /// Flank class.
    /// </summary>
    public enum Flank
    {
        /// <summary>
        /// Up
        /// </summary>
        Up,
        /// <summary>
        /// Down
        /// </summary>
        Down
    }
}
