namespace Jalnetia
{
    /// <summary>
    /// IJob represents job that can be used with async job execution.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// Executes job.
        /// </summary>
        void Execute();
    }
}
