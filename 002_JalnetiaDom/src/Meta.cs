/*
 * Wraps one CustomMetaCollection, created with the object and exposed without a setter.
 */
namespace Jalnetia.Dom {
    public class Meta {
        private CustomMetaCollection m_customMeta = new CustomMetaCollection();

        public CustomMetaCollection CustomMeta {
            get {
                return m_customMeta;
            }
        }
    }
}
