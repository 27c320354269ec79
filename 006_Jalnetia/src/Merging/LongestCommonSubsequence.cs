/*
 * Builds the longest-common-subsequence length table for two arrays once, in the constructor, and
 * answers every later query from it: the length, one common subsequence, a printed diff, or a list
 * of Same, Minus and Plus changes. Items are matched through the supplied equality comparer, or
 * the type's default one when none is given. All walks recurse from the bottom-right cell toward
 * the top-left.
 */
namespace Jalnetia.Merging
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Computes the Longest Common Subsequence (LCS) which can be used to compute the Minimum
    /// Edit Set for two given data sequences.
    /// 
    /// See e.g. http://en.wikipedia.org/wiki/Longest_common_subsequence_problem
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class LongestCommonSubsequence<T>
    {
        private T[] m_x;
        private T[] m_y;
        /// <summary>
        /// m_c[i, j] is the LCS length of the first i items of m_x and the first j items of m_y. It
        /// holds (m+1)*(n+1) ints, so memory grows with the product of both lengths.
        /// </summary>
        private int[,] m_c;
        private IEqualityComparer<T> m_comparer;

        private void ComputeLCS()
        {
            int m = m_x.Length;
            int n = m_y.Length;

            m_c = new int[m + 1, n + 1];

            for (int i = 0; i <= m; ++i)
            {
                m_c[i, 0] = 0;
            }

            for (int j = 0; j <= n; ++j)
            {
                m_c[0, j] = 0;
            }


            for (int i = 1; i <= m; ++i)
            {
                for (int j = 1; j <= n; ++j)
                {
                    if (CompareItems(i - 1, j - 1))
                    {
                        m_c[i, j] = m_c[i - 1, j - 1] + 1;
                    }
                    else
                    {
                        // On a mismatch the cell keeps the better of dropping the last y item or
                        // the last x item. For example, x = [A, B] and y = [A, C] give c[1,1] = 1
                        // and then 1 in every later cell, so LcsLength is 1.
                        m_c[i, j] = Math.Max(m_c[i, j - 1], m_c[i - 1, j]);
                    }
                }
            }
        }

        /// <summary>
        /// Compares item i of x with item j of y, through the comparer when one was given.
        /// </summary>
        private bool CompareItems(int i, int j)
        {
            return (m_comparer ?? EqualityComparer<T>.Default).Equals(m_x[i], m_y[j]);
        }

        public LongestCommonSubsequence(T[] x, T[] y)
            : this(x, y, null)
        { ; }

        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="comparer">Can be null</param>
        public LongestCommonSubsequence(T[] x, T[] y, IEqualityComparer<T> comparer)
        {
            m_comparer = comparer;
            m_x = x;
            m_y = y;
            // The table is filled here from the arrays as passed, so later changes to those arrays
            // are not reflected in m_c.
            ComputeLCS();
        }

        public int LcsLength()
        {
            int m = m_x.Length;
            int n = m_y.Length;
            return m_c[m, n];
        }

        /// <summary>
        /// Walks back from cell (i, j). A match is kept and both indices step back; otherwise the
        /// walk moves toward the larger neighbour, stepping back in x on a tie. Items are added
        /// after the recursive call returns, so the list comes out in original order, and the
        /// recursion depth can reach m + n.
        /// </summary>
        private List<T> BackTrace(int i, int j)
        {
            if (i == 0 || j == 0)
            {
                return new List<T>();
            }

            if (CompareItems(i - 1, j - 1))
            {
                List<T> lcs = BackTrace(i - 1, j - 1);
                lcs.Add(m_x[i - 1]);
                return lcs;
            }

            if (m_c[i, j - 1] > m_c[i - 1, j])
            {
                return BackTrace(i, j - 1);
            }
            else
            {
                return BackTrace(i - 1, j);
            }
        }

        public List<T> BackTrace()
        {
            int m = m_x.Length;
            int n = m_y.Length;
            return BackTrace(m, n);
        }

        /// <summary>
        /// On a tie between neighbours, the insertion branch is tried before the removal branch.
        /// Because each line is printed after its recursive call, a removal at the same spot is
        /// printed before the addition.
        /// </summary>
        private void PrintDiff(int i, int j)
        {
            if (i > 0 && j > 0 && CompareItems(i - 1, j - 1))
            {
                PrintDiff(i - 1, j - 1);
                System.Console.WriteLine("  " + m_x[i - 1]);
            }
            else if (j > 0 && (i == 0 || m_c[i, j - 1] >= m_c[i - 1, j]))
            {
                PrintDiff(i, j - 1);
                System.Console.WriteLine("+ " + m_y[j - 1]);
            }
            else if (i > 0 && (j == 0 || m_c[i, j - 1] < m_c[i - 1, j]))
            {
                PrintDiff(i - 1, j);
                System.Console.WriteLine("- " + m_x[i - 1]);
            }
        }

        /// <summary>
        /// capture the minimum edit set between the two sequences (aka a diff). The "-" indicates what was removed, the "+" indicates what was added.
        /// </summary>
        public void PrintDiff()
        {
            int m = m_x.Length;
            int n = m_y.Length;
            PrintDiff(m, n);
        }

        /// <summary>
        /// Follows the same recursion as PrintDiff but appends records. Offsets are the zero-based
        /// positions i - 1 and j - 1 at that step, so a Plus before any x item has OldOffset -1.
        /// For example, x = [A, B] and y = [A, C] yield Same A (0,0), Minus B (1,0) and Plus C
        /// (1,1).
        /// </summary>
        private void Diff(int i, int j, ICollection<SequenceChange<T>> changesList)
        {
            if (i > 0 && j > 0 && CompareItems(i - 1, j - 1))
            {
                Diff(i - 1, j - 1, changesList);
                changesList.Add(new SequenceChange<T>(SequenceChangeType.Same, m_x[i - 1], i - 1, j - 1));
            }
            else if (j > 0 && (i == 0 || m_c[i, j - 1] >= m_c[i - 1, j]))
            {
                Diff(i, j - 1, changesList);
                changesList.Add(new SequenceChange<T>(SequenceChangeType.Plus, m_y[j - 1], i - 1, j - 1));
            }
            else if (i > 0 && (j == 0 || m_c[i, j - 1] < m_c[i - 1, j]))
            {
                Diff(i - 1, j, changesList);
                changesList.Add(new SequenceChange<T>(SequenceChangeType.Minus, m_x[i - 1], i - 1, j - 1));
            }
        }

        /// <summary>
        /// Compute the sequence of changes
        /// </summary>
        /// <returns></returns>
        public IList<SequenceChange<T>> Diff()
        {
            List<SequenceChange<T>> changes = new List<SequenceChange<T>>();
            int m = m_x.Length;
            int n = m_y.Length;
            Diff(m, n, changes);
            return changes;
        }
    }
}
