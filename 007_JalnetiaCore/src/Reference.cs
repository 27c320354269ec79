using System;
using System.Collections.Generic;
using System.Text;

using Jalnetia.Reflection;

namespace Jalnetia.Core
{
  /// <summary>
  /// Reference Value.
  /// </summary>
	public abstract class Reference : ImmutableValue, ICloneable
	{
    protected Reference() {}

    /// <summary>
    /// The shared Null reference wraps a null node and has no types dictionary, so every Is* check
    /// on it returns false.
    /// </summary>
    private static Reference s_nullReference = new NodeReferenceValue(null);
    
    /// <summary>
    /// Only the keys matter; values are always null. Null when no types were given, which the Is*
    /// methods treat as having no types.
    /// </summary>
    private Dictionary<ReferenceType,object> m_types;

    /// <summary>Return the target</summary>
    public abstract IReferenceObject Target
    {
      get;
    }

    public abstract object Clone();

    /// <summary>
    /// Create ReferenceValue from target.
    /// </summary>
    /// <param name="target">Value target</param>
    /// <returns>ReferenceValue instance</returns>
    public static Reference Create(Node target)
    {
      return new NodeReferenceValue(target);
    }

    public static Reference Create(NodeProxy target)
    {
      return new NodeProxyReferenceValue(target);
    }

    /// <summary>
    /// Create ReferenceValue from target and referenceTypes.
    /// </summary>
    /// <param name="target">Value target</param>
    /// <param name="reftypes">The reference type</param>
    /// <returns>ReferenceValue instance</returns>
    public static Reference Create(Node target, params ReferenceType[] reftypes)
    {
      return new NodeReferenceValue(target, reftypes);
    }

    public static Reference Create(NodeProxy target, params ReferenceType[] reftypes)
    {
      return new NodeProxyReferenceValue(target, reftypes);
    }

