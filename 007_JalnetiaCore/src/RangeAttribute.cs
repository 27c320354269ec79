using System;

namespace Jalnetia.Core
{

	/// <summary>
	/// Range info attribute.
	/// </summary>
	/// <remarks>
	/// This attribute can be derived in order to specifify a valid value range (or any other
	/// arbitrary value domain) for a value or a property.
	/// </remarks>
	public abstract class RangeInfoAttribute : System.Attribute
	{
		/// <summary>
		/// Checks value and retursn true if in value range.
		/// </summary>
		public virtual bool CheckValue(object val)
		{
			return true;
		}
	}

	/// <summary>
	/// Float arrtribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public class AllowedFloatIntervalAttribute : RangeInfoAttribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public AllowedFloatIntervalAttribute(float minValue, float maxValue, bool leftOpen, bool rightOpen)
		{
			m_minValue = minValue;
			m_maxValue = maxValue;
			m_leftOpen = leftOpen;
			m_rightOpen = rightOpen;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AllowedFloatIntervalAttribute(float minValue, float maxValue)
		{
			m_minValue = minValue;
			m_maxValue = maxValue;
			m_leftOpen = false;
			m_rightOpen = false;
		}

		/// <summary>
		/// Indicates if left is open
		/// </summary>
		public bool LeftOpen
		{
			get{return m_leftOpen;}
		}

		/// <summary>
		/// Indicates if right is open
		/// </summary>
		public bool RightOpen
		{
			get{return m_rightOpen;}
		}

		/// <summary>
		/// Gets minimum value
		/// </summary>
		public float MinValue
		{
			get{return m_minValue;}
		}

		/// <summary>
		/// Gets maximum value
		/// </summary>
		public float MaxValue
		{
			get{return m_maxValue;}
		}


		/// <summary>
		/// Check if the value is valid (i.e. inside the interval)
		/// </summary>
		public override bool CheckValue(object valUnk)
		{
			// Unboxes directly to float, so a boxed double or int throws InvalidCastException.
			float val = (float)valUnk;

			// Any comparisions with NaN, Infinity,  -Infinity results false
			if (float.IsNaN(val))
			{
				return false;
			}

			// An open side excludes its bound: for (0, 1] with the left side open, 0 fails and 1
			// passes.
			if (m_leftOpen)
			{
				if (val <= m_minValue)
				{
					return false;
				}
			}
			else
			{
				if (val < m_minValue)
				{
					return false;
				}
			}

			if (m_rightOpen)
			{
				if (val >= m_maxValue)
				{
					return false;
				}
			}
			else
			{
				if (val > m_maxValue)
				{
					return false;
				}
			}

			return true;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// Open sides are written with outward-facing brackets, e.g. "]0; 1]" for left-open.
			if (m_leftOpen)
			{
				sb.Append("]");
			}
			else
			{
				sb.Append("[");
			}

			sb.Append(m_minValue);
			sb.Append("; ");
			sb.Append(m_maxValue);

			if (m_rightOpen)
			{
				sb.Append("[");
			}
			else
			{
				sb.Append("]");
			}
			return sb.ToString();
		}

		private bool m_leftOpen;
		private float m_minValue;
		private bool m_rightOpen;
		private float m_maxValue;
	}
}
