/*
 * Describes a scene light for COM callers: name, kind, color, on/off state and optional spot
 * parameters. The two short constructors start the light as active, with a newly constructed color
 * and no spot parameters. The full constructor stores exactly what it is given. Nothing links
 * SpotParam to Type, so a spot light can carry null parameters and a light of any other type can
 * carry some.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("41165EC6-9626-31C6-9E2D-A2AADA17CE62")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneLight
    {
        private String m_name;
        private LightType m_type;
        private Jalnetia.Graphics.ColorRGB m_color;
        private bool m_active;
        private SpotLightParam m_spotParam;

        /// <summary>
        /// Each member has an explicit number, so reordering the members does not change what a
        /// stored value means.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(true)]
        public enum LightType
        {
            LIGHTTYPE_POINT = 0,
            LIGHTTYPE_DIRECTIONAL = 1,
            LIGHTTYPE_SPOT = 2,
            LIGHTTYPE_AMBIENT = 3
        }

        // constructors
        public SceneLight(String name, LightType type)
        {
            m_name = name;
            m_type = type;
            m_spotParam = null;
            m_color = new Jalnetia.Graphics.ColorRGB();
            m_active = true;
        }

        public SceneLight()
        {
            m_name = "SceneLight";
            m_type = LightType.LIGHTTYPE_DIRECTIONAL;
            m_spotParam = null;
            m_color = new Jalnetia.Graphics.ColorRGB();
            m_active = true;
        }

        public SceneLight(String name, LightType type, SpotLightParam spotData, Jalnetia.Graphics.ColorRGB color, bool bActive)
        {
            m_name = name;
            m_type = type;
            m_spotParam = spotData;
            m_color = color;
            m_active = bActive;
        }

        // Accessor Methods
        #region Public Properties

        public String Name { get { return m_name; } set { m_name = value; } }
        public LightType Type { get { return m_type; } set { m_type = value; } }
        public Jalnetia.Graphics.ColorRGB Color { get { return m_color; } set { m_color = value; } }
        public bool Active { get { return m_active; } set { m_active = value; } }
        public SpotLightParam SpotParam { get { return m_spotParam; } set { m_spotParam = value; } }


        #endregion
    }

}
