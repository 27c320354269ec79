using System.Reflection;

using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// The host side of the CameraNodeProxy class.
    /// </summary>
    public class CameraNodeRemoteObject : RuntimeRemoteObject, ICameraNode
    {
        public CameraNodeRemoteObject(object host)
            : base(host)
        {
        }

        /// <summary>
        /// Calculates the adjusted planes.
        /// </summary>
        /// <returns>A Vector4 containing the clip planes information. X is the left plane, Y the
        /// right plane, Z the top plane and W the bottom plane.</returns>
        /// <remarks>NOTE: This method is designed to be called by the graphics thread.
        /// It primarily is designed to be called by ViewportNode.</remarks>
        public Vector4 ComputeAdjustedPlanes(double windowAspect)
        {
            // The call is forwarded by the current method's name, so this name must match the host
            // method; the result is cast unchecked.
            return (Vector4)Invoke(MethodInfo.GetCurrentMethod().Name, new object [] { windowAspect });
        }

        /// <summary>
        /// Calculates the camera's projection matrix.
        /// </summary>
        /// <returns>The projection matrix</returns>
        /// <remarks>NOTE: This method is designed to be called by the graphics thread.</remarks>
        public Matrix4 ComputeProjection(double windowAspect)
        {
            return (Matrix4)Invoke(MethodInfo.GetCurrentMethod().Name, new object[] { windowAspect });
        }
    }
}
