namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Face to be culled during rasterization. The value is passed to the renderer as an int.
    /// </summary>
    public enum CullMode
    {
        Default = 0,
        CULL_NONE,
        CULL_BACK,
        CULL_FRONT
    }
}
