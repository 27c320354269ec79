/*
 * Applies a patch to a target value under given settings and reports the outcome.
 */
namespace Jalnetia.Merging
{
    public interface IPatcher<T>
    {
        PatcherResults Patch(IPatch<T> patchData, T target, PatcherSettings settings);
    }
}
