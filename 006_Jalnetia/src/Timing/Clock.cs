using System;

namespace Jalnetia.Timing
{
    /// <summary>
    /// Simulation time, advanced by Update from a TimeSource. Each frame adds the mean of the last
    /// few frame durations, each cut to a longest duration, so a stall or a pause does not make
    /// the simulation jump.
    /// </summary>
    public class Clock : IDisposable
    {
        private TimeSource m_source;
        private double m_lastSourceTime;
        private double m_time;
        private double m_frameDuration;
        private double[] m_durations = new double[1];
        private int m_count;
        private int m_next;
        private double m_maxFrameDuration = double.MaxValue;

        public Clock(TimeSource source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            m_source = source;
            m_lastSourceTime = source.Time;
        }

        /// <summary>
        /// Sets the number of frames whose durations are averaged and the longest duration one
        /// frame may count; the frames measured so far are dropped.
        /// </summary>
        public void SetFiltering(int frameCount, double maxFrameDuration)
        {
            if (frameCount < 1)
            {
                throw new ArgumentOutOfRangeException("frameCount");
            }
            m_durations = new double[frameCount];
            m_count = 0;
            m_next = 0;
            m_maxFrameDuration = maxFrameDuration;
        }

        /// <summary>
        /// Takes the time passed since the last update as one frame and advances Time.
        /// </summary>
        public void Update()
        {
            double sourceTime = m_source.Time;
            double duration = System.Math.Min(sourceTime - m_lastSourceTime, m_maxFrameDuration);
            m_lastSourceTime = sourceTime;

            m_durations[m_next] = duration;
            m_next = (m_next + 1) % m_durations.Length;
            m_count = System.Math.Min(m_count + 1, m_durations.Length);

            double sum = 0.0;
            for (int i = 0; i < m_count; i++)
            {
                sum += m_durations[i];
            }
            m_frameDuration = sum / m_count;
            m_time += m_frameDuration;
        }

        /// <summary>
        /// Simulation seconds since the clock was created.
        /// </summary>
        public double Time
        {
            get { return m_time; }
        }

        /// <summary>
        /// The filtered duration of the last frame, in seconds.
        /// </summary>
        public double FrameDuration
        {
            get { return m_frameDuration; }
        }

        /// <summary>
        /// Frames per second from the filtered frame duration; 0 before the first frame.
        /// </summary>
        public double FrameRate
        {
            get { return m_frameDuration > 0.0 ? 1.0 / m_frameDuration : 0.0; }
        }

        public void Dispose()
        {
            m_source = null;
        }
    }
}
