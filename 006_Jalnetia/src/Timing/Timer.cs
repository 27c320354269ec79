using System;

namespace Jalnetia.Timing
{
    /// <summary>
    /// Reads simulation time from a Clock, counted from the moment the timer was made.
    /// </summary>
    public class Timer : IDisposable
    {
        private Clock m_clock;
        private readonly double m_start;

        public Timer(Clock clock)
        {
            if (clock == null)
            {
                throw new ArgumentNullException("clock");
            }
            m_clock = clock;
            m_start = clock.Time;
        }

        /// <summary>
        /// Simulation seconds since the timer was made.
        /// </summary>
        public double Time
        {
            get { return m_clock.Time - m_start; }
        }

        /// <summary>
        /// The duration of the last simulation frame, in seconds.
        /// </summary>
        public double FrameDuration
        {
            get { return m_clock.FrameDuration; }
        }

        public void Dispose()
        {
            m_clock = null;
        }
    }
}
