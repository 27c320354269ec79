namespace Jalnetia.Input
{
    /// <summary>
    /// A mouse of an input system.
    /// </summary>
    public interface IMouseDevice
    {
    }
}
