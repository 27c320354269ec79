/*
 * Base texture description with a name and the path of its source image. Both are plain settable
 * strings, and both start as null unless the name constructor is used.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("A0E33DA4-ED75-36C3-9988-696E440DA3A7")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneTextureBase
    {
        private string m_name;
        private string m_imageSourceFilePath;

        // constructor
        public SceneTextureBase(string name)
        {
            m_name = name;
        }

        public SceneTextureBase()
        { }

        // Accessor Methods
        #region Public Properties

        public string Name { get { return m_name; } set { m_name = value; } }
        public string ImageSourceFilePath { get { return m_imageSourceFilePath; } set { m_imageSourceFilePath = value; } }


        #endregion
    }

}
