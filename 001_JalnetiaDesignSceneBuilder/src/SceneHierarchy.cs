/*
 * Keeps a stack of node names that spells a path through the scene hierarchy, with names pushed
 * and popped one level at a time. GetPath joins the names in push order with a chosen separator.
 * InitFromPath rebuilds the stack by splitting such a string and dropping empty segments, so the
 * two round-trip as long as no name contains the separator or is empty.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("B04217F1-7154-3F50-9472-DF48DDC6127E")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SceneHierarchy
    {
        /// <summary>
        /// Index 0 holds the outermost name and the end of the list is the top of the stack.
        /// </summary>
        private List<String> m_container = new List<String>();

        public SceneHierarchy()
        {
        }

        public SceneHierarchy(SceneHierarchy anotherSceneHierarchy)
        {
            m_container.AddRange(anotherSceneHierarchy.m_container);
        }

        public void Push(String name)
        {
            m_container.Add(name);
        }

        /// <summary>
        /// Reads index Count - 1, so on an empty stack the list throws ArgumentOutOfRangeException;
        /// check IsEmpty first.
        /// </summary>
        public String Pop()
        {
            String tempStr = m_container[m_container.Count - 1];
            m_container.RemoveAt(m_container.Count - 1);
            return tempStr;
        }

        public bool IsEmpty()
        {
            return (m_container.Count == 0);
        }

        // e.g.: upper!transform!logo
        public String GetPath(char separatorChar)
        {
            StringBuilder fPath = new StringBuilder();

            bool bFirstItem = true;
            foreach (String s in m_container)
            {
                if (!bFirstItem)
                {
                    fPath.Append(separatorChar);
                }

                bFirstItem = false;
                fPath.Append(s);
            }

            return fPath.ToString();
        }

        // inits from an old style pathname (encoded with '!')
        public void InitFromString(String str)
        {
            InitFromPath(str, "!");
        }

        // inits from another valid path name
        public void InitFromPath(String str, String delimiter)
        {
            m_container.Clear();

            // Split it by token
            String patternString = System.Text.RegularExpressions.Regex.Escape(delimiter);
            System.Text.RegularExpressions.Regex expression = new System.Text.RegularExpressions.Regex(patternString);
            // The delimiter was escaped, so characters such as '.' or '|' split literally. With
            // '!', "a!!b!" splits into a, empty, b, empty, and the loop below keeps only a and b.
            String[] s = expression.Split(str);

            // skip empty names
            for (int i = 0; i < s.Length; ++i)
            {
                if (s[i].Length != 0)
                {
                    // Add the name to the container
                    m_container.Add(s[i]);
                }
            }
        }

    }

}
