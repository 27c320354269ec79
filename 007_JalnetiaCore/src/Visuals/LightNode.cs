using System;

using Jalnetia.Graphics;
using System.Xml.Serialization;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
	/// Basic Light description class. It holds the ambient, diffuse and specular colors of the light.
	/// </summary>
	public abstract class LightNode : VisualNode
	{
		#region Constructors

		/// Create a default light
        protected LightNode() : base() { }

        /// Create a light with a specific name
        protected LightNode(String name) : base(name) { }
		#endregion Constructors

		#region attributes
        /// <summary>
        /// Lights keep the assigned colour instance, whereas materials store a copy.
        /// </summary>
        private ColorRGB m_ambient = new Jalnetia.Graphics.ColorRGB(0.05f, 0.05f, 0.05f);
        /// <summary>
        /// Specify the amount of ambient light for this light source
        /// </summary>
        [Property]
        public ColorRGB AmbientColor
        {
            get
            {
                return m_ambient;
            }
            set
            {
                m_ambient = value;
                OnPropertyChanged("AmbientColor");
                IncrementVisualAge();
            }
        }

        private ColorRGB m_diffuse = new Jalnetia.Graphics.ColorRGB( 0.8f, 0.8f, 0.8f);
        /// <summary>
        /// Specify the amount of diffuse light for this light source
        /// </summary>
        [Property]
        public ColorRGB DiffuseColor
        {
            get
            {
                return m_diffuse;
            }
            set
            {
                m_diffuse = value;
                OnPropertyChanged("DiffuseColor");
                IncrementVisualAge();
            }
        }

        private ColorRGB m_specular = new Jalnetia.Graphics.ColorRGB(0.05f, 0.05f, 0.05f);
        /// <summary>
        /// Specify the amount of specular light for this light source
        /// </summary>
        [Property]
        public ColorRGB SpecularColor
        {
            get
            {
                return m_specular;
            }
            set
            {
                m_specular = value;
                OnPropertyChanged("SpecularColor");
                IncrementVisualAge();
            }
        }
		#endregion attributes

        /// <summary>
        /// Accept visitor
        /// </summary>
        /// <param name="visitor"></param>
        public override void Accept(NodeVisitor visitor)
        {
            // The node is pushed before Apply and popped after it, so a visitor sees this light at
            // the end of its node path.
            visitor.PushOntoNodePath(this);
            visitor.Apply(this);
            visitor.PopFromNodePath();
        }
	}


    /// <summary>
    /// A point light source
    /// </summary>
    [Node(DefaultReferenceTypes="visual,scene")]
    public class PointLightNode : LightNode
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public PointLightNode() : base() {}

        /// <summary>
        /// Create a point light with specific name
        /// </summary>
        /// <param name="name"></param>
        public PointLightNode(string name) : base(name) { }

    }

    /// <summary>
    /// A directional light source
    /// </summary>
    [Node(DefaultReferenceTypes = "visual,scene")]
    public class DirectionalLightNode : LightNode
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DirectionalLightNode() : base() { }

        /// <summary>
        /// Create a directional light source
        /// </summary>
        /// <param name="name"></param>
        public DirectionalLightNode(String name) : base(name) { }
    }

    /// <summary>
    /// A spot light source.
	/// It uses a spread exponent, a cutoff angle and attenuation factors to attenuate the
    /// lighting intensity.
    /// </summary>
    [Node(DefaultReferenceTypes = "visual,scene")]
    public class SpotLightNode : LightNode
	{
		#region Constructors

        /// Create a default spotlight
        public SpotLightNode() : base() { }

		/// Create a spotlight with a name
        public SpotLightNode(string name) : base(name) { }

		#endregion Constructors

		#region  attributes

        private float m_exponent = 0;
        /// <summary>
        /// Defines the spread of the light.
        /// </summary>
        [System.ComponentModel.DefaultValue(0f)]
        [Property]
		public float Exponent
        {
            get
            {
                return m_exponent;
            }
            set
            {
                // Exponent is limited to [0,128]; values outside throw and leave the previous
                // value.
                if(value < 0 || value > 128)
                    throw new ArgumentOutOfRangeException("value", "Exponent must be in [0,128] interval.");

                m_exponent = value;
                OnPropertyChanged("Exponent");
                IncrementVisualAge();
            }
        }

        private float m_cutOff = (float)System.Math.PI;
        /// <summary>
        /// Define the cutoff angle for the spot light
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue((float)System.Math.PI)]
        public float CutOff
        {
            get
            {
                return m_cutOff;
            }
            set
            {
                // The accepted range is [0, 2*PI], although the error text names a different
                // interval; the default PI lies inside it.
                if(value < 0 || value > System.Math.PI * 2.0)
                    throw new ArgumentOutOfRangeException("value", "Exponent must be in [0,PI/2] interval.");

                m_cutOff = value;
                OnPropertyChanged("CutOff");
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// With the defaults 1, 0, 0 the intensity is not attenuated by distance.
        /// </summary>
        private float m_constantAttenuation = 1.0f;
        /// <summary>
        /// Specify the constant attenuation factor for the spotlight.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(1.0f)]
        public float ConstantAttenuation
        {
            get
            {
                return m_constantAttenuation;
            }
            set 
            {
                m_constantAttenuation = value ;
                IncrementVisualAge();
                OnPropertyChanged("ConstantAttenuation");
            }
        }

        
        private float m_linearAttenuation = 0.0f;
        /// <summary>
        /// Specify the linear attenuation factor of the spotlight
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(0.0f)]
        public float LinearAttenuation
        {
            get
            {
                return m_linearAttenuation;
            }
            set 
            {
                m_linearAttenuation = value;
                IncrementVisualAge();
                OnPropertyChanged("LinearAttenuation");
            }
        }

        
        private float m_quadraticAttenuation = 0.0f;
        /// <summary>
        /// Specify the qudratic attenuation factor.
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(0.0f)]
        public float QuadraticAttenuation
        {
            get
            {
                return m_quadraticAttenuation;
            }
            set 
            {
                m_quadraticAttenuation = value;
                IncrementVisualAge();
                OnPropertyChanged("QuadraticAttenuation");
            }
        }

		#endregion attributes
	}
}
