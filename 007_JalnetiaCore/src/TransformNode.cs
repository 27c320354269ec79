using System;

using Jalnetia.Core.Visuals;
using Jalnetia.Math;

namespace Jalnetia.Core
{
    /// <summary>
    /// The TransformNode groups children nodes and applies transformation on the root node of the child nodes.
    /// </summary>
    [Node(DefaultReferenceTypes = "visual,scene")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.vendor.example/jalnetia",TypeName="TransformGroup")]
    public class TransformNode : GroupNode, ITransform
    {
        private Transform m_transform = new Transform();

        /// <summary>
        /// Creates an instance of TransformNode
        /// </summary>
        public TransformNode()
        {
        }

        /// <summary>
        /// Creates an instance of TransformNode with a given name.
        /// </summary>
        /// <param name="name">The name given to this instance.</param>
        public TransformNode(string name)
            : base(name)
        {
        }

        [Property]
        public Transform Transform
        {
            get { return m_transform; }
            set
            {
                // Equal values are ignored, so no age bump or notification happens; the value is
                // stored by reference, not copied.
                if (m_transform.Equals(value) == false)
                {
                    m_transform = value;

                    IncrementVisualAge();
                    OnPropertyChanged("Transform");
                }
            }
        }

        /// <summary>
        /// Accepts a visitor, which is called upon to apply the appropriate operations on this node and it's subtree.
        /// </summary>
        /// <param name="visitor">A <see cref="NodeVisitor"/> which can manipulate a nodegraph.</param>
        /// <remarks>See VisitorPattern on how this method acts.</remarks>
        public override void Accept(NodeVisitor visitor)
        {
            visitor.PushOntoNodePath(this);
            visitor.Apply(this);
            visitor.PopFromNodePath();
        }
    } // class TransformNode 
}
