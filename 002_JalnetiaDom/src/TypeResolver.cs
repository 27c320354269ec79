/*
 * Resolves type names against a document, first among its own TypeDefinitions and then through a
 * reflection resolver configured with the document's using list, reference assemblies and search
 * paths. Results, including failures stored as null, are cached per name until references or
 * search paths are set again. The static overloads build a fresh resolver per call, while
 * ResolveAndReplaceType and ResolveAndReplaceTypes write the resolved Type or TypeDefinition back
 * onto node instances and report how many resolved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

using Jalnetia.Core;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Jalnetia.Reflection;

namespace Jalnetia.Dom
{
  public class TypeResolver
  {
    private Document m_doc;

    private void ClearCache()
    {
      m_resolvedTypesCache.Clear();
    }


    /// <summary>
    /// Cache keyed by the exact requested name; a null value records a name that failed to resolve.
    /// </summary>
    private Dictionary<string, object> m_resolvedTypesCache = new Dictionary<string,object>();
    private Jalnetia.Reflection.TypeResolver m_resolver = new Jalnetia.Reflection.TypeResolver(Jalnetia.Reflection.TypeResolver.AsmLoadContext.Execution);

    private List<string> m_refAssemblies = new List<string>();
    private List<string> m_assemblySearchPath = new List<string>();


    public TypeResolver(Document doc)
    {
      m_doc = doc;

      // The document's using directives become namespaces tried by the reflection resolver.
      if (doc.UsingList != null)
      {
        m_resolver.Namespaces.AddRange(doc.UsingList);
      }
    }

    public void SetReferenceAssmblies(IEnumerable<string> refs)
    {
      // Clearing the cache here lets earlier failures be retried with the new references.
      ClearCache();

      if (refs != null )
      {
        m_refAssemblies.AddRange(refs);

        // The reflection resolver's list is replaced, while m_refAssemblies keeps accumulating
        // across calls.
        m_resolver.References.Clear();
        m_resolver.References.AddRange(refs);
      }
    }

    public void SetSearchPaths(IEnumerable<string> sp)
    {
      ClearCache();

      if (sp != null)
      {
        m_assemblySearchPath.AddRange(sp);

        m_resolver.SearchPaths.Clear();
        m_resolver.SearchPaths.AddRange(sp);
      }
    }

    public static bool TryFindTypeDefinition(Document doc, string type, out TypeDefinition typedef)
    {
      typedef = null;

      // Candidate full names are the bare name, the name in the document namespace, and the name
      // under each using namespace; the sorted dictionary serves as a set, so duplicates collapse.
      SortedDictionary<string, object> keySet = new SortedDictionary<string, object>();

      keySet[type] = null;
      if (doc.Namespace.Length > 0)
      {
        keySet[doc.Namespace + "." + type] = null;
      }
      foreach (string un in doc.UsingList)
      {
        keySet[un +"."+ type] = null;
      }

      foreach (TypeDefinition td in doc.TypeDefinitions)
      {
        string tn;
        // Each local definition is qualified by the document namespace, so with namespace "Scene"
        // a definition "Box" matches a request for "Box" or "Scene.Box".
        if (doc.Namespace.Length > 0)
        {
          tn = doc.Namespace + "." + td.Name;
        }
        else
        {
          tn = td.Name;
        }

        if (keySet.ContainsKey(tn))
        {
          typedef = td;
          return true;
        }
      }

      return false;
    }


    // Resolves a type name to either a System.Type or TypeDefinition
    public bool TryResolveType(string type, out object typeOrDef)
    {
      // A cached null returns false without another lookup.
      if (m_resolvedTypesCache.ContainsKey(type))
      {
        typeOrDef = m_resolvedTypesCache[type];
        return (typeOrDef != null);
      }
      typeOrDef = null;

      TypeDefinition typeDef;
      // Document definitions take precedence over any CLR type with the same name.
      if (TryFindTypeDefinition(m_doc, type, out typeDef))
      {
        typeOrDef = typeDef;
        m_resolvedTypesCache[type] = typeDef;
        return true;
      }

      try
      {
        // A null result, a TypeResolveException or a FileNotFoundException from loading assemblies
        // are all treated as unresolved and cached as null.
        System.Type type2 = m_resolver.TryResolve(type);
        if (type2 == null)
        {
          m_resolvedTypesCache[type] = null;
          return false;
        }

        typeOrDef = type2;
        m_resolvedTypesCache[type] = type2;

        return true;
      }
      catch (Jalnetia.Reflection.TypeResolveException)
      {
        // carry on
      }
      catch (System.IO.FileNotFoundException)
      {
        // carry on
      }
      m_resolvedTypesCache[type] = null;
      return false;
    }

    public static bool TryResolveType(Document doc, string type, IEnumerable<string> refAssemblies,
                                      IEnumerable<string> assemblySearchPath, out object typeOrDef)
    {
      // Each call builds a new resolver, so nothing is cached between static calls.
      TypeResolver r = new TypeResolver(doc);
      r.SetReferenceAssmblies(refAssemblies);
      r.SetSearchPaths(assemblySearchPath);

      return r.TryResolveType(type, out typeOrDef);
    }

    // this function appends "Node" if not already present.
    public static string AppendNode(string type)
    {
      if (type == null) throw new ArgumentNullException("type");

      if (type.EndsWith("Node")) return type;
      return type + "Node";
    }

    // this function strips "Node" if present.
    public static string StripNode(string type)
    {
      if (type == null) throw new ArgumentNullException("type");

      // "BoxNode" has length 7, so the first 3 characters, "Box", are returned.
      if (type.EndsWith("Node")) return type.Substring(0, type.Length - 4);
      return type;
    }

    public static string ToShortName(string typeName)
    {
      // For "A.B.C" the last dot is at index 3, so four characters are removed, leaving "C"; a
      // name without a dot comes back unchanged.
      StringBuilder sb = new StringBuilder(typeName);
      int j = sb.ToString().LastIndexOf(".");
      if (j != -1)
      {
        sb.Remove(0, j + 1);
      }
      return sb.ToString();
    }

    public bool ResolveAndReplaceType(NodeInstance ni)
    {
      // append "Node" if not already
      string tn = ni.Type;
      if (!tn.EndsWith("Node")) tn += "Node";

      object typeOrDef;
      if (TryResolveType(tn, out typeOrDef))
      {
        // Sets whichever of TypeType or TypeTypeDefinition matches the result; the other is left
        // as it was.
        if (typeOrDef is System.Type)
        {
          ni.TypeType = typeOrDef as System.Type;
          return true;
        }

        if (typeOrDef is TypeDefinition)
        {
          ni.TypeTypeDefinition = typeOrDef as TypeDefinition;
          return true;
        }

        // never here
        throw new Exception();
      }
      return false;
    }

    public static void ResolveAndReplaceType(NodeInstance ni, Document doc,
                                            IEnumerable<string> refAssemblies,
                                            IEnumerable<string> assemblySearchPath)
    {
      TypeResolver r = new TypeResolver(doc);
      r.SetReferenceAssmblies(refAssemblies);
      r.SetSearchPaths(assemblySearchPath);
      r.ResolveAndReplaceType(ni);
    }

    public TypeResolveResults ResolveAndReplaceTypes(SceneGraphInstance sg)
    {
      int ok = 0;
      int failed = 0;

      StringCollection failedTypes = new StringCollection();

      foreach (NodeInstance ni in sg.Nodes)
      {
        // Each node is resolved through this instance's cache, so a repeated type name costs one
        // lookup.
        bool b = ResolveAndReplaceType(ni);
        if (!b)
        {
          // ni.Type may not correspond to ni type name, eg. for NodePrimInstance
          failed++;
          failedTypes.Add(ni.GetTypeName());
        }
        else
        {
          ok++;
        }
      }

      // The result carries the success count and the names that failed.
      return new TypeResolveResults(ok, failedTypes);
    }

    public static TypeResolveResults ResolveAndReplaceTypes(Document doc, SceneGraphInstance sg,
                                                          IEnumerable<string> refAssemblies,
                                                          IEnumerable<string> assemblySearchPath)
    {
      TypeResolver r = new TypeResolver(doc);
      r.SetReferenceAssmblies(refAssemblies);
      r.SetSearchPaths(assemblySearchPath);
      TypeResolveResults results = r.ResolveAndReplaceTypes(sg);
      return results;
    }
  }
}