    /// <summary>
    /// Dispatch goes by the target's runtime type, NodeProxy before Node; any other
    /// IReferenceObject, including null, throws NotSupportedException.
    /// </summary>
    public static Reference Create(IReferenceObject target, params ReferenceType[] reftypes)
    {
      if (target is Jalnetia.Core.NodeProxy)
      {
        return new NodeProxyReferenceValue(target as Jalnetia.Core.NodeProxy, reftypes);
      }
      else if (target is Jalnetia.Core.Node)
      {
        return new NodeReferenceValue(target as Jalnetia.Core.Node, reftypes);
      }
      else
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Create ReferenceValue with visual and scene types.
    /// </summary>
    /// <param name="target">Value target</param>
    /// <returns>ReferenceValue instance</returns>
    public static Reference CreateVisualScene(Node target)
    {
      // AddImpliedTypes would add Scene and Link anyway; listing them here keeps the set explicit.
      return new NodeReferenceValue(target, ReferenceType.Visual, ReferenceType.Scene, ReferenceType.Link);
    }

    /// <summary>
    /// Create ReferenceValue from target.
    /// </summary>
    /// <param name="target">Value target</param>
    /// <returns>ReferenceValue instance</returns>
    public static Reference CreateScene(Node target)
    {
      return new NodeReferenceValue(target, ReferenceType.Scene, ReferenceType.Link);
    }

    /// <summary>
    /// Create ReferenceValue from target.
    /// </summary>
    /// <param name="target">Value target</param>
    /// <returns>ReferenceValue instance</returns>
    public static Reference CreateLink(Node target)
    {
      return new NodeReferenceValue(target, ReferenceType.Link);
    }

    /// <summary>
    /// Create ReferenceValue instance from a target, but reference types (if any) are cloned from another instance
    /// </summary>
    /// <param name="target"></param>
    /// <param name="r"></param>
    /// <returns></returns>
    public static NodeReferenceValue CreateWithSameTypes(Node target, Reference r)
    {
      // The types dictionary is shared with r rather than copied, so this relies on nothing
      // mutating it after construction.
      NodeReferenceValue n = new NodeReferenceValue(target);
      // If r had no types, m_types stays null and the new reference reports no types.
      n.m_types = r.m_types;
      return n;
    }

    public static NodeProxyReferenceValue CreateWithSameTypes(NodeProxy target, Reference r)
    {
      NodeProxyReferenceValue n = new NodeProxyReferenceValue(target);
      n.m_types = r.m_types;
      return n;
    }

    /// <summary>
    /// static NullReference.
    /// </summary>
    public static Reference Null
    {
      get
      {
        return s_nullReference;
      }
    }

    /// <summary>
    /// Convert node.
    /// </summary>
    /// <param name="r">Reference</param>
    /// <returns>Corresponds to Reference node</returns>
    public static explicit operator Node(Reference r)
    {
      // A Reference holding a NodeProxy target makes the cast throw InvalidCastException; use
      // Dereference for either kind.
      if (r == null)
        throw new ArgumentNullException("r");
      return (Node)r.Target;
    }

    /// <summary>
    /// Reference type.
    /// </summary>
    public IEnumerable<ReferenceType> Types
    {
      get
      {
        // Yields nothing rather than throwing when no types were set.
        if (m_types == null)
          yield break;

        // Enumeration follows Dictionary key order, which is not guaranteed to match the order the
        // types were given.
        foreach (ReferenceType type in m_types.Keys)
        {
          yield return type;
        }
      }
    }
    /// <summary>
    /// Determine the target is null.
    /// </summary>
    /// <returns>If target is null, True</returns>
    public bool IsNull()
    {
      return Target == null;
    }
    /// <summary>
    /// To determine whether the target type has the Visual.
    /// </summary>
    /// <returns>True that has Visual</returns>
    public bool IsVisual()
    {
      if (m_types == null) return false;
      return m_types.ContainsKey(ReferenceType.Visual);
    }
    /// <summary>
    /// To determine whether the target type has the Scene.
    /// </summary>
    /// <returns>True that has scene</returns>
    public bool IsScene()
    {
      if (m_types == null) return false;
      return m_types.ContainsKey(ReferenceType.Scene);
    }
    /// <summary>
    /// To determine whether the target type has the Property.
    /// </summary>
    /// <returns>True that has property</returns>
    public bool IsProperty()
    {
      if (m_types == null) return false;
      return m_types.ContainsKey(ReferenceType.Property);
    }

    public bool IsType(ReferenceType refType)
    {
      if (m_types == null) return false;
      return m_types.ContainsKey(refType);
    }

    public bool IsLink()
    {
      if (m_types == null) return false;
      return m_types.ContainsKey(ReferenceType.Link);
    }

    /// <summary>
    /// Treats both a null Reference and a reference with a null target as null.
    /// </summary>
    public static bool IsNull(Reference r)
    {
      if (r == null) return true;
      return r.IsNull();
    }

    public static ReferenceType[] ParseReferenceTypes(string refTypes)
    {
      if (refTypes == null)
        throw new ArgumentNullException("refTypes");

      // An empty string gives an empty array, while null throws.
      if (refTypes.Length == 0)
        return new ReferenceType[0];

      // Each part is passed to Enum.Parse as is. Enum.Parse trims surrounding whitespace, so
      // "Scene, Link" parses; an empty part such as "Scene,,Link" throws ArgumentException.
      string[] types = refTypes.Split(',');
      
      ReferenceType[] array = new ReferenceType[types.Length];

      for (int n=0; n<types.Length; ++n)
      {
        // Will potentially throw and ArgumentException if no string identifier exists
        array[n] = (ReferenceType) Enum.Parse(typeof(ReferenceType), types[n], true);
      }

      return array;
    }

    /// <summary>
    /// Visual or Property implies Scene, and Scene implies Link, so the Scene step must run first
    /// for Link to follow from Visual. Example: {Visual} becomes {Visual, Scene, Link}. It needs
    /// m_types to be non-null, which both typed constructors ensure.
    /// </summary>
    protected void AddImpliedTypes()
    {
      if(IsVisual() || IsProperty())
      {
        if(!IsScene())
        {
          m_types.Add(ReferenceType.Scene, null);
        }
      }

      if (IsScene() && !IsLink())
      {
        m_types.Add(ReferenceType.Link, null);
      }
    }

    protected void SetTypes(Dictionary<ReferenceType, object> types)
    {
      m_types = types;
    }

    protected Dictionary<ReferenceType, object> GetTypes()
    {
      return m_types;
    }

    /// <summary>
    /// Resolves either reference kind to the underlying Node, going through the proxy for NodeProxy
    /// references.
    /// </summary>
    internal static Node Dereference(Reference r)
    {
      if (r is NodeReferenceValue)
      {
        return (Node)r.Target;
      }
      else if (r is NodeProxyReferenceValue)
      {
        return ((NodeProxy)r.Target).GetNode();
      }
      throw new NotSupportedException("Unknown reference type.");
    }
	}

