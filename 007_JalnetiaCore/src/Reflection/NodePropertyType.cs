namespace Jalnetia.Core.Reflection
{
    /// <summary>
    /// The kind of a node property: a single value or a list, holding plain values or references.
    /// </summary>
    public enum NodePropertyType
    {
        PropertySimple,
        PropertyListSimple,
        PropertyReference,
        PropertyListReference,
    }
}
