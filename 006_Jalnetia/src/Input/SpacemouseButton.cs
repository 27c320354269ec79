namespace Jalnetia.Input
{
    /// <summary>
    /// The buttons of a 3D mouse.
    /// </summary>
    public enum SpacemouseButton
    {
        Left,
        Right
    }
}
