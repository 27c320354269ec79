using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;


namespace Jalnetia.Core
{
    /// <summary>
    /// RuntimeManager creates and stores all Runtime instances and controls the state of each.
    /// </summary>
    [SuppressMessage ("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Complete implementation is correct.")]
    public class RuntimeManager :
        IDisposable
    {
        /// <summary>
        /// There is one manager per AppDomain, created lazily by Create, including when
        /// CreateRuntime is called.
        /// </summary>
        private static RuntimeManager s_instance = null;
        private static readonly object s_singletonLock = new object();

        /// <summary>
        /// This pairs a runtime with the domain it lives in, so both can be torn down together.
        /// </summary>
        protected class RuntimeInfo
        {
            internal AppDomain domain;
            internal Runtime runtime;


            public RuntimeInfo (AppDomain domain, Runtime runtime)
            {
                this.domain = domain;
                this.runtime = runtime;
            }
        }

        private bool m_disposed;
        /// <summary>
        /// Entries are keyed by the runtime proxy itself, and a runtime can be added only once
        /// because Add rejects duplicate keys.
        /// </summary>
        private ListDictionary runtimes = new ListDictionary();


        /// <summary>
        /// Create the runtime Manager.
        /// </summary>
        private RuntimeManager ()
        {
        }


        /// <summary>
        /// Gets the runtime manager instance.
        /// </summary>
        /// <value>The runtime manager instance.</value>
        public static RuntimeManager Instance
        {
            get { return s_instance; }
        }


        /// <summary>
        /// Create the runtime manager instance.
        /// </summary>
        /// <returns>The runtime manager instance.</returns>
        public static RuntimeManager Create ()
        {
            lock (s_singletonLock)
            {
                if (s_instance == null)
                {
                    s_instance = new RuntimeManager ();
                    s_instance.Initialize ();
                }
                return s_instance;
            }
        }


        #region IDisposable Implementation

        /// <summary>
        /// Clean up all held resources
        /// </summary>
        public void Dispose ()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }


        /// <summary>
        /// Handles the freeing of managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Whether or not to release managed resources.</param>
        protected virtual void Dispose (bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Uninitialize ();
                    s_instance = null;
                }
                m_disposed = true;
            }
        }


        /// <summary>
        /// Destructor.
        /// </summary>
        ~RuntimeManager ()
        {   // Do not re-create Dispose logic here.
            // The finalizer only marks the manager disposed and leaves runtimes and their domains
            // loaded.
            Dispose (false);
        }

        #endregion


        /// <summary>
        /// Perform the initialization needed for the manager.
        /// </summary>
        private void Initialize ()
        {
        }


        /// <summary>
        /// Perform the uninitialization needed for the manager.
        /// </summary>
        private void Uninitialize ()
        {
            // Create an enumerator to access all the IDictionaryEntries in the ListDictionary.
            IDictionaryEnumerator iterator = runtimes.GetEnumerator();

            // Iterate through the ListDictionary using the enumerator.
            while (iterator.MoveNext())
            {
                // DisposeRuntime removes the entry, which invalidates the enumerator. A fresh
                // enumerator is taken each time, and the loop ends once the dictionary is empty.
                DisposeRuntime (((RuntimeInfo) iterator.Value).runtime);

                // An object cannot be removed while enumerating a collection.
                iterator = runtimes.GetEnumerator ();
            }
        }

        /// <summary>
        /// Create a Runtime instance within another AppDomain.
        /// </summary>
        public static Runtime CreateRuntime ()
        {
            return (CreateRuntime (new RuntimeSetup ()));
        }

        /// <summary>
        /// Create a Runtime instance within another AppDomain.
        /// </summary>
        public static Runtime CreateRuntime (RuntimeSetup setup)
        {
            // This makes sure the manager exists before its runtime list is used.
            RuntimeManager manager = Create ();
            
            // create a new domain for the runtime
            AppDomain domain = manager.CreateAppDomain ();
            
            // create the runtime bootstrapper in the new domain
            RuntimeBootStrapper bootStrapper = (RuntimeBootStrapper)domain.CreateInstanceFromAndUnwrap (
                Assembly.GetAssembly (manager.GetType ()).CodeBase, typeof (RuntimeBootStrapper).FullName);
            
            // create the actual runtime and store it (and the domain) in our list
            Runtime runtime = bootStrapper.CreateRuntime (setup);
            manager.runtimes.Add (runtime, new RuntimeInfo (domain, runtime));
            
            return runtime;
        }

        /// <summary>
        /// Destroys an *existing* Runtime instance.
        /// </summary>
        public static void DisposeRuntime (Runtime runtime)
        {
            if (runtime == null)
            {
                throw new ArgumentNullException ("runtime");
            }

            // Instance is null if no runtime was ever created through CreateRuntime, and then the
            // next line throws.
            RuntimeManager manager = Instance;
            
            // A runtime not created by this manager, or already disposed, is ignored.
            if (manager.runtimes.Contains (runtime))
            {
                RuntimeInfo info = (RuntimeInfo) manager.runtimes [runtime];
                // The entry is removed before teardown, so it is gone from the list even if Stop
                // or Dispose throws.
                manager.runtimes.Remove (runtime);
                
               // The runtime is stopped before it is disposed, and disposed before its domain is
               // unloaded.
               info.runtime.Stop ();
               info.runtime.Dispose ();
               info.runtime = null;
                
                // The entire domain needs to be unloaded. No way around this.
              AppDomain.Unload (info.domain);
              info.domain = null;
            }
        }

        // Creates a new domain, taking over whatever setup properties are reasonable
        // on the AppDomain.CurrentDomain
        private AppDomain CreateAppDomain()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            // The name suffix is the current count, so the first domain is
            // "JalnetiaRuntimeDomain0". After a runtime is disposed, the count drops and a later
            // domain can reuse a name.
            return AppDomain.CreateDomain ("JalnetiaRuntimeDomain" + runtimes.Count, null, setup);
        }
    }
}
