/*
 * Pairs one geometry reference with one material reference, each a ReferenceProperty bound to this
 * node under the names Geometry and Material. A change reported for either reference raises the
 * visual age after the base handler runs. Visitors reach the node while it is pushed on their node
 * path.
 */
using System;
using System.Xml.Serialization;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Node combining a geometry with a material
    /// </summary>
    [XmlType(Namespace="http://www.obdatec.com/eon/jalnetia")]
    [Node(DefaultReferenceTypes="visual,scene")]
    public class ShapeNode : VisualNode
    {
        #region Attributes

        [XmlElement(typeof(MeshNode), ElementName = "Mesh")]
        private ReferenceProperty m_geoMesh;
        
        [XmlIgnore]
        [Property]
        public ReferenceProperty Geometry
        {
            get
            {
                return m_geoMesh;
            }
        }

        [XmlElement(typeof(MaterialBaseNode), ElementName = "Material")]
        private ReferenceProperty m_material;
        
        [XmlIgnore]
        [Property]
        public ReferenceProperty Material
        {
            get
            {
                return m_material;
            }
        }
        #endregion Attributes

        #region Generated Constructors

        /// <summary>
        /// The default constructor
        /// </summary>
        public ShapeNode()
        {
            // Each constructor must create both references, since the getters and the change
            // handler use these exact instances.
            m_geoMesh = new ReferenceProperty(this, "Geometry");
            m_material = new ReferenceProperty(this, "Material");
        }

        /// <summary>
        /// Constructor using name
        /// </summary>
        public ShapeNode(String name) : base(name)
        {
            m_geoMesh = new ReferenceProperty(this, "Geometry");
            m_material = new ReferenceProperty(this, "Material");
        }

        #endregion Generated Constructors

        protected override void  OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Compared by reference: only events from this node's own two properties count, and
            // any other event leaves the visual age alone.
            if (e.Property == this.m_material ||
                e.Property == this.m_geoMesh)
            {
                IncrementVisualAge();
            }
        }

        #region Visitor

        /// <summary>
        /// Accepts all visitors.
        /// </summary>
        /// <param name="visitor"></param>
        public override void Accept(NodeVisitor visitor)
        {
            // Pushed before Apply so the visitor sees this node on its path, and popped afterwards
            // to restore the path.
            visitor.PushOntoNodePath(this);
            visitor.Apply(this);
            visitor.PopFromNodePath();
        }

        #endregion Visitor
    }
}
