/*
 * Groups a run of SequenceChange records into one hunk and prints it in unified diff form: a
 * header with one-based start positions and item counts for the old and new sides, then one line
 * per change. Start positions come from the first change and counts from tallying change types.
 * Changes therefore needs at least one entry before the offsets or ToString are read.
 */
namespace Jalnetia.Merging
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;


    /// <summary>
    /// A hunk of sequence changes, printed in unified diff format.
    /// </summary>
    public class SequencePatchHunk<L, T> where L : IEnumerable<T>
    {
        public IList<SequenceChange<T>> Changes { get; internal set; }

        public int OldStartOffset
        {
            get
            {
                return Changes[0].OldOffset;
            }
        }

        public int NewStartOffset
        {
            get
            {
                return Changes[0].NewOffset;
            }
        }

        /// <summary>
        /// The old side counts kept and removed items, and the new side counts kept and added ones,
        /// since added items never existed in the old sequence.
        /// </summary>
        public int OldAffectedItems
        {
            get
            {
                int numLines = 0;

                for (int i = 0; i < Changes.Count; ++i)
                {
                    switch (Changes[i].ChangeType)
                    {
                        case SequenceChangeType.Minus:
                        case SequenceChangeType.Same:
                            ++numLines;
                            break;
                    }
                }

                return numLines;
            }
        }

        public int NewAffectedItems
        {
            get
            {
                int numLines = 0;

                for (int i = 0; i < Changes.Count; ++i)
                {
                    switch (Changes[i].ChangeType)
                    {
                        case SequenceChangeType.Same:
                        case SequenceChangeType.Plus:
                            ++numLines;
                            break;
                    }
                }

                return numLines;
            }
        }

        public int PlusCount
        {
            get
            {
                var query = from c in Changes where c.ChangeType == SequenceChangeType.Plus select true;
                return query.Count();
            }
        }

        public int MinusCount
        {
            get
            {
                var query = from c in Changes where c.ChangeType == SequenceChangeType.Minus select true;
                return query.Count();
            }
        }

        public int UnchangedCount
        {
            get
            {
                var query = from c in Changes where c.ChangeType == SequenceChangeType.Same select true;
                return query.Count();
            }
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Offsets are zero-based, hence the + 1. For example, Same A (0,0), Minus B (1,0) and
            // Plus C (1,1) print "@@ -1,2 +1,2 @@". A hunk whose first change is a Plus before any
            // old item has OldOffset -1 and prints 0.
            sb.AppendFormat("@@ -{0},{1} +{2},{3} @@", OldStartOffset + 1, OldAffectedItems, NewStartOffset + 1, NewAffectedItems);
            sb.AppendLine();
            for (int i = 0; i < Changes.Count; ++i)
            {
                sb.AppendLine(Changes[i].ToString());
            }
            return sb.ToString();
        }
    }
}
