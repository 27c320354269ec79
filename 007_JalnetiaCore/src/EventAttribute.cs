using System;

namespace Jalnetia.Core
{

	/// <summary>
	/// Attribute used to describe a node event.
	/// </summary>
	[AttributeUsage(AttributeTargets.Event)]
	public sealed class EventAttribute : System.Attribute
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public EventAttribute()
		{
		}
	}
}
