using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Jalnetia.Deployment
{
    /// <summary>
    /// Loads assemblies by name or from a location, and lets the domain find the assemblies it has
    /// loaded from other folders, and those beside them, when it resolves a type.
    /// </summary>
    public sealed class AssemblyLoader
    {
        private static readonly AssemblyLoader s_instance = new AssemblyLoader();
        private static bool s_resolveRegistered;

        /// <summary>
        /// The folders of the assemblies loaded from a location, searched for their dependencies.
        /// </summary>
        private readonly List<string> m_folders = new List<string>();

        private AssemblyLoader()
        {
        }

        public static AssemblyLoader Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Hooks the domain's assembly resolution once, however often it is called.
        /// </summary>
        public static void RegisterResolve()
        {
            lock (s_instance)
            {
                if (!s_resolveRegistered)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += s_instance.OnAssemblyResolve;
                    s_resolveRegistered = true;
                }
            }
        }

        /// <summary>
        /// Loads an assembly by its display name.
        /// </summary>
        /// <exception cref="ArgumentException">If the name is empty or not a valid assembly name.</exception>
        /// <exception cref="FileNotFoundException">If no such assembly is found.</exception>
        /// <exception cref="BadImageFormatException">If the file found is not an assembly.</exception>
        public Assembly Load(string assemblyName)
        {
            return Assembly.Load(assemblyName);
        }

        /// <summary>
        /// Loads an assembly from a file or a URI; the folder of a file is searched afterwards for
        /// the assemblies that it needs.
        /// </summary>
        public Assembly LoadFrom(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (!uri.IsFile)
            {
                return Assembly.LoadFrom(uri.AbsoluteUri);
            }

            Assembly assembly = Assembly.LoadFrom(uri.LocalPath);
            lock (s_instance)
            {
                string folder = Path.GetDirectoryName(uri.LocalPath);
                if (!m_folders.Contains(folder))
                {
                    m_folders.Add(folder);
                }
            }
            return assembly;
        }

        /// <summary>
        /// Answers with an assembly already loaded under the requested name, else with a file of
        /// that name in the folders that assemblies were loaded from.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName name = new AssemblyName(args.Name);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (AssemblyName.ReferenceMatchesDefinition(name, assembly.GetName()))
                {
                    return assembly;
                }
            }

            string[] folders;
            lock (s_instance)
            {
                folders = m_folders.ToArray();
            }
            foreach (string folder in folders)
            {
                string path = Path.Combine(folder, name.Name + ".dll");
                if (File.Exists(path))
                {
                    return Assembly.LoadFrom(path);
                }
            }
            return null;
        }
    }
}
