namespace Jalnetia.Input
{
    /// <summary>
    /// A 3D mouse of an input system.
    /// </summary>
    public interface ISpaceMouseDevice
    {
    }
}
