/*
 * Models the member declarations of a DOM type: methods, properties and events. Each declaration
 * carries a name, a type string and an access string. Its body is either a CodeBlock of source
 * text or a Bridge that names a target. The TypeDeclaration constructors set at most one of Code
 * and Bridge, but the setters let a caller fill both. PropertyTypeDeclaration adds a default value
 * and separate getter and setter bodies. InterfaceImplementation groups declarations into one
 * collection, and none of these classes check their strings.
 */
using System;

namespace Jalnetia.Dom {
    /// <summary>
    /// ToString returns the stored target unchanged, so a default Bridge prints as an empty string
    /// and one built with null returns null.
    /// </summary>
    public class Bridge : DomObject {
        private string m_target = "";

        public Bridge() {}
        public Bridge(string target) {
            m_target = target;
        }

        public string Target {
            get {
                return m_target;
            }
            set {
                m_target = value;
            }
        }

        public override string ToString() {
            return m_target;
        }
    }

    /// <summary>
    /// Holds what every member declaration shares. Access starts empty and no constructor sets it,
    /// so it can only be given through the property.
    /// </summary>
    public abstract class TypeDeclaration : DomObject {
        private string m_name = "";
        private string m_type = "";
        private string m_access = "";
        private CodeBlock m_code;
        private Bridge m_bridge;

        protected TypeDeclaration() { }
        protected TypeDeclaration(string name, string type) {
            m_name = name;
            m_type = type;
        }

       /// <summary>
       /// Fills Code and leaves Bridge null; the Bridge overload below does the reverse.
       /// </summary>
       protected TypeDeclaration(string name, string type, CodeBlock code) {
            m_name = name;
            m_type = type;
            m_code = code;
        }

       protected TypeDeclaration(string name, string type, Bridge bridge) {
           m_name = name;
           m_type = type;
           m_bridge = bridge;
       }

        public string Name {
            get {
                return m_name;
            }
            set {
                m_name = value;
            }
        }

        public string Type {
            get {
                return m_type;
            }
            set {
                m_type = value;
            }
        }

        public string Access {
            get {
                return m_access;
            }
            set {
                m_access = value;
            }
        }

        public CodeBlock Code {
            get {
                return m_code;
            }
            set {
                m_code = value;
            }
        }

        public Bridge Bridge {
            get {
                return m_bridge;
            }
            set {
                m_bridge = value;
            }
        }
    }

    /// <summary>
    /// The base Type holds the return type passed in. Parameters holds the whole parameter list as
    /// one unparsed string, empty by default.
    /// </summary>
    public class MethodTypeDeclaration : TypeDeclaration {
        private string m_parameters = "";

        public MethodTypeDeclaration() { }
        public MethodTypeDeclaration(string methodName, string returnType, string parameters) 
            : base(methodName, returnType) {
            m_parameters = parameters;
        }

        public MethodTypeDeclaration(string methodName, string returnType, string parameters, CodeBlock code) 
            : base(methodName, returnType, code) {
            m_parameters = parameters;
        }

        public MethodTypeDeclaration(string methodName, string returnType, string parameters, Bridge bridge) 
            : base(methodName, returnType, bridge) {
            m_parameters = parameters;
        }
        public string Parameters {
            get {
                return m_parameters;
            }
            set {
                m_parameters = value;
            }
        }
    }

    /// <summary>
    /// The CodeBlock and Bridge constructor overloads fill the inherited Code or Bridge, not
    /// GetCode, SetCode, GetBridge or SetBridge. Those four start null and are set only through
    /// their own properties.
    /// </summary>
    public class PropertyTypeDeclaration : TypeDeclaration {
        /// <summary>
        /// Kept as object with no check against the declared property type; it is null unless a
        /// constructor or the setter supplies one.
        /// </summary>
        private object m_defaultValue;
        private CodeBlock m_getCode;
        private CodeBlock m_setCode;
        private Bridge m_getBridge;
        private Bridge m_setBridge;

        public PropertyTypeDeclaration() { }
        public PropertyTypeDeclaration(string propertyName, string propertyType)
            : base(propertyName, propertyType) {
        }
        public PropertyTypeDeclaration(string propertyName, string propertyType, object defaultValue)
            : base(propertyName, propertyType) {
            m_defaultValue = defaultValue;
        }

        public PropertyTypeDeclaration(string propertyName, string propertyType, object defaultValue, CodeBlock code)
            : base(propertyName, propertyType, code) {
            m_defaultValue = defaultValue;
        }

        public PropertyTypeDeclaration(string propertyName, string propertyType, object defaultValue, Bridge bridge)
            : base(propertyName, propertyType, bridge) {
            m_defaultValue = defaultValue;
        }
 
        public object DefaultValue {
            get {
                return m_defaultValue;
            }
            set {
                m_defaultValue = value;
            }
        }

        public CodeBlock GetCode {
            get {
                return m_getCode;
            }
            set {
                m_getCode = value;
            }
        }

        public CodeBlock SetCode {
            get {
                return m_setCode;
            }
            set {
                m_setCode = value;
            }
        }

        public Bridge GetBridge {
            get {
                return m_getBridge;
            }
            set {
                m_getBridge = value;
            }
        }

        public Bridge SetBridge {
            get {
                return m_setBridge;
            }
            set {
                m_setBridge = value;
            }
        }
    }

    /// <summary>
    /// The base Type holds the event value type. There are Bridge constructors but none taking a
    /// CodeBlock, though the inherited Code setter still accepts one.
    /// </summary>
    public class EventTypeDeclaration : TypeDeclaration {
        public EventTypeDeclaration() { }
        public EventTypeDeclaration(string eventName, string eventValueType)
            : base(eventName, eventValueType) {
        }
        public EventTypeDeclaration(string eventName, string eventValueType, Bridge bridge)
            : base(eventName, eventValueType, bridge) {
        }

    }

    public class TypeDeclarationCollection : System.Collections.ObjectModel.Collection<TypeDeclaration> {
  
    }

    /// <summary>
    /// Members is created with the object and has no setter, so callers add to and remove from this
    /// one collection.
    /// </summary>
    public class InterfaceImplementation : DomObject {

        private TypeDeclarationCollection m_members = new TypeDeclarationCollection();
        public TypeDeclarationCollection Members {
            get {
                return m_members;
            }
        }
    }

    /// <summary>
    /// Language starts as "csharp", the other strings start empty and Behind starts false.
    /// </summary>
    public class CodeBlock : DomObject {
        private string m_language = "csharp";
        private string m_code = "";
        private string m_id = "";
        private string m_ref = "";
        private string m_file = "";
        private bool m_behind = false;
        public CodeBlock() { }
        /// <summary>
        /// Assigns through the properties, which store values without checks, so null is kept as
        /// given.
        /// </summary>
        public CodeBlock(string lang, string code) {
            Language = lang;
            Code = code;
        }

        public string Language {
            get {
                return m_language;
            }
            set {
                m_language = value;
            }
        }

        public string Code {
            get {
                return m_code;
            }
            set {
                m_code = value;
            }
        }

        public string Id {
            get {
                return m_id;
            }
            set {
                m_id = value;
            }
        }

        public string Ref {
            get {
                return m_ref;
            }
            set {
                m_ref = value;
            }
        }

        public string File {
            get {
                return m_file;
            }
            set {
                m_file = value;
            }
        }

        public bool Behind {
            get {
                return m_behind;
            }
            set {
                m_behind = value;
            }
        }
    }
}
