using System;
using System.Collections.Generic;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// This node describes a group of materials. This nodes main purpose is to hold all its materials together
    /// (e.g. for a submesh of a mesh).
    /// </summary>
    public class MultiMaterialNode : MaterialBaseNode, IMultiMaterialNode
    {
        /// <summary>
        /// List of materials. This nodes main purpose is to hold all its materials together (e.g. for a submesh of a mesh).
        /// </summary>
        private ReferenceListProperty m_subMaterials;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MultiMaterialNode() : base()
        {
            m_subMaterials = new ReferenceListProperty(this,"SubMaterials");
        }

        /// <summary>
        /// Constructor with a name
        /// </summary>
        /// <param name="name"></param>
        public MultiMaterialNode(String name) : base(name)
        {
            m_subMaterials = new ReferenceListProperty(this, "SubMaterials");
        }

        /// <summary>
        /// List of materials. This nodes main purpose is to hold all its materials together (e.g. for a submesh of a mesh).
        /// </summary>
        [Property]
        public ReferenceListProperty SubMaterials
        {
            get
            {
                return m_subMaterials;
            }
        }

        protected override void  OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Any change to the sub-material list bumps the visual age, after base handling.
            if (e.Property == m_subMaterials)
            {
                IncrementVisualAge();
            }
        }

        /// <summary>
        /// Accepts all visitors.
        /// </summary>
        /// <param name="visitor">this property is employed by the visitor pattern; use method accept(visitor) to actually accept a visitor</param>
        public override void Accept(NodeVisitor visitor)
        {
            visitor.PushOntoNodePath(this);
            // Visited as a plain Node, so visitors see no material-specific overload for this
            // group.
            visitor.Apply((Node)this);
            visitor.PopFromNodePath();
        }
    }
}
