namespace Jalnetia.Core
{
	/// <summary>
	/// A value changed in place, which tells its listeners when it changes.
	/// </summary>
	public interface IMutableValue : IValue, IPropertyChanged
	{
		/// <summary>
		/// Copies the state of source, a value of the same type, into this one.
		/// </summary>
		void Assign(IMutableValue source);
	}
}
