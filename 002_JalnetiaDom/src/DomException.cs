/*
 * Defines the DOM exception types and some shared collection and result types. DomException is the
 * common base. InvalidTypenameDomException is raised for bad type definition names and
 * InvalidNamespaceDomException for bad document namespaces, so catching DomException covers both.
 * ResolveAndReplaceResults pairs the type and node path outcomes that Document.ResolveAndReplace
 * gathers.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Jalnetia.Core;
using Jalnetia.Timing;

namespace Jalnetia.Dom {
    [Serializable]
    public class DomException : Exception {
        public DomException() { }
        public DomException(string message) : base(message) { }
        public DomException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// This constructor lets the [Serializable] exception be rebuilt from serialized data; each
        /// derived exception repeats it.
        /// </summary>
        protected DomException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class InvalidTypenameDomException : DomException {
        public InvalidTypenameDomException() { }
        public InvalidTypenameDomException(string message) : base(message) { }
        public InvalidTypenameDomException(string message, Exception inner) : base(message, inner) { }
        protected InvalidTypenameDomException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class InvalidNamespaceDomException : DomException {
        public InvalidNamespaceDomException() { }
        public InvalidNamespaceDomException(string message) : base(message) { }
        public InvalidNamespaceDomException(string message, Exception inner) : base(message, inner) { }
        protected InvalidNamespaceDomException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }

    public class TypeDefinitionCollection : Collection<TypeDefinition> {
    }

    /// <summary>
    /// Using names are stored as plain strings, and the base collection allows duplicates and null.
    /// </summary>
    public class UsingCollection : Collection<string> {
        public UsingCollection() {}
    }

    [Serializable]
    public class ResolveAndReplaceResults {
        /// <summary>
        /// Both results are stored as given, without null checks.
        /// </summary>
        public ResolveAndReplaceResults(TypeResolveResults typeResolveResult, NodePathResolverResult nodePathResolveResult) {
            m_typeResolveResult = typeResolveResult;
            m_nodePathResolveResult = nodePathResolveResult;
        }

        private TypeResolveResults m_typeResolveResult;

        public TypeResolveResults TypeResolveResult {
            get { return m_typeResolveResult; }
        }        
        private NodePathResolverResult m_nodePathResolveResult;
        public NodePathResolverResult NodePathResolveResult {
            get { return m_nodePathResolveResult; }
        }

        /// <summary>
        /// True when any type name is listed as unresolved or the unresolved path count is above
        /// zero.
        /// </summary>
        private bool HasUnresolved {
            get {
                return m_typeResolveResult.UnresolvedTypes.Count > 0 || m_nodePathResolveResult.UnresolvedPathsCount > 0;
            }
        }
    }
}
