using Jalnetia.Graphics;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// The sampling settings every texture sends to the renderer.
    /// </summary>
    public interface ITextureSettings
    {
        WrapMode WrapU { get; set; }

        WrapMode WrapV { get; set; }

        WrapMode WrapW { get; set; }

        MinFilterMode MinFilter { get; set; }

        MagFilterMode MagFilter { get; set; }

        float MaxAnisotropy { get; set; }

        ColorRGBA BorderColor { get; set; }
    }
}