  public class NodeReferenceValue : Reference
  {
    /// <summary>The target node</summary>
    private Node m_target;

    public override IReferenceObject Target
    {
      get
      {
        return m_target;
      }
    }

    /// <summary>The target node</summary>
    public Node TargetNode
    {
      get
      {
        return m_target;
      }
    }

    public NodeReferenceValue(Node target)
    {
      this.m_target = target;
    }

    /// <summary>
    /// A duplicate entry in reftypes makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public NodeReferenceValue(Node target, params ReferenceType[] reftypes)
    {
      this.m_target = target;

      // If types are specified, store them in a Dictionary, allowing for quick
      // look up when inspecting reference types
      SetTypes(new Dictionary<ReferenceType, object>());
      foreach (ReferenceType type in reftypes)
      {
        GetTypes().Add(type, null);
      }

      // Imply the existence of ReferenceType.Scene if ReferenceType.Visual
      // exists
      AddImpliedTypes();
    }

    public override string ToString()
    {
      string targetName = (m_target == null) ? "null" : string.Format("Type:{0},Name:{1},Id:{2}", m_target.GetType(), m_target.Name, m_target.Id);

      StringBuilder sb = new StringBuilder();

      sb.AppendFormat("Target:({0}) Types:{{", targetName);

      if (GetTypes() != null)
      {
        // The name is inverted: true means no item has been written yet, so no comma goes before
        // the first.
        bool firstItemAdded = true;
        foreach (ReferenceType reftype in GetTypes().Keys)
        {
          if (firstItemAdded)
            firstItemAdded = false;
          else
            sb.Append(",");

          sb.Append(reftype.ToString());
        }
      }

      sb.Append("}");
      return sb.ToString();
    }

    public override object Clone()
    {
      // Goes through the params constructor with no types, so a fresh empty dictionary is built
      // and then replaced by the shared one.
      NodeReferenceValue r = new NodeReferenceValue(m_target);

      // If types are specified, store them in a Dictionary, allowing for quick
      // look up when inspecting reference types
      // Since Reference is immutable we can use reference assignment here.
      r.SetTypes(this.GetTypes());

      return r;
    }
  }

  public class NodeProxyReferenceValue : Reference
  {
    /// <summary>The target node</summary>
    private NodeProxy m_target;

    public override IReferenceObject Target
    {
      get
      {
        return m_target;
      }
    }

    /// <summary>
    /// A duplicate entry in reftypes makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public NodeProxyReferenceValue(NodeProxy target, params ReferenceType[] reftypes)
    {
      this.m_target = target;

      // If types are specified, store them in a Dictionary, allowing for quick
      // look up when inspecting reference types
      SetTypes(new Dictionary<ReferenceType, object>());
      foreach (ReferenceType type in reftypes)
      {
        GetTypes().Add(type, null);
      }

      // Imply the existence of ReferenceType.Scene if ReferenceType.Visual
      // exists
      AddImpliedTypes();
    }

    public override object Clone()
    {
      // The empty types dictionary built here is replaced straight away by the shared one from
      // this instance.
      NodeProxyReferenceValue r = new NodeProxyReferenceValue(m_target);

      // If types are specified, store them in a Dictionary, allowing for quick
      // look up when inspecting reference types
      // Since Reference is immutable we can use reference assignment here.
      r.SetTypes(this.GetTypes());

      return r;
    }

   
  }
}
