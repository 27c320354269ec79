namespace Jalnetia.Core.Reflection
{
    /// <summary>
    /// Describes one property of a node type: its name, its kind and its default value.
    /// </summary>
    public interface INodePropertyInfo
    {
        string Name { get; }

        NodePropertyType PropertyType { get; }

        /// <summary>
        /// Null for reference properties.
        /// </summary>
        object DefaultValue { get; }
    }
}
