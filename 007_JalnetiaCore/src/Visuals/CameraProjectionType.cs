namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Whether a camera projects with perspective or orthographically.
    /// </summary>
    public enum CameraProjectionType
    {
        Perspective = 0,
        Orthographic
    }
}
