using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// A geometry with an extent along each axis.
    /// </summary>
    public interface ISize
    {
        Vector3 Size { get; set; }
    }
}
