using System;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Keyframe pairing a time with a transform.
    /// </summary>
    [Guid("958B3FA7-5D8C-388B-9A9D-BE60AED80423")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneTransformKey : SceneKey
    {
        // a camera can rotate around two axis => transforms with rotation are right
        // a light can just rotate around one axis => actually only positions and scaling make sense, but fully functional transforms are more flexible
        private SceneTransform m_transform;

        // constructor
        public SceneTransformKey()
        {
            m_transform = new SceneTransform();
        }

        /// <summary>
        /// Stores the given transform by reference; changes made to it later show through this key.
        /// </summary>
        public SceneTransformKey(double time, SceneTransform transform)
            : base(time)
        {
            m_transform = transform;
        }

        #region Public Properties

        public SceneTransform Transform { get { return m_transform; } set { m_transform = value; } }

        #endregion Public Properties
    }

}
