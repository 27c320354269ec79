using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Base for animation keys: holds only the time at which the key applies.
    /// </summary>
    [Guid("3EDAAC1D-0EB3-3FD6-897B-7A497380EEA6")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneKey
    {
        private double m_time;     // keys usually occur periodically at certain intervals

        public SceneKey()
            : this(0)
        { }

        public SceneKey(double time)
        {
            m_time = time;
        }

        // the key is triggered at this particular time
        public double Time { get { return m_time; } set { m_time = value; } }
    }

}
