namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// How polygons are rasterized. The value is passed to the renderer as an int.
    /// </summary>
    public enum PolygonMode
    {
        Fill = 0
    }
}
