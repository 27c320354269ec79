using System.Reflection;

using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;

namespace Jalnetia.Core.Rendering
{
    /// <summary>
    /// Stands for a RenderTextureNode in a foreign Scene and forwards the read-back to the node.
    /// </summary>
    public class RenderTextureNodeProxy : NodeProxy, IRenderTextureNode
    {
        /// <summary>
        /// NodeProxyManager creates proxies through this constructor and binds them afterwards.
        /// </summary>
        public RenderTextureNodeProxy()
        {
        }

        public RawImage ReadBufferImage()
        {
            // Forwarded by the current method's name, so it must match the node's method.
            return (RawImage)Invoke(MethodInfo.GetCurrentMethod().Name);
        }
    }
}
