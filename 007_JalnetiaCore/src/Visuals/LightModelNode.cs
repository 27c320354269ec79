/*
 * Holds an ambient light color as a visual state node, starting at 0.1 on each channel, and
 * increments the visual age whenever the color is replaced.
 */
using Jalnetia.Core;
using Jalnetia.Math;
using Jalnetia.Graphics;

namespace Jalnetia.Core.Visuals
{
	[Node(DefaultReferenceTypes = "visual,scene,property")]
    public class LightModelNode : StateNode
	{
		Jalnetia.Graphics.ColorRGB m_ambientColor = new ColorRGB(0.1f,0.1f,0.1f);

		public LightModelNode() 
		{
		}

		public LightModelNode(string name) : base(name)
		{
		}

        /// <value> intensity of the ambient light</value>
        [Property]
		public Jalnetia.Graphics.ColorRGB AmbientColor
		{
			get
			{
				return m_ambientColor;
			}
			set
			{
				m_ambientColor = value;
				IncrementVisualAge();
			}
		}
	}
}
