/*
 * Maps a NodeInstance to an INodeType that describes its node class by reflection. The try variant
 * reads a TypeType that is already set, while the GetNodeInstanceNodeType overloads first resolve
 * ni.Type to a CLR type when needed, store it back on the instance, and wrap it in a
 * NodeReflector.
 */
using System;
using System.Collections.Generic;
using Jalnetia.Core.Reflection;

namespace Jalnetia.Dom
{
  public class NodeReflection
  {
    /// <summary>
    /// NodeType from Type, returns true (and the NodeType) if it can be obtained.
    /// </summary>
    /// <param name="ni"></param>
    /// <param name="nodeType"></param>
    /// <returns></returns>
    public static bool TryGetNodeInstanceNodeType(NodeInstance ni, out INodeType nodeType)
    {
      nodeType = null;

      // An instance backed by a TypeDefinition yields false here, even when TypeType is also set.
      if (ni.TypeTypeDefinition != null) return false;

      if (ni.TypeType != null)
      {
        nodeType = new NodeReflector(ni.TypeType);
        return true;
      }

      return false;
    }

    /// <summary>
    /// NodeType from Type or TypeDefinition
    /// </summary>
    /// <param name="ni"></param>
    /// <param name="refAssemblies"></param>
    /// <param name="assemblySearchPath"></param>
    /// <returns></returns>
    public static INodeType GetNodeInstanceNodeType(Document doc, NodeInstance ni, IEnumerable<string> refAssemblies, IEnumerable<string> assemblySearchPath)
    {
      if (ni.TypeTypeDefinition != null)
      {
        throw new NotImplementedException();
      }

      if (ni.TypeType == null)
      {
        string s = ni.Type;
        // Node classes are looked up under their suffixed name, so "Box" becomes "BoxNode" while
        // "BoxNode" stays unchanged.
        if (!s.EndsWith("Node")) s += "Node";

        object typeOrDef;
        if (!TypeResolver.TryResolveType(doc, s, refAssemblies, assemblySearchPath, out typeOrDef))
        {
          throw new InvalidOperationException();
        }

        // A resolved TypeDefinition is not stored, so TypeType stays null and the exception at the
        // end is reached.
        if (typeOrDef is Type)
        {
          ni.TypeType = (Type)typeOrDef;
        }
      }

      if (ni.TypeType != null)
      {
        return new NodeReflector(ni.TypeType);
      }

      throw new InvalidOperationException();
    }

    public static INodeType GetNodeInstanceNodeType(Document doc, NodeInstance ni, TypeResolver typeResolver)
    {
      if (ni.TypeTypeDefinition != null)
      {
        throw new NotImplementedException();
      }

      if (ni.TypeType == null)
      {
        string s = ni.Type;
        if (!s.EndsWith("Node")) s += "Node";

        object typeOrDef;
        // Uses the caller's resolver, so its cache and settings are shared across calls.
        if (!typeResolver.TryResolveType(s, out typeOrDef))
        {
          throw new InvalidOperationException();
        }

        if (typeOrDef is Type)
        {
          ni.TypeType = (Type) typeOrDef;
        }
      }

      if (ni.TypeType != null)
      {
        return new NodeReflector(ni.TypeType);
      }

      throw new InvalidOperationException();
    }

  }
}
