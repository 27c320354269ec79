/*
 * Stores custom metadata as name and data string pairs. The constructor rejects null for either
 * value and there are no setters, so a CustomMeta keeps its values for life. CustomMetaCollection
 * is a plain list of them.
 */
using System;
using System.Collections.ObjectModel;

namespace Jalnetia.Dom {
    public class CustomMeta {
        private string m_name;
        private string m_data;

        public CustomMeta(string name, string data) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            m_name = name;
            m_data = data;
        }

        public string Name {
            get {
                return m_name;
            }
        }

        public string Data {
            get {
                return m_data;
            }
        }
    }

    public class CustomMetaCollection : Collection<CustomMeta> {

    }
}
