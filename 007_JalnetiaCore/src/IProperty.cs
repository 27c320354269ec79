namespace Jalnetia.Core
{
	/// <summary>
	/// A property container owned by a node: SimpleProperty, SimpleListProperty,
	/// ReferenceProperty or ReferenceListProperty.
	/// </summary>
	public interface IProperty
	{
		/// <summary>
		/// Name of the node property that holds this container.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Id of that node property in the owner's type.
		/// </summary>
		int Id { get; }
	}
}
