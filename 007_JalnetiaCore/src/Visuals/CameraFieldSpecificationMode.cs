namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Whether a camera's viewing area comes from its field of view or from its left, right,
    /// bottom and top planes.
    /// </summary>
    public enum CameraFieldSpecificationMode
    {
        FieldOfView = 0,
        Planes
    }
}
