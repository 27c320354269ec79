namespace Jalnetia.Merging
{
    /// <summary>
    /// SequenceChange represents change in lcs algorithm.
    /// </summary>
    public enum SequenceChangeType
    {
        /// <summary>
        /// Elements were removed from collection.
        /// </summary>
        Minus = -1,

        /// <summary>
        /// Element weren't changed.
        /// </summary>
        Same = 0,

        /// <summary>
        /// Elements were inserted in collection.
        /// </summary>
        Plus = 1
    }
}
