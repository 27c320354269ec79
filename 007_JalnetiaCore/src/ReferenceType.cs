namespace Jalnetia.Core
{
	/// <summary>
	/// Kinds of a Reference. Visual and Property imply Scene, and Scene implies Link.
	/// </summary>
	public enum ReferenceType
	{
		/// <summary>
		/// A link to another node, recorded in the target's parents.
		/// </summary>
		Link,

		/// <summary>
		/// A child in the scene graph.
		/// </summary>
		Scene,

		/// <summary>
		/// A child that is drawn.
		/// </summary>
		Visual,

		/// <summary>
		/// A child that extends the properties of its parent.
		/// </summary>
		Property
	}
}
