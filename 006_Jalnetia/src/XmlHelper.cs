/*
 * Static helpers that build, query, edit, load and save System.Xml documents. Methods that take a
 * node create new nodes through that node's OwnerDocument and append them directly under it. The
 * lookups (GetElement and its attribute-matching overload) search only direct children, and the
 * GetCreate methods build on them: they return the first match or append a new element. Loading
 * and saving go through the shared reader and writer settings at the end of the class.
 */
using System;
using System.Text;
using System.Xml;

namespace Jalnetia
{
    public sealed class XmlHelper
    {
        private XmlHelper() { }

        public static XmlDocument CreateDocument()
        {
            return new XmlDocument();
        }

        public static XmlDocument CreateDocument(string rootName)
        {
            XmlDocument doc = XmlHelper.CreateDocument();
            XmlNode rootNode = doc.CreateElement(rootName);
            doc.AppendChild(rootNode);
            return doc;
        }

        public static XmlDocument CreateDocument(string rootName, string schema)
        {
            XmlDocument doc = XmlHelper.CreateDocument();
            // The schema argument is passed as the namespace URI of the root element, so the root
            // belongs to that namespace.
            XmlNode rootNode = doc.CreateElement(rootName, schema);
            doc.AppendChild(rootNode);
            return doc;
        }

        public static XmlAttribute CreateAttribute(XmlNode node, string name, string value)
        {            
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value;
            // SetNamedItem replaces any existing attribute with the same name, so calling this on
            // a node that already has the attribute leaves one attribute holding the new value.
            node.Attributes.SetNamedItem(attribute);
            return attribute;
        }

        public static string GetAttributeValue(XmlNode node, string attributeName)
        {
            if (node == null)
            {
                throw new ArgumentNullException();
            }

            // Returns null when the attribute is absent, which lets callers such as CopyAttribute
            // tell a missing attribute from one whose value is empty.
            XmlAttribute attribute = node.Attributes[attributeName];

            if (attribute != null)
            {
                return attribute.Value;
            }

            return null;
        }

        public static void SetAttributeValue(XmlNode node, string name, string value)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Reuses the existing attribute object when present, so references to it held
            // elsewhere see the new value.
            XmlAttribute attribute = node.Attributes[name];

            if (attribute != null)
            {
                // attribute already exists, so just set new value
                attribute.Value = value;
            }
            else
            {
                // attribute does not exist, create new
                XmlHelper.CreateAttribute(node, name, value);
            }
        }

