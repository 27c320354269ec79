/*
 * Base for DOM objects, carrying optional source layout data that stays null until assigned.
 */
namespace Jalnetia.Dom {
    public class DomObject {
        private SourceData m_sourceData;
        public SourceData SourceData {
            get {
                return m_sourceData;
            }
            set {
                m_sourceData = value;
            }
        }
    }
}
