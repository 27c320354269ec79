/*
 * Empty placeholder class with only a parameterless constructor and no state.
 */
namespace Jalnetia.Design.SceneBuilder
{
    public class Geometry
    {
        public Geometry()
        {
        }
    }
}
