/*
 * Holds one Transform in a field that starts as a newly constructed default Transform, so the
 * property has a value before any caller sets it.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Scene-level wrapper around a Jalnetia.Math.Transform, exposed to COM.
    /// </summary>
    [Guid("8BEDAFE4-A1C9-3B9D-931E-82368EB4C0A1")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneTransform
    {
        private Jalnetia.Math.Transform m_transform = new Jalnetia.Math.Transform();

        // Accessor Methods
        #region Public Properties

        public Jalnetia.Math.Transform Transform { get { return m_transform; } set { m_transform = value; } }


        #endregion

        public SceneTransform()
        {
            
        }
    }

}
