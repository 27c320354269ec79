using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Collections.Generic;

namespace Jalnetia
{
    /// <summary>
    /// A class containing common utility functions that didn't fit
    /// elsewhere in Jalnetia.
    /// </summary>
    public sealed class Utils
    {
        private Utils() { }
        
        /// <summary>
        /// Dumps the specified exception to the specified file path.
        /// </summary>
        /// <param name="message">The message to include in the dump.</param>
        /// <param name="e">The exception to dump.</param>
        /// <param name="filepath">The file path to dump to.</param>
        public static void DumpException(string message, Exception e, string filepath)
        {
            // Creates or overwrites the file; an earlier dump at the same path is lost.
            StreamWriter stream = new StreamWriter(filepath);
            stream.WriteLine(message);
            stream.WriteLine(e.ToString());
            stream.Close();
        }
        
        /// <summary>
        /// Dumps the specified exception to the specified file path along with
        /// various other useful information helpful when diagnosing problems.
        /// </summary>
        /// <param name="message">The message to include in the dump.</param>
        /// <param name="e">The exception to dump.</param>
        /// <param name="filepath">The file path to dump to.</param>
        public static void DumpCrash(string message, Exception e, string filepath, bool traceDump)
        {
            // Every failure, including file I/O, only produces a trace line, so a crash handler
            // calling this never gets a second exception from it.
            try
            {
                using (StringWriter data = new StringWriter())
                {
                    data.WriteLine(message);

                    data.WriteLine("");

                    data.WriteLine("Executable: ToDo, how do we get this without System.Windows?");

                    data.WriteLine("ProcessID: " + Process.GetCurrentProcess().Id);

                    data.WriteLine(string.Format("Thread: {0}, {1}", 
                        Thread.CurrentThread.ManagedThreadId, 
                        Thread.CurrentThread.Name));

                    data.Write("Date: ");
                    data.WriteLine(DateTime.Now);

                    data.WriteLine("");
                    data.WriteLine("Exception:");
                    data.WriteLine(e.ToString());

                    // List loaded assemblies
                    data.WriteLine("");
                    data.WriteLine("Loaded assemblies:");
                    SortedDictionary<string, Assembly> sortedAssemblies = new SortedDictionary<string,Assembly>();
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // SortedDictionary.Add throws on a duplicate full name. That lands in the
                        // catch below and no file is written.
                        sortedAssemblies.Add(assembly.GetName().FullName, assembly);
                    }
                    foreach (Assembly assembly in sortedAssemblies.Values)
                    {
                        data.WriteLine(assembly.GetName().FullName);
                    }

                    // List loaded assemblies and their assembly references
                    data.WriteLine("");
                    data.WriteLine("Loaded assemblies and their assembly references:");
                    SortedDictionary<string, Assembly> assemblies = new SortedDictionary<string,Assembly>();
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        assemblies.Add(assembly.GetName().FullName, assembly);
                    }
                    foreach (Assembly assembly in assemblies.Values)
                    {
                        data.WriteLine(assembly.GetName().FullName);
                        SortedDictionary<string, AssemblyName> assemblyReferences = new SortedDictionary<string, AssemblyName>();
                        foreach (AssemblyName assemblyName in assembly.GetReferencedAssemblies())
                        {
                            assemblyReferences.Add(assemblyName.FullName, assemblyName);
                        }
                        foreach (AssemblyName assemblyName in assemblyReferences.Values)
                        {
                            data.WriteLine("   " + assemblyName.FullName);
                        }
                    }

                    data.WriteLine("");
                    
                    // write to file
                    using (StreamWriter stream = new StreamWriter(filepath))
                    {
                        stream.Write(data.ToString());
                    }

                    // The trace copy is written only after the file succeeds, because both sit
                    // inside the same try.
                    if (traceDump)
                    {
                        Trace.WriteLine("Dumping crash to: " + filepath);
                        Trace.WriteLine(data.ToString());
                    }
                }
            }
            catch
            {
                Trace.WriteLine("Failed to dump crash information to file");
            }
        }
        
        /// <summary>
        /// Invokes the specified method using reflection.
        /// </summary>
        /// <param name="target">The object to invoke the method on.</param>
        /// <param name="method">The name of the method to invoke.</param>
        /// <param name="args">The arguments to pass to the invoked method.</param>
        /// <returns>The object returned by the invoked method.</returns>
        /// <seealso cref="InvokeMethodDelegate"/>
        public static object InvokeMethod(object target, string method, object[] args)
        {
            // Static is not in the flags, so only instance members are found. NonPublic lets
            // private and protected methods be called by name.
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod;

            try
            {
                return target.GetType().InvokeMember(method, flags, null, target, args);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so callers see the exception the invoked method
                // threw.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Represents a method that can be queued with RemoteObject's Invoke and
        /// BeginInvoke methods.  Can invoke enything in the object and subclasses and call it's
        /// private, protected, and public methods.
        /// </summary>
        /// <returns>The object returned by the invoked method.</returns>
        /// <seealso cref="InvokeMethod"/>
        public delegate object InvokeMethodDelegate(object target, string method, object[] args);

        /// <summary>
        /// Returns the name of the assembly as defined by the AssemblyName attribute
        /// with the extension removed.
        /// </summary>
        /// <param name="o">An object to get assembly info on.</param>
        public static string GetSimpleAssemblyName(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }
            
            return o.GetType().Assembly.GetName().Name;
        }

        public static string GetAssemblyFilePath(object o)
        {
            // CodeBase is a file URI; LocalPath turns it into an ordinary file-system path.
            Uri uri = new Uri(GetAssemblyCodeBase(o));
            return uri.LocalPath;
        }
        
        /// <summary>
        /// Returns the path of the assembly containing the
        /// type of the object supplied.
        /// </summary>
        /// <param name="o">An object to get assembly info on.</param>
        public static string GetAssemblyCodeBase(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }

            return o.GetType().Assembly.CodeBase;
        }

        /// <summary>
        /// GetAssemblyVersion returns the version of the assembly
        /// </summary>
        /// <param name="o">An object to get assembly info on.</param> 
        public static Version GetAssemblyVersion(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }

            return o.GetType().Assembly.GetName().Version;
        }
    }
}
