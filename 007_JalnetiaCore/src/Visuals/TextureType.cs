namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Kind of texture a render texture is created as.
    /// </summary>
    public enum TextureType
    {
        Tex2D = 0
    }
}
