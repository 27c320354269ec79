/*
 * Takes a patch and returns a patch with its conflicts resolved.
 */
namespace Jalnetia.Merging
{
    public interface IConflictResolver<T>
    {
        IPatch<T> ResolveConflicts(IPatch<T> patch);
    }
}
