using System;

namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// A node that is drawn; its visual age rises with each visual change.
	/// </summary>
	public interface IVisual
	{
		/// <summary>
		/// Rises with each visual change.
		/// </summary>
		[CLSCompliant(false)]
		uint VisualAge { get; }
	}
}
