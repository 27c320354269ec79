namespace Jalnetia.Core
{
    /// <summary>
    /// When a viewport is rendered relative to the other viewports of the scene. The value is
    /// passed to the renderer as an int.
    /// </summary>
    public enum RenderOrder
    {
        PreRender = 0,
        PostRender
    }
}
