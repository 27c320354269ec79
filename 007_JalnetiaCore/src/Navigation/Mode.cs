namespace Jalnetia.Core.Navigation
{
    /// <summary>
    /// The navigation modes of a NavigationNode.
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// Orbit, pan and zoom around an orbit point.
        /// </summary>
        ObjectNavigation,

        /// <summary>
        /// Walk, elevate and look around.
        /// </summary>
        WorldNavigation
    }
}
