namespace Jalnetia.Merging
{
    /// <summary>
    /// Merger merges source data into target data.
    /// </summary>
    public interface ITwoWayMerger<T>
    {
        /// <summary>
        /// Updates target data to merge data from source.
        /// </summary>
        /// <param name="source">Source data.</param>
        /// <param name="target">Target data.</param>
        /// <param name="mergeSettings">Settings for merger.</param>
        /// <returns>Result of the merge.</returns>
        MergeResult Merge(T source, T target, MergeSettings mergeSettings);
    }
}
