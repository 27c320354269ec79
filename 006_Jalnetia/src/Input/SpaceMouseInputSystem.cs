// Stand-in for the 3D mouse: see InputSystem. It reports no device unless one is
// connected.
namespace Jalnetia.Input
{
    /// <summary>
    /// The input system of the 3D mouse.
    /// </summary>
    public class SpaceMouseInputSystem : InputSystem<SpaceMouseInputSystem>
    {
    }
}
