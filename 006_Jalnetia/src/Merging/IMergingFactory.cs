/*
 * Creates the matching two-way merger, three-way merger, differ, patcher and conflict resolver for
 * one data type.
 */
namespace Jalnetia.Merging
{
    public interface IMergingFactory<T>
    {
        ITwoWayMerger<T> CreateTwoWayMerger();

        IThreeWayMerger<T> CreateThreeWayMerger();

        IDiffer<T> CreateDiffer();

        IPatcher<T> CreatePatcher();

        IConflictResolver<T> CreateConflictResolver();
    }
}
