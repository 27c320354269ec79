using System;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Node object to be visited will all types of material nodes.
    /// </summary>
	public abstract class MaterialBaseNode : VisualNode
    {
        /// <summary>
        /// default constructor
        /// </summary>
		protected MaterialBaseNode() : base() {}

        /// <summary>
        /// Constructor with name
        /// </summary>
        /// <param name="name">node name</param>
        protected MaterialBaseNode(String name) : base(name) {}
    }
}
