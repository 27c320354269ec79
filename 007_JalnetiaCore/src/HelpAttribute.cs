using System;

namespace Jalnetia.Core
{

	/// <summary>
	/// Help attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class HelpAttribute : System.Attribute
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public HelpAttribute()
		{
		}
	}
}
