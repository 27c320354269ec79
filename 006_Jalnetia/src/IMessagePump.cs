namespace Jalnetia
{
    /// <summary>
    /// Interface for classes that need regular calls to execute.
    /// </summary>
    public interface IMessagePump
    {
        /// <summary>
        /// Starts message pump execution.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop message pump execution.
        /// </summary>
        void Stop();
    }
}