        /// <summary>
        /// Copies a attribute from one XmlNode to another by specifying the name to the attribute to copy.
        /// If the specified attribute does not exist on the node to copy from, it will not be copied.
        /// </summary>
        /// <param name="fromNode">The XmlNode containing the attribute you wish to copy.</param>
        /// <param name="toNode">The XmlNode you wish to copy the attribute to.</param>
        /// <param name="attributeName">The name of the attribute you wish to copy.</param>
        public static void CopyAttribute(XmlNode fromNode, XmlNode toNode, string attributeName)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException("fromNode");
            }

            if (toNode == null)
            {
                throw new ArgumentNullException("toNode");
            }

            if (attributeName == null)
            {
                throw new ArgumentNullException("attributeName");
            }

            string attributeValue = GetAttributeValue(fromNode, attributeName);
            // Only a null result skips the copy. An attribute whose value is an empty string is
            // still copied.
            if (attributeValue != null)
            {
                SetAttributeValue(toNode, attributeName, attributeValue);
            }
        }

        public static XmlElement CreateElement(XmlNode node, string name)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            XmlElement element = node.OwnerDocument.CreateElement(name);
            node.AppendChild(element);
            return element;
        }

        public static XmlElement CreateElement(XmlNode node, 
            string elementName, string attributeName, string attributeValue)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            XmlElement elem = node.OwnerDocument.CreateElement(elementName);
            node.AppendChild(elem);
            // The attribute is set after the element is appended, so the element is already
            // attached to the tree when it gets its attribute.
            XmlHelper.SetAttributeValue(elem, attributeName, attributeValue);
            return elem;
        }

        public static XmlElement GetCreateElement(XmlNode node, string name)
        {            
            // Get-or-create: an existing child named name is returned unchanged, and otherwise a
            // new empty element is appended as the last child.
            XmlElement element = XmlHelper.GetElement(node, name);

            if (element == null)
            {
                element = node.OwnerDocument.CreateElement(name);
                node.AppendChild(element);
            }
            
            return element;
        }

        public static XmlElement GetCreateElement(XmlNode node, string elementName,
            string attributeName, string attributeValue)
        {
            XmlElement elem = XmlHelper.GetElement(node, elementName, attributeName, attributeValue);

            if (elem == null)
            {
                // A new element is created only when no child has both the name and the matching
                // attribute value. A same-named sibling with another value therefore leads to a
                // second element, for example two <item> children whose id values are "a" and "b".
                elem = node.OwnerDocument.CreateElement(elementName);
                node.AppendChild(elem);
                XmlHelper.SetAttributeValue(elem, attributeName, attributeValue);
            }

            return elem;
        }

        public static XmlElement GetElement(XmlNode node, string elementName)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Scans direct children in document order and skips text, comment and other
            // non-element nodes; deeper descendants are never searched.
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n is XmlElement && n.Name == elementName)
                {
                    return (XmlElement)n;
                }
            }

            return null;
        }

        public static XmlElement GetElement(XmlNode node, string elementName,
            string attributeName, string attributeValue)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            foreach (XmlNode n in node.ChildNodes)
            {
                if (n is XmlElement && n.Name == elementName)
                {
                    XmlAttribute attribute = n.Attributes[attributeName];
                    // The value comparison is exact and case-sensitive string equality, so "A"
                    // does not match "a".
                    if (attribute != null && attribute.Value == attributeValue)
                    {
                        return (XmlElement)n;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a node using an xpath
        /// </summary>
        /// <param name="node">The node to use as the top node for the xpath selection.</param>
        /// <param name="xpath">The xpath to use.</param>
        public static XmlNode GetNode(XmlNode node, string xpath)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // SelectSingleNode returns the first node the XPath matches, relative to node, or null
            // when nothing matches.
            return node.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Removes all child nodes from the node.
        /// </summary>
        /// <param name="node">The node to remove the children from.</param>
        public static void RemoveChildren(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Removes the first child repeatedly until none remain instead of enumerating
            // ChildNodes, which would change during removal. Attributes are not child nodes, so
            // they are kept.
            while (node.HasChildNodes)
            {
                node.RemoveChild(node.FirstChild);
            }
        }

        public static string GetElementValue(XmlNode node)
        {
            // InnerText joins the text of all descendants, so for <a>x<b>y</b></a> the result is
            // "xy".
            return node.InnerText;
        }

        public static void SetElementValue(XmlNode node, string value)
        {
            // Every existing child, including child elements, is discarded, so the node ends up
            // with exactly one text node holding value.
            XmlHelper.RemoveChildren(node);
            XmlText text = node.OwnerDocument.CreateTextNode(value);
            node.AppendChild(text);
        }

        public static XmlDocument LoadFromFile(string filePath)
        {            
            XmlDocument doc;
            XmlReaderSettings settings;
            XmlReader reader;

            doc = new XmlDocument();
            settings = GetStandardReaderSettings();
            reader = XmlReader.Create(filePath, settings);
            // The reader is closed after loading so the file handle is released.
            doc.Load(reader);
            reader.Close();

            return doc;
        }

        public static string WriteToString(XmlDocument doc)
        {            
            StringBuilder sb;
            XmlWriter writer;

            sb = new StringBuilder();
            writer = XmlWriter.Create(sb, GetStandardWriterSettings());
            doc.WriteTo(writer);
            // Flush pushes buffered output into the StringBuilder; without it, ToString could
            // return incomplete XML.
            writer.Flush();

            return sb.ToString();
        }

        public static void WriteToFile(XmlDocument doc, string filePath)
        {
            XmlWriter writer = XmlWriter.Create(filePath, GetStandardWriterSettings());
            doc.WriteTo(writer);
            writer.Flush();
            writer.Close();
        }

        public static XmlReaderSettings GetStandardReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Plain default reader settings, returned as a new instance on each call so callers
            // can change it without affecting other loads.
            return settings;
        }

        public static XmlWriterSettings GetStandardWriterSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // Indented output with two spaces per level, used by both WriteToString and
            // WriteToFile so they produce the same layout.
            settings.Indent = true;
            settings.IndentChars = "  ";
            return settings;
        }
    }
}
