namespace Jalnetia.Timing
{
    /// <summary>
    /// An object that renews its timestamp on every change.
    /// </summary>
    public interface ITimestamped
    {
        /// <summary>
        /// The timestamp of the last change.
        /// </summary>
        Timestamp Timestamp { get; }
    }
}
