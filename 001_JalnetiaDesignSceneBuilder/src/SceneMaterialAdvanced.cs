/*
 * Extends the material with a dark map and a bump map, each given as a texture name plus a UV set
 * index, and a bumpiness amount. The constructor sets nothing, so both UV sets and the bumpiness
 * start at 0 and both texture names start as null. The inherited defaults come from the
 * SceneMaterial constructor, which runs first.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("6C953951-35F2-3B26-9D41-C909E9E7F205")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneMaterialAdvanced : SceneMaterial
    {
        private int m_darkmapUVSet;
        private int m_bumpmapUVSet;
        private string m_darkmapTexture;
        private string m_bumpmapTexture;
        private float m_bumpiness;

        #region Public Properties

        public int DarkmapUVSet
        {
            get { return m_darkmapUVSet; }
            set { m_darkmapUVSet = value; }
        }

        public int BumpmapUVSet
        {
            get { return m_bumpmapUVSet; }
            set { m_bumpmapUVSet = value; }
        }

        public string DarkmapTexture
        {
            get { return m_darkmapTexture; }
            set { m_darkmapTexture = value; }
        }

        public string BumpmapTexture
        {
            get { return m_bumpmapTexture; }
            set { m_bumpmapTexture = value; }
        }

        public float Bumpiness
        {
            get { return m_bumpiness; }
            set { m_bumpiness = value; }
        }

        #endregion Public Properties

        public SceneMaterialAdvanced()
        { }

    }

}
