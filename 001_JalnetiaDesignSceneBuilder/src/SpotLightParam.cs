/*
 * Holds a spot light's umbra, penumbra and range as plain floats, all 0 from the parameterless
 * constructor. No setter checks ranges or the relation between the values.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("3D720F6B-72E4-39EB-96E6-2BFB8A9EE96E")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SpotLightParam
    {
        private float m_umbra;
        private float m_range;
        private float m_penumbra;

        // constructors
        public SpotLightParam(float umbra, float penumbra, float range)
        {
            // The parameters come in the order umbra, penumbra, range, which differs from the
            // field order umbra, range, penumbra; callers must follow the parameter order.
            m_umbra = umbra;
            m_penumbra = penumbra;
            m_range = range;
        }

        public SpotLightParam()
        {
            m_umbra = 0.0f;
            m_penumbra = 0.0f;
            m_range = 0.0f;
        }

        // Accessor Methods
        #region Public Properties

        public float Umbra { get { return m_umbra; } set { m_umbra = value; } }
        public float Range { get { return m_range; } set { m_range = value; } }
        public float Penumbra { get { return m_penumbra; } set { m_penumbra = value; } }

        #endregion
    }

}
