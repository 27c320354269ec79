using System;

namespace Jalnetia.Core
{
	/// <summary>
	/// Raises PropertyChanged when its value changes.
	/// </summary>
	public interface IPropertyChanged
	{
		/// <summary>
		/// Raised after each change.
		/// </summary>
		event EventHandler<PropertyChangedEventArgs> PropertyChanged;
	}
}
