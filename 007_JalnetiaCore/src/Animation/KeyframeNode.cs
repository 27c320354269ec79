/*
 * Serves as the abstract base for keyframe animation nodes. It stores the name of the targeted
 * property and a protected linear flag, and subclasses supply GetAnimationValue to evaluate their
 * tracks at a time.
 */
using System.Xml.Serialization;
using Jalnetia.Core.Animation;

namespace Jalnetia.Core.Animation
{
    /// <summary>
    /// Defines an abstract base for animation that is achieved using keyframe tracks.
    /// </summary>
    [XmlType(Namespace = "http://www.studio.example/scene/jalnetia")]
    public abstract class KeyframeNode : Node
    {
        private string m_targetProperty;
        private bool linear;
        public string TargetProperty
        {
            get { return m_targetProperty; }
        }

        #region constructors
        protected KeyframeNode()
            : base()
        { }

        /// <summary>
        /// Only this constructor sets the target property; the parameterless one leaves it null.
        /// The animation name goes to the base Name.
        /// </summary>
        protected KeyframeNode(string animationName, string targetProperty)
            : base()
        {
            m_targetProperty = targetProperty;
            base.Name = animationName;
        }
        #endregion

        #region methods
        public abstract object GetAnimationValue(double time);
        #endregion


        protected bool Linear
        {
            get
            {
                return linear;
            }
            set
            {
                linear = value;
            }
        }
    }
}
