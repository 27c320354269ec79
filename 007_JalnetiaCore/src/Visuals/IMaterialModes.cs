namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// The rasterization modes that every material sends to the renderer.
    /// </summary>
    public interface IMaterialModes
    {
        CullMode CullFace { get; set; }

        RenderBin RenderBin { get; set; }

        PolygonMode PolygonMode { get; set; }
    }
}
