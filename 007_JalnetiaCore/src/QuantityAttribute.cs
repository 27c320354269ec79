using System;
using Jalnetia.Math;

namespace Jalnetia.Core
{
	/// <summary>
	/// Quantity metatype in property attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class QuantityAttribute : System.Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="quantity">Physical quantity.</param>
		public QuantityAttribute(PhysicalQuantity quantity)
		{
			// The physical quantity is fixed when the attribute is created and cannot be changed
			// later.
			m_quantity = quantity;
		}

		/// <summary>
		/// Gets the physical quantity.
		/// </summary>
		/// <value>The physical quantity.</value>
		public PhysicalQuantity Quantity
		{
			get { return m_quantity; }
		}
		#region Members
		PhysicalQuantity m_quantity;
		#endregion
	}
}
