// Stand-in for the XNA game controllers: see InputSystem. It reports no device unless one is
// connected.
namespace Jalnetia.Input
{
    /// <summary>
    /// The input system of the XNA game controllers.
    /// </summary>
    public class XNAInputSystem : InputSystem<XNAInputSystem>
    {
    }
}
