namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Texture wrap mode. The values are the WRAPMODE constants of NativeRenderer.
    /// </summary>
    public enum WrapMode
    {
        Clamp = 0,
        Repeat = 1,
        ClampToBorder = 2,
        ClampToEdge = 3
    }
}
