namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Render bin of a material: Auto lets the renderer choose, Opaque draws before the depth
    /// sorted Transparent bin.
    /// </summary>
    public enum RenderBin
    {
        Auto = 0,
        Opaque,
        Transparent
    }
}
