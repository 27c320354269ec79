/*
 * Records a file, line and column position that cannot change after construction. Values are set
 * once by a constructor and exposed read-only, and omitted parts default to zero or an empty file
 * name.
 */
using System;
using System.ComponentModel;

namespace Jalnetia.Dom {
    [Serializable]
    [ImmutableObject(true)]
    public class FileLocation {
        private string m_file;
        private int m_line;
        private int m_column;

        public FileLocation(string file, int line, int column) {
            m_file = file;
            m_line = line;
            m_column = column;
        }

        /// <summary>
        /// The shorter overloads chain to the full one, so a default location prints as "(0,0)".
        /// </summary>
        public FileLocation(string file, int line) : this(file, line, 0) { }
        public FileLocation(string file) : this(file, 0, 0) { }
        public FileLocation() : this("", 0, 0) { }

        public string File {
            get {
                return m_file;
            }
        }

        public int Line {
            get {
                return m_line;
            }
        }

        public int Column {
            get {
                return m_column;
            }
        }

        public override string ToString() {
            // For example file "a.jalnetia", line 3, column 7 gives "a.jalnetia(3,7)".
            string s = String.Format("{0}({1},{2})", m_file, m_line, m_column);
            return s;
        }
    }
}
