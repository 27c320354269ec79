namespace Jalnetia.Core
{
	/// <summary>
	/// A node of a scene graph, as the rendering side sees it.
	/// </summary>
	public interface INode
	{
		/// <summary>
		/// Node name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Handle given by the scene the node is attached to.
		/// </summary>
		[System.CLSCompliant(false)]
		Handle Handle { get; }
	}
}
