namespace Jalnetia.Core
{
	/// <summary>
	/// A property container holding references to nodes.
	/// </summary>
	public interface IReferenceProperty : IProperty
	{
		/// <summary>
		/// Adds r to a list, or sets it as the value of a single reference property.
		/// </summary>
		void Add(Reference r);
	}
}
