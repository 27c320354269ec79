using Jalnetia.IO;
using Jalnetia.Math;
using Jalnetia.Core.Visuals;

namespace Jalnetia.Core
{
    /// <summary>
    /// A TextBlockNode contains text and can be placed in 2d UI panel.
    /// </summary>
   public class TextBlockNode : Item2DNode 
    {
        /// <summary>
        /// Only a parameterless constructor is offered, so instances start unnamed.
        /// </summary>
        public TextBlockNode() : base()
        {
        }

    } // class TextBlockNode
}
