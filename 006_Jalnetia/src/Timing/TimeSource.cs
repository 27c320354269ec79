using System;
using System.Diagnostics;

namespace Jalnetia.Timing
{
    /// <summary>
    /// Real time: the seconds that have passed since the source was created.
    /// </summary>
    public class TimeSource : IDisposable
    {
        private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Seconds since creation; it stops advancing once the source is disposed.
        /// </summary>
        public double Time
        {
            get { return m_stopwatch.Elapsed.TotalSeconds; }
        }

        public void Dispose()
        {
            m_stopwatch.Stop();
        }
    }
}
