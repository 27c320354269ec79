using System;
using System.Runtime.Serialization;

namespace Jalnetia.Dom.Xml {
    /// <summary>
    /// Thrown by DomXmlReader when a document is not well-formed, fails the schema, or holds a
    /// value it cannot read; the inner exception, where there is one, carries the line and position.
    /// </summary>
    [Serializable]
    public class XmlReadException : DomException {
        public XmlReadException(string message) : base(message) { }
        public XmlReadException(string message, Exception inner) : base(message, inner) { }
        protected XmlReadException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
