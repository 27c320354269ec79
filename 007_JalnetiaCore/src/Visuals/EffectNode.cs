/*
 * Declares two visual nodes: PassNode holds a single Shader reference that starts as
 * Reference.Null, and EffectNode holds a Passes reference list that both constructors create bound
 * to this node.
 */
using Jalnetia.Core;

namespace Jalnetia.Core.Visuals
{
    public class PassNode : VisualNode
    {
        private Reference m_shader = Reference.Null;

        [Property]
        public Reference Shader
        {
            get
            {
                return m_shader;
            }

            set
            {
                // There is no equality check, so assigning the same reference still increments the
                // visual age and raises Shader.
                m_shader = value;
                IncrementVisualAge();
                OnPropertyChanged("Shader");
            }
        }
    }

    public class EffectNode : VisualNode
    {
        #region constructors

        public EffectNode()
            : base()
        {
            m_passes = new ReferenceListProperty(this, "Passes");
        }

        public EffectNode(string name)
            : base(name)
        {
            m_passes = new ReferenceListProperty(this, "Passes");
        }

        #endregion

        #region private ReferenceProperty properties

        [Property]
        public ReferenceListProperty Passes
        {
            get { return m_passes; }
        }

        #endregion

        #region private ReferenceProperty variables

        ReferenceListProperty m_passes;

        #endregion

    }
}
