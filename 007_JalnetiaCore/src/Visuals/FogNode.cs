using Jalnetia.Core;
using Jalnetia.Math;
using Jalnetia.Graphics;
using System.ComponentModel;

namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// Represents a fogging jalnetia node
	/// </summary>
	[Node(DefaultReferenceTypes = "visual,scene,property")]
	public class FogNode : StateNode
	{
		/// <summary>
        /// Private Property Container
		/// </summary>
        private SimpleProperty<FogMode> m_mode;
        /// <summary>
        /// Each value lives in its own property container so OnPropertyChanged can tell fog changes
        /// apart by reference.
        /// </summary>
        private SimpleProperty<ColorRGB> m_color;
        private SimpleProperty<float> m_start, m_end, m_density;

		public FogNode() 
		{
            InitializePropertyContainers();
		}

		public FogNode(string name) : base(name)
		{
            InitializePropertyContainers();
		}

        /// <summary>
        /// Called from both constructors; the containers must exist before any change notification
        /// arrives.
        /// </summary>
        private void InitializePropertyContainers()
        {
            m_mode = new SimpleProperty<FogMode>(this, "Mode");
            m_color = new SimpleProperty<ColorRGB>(this, "Color");
            m_start = new SimpleProperty<float>(this, "StartDistance");
            m_end = new SimpleProperty<float>(this, "EndDistance");
            m_density = new SimpleProperty<float>(this, "Density");
        }

        /// <summary>
        /// Indicates fog calculation mode
        /// </summary>
        /// <value>The fog calculation mode</value>
        [Property]
        public SimpleProperty<FogMode> Mode
        {
            get
            {
                return m_mode;
            }
        }

        /// <summary>
        /// Provides fog ColorRGB
        /// </summary>
        /// <value> The ColorRGB to use for blending in.</value>
        [Property]
        public SimpleProperty<ColorRGB> Color
        {
            get
            {
                return m_color;
            }
        }

        /// <summary>
        /// Describes the value of the beginning of the fog effect. 
        /// </summary>
        /// <value> the z-coordinate value </value>
        [Property]
        public SimpleProperty<float> StartDistance
        {
            get
            {
                return m_start;
            }
        }

        /// <summary>
        /// Specifies the value of the end of the fog effect. 
        /// It affects FogMode.Linear. 
        /// </summary>
        /// <value> the z-coordinate value </value>
        [Property]
        public SimpleProperty<float> EndDistance
        {
            get
            {
                return m_end;
            }
        }

        /// <summary>
        /// Provides fog density value. 
        /// It affects FogMode.Exp and FogMode.Exp2
        /// </summary>
        /// <value> Fog density value </value>
        [Property]
        public SimpleProperty<float> Density
        {
            get
            {
                return m_density;
            }
        }

        /// <summary>
        /// Changes to the five fog properties only raise the visual age and are not passed to the
        /// base handler; any other property goes to the base instead.
        /// </summary>
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            if(e.Property == m_mode || e.Property == m_color || 
                e.Property == m_start || e.Property == m_end || e.Property == m_density )
                IncrementVisualAge();
            else
                base.OnPropertyChanged(e);
        }
    }
}
