/// <summary>
/// Event priority class.
/// </summary>
namespace Jalnetia
{
    /// <summary>
    /// Event priority holder.
    /// </summary>
    public struct EventPriority
    {
        /// <summary>
        /// High priority
        /// </summary>
        public const int High = -10000;

        /// <summary>
        /// Above normal priority.
        /// </summary>
        public const int AboveNormal = -5000;

        /// <summary>
        /// Normal priority.
        /// </summary>
        public const int Normal = 0;

        /// <summary>
        /// Below normal priority.
        /// </summary>
        public const int BelowNormal = 5000;

        /// <summary>
        /// Low priority.
        /// </summary>
        public const int Low = 10000;
    }
}
