/*
 * Applies a SequencePatch to a list in place, in two passes. The first pass checks that every
 * hunk's context matches the target in order, and it returns a result built with false before any
 * item is changed. The second pass, skipped on a dry run, finds each hunk again and walks its
 * changes, removing, keeping or inserting items. FindHunkContextMatch does the searching and
 * ItemCompare the item equality, using the optional comparer.
 */
using System;
using System.Collections.Generic;

namespace Jalnetia.Merging
{
    public class SequencePatcher<L, T> : IPatcher<L> where L : IList<T>, new()
    {
        /// <summary>
        /// Null unless given, in which case ItemCompare falls back to Equals on the first item.
        /// </summary>
        private IEqualityComparer<T> m_comparer;

        public SequencePatcher()
        {
        }

        public SequencePatcher(IEqualityComparer<T> comparer)
        {
            m_comparer = comparer;
        }

        public PatcherResults Patch(IPatch<L> patchData, L target, PatcherSettings settings)
        {
            if (patchData == null) throw new ArgumentNullException("patchData");
            if (target == null) throw new ArgumentNullException("target");

            // Only SequencePatch carries the hunk change lists this class walks, so other patch
            // types are rejected.
            if (!(patchData is SequencePatch<L, T>))
                throw new ArgumentException("patchData is not compatible type.", "patchData");
            SequencePatch<L, T> unifiedPatch = (SequencePatch<L, T>)patchData;

            int startPosition = 0;

            foreach (SequencePatchHunk<L, T> hunk in unifiedPatch.Hunks)
            {
                int hunkMatchesPosition = FindHunkContextMatch(hunk, target, startPosition);
                if (hunkMatchesPosition == -1)
                {
                    //hunk doesn't match as context
                    return new PatcherResults(false);
                }
                // Searching resumes OldAffectedItems past this match, so the next hunk must match
                // further on.
                startPosition = hunkMatchesPosition + hunk.OldAffectedItems;
            }

            // A null settings object counts as a real run, not a dry run.
            if ((settings == null) || (!settings.DryRun))
            {

                int curPos = 0;

                foreach (SequencePatchHunk<L, T> hunk in unifiedPatch.Hunks)
                {
                    // Positions are searched again because earlier hunks have already shifted the
                    // target's items.
                    int hunkMatchesPosition = FindHunkContextMatch(hunk, target, curPos);

                    foreach (SequenceChange<T> change in hunk.Changes)
                    {
                        switch (change.ChangeType)
                        {
                            case SequenceChangeType.Minus:
                                // Removing does not advance the position, because the next item
                                // slides into this place.
                                target.RemoveAt(hunkMatchesPosition);
                                break;

                            case SequenceChangeType.Same:
                                hunkMatchesPosition++;
                                break;

                            case SequenceChangeType.Plus:
                                target.Insert(hunkMatchesPosition, change.ChangeData);
                                hunkMatchesPosition++;
                                break;
                        }
                    }

                    curPos = hunkMatchesPosition;
                }
            }


            return new PatcherResults();
        }

        /// <summary>
        /// Tries each start from targetStartPosition up to and including target.Count, so a hunk
        /// made only of Plus changes can match at the very end. Same and Minus changes must equal
        /// the item at the running target position and consume it; Plus consumes nothing. Example:
        /// target [a, b, c] and hunk [Same b, Minus c, Plus d] fail at 0 and match at 1, and the
        /// apply pass then turns the target into [a, b, d].
        /// </summary>
        private int FindHunkContextMatch(SequencePatchHunk<L, T> hunk, L target, int targetStartPosition)
        {
            for (int i = targetStartPosition; i <= target.Count; i++)
            {
                int targetPosition = i;
                bool isPatchOk = true;
                int hunkPosition = 0;
                while (isPatchOk && (hunkPosition < hunk.Changes.Count))
                {
                    switch (hunk.Changes[hunkPosition].ChangeType)
                    {
                        case SequenceChangeType.Same:
                        case SequenceChangeType.Minus:
                            if (targetPosition >= target.Count || !ItemCompare(target[targetPosition], hunk.Changes[hunkPosition].ChangeData))
                                isPatchOk = false;
                            targetPosition++;
                            break;
                        case SequenceChangeType.Plus:
                            break;
                    }
                    hunkPosition++;
                }

                // check if reached at the of hunkChanges
                if (isPatchOk && hunkPosition == hunk.Changes.Count)
                {
                    // match found, return result
                    return i;
                }
            }
            return -1;
        }

        private bool ItemCompare(T item1, T item2)
        {
            if (m_comparer == null) return item1.Equals(item2);
            return m_comparer.Equals(item1, item2);
        }

    }

}
