namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Which window side a camera's field of view is bound to.
    /// </summary>
    public enum CameraFieldOfViewBinding
    {
        Horizontal = 0,
        Vertical,
        Max,
        Min
    }
}
