namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// State node. To be attached to Scene node
	/// </summary>
    public abstract class StateNode : VisualNode
	{
		/// <summary>
		/// constructor
		/// </summary>
		protected StateNode()
			: base()
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="name">node name</param>
		protected StateNode(string name)
			: base(name)
		{
		}

	}
}
