namespace Jalnetia.RunStateSystem
{
    /// <summary>
    /// RunState indicates running state of service.
    /// </summary>
    public enum RunState
    {
        /// <summary>
        /// Service is not running.
        /// </summary>
        Stopped,

        /// <summary>
        /// Service is paused.
        /// </summary>
        Paused,

        /// <summary>
        /// Service is running.
        /// </summary>
        Started
    }
}
