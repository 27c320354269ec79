/*
 * Root of the material classes, holding only a name that starts as null; derived materials add
 * their properties on top of it.
 */
using System.Runtime.InteropServices;
using Jalnetia.Graphics;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("19E358EE-A08E-36E5-9CD2-2BD4819BD2FB")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneMaterialBase
    {
        private string m_name;

        // Accessor Methods
        #region Public Properties

        public string Name { get { return m_name; } set { m_name = value; } }


        #endregion

        public SceneMaterialBase()
        { }




    }

}
