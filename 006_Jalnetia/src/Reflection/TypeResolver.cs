/*
 * Resolves type names to Type objects by trying the bare name and then each configured namespace
 * prefix against assemblies located by file name in a list of directories. Assemblies load either
 * for execution or reflection only, as chosen at construction. Loaded assemblies and resolved
 * types are cached per instance, keyed by the exact strings passed in. Failures surface as
 * TypeResolveException carrying copies of the lookup settings.
 */
namespace Jalnetia.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    
    using log4net;

    /// <summary>
    /// Finds types where only a string name for the Type, the assembly name, the search paths and the namespaces where the type may be declared are known.
    /// </summary>
    public class TypeResolver
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Execution loads with Assembly.LoadFrom so the types can be used, while Reflection uses
        /// ReflectionOnlyLoadFrom, whose types can only be inspected. The shorter constructors
        /// default to Reflection.
        /// </summary>
        public enum AsmLoadContext { Execution, Reflection }
        public TypeResolver() : this(AsmLoadContext.Reflection, null, null, null) { }
        public TypeResolver(AsmLoadContext loadContext) : this(loadContext, null, null, null) { }

        List<string> m_namespaces = new List<string>();
        List<string> m_searchPaths = new List<string>();
        List<string> m_references = new List<string>();
        Dictionary<string, Assembly> m_assemblyCache = new Dictionary<string, Assembly>();
        Dictionary<string, Type> m_typeCache = new Dictionary<string, Type>();
        AsmLoadContext m_loadContext = AsmLoadContext.Reflection;

        /// <summary>
        /// Each sequence is copied into the resolver's own list, and null leaves that list empty.
        /// </summary>
        public TypeResolver(AsmLoadContext loadContext, IEnumerable<string> references, IEnumerable<string> searchPaths, IEnumerable<string> namespaces)
        {
            m_loadContext = loadContext;
            if (namespaces != null)
            {
                m_namespaces.AddRange(namespaces);
            }
            if (references != null)
            {
                m_references.AddRange(references);
            }
            if (searchPaths != null)
            {
                m_searchPaths.AddRange(searchPaths);
            }
        }

        /// <summary>
        /// Searches referenced assemblies in list order, trying every candidate name in one
        /// assembly before moving to the next, and caches the first hit under the name as given. A
        /// reference missing from the search paths throws from LoadAssembly and ends the search
        /// rather than being skipped.
        /// </summary>
        public Type Resolve(string typeName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // First, check if we've already resolved this type..
            if (m_typeCache.ContainsKey(typeName))
            {
                // The cache is shared with the two-argument overload, so this returns the type
                // last stored for the name, whichever assembly it came from.
                return m_typeCache[typeName];
            }

            // Candidates are the bare name, then namespace + "." + name for each namespace. For
            // example, "Widget" with namespaces ["A", "B"] gives "Widget", "A.Widget" and
            // "B.Widget".
            List<string> combinations = BuildFullTypeNameCombinations(typeName);
            foreach (string assemblyFileName in m_references)
            {
                Assembly asm = FindAssembly(assemblyFileName);
                if (asm != null)
                {
                    foreach (string fullTypeName in combinations)
                    {
                        Type type = asm.GetType(fullTypeName, false);
                        if (type != null)
                        {
                            m_typeCache[typeName] = type;
                            return type;
                        }
                    }
                }
            }

            throw new TypeResolveException("Unable to resolve type " + typeName + ".")
			{
				Type = typeName,
				Using = new List<string>(m_namespaces).ToArray(),
				ReferencedAssemblies = new List<string>(m_references).ToArray(),
				SearchPath = new List<string>(m_searchPaths).ToArray()
			};
        }

        /// <summary>
        /// Resolve given typeName. typeName may be just a name (string) or prefixed, i.e. 
        /// [namespace].[type]
        /// 
        /// Search order for the types
        /// - try the full type name
        /// - iterate on namespaces trying to resolve the full type name
        /// - fail
        /// </summary>
        /// <param name="typeName"> can be just a type or namespace-qualified type name</param>
        /// <param name="assemblyFileName">must be a valid file name. Searched for on the specified paths</param>
        public Type Resolve(string typeName, string assemblyFileName)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
            if (assemblyFileName == null)
            {
                throw new ArgumentNullException("assemblyFileName");
            }

            // First, check if we've already resolved this type..
            if (m_typeCache.ContainsKey(typeName) && m_typeCache[typeName].Assembly == this.FindAssembly(assemblyFileName))
            {
                // Reached only when the cached type came from the assembly this file name maps to;
                // finding that assembly may itself load and cache it.
                return m_typeCache[typeName];
            }

            // search through all possible fully qualified names
            List<string> combinations = BuildFullTypeNameCombinations(typeName);
            Assembly asm = this.FindAssembly(assemblyFileName);
            foreach (string fullTypeName in combinations)
            {
                // Assembly.GetType(string) returns null rather than throwing when the name is
                // absent, so every candidate is tried before failing.
                Type type = asm.GetType(fullTypeName);
                if (type != null)
                {
                    // Overwrites any earlier cache entry for the same name, even one from another
                    // assembly.
                    m_typeCache[typeName] = type;
                    return type;
                }
            }

            throw new TypeResolveException("Unable to resolve type " + typeName + ".")
			{
				Type = typeName,
				Using = new List<string>(m_namespaces).ToArray(),
				ReferencedAssemblies = new List<string>(m_references).ToArray(),
				SearchPath = new List<string>(m_searchPaths).ToArray()
			};
        }

        /// <summary>
        /// Only TypeResolveException becomes null, which also covers an assembly file missing from
        /// the search paths; a null name still throws ArgumentNullException.
        /// </summary>
        public Type TryResolve(string typename)
        {
            try
            {
                return this.Resolve(typename);
            }
            catch (TypeResolveException)
            {
                return null;
            }
        }

        /// <summary>
        /// These properties return the live lists and dictionaries, so changes made through them
        /// affect later lookups directly.
        /// </summary>
        public List<string> Namespaces
        {
            get { return m_namespaces; }
        }

        public List<string> SearchPaths
        {
            get { return m_searchPaths; }
        }

        public List<string> References
        {
            get { return m_references; }
        }

        public Dictionary<string, Assembly> AssemblyCache
        {
            get { return m_assemblyCache; }
        }

        public Dictionary<string, Type> TypeCache
        {
            get { return m_typeCache; }
        }

        public AsmLoadContext LoadContext
        {
            get { return m_loadContext; }
        }

        private List<string> BuildFullTypeNameCombinations(string typename)
        {
            return Jalnetia.Reflection.Utils.BuildFullTypeNameCombinations(typename, this.m_namespaces);
        }

        /// <summary>
        /// The cache key is the exact file name string, so different spellings of one file get
        /// separate entries. A failed load throws and is never cached.
        /// </summary>
        private Assembly FindAssembly(string assemblyFileName)
        {
            // If the assembly defines a friendly name, then strip off the file extension for the "probing" file system search
            string file = System.IO.Path.GetFileNameWithoutExtension(assemblyFileName);
            AssemblyName displayName = new AssemblyName(file);

            Assembly asm;

            // If the cache contains an instance, just use it.
            if (m_assemblyCache.ContainsKey(assemblyFileName))
            {
                asm = m_assemblyCache[assemblyFileName];
            }
            else
            {
                asm = this.LoadAssembly(assemblyFileName);
                m_assemblyCache[assemblyFileName] = asm;
            }
            return asm;
        }

        private Assembly LoadAssembly(string assemblyFileName)
        {
            // Search paths are tried in order and the first directory containing the file wins.
            // Path.Combine returns a rooted file name unchanged, so an absolute path is checked as
            // is.
            foreach (string rawPath in this.m_searchPaths)
            {
                string assemblyPath = Path.Combine(rawPath, assemblyFileName);
                FileInfo fileInfo = new FileInfo(assemblyPath);
                if (fileInfo.Exists)
                {
                    if (this.m_loadContext == AsmLoadContext.Execution)
                    {
                        return Assembly.LoadFrom(assemblyPath);
                    }
                    else
                    {
                        return Assembly.ReflectionOnlyLoadFrom(assemblyPath);
                    }
                }
            }

            // Type is left unset here, since no type name is known at this point.
            throw new TypeResolveException(string.Format("Assembly file {0} not found in search paths.", assemblyFileName))
			{
                Using = new List<string>(this.m_namespaces).ToArray(),
                ReferencedAssemblies = new List<string>(this.m_references).ToArray(),
                SearchPath = new List<string>(this.m_searchPaths).ToArray()
			};
        }
    }
}
