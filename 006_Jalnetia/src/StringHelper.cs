using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalnetia
{
    /// <summary>
    /// Static-only helpers; the private constructor keeps the class from being instantiated.
    /// </summary>
    public sealed class StringHelper
    {
        private StringHelper() { }

        /// <summary>
        /// <para>
        /// Split a string into groups that start with <c>startGroup</c> and end
        /// with <c>endGroup</c>.
        /// </para>
        /// <para>
        /// Includes the delimiter for each group.  If you have nested delimiters,
        /// this will include all child delimiter text in each group string.
        /// </para>
        /// <para>
        /// Ignores escaped delimiters.
        /// </para>
        /// </summary>
        /// <param name="s">The string to split.</param>
        /// <param name="startGroup">The character that starts a group.</param>
        /// <param name="endGroup">The character that ends a group.</param>
        /// <returns></returns>
        public static List<string> Split(string s, char startGroup, char endGroup)
        {
            List<string> terms = new List<string>();
            int i = 0;
            int count = 0;
            int curBegin = 0;

            // Backslash escapes only the single character right after it, so a start or end
            // character preceded by a backslash is not counted. A group still open at the end of
            // the string is dropped, and text outside groups never appears in the result.
            for (i = 0; i < s.Length; i++)
            {
                // The outermost start records where the group begins. Nested starts only raise the
                // depth, so the inner text stays inside the outer group.
                if (s[i] == startGroup && count == 0)
                {
                    if (i == 0 || s[i - 1] != '\\')
                    {
                        curBegin = i;
                        count++;
                        continue;
                    }
                }
                
                if (s[i] == startGroup && count > 0)
                {
                    if (i == 0 || s[i - 1] != '\\')
                    {
                        count++;
                        continue;
                    }
                }
                
                if (s[i] == endGroup && count > 1)
                {
                    if (i == 0 || s[i - 1] != '\\')
                    {
                        count--;
                        continue;
                    }
                }
                
                // Depth returning from one to zero closes the outer group. The substring keeps
                // both delimiters, e.g. "x(a(b))y" with '(' and ')' gives ["(a(b))"].
                if (s[i] == endGroup && count == 1)
                {
                    if (i == 0 || s[i - 1] != '\\')
                    {
                        terms.Add(s.Substring(curBegin, i - curBegin + 1));
                        count--;
                    }
                }
            }

            return terms;
        }

        /// <summary>
        /// <para>
        /// Split a string at the delimiter. Ignores escaped delimiters.
        /// </para>
        /// <para>
        /// Will return a list with one element if the delimiter is not found.
        /// </para>
        /// <para>
        /// If the supplied string is "", then it will return an empty list.
        /// </para>
        /// </summary>
        /// <param name="s">The string to split.</param>
        /// <param name="delimiter">The delimiter to use.</param>
        /// <returns></returns>
        public static List<string> Split(string s, string delimiter)
        {
            List<string> terms = new List<string>();

            // Only the exact empty string gives an empty list. Any other input without the
            // delimiter comes back as one element.
            if (s != "")
            {
                // The delimiter is used as a regular expression pattern. Escaped occurrences are
                // swapped for a marker token so Regex.Split skips them, and are restored
                // afterwards with the backslash kept, e.g. "a\,b,c" split on "," gives ["a\,b",
                // "c"].
                s = Regex.Replace(s, "\\\\" + delimiter, "__gurkmeja__");
                terms.AddRange(Regex.Split(s, delimiter));
                for (int i = 0; i < terms.Count; i++)
                {
                    terms[i] = Regex.Replace(terms[i], "__gurkmeja__", "\\" + delimiter);
                }
            }

            return terms;
        }

        /// <summary>
        /// Splits the string only once, at the first occurrence of the delimiter,
        /// and ignores escaped delimiters.
        /// </summary>
        /// <param name="s">The string to split.</param>
        /// <param name="delimiter">The delimiter to split by.</param>
        /// <returns></returns>
        public static List<string> SplitFirst(string s, string delimiter)
        {
            List<string> terms = Split(s, delimiter);

            // Everything after the first piece is rejoined with the delimiter, e.g. "a,b,c" gives
            // ["a", "b,c"]. Two or fewer pieces are returned unchanged.
            if (terms.Count > 2)
            {
                terms[1] = StringHelper.Join(delimiter, terms.GetRange(1, terms.Count - 1));
                terms.RemoveRange(2, terms.Count - 2);
            }

            return terms;
        }

        /// <summary>
        /// Splits the string only once, at the last occurrence of the delimiter,
        /// and ignores escaped delimiters.
        /// </summary>
        /// <param name="s">The string to split.</param>
        /// <param name="delimiter">The delimiter to split by.</param>
        /// <returns></returns>
        public static List<string> SplitLast(string s, string delimiter)
        {
            List<string> terms = Split(s, delimiter);

            // Everything before the last piece is rejoined, e.g. "a,b,c" gives ["a,b", "c"].
            if (terms.Count > 2)
            {
                terms[0] = StringHelper.Join(delimiter, terms.GetRange(0, terms.Count - 1));
                terms[1] = terms[terms.Count - 1];
                terms.RemoveRange(2, terms.Count - 2);
            }

            return terms;
        }

        /// <summary>
        /// Joins strings together with a specified delimiter.
        /// </summary>
        /// <param name="delimiter">The delimiter to use.</param>
        /// <param name="strings">The strings to join.</param>
        /// <returns></returns>
        public static string Join(string delimiter, IEnumerable<string> strings)
        {
            // An empty sequence gives "". The delimiter goes only between items, never before the
            // first or after the last.
            string str = "";
            int i = 0;
            foreach (string s in strings)
            {
                if (i == 0)
                {
                    str = s;
                }
                else
                {
                    str = str + delimiter + s;
                }
                i++;
            }
            return str;
        }
    }
}
