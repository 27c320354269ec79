namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// How an AutoTransformNode turns its children.
    /// </summary>
    public enum AutoRotateMode
    {
        NoRotation = 0,
        RotateToScreen,
        RotateToCamera
    }
}
