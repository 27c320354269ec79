using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// What the graphics thread asks of a camera, on the node or through its remote object.
    /// </summary>
    public interface ICameraNode
    {
        Vector4 ComputeAdjustedPlanes(double windowAspect);

        Matrix4 ComputeProjection(double windowAspect);
    }
}
