namespace Jalnetia.Core
{
	/// <summary>
	/// A property container holding one value.
	/// </summary>
	public interface ISingleProperty : IProperty
	{
		/// <summary>
		/// The value.
		/// </summary>
		object Value { get; set; }
	}

	/// <summary>
	/// A property container holding one value of type T.
	/// </summary>
	public interface ISingleProperty<T> : ISingleProperty
	{
		/// <summary>
		/// The value.
		/// </summary>
		new T Value { get; set; }
	}
}
