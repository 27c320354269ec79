/*
 * Holds camera settings as a mutable record exposed to COM: name, field of view, orthographic
 * flag, clipping distances and focus distance. Both short constructors route into the six-argument
 * one, while the copy constructor copies each field directly. Only the clipping values are
 * checked. The near setter and SetFarClippingPlane reject negatives, and SetClippingPlanes also
 * requires near to be below far.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("17097AC4-87DB-36F8-9D70-7638AB53D72C")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneCamera
    {
        private string m_name;
        private float m_fieldOfView;
        private bool m_orthogonal;
        private float m_nearClippingPlane;
        private float m_farClippingPlane;
        private float m_focusDistance;

        /// <summary>
        /// Defaults are a field of view of 55, perspective projection, near 0.1, far 500 and focus
        /// 0.
        /// </summary>
        public SceneCamera() :
            // default settings, when instantiated from code
            this("SceneCamera", 55.0f, false, 0.1f, 500.0f, 0.0f)
        {
        }

        public SceneCamera(string name) :
            // default settings, when instantiated from code
            this(name, 55.0f, false, 0.1f, 500.0f, 0.0f)
        {
        }

        /// <summary>
        /// Stores the arguments straight into the fields, bypassing the checks in the
        /// NearClippingPlane setter and SetClippingPlanes.
        /// </summary>
        public SceneCamera(string name, float fov, bool bOrtho, float nearClippingPlane, float farClippingPlane, float focusDistance)
        {
            m_name = name;
            m_fieldOfView = fov;
            m_orthogonal = bOrtho;
            m_nearClippingPlane = nearClippingPlane;
            m_farClippingPlane = farClippingPlane;
            m_focusDistance = focusDistance;
        }

        /// <summary>
        /// Field-by-field copy; every field is a value type or a string, so the two cameras share
        /// nothing that can be changed in place.
        /// </summary>
        public SceneCamera(SceneCamera c)
        {
            m_name = c.m_name;
            m_fieldOfView = c.m_fieldOfView;
            m_orthogonal = c.m_orthogonal;
            m_nearClippingPlane = c.m_nearClippingPlane;
            m_farClippingPlane = c.m_farClippingPlane;
            m_focusDistance = c.m_focusDistance;
        }

        /// <summary>
        /// The order check runs before anything is assigned, so a throw leaves both planes
        /// unchanged. The near value then goes through the property setter, which throws on a
        /// negative value before the far plane is written. Example: (0.1, 500) passes, (10, 10)
        /// throws because equal planes count as invalid, and (-1, 5) throws in the setter.
        /// </summary>
        public void SetClippingPlanes(float nearCP, float farCP)
        {
            if (nearCP >= farCP)
            {
                throw new System.Exception("Invalid parameter: near plane farther than current far clipping plane.");
            }

            NearClippingPlane = nearCP;
            m_farClippingPlane = farCP;
        }

        /// <summary>
        /// Rejects only negatives and does not compare against the current near plane, unlike
        /// SetClippingPlanes.
        /// </summary>
        public void SetFarClippingPlane(float farCP)
        {
            if (farCP < 0.0f)
            {
                throw new System.Exception("Invalid parameter: far plane cannot be negative.");
            }

            // further: nothing special, only ASSIGN
            m_farClippingPlane = farCP;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public float FieldOfView
        {
            get { return m_fieldOfView; }
            set { m_fieldOfView = value; }
        }

        public bool Orthogonal
        {
            get { return m_orthogonal; }
            set { m_orthogonal = value; }
        }

        public float NearClippingPlane
        {
            get { return m_nearClippingPlane; }
            set
            {
                if (value < 0.0f)
                {
                    throw new System.Exception("Invalid parameter: near plane cannot be negative.");
                }

                // further: nothing special, only ASSIGN
                m_nearClippingPlane = value;
            }
        }

        /// <summary>
        /// Read-only; the far plane changes only through SetClippingPlanes or SetFarClippingPlane.
        /// </summary>
        public float FarClippingPlane
        {
            get { return m_farClippingPlane; }
        }

        public float FocusDistance
        {
            get { return m_focusDistance; }
            set { m_focusDistance = value; }
        }

    }

}
