using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// Category attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Interface)]
	public sealed class CategoryAttribute : System.Attribute
	{
		/// <summary>
		/// Construtor.
		/// </summary>
		public CategoryAttribute()
		{
		}

	}
}
