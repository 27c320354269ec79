/*
 * Describes node classes through reflection for code that works with INodeType. NodeReflector
 * wraps a CLR node type and, for each property name, asks Node for its metadata, classifies it
 * into a NodePropertyType and packages name, kind, value type and default into a read-only
 * NodePropertyInfoImpl.
 */
using System;
using System.Collections.Generic;

using Jalnetia.Core;
using Jalnetia.Core.Reflection;

namespace Jalnetia.Dom
{
  /// <summary>
  /// Read-only holder; all values are fixed in the constructor.
  /// </summary>
  class NodePropertyInfoImpl : INodePropertyInfo
  {
    private object m_defaultValue;
    private string m_name;
    private NodePropertyType m_propType;
    private Type m_propertyValueType;

    public NodePropertyInfoImpl(string name, NodePropertyType type, Type valueType, object defaultValue)
    {
      m_name = name;
      m_propType = type;
      m_propertyValueType = valueType;

      m_defaultValue = defaultValue;
    }

    public object DefaultValue { get { return m_defaultValue; } }
    public string Name { get { return m_name; } }
    public NodePropertyType PropertyType { get { return m_propType; } }
    public Type PropertyValueType { get { return m_propertyValueType; } }
  }

  class NodeReflector : INodeType
  {
    private Type m_nodeType;


    private INodePropertyInfo GetPropertyInfo(string name)
    {
      // Unknown names give null, which GetProperty turns into an exception and TryGetProperty into
      // false.
      NodePropertyInfo pri = Node.GetPropertyInfoByName(m_nodeType, name, true);
      if (pri == null)
      {
        return null;
      }

      object defaultValue = null;
      Type pt = pri.Member.PropertyType;

      NodePropertyType type;

      // Kind comes from the declared member type: implementing IProperty means a property wrapper,
      // IReferenceProperty makes it a reference, and IList makes it a list, so an IProperty that
      // is also a reference and an IList becomes PropertyListReference.
      bool isRefProp = typeof(IReferenceProperty).IsAssignableFrom(pt);

      bool isProp = typeof(IProperty).IsAssignableFrom(pt);
      bool isCollProp = typeof(System.Collections.IList).IsAssignableFrom(pt);

      if (isProp)
      {
        if (isRefProp)
        {
          if (isCollProp)
          {
            type = NodePropertyType.PropertyListReference;
          }
          else
          {
            type = NodePropertyType.PropertyReference;
          }
        }
        else
        {
          if (isCollProp)
          {
            type = NodePropertyType.PropertyListSimple;
          }
          else
          {
            type = NodePropertyType.PropertySimple;
          }

          // Defaults are looked up for simple kinds; reference kinds keep a null default.
          defaultValue = Node.GetPropertyDefaultValue(m_nodeType, pri.PropertyName);
        }
      }
      else if (typeof(Reference).IsAssignableFrom(pt))
      {
        // A plain member whose type derives from Reference counts as a single reference; any other
        // plain member is a simple value with a default.
        type = NodePropertyType.PropertyReference;
      }
      else
      {
        type = NodePropertyType.PropertySimple;
        defaultValue = Node.GetPropertyDefaultValue(m_nodeType, pri.PropertyName);
      }

      var r = new NodePropertyInfoImpl(pri.PropertyName, type, Node.GetPropertyValueType(m_nodeType, pri.PropertyName),
          defaultValue);
      return r;
    }

    public NodeReflector(Type nodeType)
    {
      m_nodeType = nodeType;
    }

    string INodeType.FullName
    {
      get { return m_nodeType.FullName; }
    }


    INodePropertyInfo[] INodeType.GetProperties()
    {
      List<INodePropertyInfo> propInfos = new List<INodePropertyInfo>();

      // Lists the standard properties and re-describes each by name through GetPropertyInfo.
      foreach (var pri in Node.StandardProperties(m_nodeType, true))
      {
        var npi = GetPropertyInfo(pri.PropertyName);
        propInfos.Add(npi);
      }

      return propInfos.ToArray();
    }

    INodePropertyInfo INodeType.GetProperty(string name)
    {
      var propInfo = GetPropertyInfo(name);
      if (propInfo == null)
      {
        throw new PropertyNotFoundNodeException("Property " + name + " does not exist.");
      }

      return propInfo;
    }

    bool INodeType.IsAssignableFrom(INodeType t)
    {
      Type t2;
      if (t.TryGetType(out t2))
      {
        return m_nodeType.IsAssignableFrom(t2);
      }

      throw new NotImplementedException();
    }

    bool INodeType.IsComposite
    {
      // Composite means the wrapped type is CompositeNode or derives from it.
      get { return typeof(CompositeNode).IsAssignableFrom(m_nodeType); }
    }

    bool INodeType.TryGetType(out Type t)
    {
      // Always succeeds, since the wrapper always holds a CLR type.
      t = m_nodeType;
      return true;
    }

    bool INodeType.TryGetProperty(string name, out INodePropertyInfo propInfo)
    {
      propInfo = GetPropertyInfo(name);
      if (propInfo == null)
      {
        return false;
      }

      return true;
    }
  }
}
