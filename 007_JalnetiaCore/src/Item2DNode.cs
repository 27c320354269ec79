/*
 * Gives nodes placed in a 2D panel a Rectangle, which defaults to position 0,0 and size 1,1, and a
 * VisualAge counter. The Rectangle setter raises the change notification and then bumps the
 * counter. Reads and increments take a lock on this instance, so a read never interleaves with an
 * increment on another thread.
 */
using System;

using Jalnetia.Core.Visuals;
using Jalnetia.IO;
using Jalnetia.Math;

namespace Jalnetia.Core
{
    /// <summary>
    /// Denotes that this node can be placed in a 2D UI Panel.
    /// </summary>
    public abstract class Item2DNode : Item, IVisual
    {
        private uint m_visualAge = 0;
        private Rectangle m_rectangle = new Rectangle(0, 0, 1, 1);

        protected Item2DNode(string name) : base(name)
        {
        }

        protected Item2DNode()
            : base()
        {
        }

        [Property]
        public Rectangle Rectangle
        {
            get
            {
                return m_rectangle;
            }
            set
            {
                m_rectangle = value;
                OnPropertyChanged("Rectangle");
                IncrementVisualAge();
            }
        }

        [CLSCompliant(false)]
        public uint VisualAge
        {
            get { lock (this) { return m_visualAge; } }
        }

        protected void IncrementVisualAge()
        {
           lock (this)
           {
              // The counter starts at 0 here, while VisualNode starts at 1, and a uint wraps to 0
              // after 4294967295 increments unless checked arithmetic is on.
              m_visualAge++;
           }
        }


    } // class Item2DNode

}
