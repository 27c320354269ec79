using System.Runtime.InteropServices;
namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// 2D texture; it adds only the mipmap choice.
    /// </summary>
    [Guid("CD179701-21ED-31C9-B323-BEABF5746CF0")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneTexture2D : SceneTextureBase
    {
        // Specifies if a mipmap should be computed and stored. Mipmaps speed up the rendering of textures on 3D objects.
        // but need a lot more memory and need memory bandwidth.
        // So it is reasonable to compute mipmaps for textures on objects that are further away and that have no high detail texture.
        // This should be true most of the time.        
        private bool m_mipmap;

        // Accessor Methods
        #region Public Properties

        public bool Mipmap { get { return m_mipmap; } set { m_mipmap = value; } }

        #endregion

        /// <summary>
        /// Mipmap starts false despite the note that it should usually be true; set it explicitly.
        /// </summary>
        public SceneTexture2D()
        { }
    }

}
