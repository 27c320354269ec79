using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// Posted when a tick has occured within the scene.
	/// </summary>
	public class TickEventArgs :  EventArgs
	{
		/// <summary>
		/// Base constructor
		/// </summary>
		public TickEventArgs() {}

		/// <summary>
		/// An instance with no data
		/// </summary>
		internal static readonly TickEventArgs Empty = new TickEventArgs();
	}
}
