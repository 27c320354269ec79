/*
 * Describes a surface material for COM callers: base colors, specular power, opacity, culling,
 * render quality, a diffuse texture with an optional UV generator, and lightmap settings. Every
 * member is a plain field behind a get/set property with no validation. The constructor seeds only
 * the colors, power, lightmap offset and opacity. The fields it leaves alone keep runtime
 * defaults, so RenderQuality, Culling and LightmapIntensity start at 0, and the texture names and
 * UV generator start as null.
 */
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("AD13B7D0-699A-3B2B-8F70-3BBD33196106")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneMaterial : SceneMaterialBase
    {
        /// <summary>
        /// Culling values; the default Culling of 0 equals CULL_NORMAL.
        /// </summary>
        public const int CULL_NORMAL = 0;
        public const int CULL_REVERSED = 1;
        public const int CULL_NONE = 2;

        /// <summary>
        /// The nonzero flags are distinct single bits, so they can be OR-ed: lighting, solid fill
        /// and Gouraud shading give 8 | 128 | 1 = 137. Point fill and flat shading are 0, so they
        /// are what remains when the fill bits or the Gouraud bit are left clear. MODE_DEFAULT is
        /// -1, which as an int has every bit set.
        /// </summary>
        public const int MODE_DEFAULT = -1;
        public const int MODE_LIGHTING_FLAG = 8;
        public const int MODE_FILL_WIRE_FLAG = 64;
        public const int MODE_FILL_SOLID_FLAG = 128;
        public const int MODE_FILL_POINT_FLAG = 0;
        public const int MODE_SHADING_GOURAUD_FLAG = 1;
        public const int MODE_SHADING_FLAT_FLAG = 0;

        private Jalnetia.Graphics.ColorRGB m_diffuse;
        private Jalnetia.Graphics.ColorRGB m_ambient;
        private int m_renderQuality;

        private float m_lightMapIntensity;
        private Jalnetia.Graphics.ColorRGB m_lightMapOffset;
        private string m_lightmapTexture;
        private string m_diffuseTexture;
        private Jalnetia.Graphics.ColorRGB m_specular;
        private int m_culling;
        private Jalnetia.Graphics.ColorRGB m_emissive;
        private float m_power;
        private float m_opacity;

        /// <summary>
        /// Stays null unless a caller assigns a generator; the constructor does not create one.
        /// </summary>
        private SceneUVMapGenerator m_diffuseUVMapGenerator = null;



        #region Public Properties

        public Jalnetia.Graphics.ColorRGB Diffuse
        {
            get { return m_diffuse; }
            set { m_diffuse = value; }
        }

        public Jalnetia.Graphics.ColorRGB Ambient
        {
            get { return m_ambient; }
            set { m_ambient = value; }
        }

        public int RenderQuality
        {
            get { return m_renderQuality; }
            set { m_renderQuality = value; }
        }

        public float LightmapIntensity
        {
            get { return m_lightMapIntensity; }
            set { m_lightMapIntensity = value; }
        }

        public Jalnetia.Graphics.ColorRGB LightmapOffset
        {
            get { return m_lightMapOffset; }
            set { m_lightMapOffset = value; }
        }

        public string LightmapTexture
        {
            get { return m_lightmapTexture; }
            set { m_lightmapTexture = value; }
        }

        public string DiffuseTexture
        {
            get { return m_diffuseTexture; }
            set { m_diffuseTexture = value; }
        }

        public Jalnetia.Graphics.ColorRGB Specular
        {
            get { return m_specular; }
            set { m_specular = value; }
        }

        public int Culling
        {
            get { return m_culling; }
            set { m_culling = value; }
        }

        public Jalnetia.Graphics.ColorRGB Emissive
        {
            get { return m_emissive; }
            set { m_emissive = value; }
        }

        public float Power
        {
            get { return m_power; }
            set { m_power = value; }
        }

        public float Opacity
        {
            get { return m_opacity; }
            set { m_opacity = value; }
        }

        public SceneUVMapGenerator DiffuseUVMapGenerator
        {
            get { return m_diffuseUVMapGenerator; }
            set { m_diffuseUVMapGenerator = value; }

        }
        #endregion


        /// <summary>
        /// Starting values: black ambient and emissive, white diffuse, a 0.1 gray specular with
        /// power 12, a black lightmap offset and full opacity of 1.
        /// </summary>
        public SceneMaterial()
        {

            this.m_ambient = new Jalnetia.Graphics.ColorRGB(0, 0, 0);
            this.m_diffuse = new Jalnetia.Graphics.ColorRGB(1, 1, 1);
            this.m_emissive = new Jalnetia.Graphics.ColorRGB(0, 0, 0);
            this.m_power = 12.0f;
            this.m_specular = new Jalnetia.Graphics.ColorRGB(0.1f, 0.1f, 0.1f);

            this.m_lightMapOffset = new Jalnetia.Graphics.ColorRGB(0, 0, 0);
            this.m_opacity = 1.0f;


        }
    }

}
