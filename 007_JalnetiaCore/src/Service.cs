using System;
using Jalnetia.Configuration;
using Jalnetia.RunStateSystem;


namespace Jalnetia.Core
{    
    /// <summary>
    /// Abstract class from which all services must derive.
    /// </summary>
    [CLSCompliant(true)]
    public abstract class Service :
        MarshalByRefObject,
        IDisposable,
        IRunState
    {
        /// <summary>
        /// Guards Dispose so that Stop runs at most once per instance.
        /// </summary>
        private bool disposed;
        private MyRunStateImpl m_runStateImpl;
        /// <summary>
        /// The desired state starts as Started, while the current state keeps the enum default
        /// until the run state implementation reports a change.
        /// </summary>
        private RunState m_desiredRunState = RunState.Started;
        private RunState m_currentRunState;


        /// <summary>
        /// Protected constructor to allow subclasses and prevent the base class from being
        /// instantiated.
        /// </summary>
        protected Service ()
        {
            // Even if it were possible to instantiate the base class, services require some
            // Runtime access for subclasses to work properly.
            if (Runtime.Instance == null)
            {
                // A Runtime must already exist in this domain before any service is built. The
                // check relies on Runtime.Create assigning Instance before creating its core
                // services.
                throw new InvalidOperationException ("Services should be created by the ServiceManager.");
            }

            // Each service instances owns its run state behavior.
            m_runStateImpl = new MyRunStateImpl (this);

            // Every service depends on the ServiceManager, whose run state takes part in combining
            // this service's run state. ServiceManager.Instance must exist before any service is
            // constructed.
            RunStateDependencies += ServiceManager.Instance;
        }


        #region IDisposable Implementation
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
            if (!disposed)
            {
                if (disposing)
                {
                    // Only an explicit dispose stops the service. The finalizer path leaves the
                    // run state untouched.
                    Stop ();
                }
                disposed = true;
            }
        }


        /// <summary>
        /// Destructor.
        /// </summary>
        ~Service()
        {
            // Do not re-create Dispose logic here.
            Dispose (false);
        }
        #endregion IDisposable Implementation


        /// <summary>
        /// A null lease keeps the remoting proxy alive for the lifetime of the domain.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }


        /// <summary>
        /// Start the service.
        /// </summary>
        public void Start ()
        {
            m_runStateImpl.Start ();
        }


        /// <summary>
        /// Stop the service.
        /// </summary>
        public void Stop ()
        {
            m_runStateImpl.Stop ();
        }


        /// <summary>
        /// Pause the service.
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
            // TrySetRunState succeeds and the implementation calls SetDesiredRunState.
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
            private Service host;
            
            /// <summary>
            /// Constructs the MyRunStateImpl class.
            /// </summary>
            /// <param name="host">The host of this class.</param>
            public MyRunStateImpl (Service host)
                : base (host)
            {
                this.host = host;
            }


            /// <summary>
            /// Constructs the MyRunStateImpl class.
            /// </summary>
            /// <param name="host">The host of this class.</param>
            /// <param name="runStateCombiner">The rules for combining run states.</param>
            public MyRunStateImpl (Service host, IRunStateCombiner runStateCombiner)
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
                // cannot cause a null invoke.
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
