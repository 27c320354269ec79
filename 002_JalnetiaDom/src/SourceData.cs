/*
 * Keeps source layout for a DOM object: the whitespace before and after it and the start and end
 * locations of its block. Strings start empty and locations start as a default FileLocation, but
 * the setters accept any value, null included.
 */
namespace Jalnetia.Dom {
    public class SourceData {
        private string m_beforeWhitespace = "";
        private string m_afterWhitespace = "";

        public string BeforeWhitespace {
            get {
                return m_beforeWhitespace;
            }
            set {
                m_beforeWhitespace = value;
            }
        }

        public string AfterWhitespace {
            get {
                return m_afterWhitespace;
            }
            set {
                m_afterWhitespace = value;
            }
        }

        private FileLocation m_blockStart = new FileLocation();
        public FileLocation BlockStart {
            get {
                return m_blockStart;
            }
            set {
                m_blockStart = value;
            }
        }

        private FileLocation m_blockEnd = new FileLocation();
        public FileLocation BlockEnd {
            get {
                return m_blockEnd;
            }
            set {
                m_blockEnd = value;
            }
        }
    }
}
