using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A geometry placed around a center point.
    /// </summary>
    public interface ICenterPosition
    {
        Vector3 Center { get; set; }
    }
}
