using Jalnetia.Graphics;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A texture the renderer draws into, whose pixels can be read back.
    /// </summary>
    public interface IRenderTextureNode
    {
        RawImage ReadBufferImage();
    }
}
