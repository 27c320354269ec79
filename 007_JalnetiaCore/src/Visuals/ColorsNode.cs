/*
 * Holds a list of RGBA colors exposed as the Colors property; both constructors create the list
 * bound to this node, so Colors is never null after construction.
 */
using Jalnetia.Graphics;

namespace Jalnetia.Core.Visuals
{
    [Node]
    public class ColorsNode : Node
    {
        public ColorsNode()
            : base()
        {
            // The list is registered under the name Colors, the same name as the property.
            m_colors = new SimpleListProperty<ColorRGBA>(this, "Colors");
        }
        public ColorsNode(string name)
            : base(name)
        {
            m_colors = new SimpleListProperty<ColorRGBA>(this, "Colors");
        }

        #region Lists
        /// <summary>
        /// The list of colors used by a IndexedFaceSetNode
        /// </summary>
        [Property]
        public SimpleListProperty<ColorRGBA> Colors
        {
            get
            {
                return m_colors;
            }
        }
        #endregion

        private SimpleListProperty<ColorRGBA> m_colors;
    }
}
