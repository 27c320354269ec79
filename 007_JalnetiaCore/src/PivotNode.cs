using Jalnetia.Math;

namespace Jalnetia.Core
{
    /// <summary>
    /// A PivotNode represents a local transformation to a node in the scene tree.
    /// Please place these nodes directly as children to the node on which you want 
    /// to base your transformation. Other references from this node to the node
    /// is not evaluated properly.
    /// </summary>
    [Node()]
    public class PivotNode : Node, ITransform
    {
        /// <summary>
        /// Stays null until a Transform is assigned; nothing in this class creates a default one.
        /// </summary>
        private Transform m_transform;

        /// <summary>
        /// The Transform for the PivotNode
        /// </summary>
        public Transform Transform
        {
            get
            {
                return m_transform;
            }

            set { m_transform = value; }
        }

        public void Rotate(Node n, Rotation r, TransformAffectMode mode) { 
            
        }

        public void Scale(Node n, Vector3 scale, TransformAffectMode mode) { }

        public void ShearXY(Node n, double factor, TransformAffectMode mode) { }

        public void ShearXZ(Node n, double factor, TransformAffectMode mode) { }

        public void ShearYZ(Node n, double factor, TransformAffectMode mode) { }
    }
}
