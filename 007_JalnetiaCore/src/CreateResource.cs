namespace Jalnetia.Core
{
    /// <summary>
    /// Creates a resource on demand for the ResourceService, which calls it again whenever the
    /// resource it made has been collected.
    /// </summary>
    public delegate Resource CreateResource();
}
