using Jalnetia.Math;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Describes how UV coordinates are projected onto geometry for a texture.
    /// </summary>
    [Guid("8F262747-5633-3E66-98E6-7361945DA8CD")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneUVMapGenerator
    {
        // which method to use for uv mapping
        [System.Runtime.InteropServices.ComVisible(true)]
        public enum MapType
        {
            Flat = 0,		//!< planar projection
            Cylinder = 1,		//!< cylindric projection
            Sphere = 2,
            Chrome = 3
        }

        /// <summary>
        /// This is a label only, and nothing in the mapping reads it.
        /// </summary>
        private string m_name;      // only for user interaction stuff
        private MapType m_type;

        // set these parameters by the values provided with the texture accordingly that will be mapped
        private Jalnetia.Math.Vector2 m_uvorigin;
        private Jalnetia.Math.Vector2 m_uvscale;

        // how should the uvmapping be calculated
        private Jalnetia.Math.Vector3 m_mapposition;
        private Jalnetia.Math.Vector3 m_maporientation;

        #region Public Properties

        public string Name { get { return m_name; } set { m_name = value; } }
        public MapType Type { get { return m_type; } set { m_type = value; } }
        public Jalnetia.Math.Vector2 UVOrigin { get { return m_uvorigin; } set { m_uvorigin = value; } }
        public Jalnetia.Math.Vector2 UVScale { get { return m_uvscale; } set { m_uvscale = value; } }
        public Jalnetia.Math.Vector3 Position { get { return m_mapposition; } set { m_mapposition = value; } }
        public Jalnetia.Math.Vector3 Orientation { get { return m_maporientation; } set { m_maporientation = value; } }

        #endregion Public Properties

        /// <summary>
        /// All fields keep their default values until they are set.
        /// </summary>
        public SceneUVMapGenerator()
        { }

    }

}
