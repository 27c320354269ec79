using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Jalnetia.Core {
	[Serializable()]
	public class NodePathException : Exception {
		public NodePathException() { }
		public NodePathException(string message) : base(message) { }
		public NodePathException(string message, Exception inner) : base(message, inner) {}
		protected NodePathException(SerializationInfo info, StreamingContext context) : base(info, context) {}
		}

	[Serializable()]
	public class SyntaxErrorNodePathException : NodePathException {
		public SyntaxErrorNodePathException() { }
		public SyntaxErrorNodePathException(string message) : base(message) { }
		public SyntaxErrorNodePathException(string message, Exception inner) : base(message, inner) {}
		protected SyntaxErrorNodePathException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable()]
	public class AmbigousNodePathException : NodePathException {
		public AmbigousNodePathException() { }
		public AmbigousNodePathException(string message) : base(message) { }
		public AmbigousNodePathException(string message, Exception inner) : base(message, inner) {}
		protected AmbigousNodePathException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable()]
	public class NodeNotFoundNodePathException : NodePathException {
		public NodeNotFoundNodePathException() { }
		public NodeNotFoundNodePathException(string message) : base(message) { }
		public NodeNotFoundNodePathException(string message, Exception inner) : base(message, inner) {}
		protected NodeNotFoundNodePathException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	/// <summary>
	/// The NodePathPart class contains the parts a backend NodePath is built on.
	/// One or more parts/components forms a backend NodePath.
	/// </summary>
	[Serializable()]
	public class NodePathPart {

        /// <summary>
        /// NodePathPart.PartType enumerates the possible types of NodePath components.
        /// </summary>
        public enum PartType {
		/// <summary>
		/// Root component type.
		/// </summary>
		/// <remarks>
		/// The root component type exists only one at the beginning of a NodePath when
		/// starting to search from the root.
		/// </remarks>
		Root = 0,
		/// <summary>
		/// Sibling or child name component type.
		/// </summary>
		/// <remarks>
		/// The name component type is the normal component used for performing name operations 
		/// either from the current node or from root. If preceeded by components 
		/// it's a child search. If not it is a sibling search.
		/// </remarks>
		Name = 1,
		/// <summary>
		/// Property component type.
		/// </summary>
		/// <remarks>
		/// The property component type makes it possible to query any Node 
		/// for their properties. In this way hand crafted XPath queries 
		/// could be made.<para/>
		/// 
		/// In addition, this component allows internal references, such as private
		/// fields to be discovered.<para/>
		/// </remarks>
		Property = 2,
		/// <summary>
		/// Child index component type.
		/// </summary>
		/// <remarks>
		/// Index component type makes it possible to query a specific child of a specific
		/// node.
		/// </remarks>
		Index = 3,
		/// <summary>
		/// By global ID.
		/// </summary>
		/// <remarks>
		/// Provided for completeness. Mainly for internal use.
		/// </remarks>
		Id = 4,
		/// <summary>
		/// Match any single parent.
		/// </summary>
		/// <remarks>
		/// Enables path expansion toward root rather than towards leaves.
		/// </remarks>
		AnyParent = 5, // fixed name ".." with make XML only exist since "." has meaning already.
		/// <summary>
		/// Match a parent node name.
		/// </summary>
		/// <remarks>
		/// Enables path expansion toward root rather than towards leaves.
		/// </remarks>
		NamedParent = 6
	}
		/// <summary>
		/// m_value is null for the Root and AnyParent types.
		/// </summary>
		private PartType m_partType;
		private string m_value;

		/// <summary>
		/// Simple constructor required for serialization
		/// </summary>
		public NodePathPart() {  			
		}

		/// <summary>
		/// Advanced constructor for the NodePathPath class
		/// </summary>
		/// <param name="type">One of the known NodePathPart types, as specified in the PartType enum.</param>
		/// <param name="value">If type is one of the string-taking types this value should
		/// contain the string. Otherwise leave as null.</param>
		public NodePathPart(PartType type, string value) {  
			m_partType = type;
			m_value = value;
		}

		/// <summary>
		/// Advanced constructor for the NodePathPath class
		/// </summary>
		/// <param name="type">This constructor should only be used if type is PartType.Root.</param>
		public NodePathPart(PartType type) {
			m_partType = type;
		}

        /// <summary>
        /// Internal method for retrieving back a string rep of a path part.
        /// </summary>
        /// <remarks>
        /// This method will perform character level transformation to make it valid with
        /// xpath and filenames.
        /// </remarks>
        internal string getStringFormat()
        {
            string r;

            switch (m_partType)
            {
                case NodePathPart.PartType.Root:
                    r = @"/";
                    break;

                case NodePathPart.PartType.Name:
                    // A Name with a null value encodes as an empty string, which the path grammar
                    // reads as the root or the current node.
                    r = (m_value == null) ? "" : NodePath.encode(m_value);
                    break;

                case NodePathPart.PartType.Property:
                    // For Property, Index, Id and NamedParent a null value goes straight to
                    // encode, unlike the guarded Name case.
                    r = "." + NodePath.encode(m_value);
                    break;

                case PartType.Index:
                    r = "[" + NodePath.encode(m_value) + "]";
                    break;

                case PartType.Id:
                    r = "#" + NodePath.encode(m_value);
                    break;

                case PartType.AnyParent:
                    r = "..";
                    break;

                case PartType.NamedParent:
                    r = ".." + NodePath.encode(m_value);
                    break;

                default:
                    throw new InvalidEnumArgumentException("Unhandled case");
            }

            return r;
        }

		/// <summary>
		/// Read-only property to access the type information of this component instance.
		/// </summary>
		public PartType Type {
			get { return m_partType; }
		}

		/// <summary>
		/// Read-only property to access the value information of this component instance.
		/// </summary>
		public string Value {
			get { return m_value; }
		}
		
        public override string ToString() {
            return "(" + Type + "," + m_value + ")";
        }

        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType())
                return false;
		
            NodePathPart npp = obj as NodePathPart;
            if (!(m_partType == npp.m_partType))
                return false;

            // ANY_PARENT has no value
            if(((m_partType == PartType.Root) || (m_partType == PartType.AnyParent)))
                return true;
		
            // String == compares by value, and two null values count as equal.
            if (!(m_value == npp.m_value))
                return false;
		
            return true;
        }

        public override int GetHashCode() {
            if ((m_partType == PartType.Root) || (m_partType == PartType.AnyParent))
                return m_partType.GetHashCode();
		
            // A null value hashes as zero for the value-carrying types, matching Equals.
            return m_partType.GetHashCode() ^ (m_value == null ? 0 : m_value.GetHashCode());
        }
	}
}

/*
Definition of  backend NodePath type and string rep below.

 t ::=            // points to inidiviual nodes
   / n            // the node "n" (child) or the root node itself, if n is null
   .. n           // the node "n" in the parent axis (note - fixed name since "." has meaning already) 
   #n             // the node with id n
   t.f            // the field named "f" in the node t 
   t[n]           // a child indexed node
   <name>         // a node of any type but with the give name
   ..<name>       // specific named parent node or any if name is empty.
*/
