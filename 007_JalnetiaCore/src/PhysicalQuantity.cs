namespace Jalnetia.Core
{
	/// <summary>
	/// Physical quantity that a property value measures.
	/// </summary>
	public enum PhysicalQuantity
	{
		/// <summary>
		/// A length or distance.
		/// </summary>
		Length
	}
}
