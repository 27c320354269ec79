using Jalnetia.Core;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Jalnetia.Core.Visuals;
using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// represents a depth testing unit to be used in a scenegraph
	/// </summary>
    [Node(DefaultReferenceTypes = "visual,scene,property")]
	public class DepthStateNode : StateNode
	{
		/// <summary>
		/// Depth test enable attribute
		/// </summary>
		/// <value> a bool value</value>
		[Property, DefaultValue(true)]
		public bool Enable
		{
			// The value is stored by the property name taken from the calling accessor, so getter
			// and setter must stay inside this property for the lookup to match.
			get
			{
				return (bool)(GetPropertyValue(MethodBase.GetCurrentMethod()));
			}
			set
			{
				SetPropertyValue(MethodBase.GetCurrentMethod(), value);
			}
		}
		/// <summary>
		/// Depth function attribute
		/// </summary>
		/// <value> Depth function</value>
		[Property, DefaultValue(DepthFunction.LESS)]
		public DepthFunction DepthFunction
		{
			get
			{
				return (DepthFunction)(GetPropertyValue(MethodBase.GetCurrentMethod()));
			}
			set
			{
				SetPropertyValue(MethodBase.GetCurrentMethod(), value);
			}
		}

		/// <summary>
		/// In the range [0..1], clamped to [0..1]
		/// Maximum range of the zbuffer, 1.0 is mapped to the furthest point away from the camera
		/// </summary>
		/// <value> the depth far norm float value</value>
		[Property, DefaultValue(1.0f)]
		public float DepthFar
		{
			get
			{
				return (float)(GetPropertyValue(MethodBase.GetCurrentMethod()));
			}
			set
			{
				SetPropertyValue(MethodBase.GetCurrentMethod(), value);
			}
		}
		/// <summary>
		/// In the range [0..1], clamped to [0..1]
		/// Minimum range of the zbuffer, 0.0 is mapped to the closest point from the camera
		///</summary>
		/// <value> the depth near norm float value</value>
		[Property, DefaultValue(0.0f)]
		public float DepthNear
		{
			get
			{
				return (float)(GetPropertyValue(MethodBase.GetCurrentMethod()));
			}
			set
			{
				SetPropertyValue(MethodBase.GetCurrentMethod(), value);
			}
		}

		/// <summary>
		/// DepthMask attribute
		/// </summary>
		/// <value> a bool value</value>
		[Property, DefaultValue(true)]
		public bool WriteDepth
		{
			get
			{
				return (bool)(GetPropertyValue(MethodBase.GetCurrentMethod()));
			}
			set
			{
				SetPropertyValue(MethodBase.GetCurrentMethod(), value);
			}
		}
	}
}
