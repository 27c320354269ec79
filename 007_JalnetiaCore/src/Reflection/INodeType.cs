using System;

namespace Jalnetia.Core.Reflection
{
    /// <summary>
    /// Describes a node type and its properties, whether or not it is backed by a compiled
    /// System.Type.
    /// </summary>
    public interface INodeType
    {
        string FullName { get; }

        /// <summary>
        /// True for node types that hold an inner scene of their own.
        /// </summary>
        bool IsComposite { get; }

        INodePropertyInfo[] GetProperties();

        /// <summary>
        /// Throws PropertyNotFoundNodeException when the type has no property by that name.
        /// </summary>
        INodePropertyInfo GetProperty(string name);

        bool TryGetProperty(string name, out INodePropertyInfo propInfo);

        bool IsAssignableFrom(INodeType t);

        /// <summary>
        /// Returns false when the node type has no compiled System.Type.
        /// </summary>
        bool TryGetType(out Type t);
    }
}
