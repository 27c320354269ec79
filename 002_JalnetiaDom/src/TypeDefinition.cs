/*
 * Defines the named types a Document holds: node, composite node, application, interface and
 * resource definitions. Each carries a Timestamp that every setter replaces, plus a name kept to a
 * single identifier, a description, an interface implementation and a code block. Definitions
 * derived from TypeWithInnerSceneDefinition also own a SceneGraphInstance, which is what
 * Document.ResolveAndReplace processes. The parameterless constructors skip name validation and
 * leave the name empty.
 */
using System;
using System.Text.RegularExpressions;
using Jalnetia.Timing;

namespace Jalnetia.Dom {
    public abstract class TypeDefinition : DomObject, ITimestamped {
        private Timestamp timestamp = new Timestamp();

        public Timestamp Timestamp {
            get {
                return timestamp;
            }
        }

        protected void UpdateTimestamp() {
            timestamp = new Timestamp();
        }

        private string m_name = "";
        private string m_description = "";
        /// <summary>
        /// Both the interface and the code block are created up front, so they are non-null until a
        /// setter assigns null.
        /// </summary>
        private InterfaceImplementation m_interfaceDef = new InterfaceImplementation();
        private CodeBlock m_codeBlock = new CodeBlock();

        protected TypeDefinition() { }
        protected TypeDefinition(string name) {
            ValidateIdentifier(name);
            m_name = name;
        }

        /// <summary>
        /// Accepts one identifier with no dots. "Player_2" passes, while "2Player", "Game.Player"
        /// and the empty string fail.
        /// </summary>
        public static bool IsValidName(string name) {
            System.Text.RegularExpressions.Regex validator =
                new System.Text.RegularExpressions.Regex(@"^[_a-zA-Z][_a-zA-Z0-9]*$");
            bool isValid = validator.IsMatch(name);
            return isValid;
        }

        /// <summary>
        /// Replaces invalid identifier characters and stuff.
        /// </summary>
        public static string MakeNameValid(string name, char substituteChar) {
            // Replaces, one for one with substituteChar, a leading character that is not a letter
            // or underscore and any later character that is not a letter, digit or underscore.
            // "3d-box" with '_' gives "_d_box". An empty name stays empty, and the result passes
            // IsValidName only if substituteChar is allowed where it lands.
            Regex validator = new Regex(@"(^[^_a-zA-Z]|[^_a-zA-Z0-9])");
            return validator.Replace(name, new string(substituteChar, 1));
        }

        private void ValidateIdentifier(string name) {
            if (!IsValidName(name)) {
                throw new InvalidTypenameDomException(string.Format("{0} name {1} is not valid.", GetType().Name, name));
            }
        }

        public string Name {
            get {
                return m_name;
            }
            set {
                // Validation runs first, so a rejected name leaves both the name and the timestamp
                // unchanged.
                ValidateIdentifier(value);
                m_name = value;
                UpdateTimestamp();
            }
        }

        public string Description {
            get {
                return m_description;
            }
            set {
                m_description = value;
                UpdateTimestamp();
            }
        }

        public InterfaceImplementation InterfaceDef {
            get {
                return m_interfaceDef;
            }
            set {
                // Only replacing the object renews the timestamp. Adding members to the current
                // InterfaceDef, or editing the current CodeBlock, does not.
                m_interfaceDef = value;
                UpdateTimestamp();
            }
        }

        public CodeBlock CodeBlock {
            get {
                return m_codeBlock;
            }
            set {
                m_codeBlock = value;
                UpdateTimestamp();
            }
        }

        /// <summary>
        /// Uses the full runtime type name, so a NodeDefinition named "Ball" gives
        /// "Jalnetia.Dom.NodeDefinition(Name=Ball)".
        /// </summary>
        public override string ToString() {
            return string.Format("{0}(Name={1})", this.GetType().ToString(), m_name);
        }
    }

