namespace Jalnetia.Merging
{
    /// <summary>
    /// Changes that turn one version of T into another, as made by an IDiffer and applied by an
    /// IPatcher.
    /// </summary>
    public interface IPatch<T>
    {
    }
}
