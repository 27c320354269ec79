namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Texture magnification filter. The values are the FILTERMODE constants of NativeRenderer.
    /// </summary>
    public enum MagFilterMode
    {
        Nearest = 0,
        Linear = 1
    }
}
