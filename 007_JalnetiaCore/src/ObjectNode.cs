using Jalnetia.Core.Visuals;
using Jalnetia.Math;

namespace Jalnetia.Core
{
    /// <summary>
    /// The ObjectNode groups children nodes and applies transformation on the root node of the child nodes.
    /// </summary>
    [Node(DefaultReferenceTypes = "visual,scene")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.vendor.example/jalnetia")]
    public class ObjectNode : GroupNode, ITransform
    {
        /// <summary>
        /// Setter stores a copy of the assigned value, so later changes to the caller's object do
        /// not reach this node.
        /// </summary>
        private Transform m_transform = new Transform();

        /// <summary>
        /// Creates an instance of ObjectNode
        /// </summary>
        public ObjectNode()
            : base()
        {
        }

        /// <summary>
        /// Creates an instance of ObjectNode with a given name.
        /// </summary>
        /// <param name="itemName">The name given to this instance.</param>
        public ObjectNode(string itemName)
        {
           // This constructor sets Name after the unnamed base constructor instead of passing it
           // to the base.
           Name = itemName;
        }

        [Property]
        public Transform Transform
        {
           get { return m_transform; }
           set 
           { 
              m_transform = new Transform(value);
              OnPropertyChanged("Transform");
              IncrementVisualAge();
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

        /// <summary>
        /// Returns the first scene parent, or null when there is none; used to walk one ancestor
        /// chain upward.
        /// </summary>
        private static Node AnySceneParent(Node node)
        {
           foreach (Node s in node.SceneParents)
              return s;

           return null;
        }
        /// <summary>
        /// An ObjectNode must have a single parent and no ObjectNode among its ancestors; an
        /// instanced node is reported without walking the chain.
        /// </summary>
        public override ValidationResult Validate(ValidateTypes validateFlags)
        {
            ValidationResult result = base.Validate(validateFlags);
            if ((validateFlags & ValidateTypes.SceneParents) != 0)
            {
                // node can not have multiple parents
                if (IsInstanced())
                {
                    result.AddValidationError(
                        new ValidationError(this, ValidateTypes.SceneParents, "ObjectNode cannot be inserted several times in a Scene Graph.")
                        );
                }
                else
                {
                    // Follows only the first parent at each level, which suffices because
                    // instanced nodes are reported earlier; stops at the first ObjectNode found.
                    for (Node s = AnySceneParent(this); s != null; s = AnySceneParent(s))
                    {
                        if (s is ObjectNode)
                        {
                            result.AddValidationError(
                                new ValidationError(this, ValidateTypes.SceneParents, "ObjectNode can not be hierarchical (An ObjectNode cannot be child to another ObjectNode).")
                                );
                            break;
                        }
                    }
                }
            }
            return result;
        }
    } // class ObjectNode 
}
