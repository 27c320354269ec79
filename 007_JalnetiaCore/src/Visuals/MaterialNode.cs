using System;
using System.ComponentModel;

using Jalnetia.Graphics;
using System.Xml.Serialization;
using System.Reflection;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Describe a Material class.
    /// </summary>
    [Node(DefaultReferenceTypes="visual,scene")]
    public class MaterialNode : MaterialBaseNode, IMaterialModes
	{
	    #region Constructors

		/// <summary>
        /// Constructor of a Material class.
		/// </summary>
		public MaterialNode() : base()
		{
            setDefaultValues();
		}

        /// <summary>
        /// Constructor of a Material class.
        /// </summary>
        public MaterialNode(String name) : base(name)
        {
            setDefaultValues();
        }

        
        private void setDefaultValues()
        {
            m_ambient = new ColorRGB(0.2f, 0.2f, 0.2f);
            m_diffuse = new ColorRGB(0.6f, 0.6f, 0.6f);
            m_specular = new ColorRGB(0.8f, 0.8f, 0.8f);
            m_emissive = new ColorRGB(0.0f, 0.0f, 0.0f);
            m_transparency = 0.0f;
            m_shininess = 20.0f;
            // The texture reference is created once here and only exposed read-only, so it is
            // never replaced.
            m_diffuseTexture = new ReferenceProperty(this,"DiffuseTexture");
        }

		#endregion Constructors

        #region attributes

        private ColorRGB m_ambient;
        /// <summary>
        /// The Ambient color you want to have.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(typeof(ColorRGB), "0.2 0.2 0.2")]
        public ColorRGB AmbientColor
        {
            get
            {
                return m_ambient;
            }
            set
            {
                // A copy is stored so later changes to the caller's colour do not alter the
                // material without a version bump.
                m_ambient = new ColorRGB(value);
                OnPropertyChanged("AmbientColor");
                IncrementVisualAge();
            }
        }

        private Jalnetia.Graphics.ColorRGB m_diffuse;
        /// <summary>
        /// The Diffusecolor you want to have as result.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(typeof(ColorRGB), "0.6 0.6 0.6")]
        public ColorRGB DiffuseColor
        {
            get
            {
                return m_diffuse;
            }
            set
            {
                m_diffuse = new ColorRGB(value);
                OnPropertyChanged("DiffuseColor");
                IncrementVisualAge();
            }
        }

        private Jalnetia.Graphics.ColorRGB m_specular;
        /// <summary>
        /// The Specular color you want to have as result.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(typeof(ColorRGB), "0.8 0.8 0.8")]
        public ColorRGB SpecularColor
        {
            get
            {
                return m_specular;
            }
            set
            {
                m_specular = new ColorRGB(value);
                OnPropertyChanged("SpecularColor");
                IncrementVisualAge();
            }
        }

        private Jalnetia.Graphics.ColorRGB m_emissive;
        /// <summary>
        /// The Emissive color you want to have as result.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(typeof(ColorRGB), "0 0 0")]
        public ColorRGB EmissiveColor
        {
            get
            {
                return m_emissive;
            }
            set
            {
                m_emissive = new ColorRGB(value);
                OnPropertyChanged("EmissiveColor");
                IncrementVisualAge();
            }
        }

        private float m_shininess;
        /// <summary>
        /// The shininess factor you want to have as result.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(20.0f)]
        [AllowedFloatInterval(0.0f, 128.0f)]
        public float Shininess
        {
            get
            {
                return m_shininess;
            }
            set
            {
                // The accepted limit of 128.1 leaves a small tolerance above the declared 128
                // maximum.
                if(value < 0.0f || value > 128.1f)
                    throw new ArgumentOutOfRangeException("value", "Shininess must be in range [0,128]");


                m_shininess = value;
                OnPropertyChanged("Shininess");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Set the level of alpha multiplier of this material
        /// </summary>
        /// <param name="opacity"></param>
        public void SetOpacity(float opacity)
        {
            // transparency is related to opacity -> transp = 1.0 - opacity;
            this.Transparency = 1.0f - opacity;
        }

        
        /// <summary>
        /// Get the level of alpha multiplier of this material
        /// </summary>
        public float GetOpacity()
        {
             return 1.0f - this.Transparency;
        }

        private float m_transparency;
        /// <summary>
        /// This property defines the transparency of this material. If set to 1.0 material
        /// is completely transpart, 0.0 means opaque.
        /// </summary>
        [Property]
        [AllowedFloatInterval(0.0f, 1.0f)]
        [System.ComponentModel.DefaultValue(0.0f)]
        public float Transparency
        {
            get
            {
                return m_transparency;
            }
            set
            {
                if(value < 0.0f || value > 1.0f)
                    throw new ArgumentOutOfRangeException("value", "Transparency must be in range [0,1]");


                m_transparency = value;
                OnPropertyChanged("Transparency");
                IncrementVisualAge();
            }
        }

        private ReferenceProperty m_diffuseTexture;
        /// <summary>
        /// Reference to the diffuse texture description.
        /// </summary>
        [Property]
        public ReferenceProperty DiffuseTexture
        {
            get
            {
                return m_diffuseTexture;
            }
        }

        
        private CullMode m_cullFace;
        /// <summary>
        /// Face to be culled during rasterization, culling can be disabled too
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(typeof(CullMode), "Default")]
        public CullMode CullFace
        {
            get
            {
                return m_cullFace;
            }
            set
            {
                m_cullFace = value;
                OnPropertyChanged("CullFace");
                IncrementVisualAge();
            }
        }

        
        private RenderBin m_renderBin;
        /// <summary>
        /// wether to render before other (opaque) geometry (sky) or before transparent and
        /// therefore depth sorted (auto)
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(typeof(RenderBin), "Auto")]
        public RenderBin RenderBin
        {
            get
            {
                return m_renderBin;
            }
            set
            {
                m_renderBin = value;
                OnPropertyChanged("RenderBin");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// The PolygonMode you want to have as result.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(PolygonMode.Fill)]
        public PolygonMode PolygonMode
        {
            get
            {
                // Value is kept in the generic property store keyed by this accessor, not in a
                // field.
                return (PolygonMode)GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
                IncrementVisualAge();
            }
        }

        #endregion attributes

        #region Methods

        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            // Only the diffuse texture reference bumps the visual age; the base handler is not
            // called here.
            if (e.Property == m_diffuseTexture)
            {
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Accept visitor
        /// </summary>
        /// <param name="visitor"></param>
        public override void Accept(NodeVisitor visitor)
        {
            visitor.PushOntoNodePath(this);
            visitor.Apply(this);
            visitor.PopFromNodePath();
        }

        #endregion Methods
    }
}
