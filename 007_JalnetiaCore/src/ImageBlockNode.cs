using Jalnetia.IO;
using Jalnetia.Math;
using Jalnetia.Core.Visuals;

namespace Jalnetia.Core
{
    /// <summary>
    /// An ImageBlockNode can be placed in 2d UI panel.
    /// </summary>
   public class ImageBlockNode : Item2DNode 
    {
        /// <summary>
        /// Only a parameterless constructor is offered, so instances start unnamed.
        /// </summary>
        public ImageBlockNode() : base()
        {
        }

    } // class ImageBlockNode
}
