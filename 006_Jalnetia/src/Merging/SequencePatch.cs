/*
 * Holds an ordered list of hunks plus old and new names. ToString prints them as unified-diff
 * style text: a --- line, a +++ line, a separator, then each hunk's own text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Jalnetia.Merging
{
    public class SequencePatch<L, T> : IPatch<L> where L : IEnumerable<T>
    {
        public SequencePatch(string oldName, string newName, IEnumerable<SequencePatchHunk<L, T>> hunks)
        {
            if (hunks == null) throw new ArgumentNullException("hunks");
            OldName = oldName;
            NewName = newName;
            // Copies the hunks into a new list, so later changes to the caller's sequence do not
            // alter the patch.
            List<SequencePatchHunk<L, T>> hunksList = new List<SequencePatchHunk<L, T>>();
            hunksList.AddRange(hunks);
            Hunks = hunksList;
        }

        /// <summary>
        /// Leaves both names empty; SequenceDiffer sets them afterwards through the internal
        /// setters.
        /// </summary>
        public SequencePatch(IEnumerable<SequencePatchHunk<L, T>> hunks) : this("", "", hunks) { }

        public IList<SequencePatchHunk<L, T>> Hunks { get; internal set; }

        public string OldName { get; internal set; }

        public string NewName { get; internal set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("--- {0}", OldName);
            sb.AppendLine();
            sb.AppendFormat("+++ {0}", NewName);
            sb.AppendLine();
            sb.AppendLine("===================================================================");
            for (int i = 0; i < Hunks.Count; i++)
            {
                sb.Append(Hunks[i]);
            }
            return sb.ToString();
        }
    }
}