    /// <summary>
    /// The scene graph keeps its own timestamp, so node changes inside it leave this definition's
    /// timestamp alone. Only assigning a new graph updates it.
    /// </summary>
    public abstract class TypeWithInnerSceneDefinition : TypeDefinition {
        private SceneGraphInstance m_sceneGraph = new SceneGraphInstance();

        protected TypeWithInnerSceneDefinition() { }
        protected TypeWithInnerSceneDefinition(string name) : base(name) { }

        public SceneGraphInstance SceneGraph {
            get {
                return m_sceneGraph;
            }
            set {
                m_sceneGraph = value;
                UpdateTimestamp();
            }
        }
    }

    public class ApplicationDefinition : TypeWithInnerSceneDefinition {
        /// <summary>
        /// Stored as free text, without the identifier check applied to Name.
        /// </summary>
        private string m_inherit = "";

        public ApplicationDefinition() { }
        public ApplicationDefinition(string name) : base(name) { }

        public string Inherit {
            get {
                return m_inherit;
            }
            set {
                m_inherit = value;
                UpdateTimestamp();
            }
        }
    }

    public class CompositeNodeDefinition : TypeWithInnerSceneDefinition {
        private string m_inherit = "";
        private string m_icon = "";

        public CompositeNodeDefinition() { }
        public CompositeNodeDefinition(string name) : base(name) { }

        public string Inherit {
            get {
                return m_inherit;
            }
            set {
                m_inherit = value;
                UpdateTimestamp();
            }
        }

        public string Icon {
            get {
                return m_icon;
            }
            set {
                m_icon = value;
                UpdateTimestamp();
            }
        }
    }

    public class NodeDefinition : TypeDefinition {
        private string m_inherit = "";

        public NodeDefinition() { }
        public NodeDefinition(string name) : base(name) { }

        public string Inherit {
            get {
                return m_inherit;
            }
            set {
                m_inherit = value;
                UpdateTimestamp();
            }
        }
    }

    /// <summary>
    /// Members is fixed at construction with no setter, and changes to its contents do not update
    /// the timestamp.
    /// </summary>
    public class InterfaceDefinition : TypeDefinition {

        private TypeDeclarationCollection m_members = new TypeDeclarationCollection();
        public TypeDeclarationCollection Members {
            get {
                return m_members;
            }
        }
        public InterfaceDefinition() { }
        public InterfaceDefinition(string name) : base(name) { }
    }

    public class ResourceDefinition : TypeDefinition {
        /// <summary>
        /// Stays null unless a file is given to the constructor or the setter.
        /// </summary>
        private string m_file;

        public ResourceDefinition() { }
        public ResourceDefinition(string name) : base(name) { }
        public ResourceDefinition(string name, string file) : base(name) {
            m_file = file;
        }

        public string File {
            get {
                return m_file;
            }
            set {
                m_file = value;
                UpdateTimestamp();
            }
        }
    }

    /// <summary>
    /// The resource subclasses add no members; they differ only in their runtime type, which
    /// ToString shows.
    /// </summary>
    public class MeshResourceDefinition : ResourceDefinition {
        public MeshResourceDefinition() { }
        public MeshResourceDefinition(string name) : base(name) { }
        public MeshResourceDefinition(string name, string file) : base(name, file) { }
    }

    public class ImageResourceDefinition : ResourceDefinition {
        public ImageResourceDefinition() { }
        public ImageResourceDefinition(string name) : base(name) { }
        public ImageResourceDefinition(string name, string file) : base(name, file) { }
    }

    public class TextResourceDefinition : ResourceDefinition {
        public TextResourceDefinition() { }
        public TextResourceDefinition(string name) : base(name) { }
        public TextResourceDefinition(string name, string file) : base(name, file) { }
    }

    public class AudioResourceDefinition : ResourceDefinition {
        public AudioResourceDefinition() { }
        public AudioResourceDefinition(string name) : base(name) { }
        public AudioResourceDefinition(string name, string file) : base(name, file) { }
    }
}
