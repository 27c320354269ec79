/*
 * Builds a SequencePatch from two collections. Diff copies both into arrays and runs
 * LongestCommonSubsequence over them to get a flat list of Same, Minus and Plus changes.
 * SplitIntoContextHunks then cuts that list into hunks, each keeping up to ContextLength unchanged
 * items around its runs of changes. The comparer and the old and new names are the only state
 * carried into this work, and the names go straight onto the patch.
 */
using System;
using System.Collections.Generic;

namespace Jalnetia.Merging
{
    public class SequenceDiffer<L, T> : IDiffer<L> where L : ICollection<T>, new()
    {
        /// <summary>
        /// May stay null; it is passed to LongestCommonSubsequence as is.
        /// </summary>
        private IEqualityComparer<T> m_comparer;

        /// <summary>
        /// Defaults to three context items on each side of a change.
        /// </summary>
        public SequenceDiffer()
            : this(3, null)
        { }

        public SequenceDiffer(int contextLength)
            : this(contextLength, null)
        { }

        public SequenceDiffer(IEqualityComparer<T> comparer)
            : this(3, comparer)
        { }

        public SequenceDiffer(int contextLength, IEqualityComparer<T> comparer)
        {
            if (contextLength < 0) throw new ArgumentOutOfRangeException("contextLength");

            m_comparer = comparer;

            ContextLength = contextLength;
        }

        public int ContextLength { get; set; }

        public string OldName { get; set; }

        public string NewName { get; set; }

        public IPatch<L> Diff(L data1, L data2)
        {
            if (data1 == null) throw new ArgumentNullException("data1");
            if (data2 == null) throw new ArgumentNullException("data2");

            List<T> listData1 = new List<T>();
            listData1.AddRange(data1);
            List<T> listData2 = new List<T>();
            listData2.AddRange(data2);

            LongestCommonSubsequence<T> lcs = new LongestCommonSubsequence<T>(listData1.ToArray(), listData2.ToArray(), m_comparer);
            IList<SequenceChange<T>> fullDiff = lcs.Diff();

            SequencePatch<L, T> patch = SplitIntoContextHunks(fullDiff);
            patch.OldName = OldName;
            patch.NewName = NewName;
            return patch;
        }

        /// <summary>
        /// Scans the change list once, so each hunk starts at most ContextLength Same items before
        /// its first change and ends at most ContextLength after its last. Example with
        /// ContextLength 3 and the changes 5 Same, Minus, 2 Same, Plus, 10 Same: the hunk starts at
        /// index 2, and the 2-item gap is shorter than 6, so both changes share one hunk. The hunk
        /// ends at index 12 and holds 10 items.
        /// </summary>
        private SequencePatch<L, T> SplitIntoContextHunks(IList<SequenceChange<T>> fullDiff)
        {
            if (fullDiff == null) throw new ArgumentNullException("fullDiff");

            List<SequencePatchHunk<L, T>> hunks = new List<SequencePatchHunk<L, T>>();

            int curPos = 0;
            while (curPos < fullDiff.Count)
            {
                // find first difference position
                int pos1 = curPos;
                while (pos1 < fullDiff.Count && (fullDiff[pos1].ChangeType == SequenceChangeType.Same))
                {
                    pos1++;
                }

                // A diff that ends in Same items only gives no further hunk.
                if (pos1 >= fullDiff.Count) break;

                int curSameCount = pos1 - curPos;

                // Drops leading Same items beyond the context, so only ContextLength of them open
                // the hunk.
                if (curSameCount > ContextLength)
                {
                    curPos += curSameCount - ContextLength;
                }

                int hunkStartPos = curPos;

                int pos2 = pos1;
                bool hunkFinished = false;

                // Joins change runs into one hunk while the Same gap between them is shorter than
                // 2 * ContextLength, where separate contexts would overlap. A gap of exactly 2 *
                // ContextLength splits the hunk, and its halves become this hunk's trailing
                // context and the next hunk's leading context.
                while (!hunkFinished)
                {
                    while ((pos2 < fullDiff.Count) && (fullDiff[pos2].ChangeType != SequenceChangeType.Same))
                    {
                        pos2++;
                    }

                    // Marks the end of the latest change run, so the trailing Same count is
                    // measured from here.
                    curPos = pos2;

                    while ((pos2 < fullDiff.Count) && (fullDiff[pos2].ChangeType == SequenceChangeType.Same))
                    {
                        pos2++;
                    }

                    if ((pos2 >= fullDiff.Count) || (pos2 - curPos >= 2 * ContextLength))
                    {
                        hunkFinished = true;
                    }
                }

                curSameCount = pos2 - curPos;

                // Keeps at most ContextLength trailing Same items; curPos is then where the next
                // scan starts.
                if (curSameCount > ContextLength)
                {
                    curPos += ContextLength;
                }
                else
                {
                    curPos += curSameCount;
                }

                int hunkEndPos = curPos;

                if (hunkEndPos - hunkStartPos > 0)
                {
                    SequencePatchHunk<L, T> hunk = new SequencePatchHunk<L, T>();
                    List<SequenceChange<T>> hunkChanges = new List<SequenceChange<T>>();
                    for (int i = hunkStartPos; i < hunkEndPos; i++)
                    {
                        hunkChanges.Add(fullDiff[i]);
                    }

                    hunk.Changes = hunkChanges;
                    hunks.Add(hunk);
                }

            }

            SequencePatch<L, T> result = new SequencePatch<L, T>(hunks);
            return result;
        }
    }
}
