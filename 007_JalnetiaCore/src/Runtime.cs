using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;

using Jalnetia.Deployment;
using Jalnetia.RunStateSystem;
using Jalnetia.Configuration;

using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using log4net.Appender;

using System.Resources;


namespace Jalnetia.Core
{
    /// <summary>
    /// Runtime holds all the managers and services used by Jalnetia.Core, manages the run state of the managers and
    /// services, allows events to be registered on, and exposes the host's main Application instance.
    /// </summary>
    /// <remarks>
    /// For thread safety, accessors are safe.
    /// </remarks>
    [CLSCompliant (true)]
    public class Runtime :
        MarshalByRefObject,
        IDisposable,
        IRunState
    {
        /// <summary>
        /// Guards Dispose so that Uninitialize runs at most once per instance.
        /// </summary>
        private bool disposed;
        private ServiceManager m_serviceManager;
        private ApplicationManager m_applicationManager;
        private MyRunStateImpl m_runStateImpl;
        /// <summary>
        /// The desired state starts as Started, while the current state keeps the enum default
        /// until the run state implementation reports a change.
        /// </summary>
        private RunState m_desiredRunState = RunState.Started;
        private RunState m_currentRunState;

        /// <summary>
        /// Static fields are per AppDomain, so this gives one Runtime per domain. RuntimeManager
        /// gets several runtimes by giving each one its own domain.
        /// </summary>
        private static Runtime s_instance = null;
        private static readonly object s_singletonLock = new object();
        private static readonly ResourceManager s_resources = new ResourceManager ("CoreResources", Assembly.GetExecutingAssembly ());

        private IAppender m_appender;
        private BufferingForwardingAppender m_bufferingLog;

        /// <summary>
        /// Create the runtime instance.
        /// </summary>
        private Runtime ()
        {
        }

        /// <summary>
        /// Gets the runtime instance.
        /// </summary>
        /// <value>The runtime instance.</value>
        public static Runtime Instance
        {
            // This is null before Create is called and again after Dispose(true) clears it.
            get { return s_instance; }
        }

        /// <summary>
        /// Create the runtime instance.
        /// </summary>
        /// <returns>The runtime instance.</returns>
        public static Runtime Create ()
        {
            // The lock makes the null check and the creation one step, so two threads calling at
            // once still build only one runtime.
            lock (s_singletonLock)
            {
                if (s_instance == null)
                {
                    // s_instance is assigned before Initialize runs, so code reached from
                    // Initialize that reads Instance sees a value. The Service constructor throws
                    // when Instance is null.
                    s_instance = new Runtime ();
                    s_instance.Initialize (new RuntimeSetup ());
                }
                // If a runtime already exists it is returned as is, and no new setup is applied.
                return s_instance;
            }
        }

        /// <summary>
        /// Create the runtime instance.
        /// </summary>
        /// <param name="setup">The settings for the runtime instance.</param>
        /// <returns>The runtime instance.</returns>
        public static Runtime Create (RuntimeSetup setup)
        {
            lock (s_singletonLock)
            {
                // When an instance already exists, the given setup is ignored and the existing
                // runtime is returned.
                if (s_instance == null)
                {
                    s_instance = new Runtime ();
                    s_instance.Initialize (setup);
                }
                return s_instance;
            }
        }

        #region IDisposable Implementation
        /// <summary>
        /// Perform the initialization needed for the runtime instance.
        /// </summary>
        /// <param name="setup">The settings for the runtime instance.</param>
        void Initialize (RuntimeSetup setup)
        {
            // setup is dereferenced without a check, so it must not be null. Each of its members
            // is optional, and null selects the default manager.
            if (setup.ConfigurationManager != null)
            {
                ConfigurationManager.Create (setup.ConfigurationManager);
            }
            else
            {
                ConfigurationManager.Create ();
            }
            // The configuration manager has to exist before the core configuration entity can be
            // created in it.
            ConfigurationManager.Instance.CreateEntity (typeof (CoreConfigurationEntity));
            
            AssemblyLoader.RegisterResolve ();
            
            // The crash handler is attached before logging and the error manager are set up. An
            // exception thrown before ErrorManager.Create would reach a handler that calls
            // ErrorManager.Instance.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler (CurrentDomain_UnhandledException);
            // log4net is configured here only when an appender is supplied. Otherwise this method
            // leaves the logging setup unchanged.
            if (setup.LogAppender != null)
            {
                // The location of the log file is specified in the executing assembly's app.config file.
                string configPathname = new Uri (Assembly.GetExecutingAssembly ().CodeBase + ".config").LocalPath;
                XmlConfigurator.Configure (new FileInfo (configPathname));

                // The appender is kept so Uninitialize can detach it from the buffering appender.
                m_appender = setup.LogAppender;
                ((Hierarchy) LogManager.GetRepository ()).Root.Level = log4net.Core.Level.Info;

                // Add the log appender
                IAppender appender = setup.LogAppender;

                m_bufferingLog = new BufferingForwardingAppender ();
                // A buffer size of 1 flushes each event to the supplied appender as soon as it is
                // logged. With Lossy false, no events are dropped.
                m_bufferingLog.BufferSize = 1;
                m_bufferingLog.Lossy = false;
                m_bufferingLog.AddAppender (appender);

                ((Hierarchy) LogManager.GetRepository ()).Root.AddAppender (m_bufferingLog);
            }

            // The logger is fetched after configuration, so its output goes through the appender
            // added above.
            ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
            // The error manager must exist before services are created and before the crash
            // handler can report through ErrorManager.Instance.
            if (setup.ErrorManager != null)
            {
                ErrorManager.Create (setup.ErrorManager);
            }
            else
            {
                ErrorManager.Create ();
            }

            // The Started combiner decides how this runtime's run state is combined with the
            // states of its dependencies.
            m_runStateImpl = new MyRunStateImpl (this, new StartedRunStateCombiner ());

            // Listen for the domain unload event.
            Thread.GetDomain ().DomainUnload += new EventHandler (OnDomainUnload);

            // These singletons are cached so Uninitialize can dispose them, and the fields are
            // cleared afterward.
            m_serviceManager = ServiceManager.Instance;
            m_applicationManager = ApplicationManager.Instance;

            // Create the services the runtime won't run without.
            ServiceManager.CreateService (typeof (WindowManagerService));
            // Services are created in this order, and each one registers the ServiceManager as a
            // run state dependency in its constructor.
            ServiceManager.CreateService (typeof (IntersectService));
            ServiceManager.CreateService (typeof (SimulationService));
            ServiceManager.CreateService (typeof (ResourceService));
            ServiceManager.CreateService (typeof (Rendering.RenderService));
            ServiceManager.CreateService (typeof (PeripheralService));
            ServiceManager.CreateService (typeof (RoutingService));

            // Load default materials.
            AssemblyLoader.Instance.Load ("Jalnetia.Materials");

            log.Debug ("Runtime initialized done.");
        }

        /// <summary>
        /// Perform the uninitialization needed for the runtime instance.
        /// </summary>
        void Uninitialize ()
        {
            // The buffering appender is closed only when one was set up, which happens only when a
            // log appender was supplied.
            if (m_appender != null)
            {
                if (m_bufferingLog != null)
                {
                    m_bufferingLog.RemoveAppender (m_appender);
                    m_bufferingLog.Close ();
                    m_bufferingLog = null;
                }
                m_appender = null;
            }

            // The application manager is disposed before the service manager, so applications are
            // gone before the services they use. Neither field is checked for null.
            m_applicationManager.Dispose ();
            m_applicationManager = null;
            m_serviceManager.Dispose ();
            m_serviceManager = null;
        }

        /// <summary>
        /// Clean up all held resources
        /// </summary>
        public void Dispose ()
        {
            // SuppressFinalize keeps the finalizer from running Dispose(false) after a full
            // dispose.
            Dispose (true);
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// Handles the freeing of managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">Whether or not to release managed resources.</param>
        protected virtual void Dispose (bool disposing)
        {
            // A second call does nothing, whether it comes from Dispose, the finalizer or the
            // domain unload handler.
            if (!disposed)
            {
                if (disposing)
                {
                    Uninitialize ();
                    // Only an explicit dispose clears the singleton, after which Create can build
                    // a new runtime in this domain.
                    s_instance = null;
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Runtime ()
        {
            // Do not re-create Dispose logic here.
            Dispose (false);
        }
        #endregion IDisposable Implementation

        /// <summary>
        /// Gets the ServiceManager.
        /// </summary>
        /// <value>The manager for controlling and accessing the runtime's services.</value>
        public ServiceManager ServiceManager
        {
            get { return m_serviceManager; }
        }
        
        /// <summary>
        /// Gets the ApplicationManager.
        /// </summary>
        /// <value>The manager for controlling and accessing the runtime's applications.</value>
        public ApplicationManager ApplicationManager
        {
            get { return m_applicationManager; }
        }

        /// <summary>
        /// Determines whether the specified manager is hosted by this runtime.
        /// </summary>
        /// <param name="manager">An ApplicationManager.</param>
        /// <returns>
        /// <c>true</c> if the specified manager is hosted; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsHosting (ApplicationManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException ("manager");
            }

            // Casting to object forces a reference comparison. Instance must be non-null here, or
            // the access throws.
            if ((System.Object) manager == (System.Object) Instance.ApplicationManager)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the default service of the specified type.
        /// </summary>
        /// <param name="serviceType">The type of the service to get.</param>
        /// <returns>The service.</returns>
        /// <remarks>
        /// If more than one service of the specified type exists often the first service found will
        /// be returned.
        /// </remarks>
        public Service GetService (Type serviceType)
        {
            return ServiceManager.GetService (serviceType);
        }
        
        /// <summary>
        /// Gets the application.
        /// </summary>
        /// <returns>The application.</returns>
        public Application GetApplication ()
        {
            return ApplicationManager.Application;
        }
        
        /// <summary>
        /// Triggered when the domain is unloaded
        /// </summary>
        private void OnDomainUnload (object sender, EventArgs e)
        {
            // Dispose(false) skips Uninitialize and only marks the instance disposed, so a later
            // Dispose() call has nothing left to do.
            Dispose (false);
        }


        private void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs args)
        {
            // The exception is logged as fatal first, so it is recorded even if writing the dump
            // or reporting the error fails.
            Exception exception = (Exception) args.ExceptionObject;

            ILog log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);
            log.Fatal (this, exception);

            // Failures to write the dump file are swallowed, so the error is still reported to the
            // ErrorManager afterward.
            try
            {
                // The dump file name is fixed, so every crash writes to the same path in the temp
                // folder.
                string tempPath = Path.Combine (Path.GetTempPath (), "Jalnetia.Core.Runtime-crashdump.txt");
                string message = "Jalnetia.Core.Runtime domain unhandled exception";
                Utils.DumpCrash (message, exception, tempPath, false);
            }
            catch (UnauthorizedAccessException) { }
            catch (IOException) { }
            
            ErrorManager.Instance.ReportError (exception, null);
        }


        /// <summary>
        /// A null lease keeps the remoting proxy alive for as long as the domain lives, instead of
        /// expiring after the default lease time.
        /// </summary>
        public override object InitializeLifetimeService ()
        {
            return null;
        }


        /// <summary>
        /// Start all services.
        /// </summary>
        public void Start ()
        {
            m_runStateImpl.Start ();
        }


        /// <summary>
        /// Stop all services.
        /// </summary>
        public void Stop ()
        {
            m_runStateImpl.Stop ();
        }


        /// <summary>
        /// Pause the runtime.
        /// </summary>
        public void Pause ()
        {
            m_runStateImpl.Pause ();
        }


        /// <summary>
        /// Sets the run state.
        /// </summary>
        /// <param name="runState">The state to change to.</param>
        public void SetRunState (RunState runState)
        {
            m_runStateImpl.SetRunState (runState);
        }


        /// <summary>
        /// Triggers the started event if the Start method succeeds..
        /// </summary>
        /// <returns><code>true</code> if the transition to the Started state succeeded; otherwise, <code>false</code>.</returns>
        public bool TryStart ()
        {
            return m_runStateImpl.TryStart ();
        }


        /// <summary>
        /// Triggers the stopped event if the Stop method succeeds.
        /// </summary>
        /// <returns><code>true</code> if the transition to the Stopped state succeeded; otherwise, <code>false</code>.</returns>
        public bool TryStop ()
        {
            return m_runStateImpl.TryStop ();
        }


        /// <summary>
        /// Triggers the paused event if the Pause method succeeds.
        /// </summary>
        /// <returns><code>true</code> if the transition to the Paused state succeeded; otherwise, <code>false</code>.</returns>
        public bool TryPause ()
        {
            return m_runStateImpl.TryPause ();
        }
        

        /// <summary>
        /// Triggers the an event corresponding to the the current run state if the SetRunState call succeeds.
        /// </summary>
        /// <returns><code>true</code> if the transition to the specified state succeeded; otherwise, <code>false</code>.</returns>
        public bool TrySetRunState (RunState runState)
        {
            return m_runStateImpl.TrySetRunState (runState);
        }


        /// <summary>
        /// Forces the changing of the run state to automatically handle any changes needed in dependent objects.
        /// </summary>
        /// <param name="visited">Container for all the run states already determined, prevents determination loops.</param>
        public void RevaluateCurrentRunState (Visited visited)
        {
            m_runStateImpl.RevaluateCurrentRunState (visited);
        }


        /// <summary>
        /// Forces the setting of the current run state for all dependent objects.
        /// </summary>
        /// <param name="runState">The new current run state.</param>
        /// <param name="visited">Container for all the run states already set, prevents loops.</param>
        public void ForceCurrentRunState (RunState runState, Visited visited)
        {
            m_runStateImpl.ForceCurrentRunState (runState, visited);
        }


        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>The current run state.</value>
        public RunState CurrentRunState
        {
            get { return m_currentRunState; }
        }


        /// <summary>
        /// Gets or sets the desired run state for the service.
        /// </summary>
        /// <value>The desired run state.</value>
        public RunState DesiredRunState
        {
            get { return m_desiredRunState; }
            // The setter does not write the field directly. The field changes only if
            // TrySetRunState succeeds and the implementation calls SetDesiredRunState, and a
            // failed transition leaves it as it was.
            set { TrySetRunState (value); }
        }


        /// <summary>
        /// Gets or sets the run state dependencies for this instance.
        /// </summary>
        /// <value>The object that stores the run state dependencies for this instance.</value>
        public RunStateDependencies RunStateDependencies
        {
            get { return m_runStateImpl.RunStateDependencies; }
            set { m_runStateImpl.RunStateDependencies = value; }
        }


        /// <summary>
        /// Occurs when run state changes.
        /// </summary>
        public event EventHandler<RunStateEventArgs> RunStateChanged;


        /// <summary>
        /// Occurs when run state changes to started.
        /// </summary>
        public event EventHandler<RunStateEventArgs> Started;


        /// <summary>
        /// Occurs when run state changes to stopped.
        /// </summary>
        public event EventHandler<RunStateEventArgs> Stopped;


        /// <summary>
        /// Occurs when run state changes to paused.
        /// </summary>
        public event EventHandler<RunStateEventArgs> Paused;


        /// <summary>
        /// To be overridden and implemented by derived classes.
        /// </summary>
        /// <returns><code>true</code> if changing to the Started state succeeded; otherwise, <code>false</code>.</returns>
        protected virtual bool OnStart ()
        {
            // The base implementation always accepts the transition. Returning false from an
            // override fails the matching Try method.
            return true;
        }


        /// <summary>
        /// To be overridden and implemented by derived classes.
        /// </summary>
        /// <returns><code>true</code> if changing to the Stopped state succeeded; otherwise, <code>false</code>.</returns>
        protected virtual bool OnStop ()
        {
            return true;
        }


        /// <summary>
        /// To be overridden and implemented by derived classes.
        /// </summary>
        /// <returns><code>true</code> if changing to the Paused state succeeded; otherwise, <code>false</code>.</returns>
        protected virtual bool OnPause ()
        {
            return true;
        }

        /// <summary>
        /// Specialized run state implementation for handling event triggering when the state changes.
        /// </summary>
        private class MyRunStateImpl :
            RunStateImpl
        {
            private Runtime host;
            
            /// <summary>
            /// Constructs the MyRunStateImpl class.
            /// </summary>
            /// <param name="host">The host of this class.</param>
            public MyRunStateImpl (Runtime host)
                : base (host)
            {
                this.host = host;
            }


            /// <summary>
            /// Constructs the MyRunStateImpl class.
            /// </summary>
            /// <param name="host">The host of this class.</param>
            /// <param name="runStateCombiner">The rules for combining run states.</param>
            public MyRunStateImpl (Runtime host, IRunStateCombiner runStateCombiner)
                : base (host)
            {
                this.host = host;
                // The combiner is set after the base constructor has created RunStateDependencies.
                RunStateDependencies.RunStateCombiner = runStateCombiner;
            }


            /// <summary>
            /// Calls the host's implementation of OnStart.
            /// </summary>
            /// <returns><code>true</code> if the host successfully started: otherwise, <code>false</code>.</returns>
            protected override bool OnStart ()
            {
                return host.OnStart ();
            }


            /// <summary>
            /// Calls the host's implementation of OnStop.
            /// </summary>
            /// <returns><code>true</code> if the host successfully started: otherwise, <code>false</code>.</returns>
            protected override bool OnStop ()
            {
                return host.OnStop ();
            }


            /// <summary>
            /// Calls the host's implementation of OnPause.
            /// </summary>
            /// <returns><code>true</code> if the host successfully started: otherwise, <code>false</code>.</returns>
            protected override bool OnPause ()
            {
                return host.OnPause ();
            }


            /// <summary>
            /// Meant for only the host to set the current run state. Used to
            /// provide information to IRunState consumers.
            /// </summary>
            /// <param name="runState">The new current run state.</param>
            protected override void SetCurrentRunState (RunState runState)
            {
                // This is the only place the current state field is written.
                host.m_currentRunState = runState;
            }


            /// <summary>
            /// Meant for only the host to set the desired run state. Used to
            /// provide information to IRunState consumers.
            /// </summary>
            /// <param name="runState">The new desired run state.</param>
            protected override void SetDesiredRunState (RunState runState)
            {
                host.m_desiredRunState = runState;
            }


            /// <summary>
            /// Raises events applicable to state change.
            /// </summary>
            /// <param name="e">The event args with the run state from and to.</param>
            protected override void RaisePostStateChangeEvents (RunStateEventArgs e)
            {
                // The delegate is copied to a local first, so a handler removed on another thread
                // between the null check and the call cannot cause a null invoke.
                EventHandler<RunStateEventArgs> runStateChanged = host.RunStateChanged;
                if (runStateChanged != null)
                {
                    // RunStateChanged always fires before the event for the specific state.
                    runStateChanged (host, e);
                }
                
                switch (e.toState)
                {
                case RunState.Started:
                    runStateChanged = host.Started;
                    if (runStateChanged != null)
                    {
                        runStateChanged (host, e);
                    }
                    break;
                    
                case RunState.Stopped:
                    runStateChanged = host.Stopped;
                    if (runStateChanged != null)
                    {
                        runStateChanged (host, e);
                    }
                    break;
                    
                case RunState.Paused:
                    runStateChanged = host.Paused;
                    if (runStateChanged != null)
                    {
                        runStateChanged (host, e);
                    }
                    break;
                    
                // Any other target state raises only RunStateChanged.
                default:
                    // We don't have any specialized run state change events to raise.
                    break;
                }
            }
        }
    }
}
