using System;
using System.Linq;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// All visual objects, which should describe geometry stuff should derive from this node.
    /// </summary>
    public abstract class GeometryNode : VisualNode
	{
		/// <summary>
        /// Default Constructor.
	    /// </summary>
	    protected GeometryNode() : base() {}

        /// <summary>
        /// Constructor of an node.
        /// </summary>
        protected GeometryNode(String name) : base(name) {}

        /// <summary>
        /// Accept method for visitors
        /// </summary>
        /// <param name="visitor">visitor object</param>
        public override void Accept(NodeVisitor visitor)
        {
            // Push, apply and pop must stay paired so the visitor's node path stays balanced.
            visitor.PushOntoNodePath(this);
            visitor.Apply(this);
            visitor.PopFromNodePath();
        }
    }
}
