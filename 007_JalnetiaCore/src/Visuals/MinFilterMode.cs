namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Texture minification filter. The values are the FILTERMODE constants of NativeRenderer.
    /// </summary>
    public enum MinFilterMode
    {
        Nearest = 0,
        Linear = 1,
        MipNearest = 2,
        MipLinear = 3,
        LinearMipNearest = 4,
        LinearMipLinear = 5
    }
}
