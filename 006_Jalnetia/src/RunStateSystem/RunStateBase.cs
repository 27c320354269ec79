/*
 * Gives a class started, stopped and paused behaviour by forwarding each public operation to a
 * private RunStateImpl subclass. The host itself keeps the current and desired states and the
 * event delegates. The nested class writes those fields back through its SetCurrentRunState and
 * SetDesiredRunState overrides, routes the OnStart, OnStop and OnPause hooks to the host's virtual
 * methods, and raises the host's events after a state change.
 */
namespace Jalnetia.RunStateSystem
{
    using System;

    /// <summary>
    /// Base class for types which have a "running state" - Started, Stopped, Paused.
    /// </summary>
    public class RunStateBase : RunStateSystem.IRunState
    {
        /// <summary>
        /// Created in the constructor with this host; every forwarding method below relies on it.
        /// </summary>
        RunStateBase.MyRunStateImpl runStateImpl;

        // hold the desired running state - the run-state we would like to be in,
        private RunState desiredRunState = RunState.Started;

        // hold the current running state - the run-state we are currently in, based on our dependencies. 
        // The current RunState can never be greater than the desired RunState.
        private RunState currentRunState;

        public RunStateBase()
        {
            this.runStateImpl = new MyRunStateImpl(this);
        }

        /// <summary>
        /// These methods and their Try forms only forward to the implementation object, where the
        /// transition rules live.
        /// </summary>
        public void Start()
        {
            this.runStateImpl.Start();
        }

        public void Stop()
        {
            this.runStateImpl.Stop();
        }

        public void Pause()
        {
            this.runStateImpl.Pause();
        }

        public void SetRunState(RunState runState)
        {
            this.runStateImpl.SetRunState(runState);
        }

        public bool TryStart()
        {
            return this.runStateImpl.TryStart();
        }

        public bool TryStop()
        {
            return this.runStateImpl.TryStop();
        }

        public bool TryPause()
        {
            return this.runStateImpl.TryPause();
        }

        public bool TrySetRunState(RunState runState)
        {
            return this.runStateImpl.TrySetRunState(runState);
        }

        /// <summary>
        /// Both methods pass the caller's Visited object through unchanged; the DesiredRunState
        /// setter supplies a new one.
        /// </summary>
        public void RevaluateCurrentRunState(Visited vistited)
        {
            this.runStateImpl.RevaluateCurrentRunState(vistited);
        }

        public void ForceCurrentRunState(RunState runState, Visited vistited)
        {
            this.runStateImpl.ForceCurrentRunState(runState, vistited);
        }

        #region IRunState Members

        /// <summary>
        /// Returns the field that the implementation writes through SetCurrentRunState; until the
        /// first write it holds the enum's default value.
        /// </summary>
        public RunState CurrentRunState
        {
            get { return this.currentRunState; }
        }

        public RunState DesiredRunState
        {
            get { return desiredRunState; }
            // Writes the field directly rather than through the implementation, then asks the
            // implementation to recompute the current state with a fresh Visited.
            set
            {
                this.desiredRunState = value;
                this.RevaluateCurrentRunState(new Visited());
            }
        }

        public RunStateDependencies RunStateDependencies
        {
            get { return this.runStateImpl.RunStateDependencies; }
            set { this.runStateImpl.RunStateDependencies = value; }
        }

        #endregion

        #region IRunState Events

        /// <summary>
        /// Each event keeps its handlers in a private delegate field, which MyRunStateImpl reads
        /// directly when raising the event.
        /// </summary>
        EventHandler<RunStateEventArgs> runStateChanged;
        public event System.EventHandler<RunStateEventArgs> RunStateChanged
        {
            add { runStateChanged += value; }
            remove { runStateChanged -= value; }
        }

        EventHandler<RunStateEventArgs> started;
        public event EventHandler<RunStateEventArgs> Started
        {
            add { started += value; }
            remove { started -= value; }
        }

        EventHandler<RunStateEventArgs> stopped;
        public event EventHandler<RunStateEventArgs> Stopped
        {
            add { stopped += value; }
            remove { stopped -= value; }
        }

        EventHandler<RunStateEventArgs> paused;
        public event EventHandler<RunStateEventArgs> Paused
        {
            add { paused += value; }
            remove { paused -= value; }
        }

        #endregion

        #region Events raised by this class

        /// <summary>
        /// Overridable transition hooks reached through MyRunStateImpl; the base versions do
        /// nothing and return true, and the result is handed back to RunStateImpl.
        /// </summary>
        protected virtual bool OnStart()
        {
            return true;
        }

        protected virtual bool OnStop()
        {
            return true;
        }

        protected virtual bool OnPause()
        {
            return true;
        }
        #endregion

        #region private classes

        private class MyRunStateImpl : RunStateSystem.RunStateImpl
        {
            #region Fields

            private RunStateBase host;

            #endregion
            #region Constructors

            /// <summary>
            /// Passes the host to the RunStateImpl constructor and also keeps it typed as
            /// RunStateBase, to reach the host's private fields and protected hooks.
            /// </summary>
            public MyRunStateImpl(RunStateBase host)
                : base(host)
            {
                this.host = host;
            }

            #endregion

            #region Event raising method overrides

            protected override bool OnStart()
            {
                return host.OnStart();
            }

            protected override bool OnStop()
            {
                return host.OnStop();
            }

            protected override bool OnPause()
            {
                return host.OnPause();
            }

            #endregion Event raising method overrides


            /// <summary>
            /// Apart from the DesiredRunState setter, these two overrides are the only code that
            /// changes what CurrentRunState and DesiredRunState report.
            /// </summary>
            protected override void SetCurrentRunState(RunState runState)
            {
                host.currentRunState = runState;
            }

            protected override void SetDesiredRunState(RunState runState)
            {
                host.desiredRunState = runState;
            }

            protected override void RaisePostStateChangeEvents(RunStateEventArgs e)
            {
                // Each delegate is copied to a local before the null check, so an unsubscribe
                // between the check and the call cannot leave a null delegate to invoke.
                EventHandler<RunStateEventArgs> handler = host.runStateChanged;
                if (handler != null)
                {
                    handler(host, e);
                }

                // RunStateChanged fires first for every change, then one of Started, Stopped or
                // Paused according to e.toState; any other target raises only RunStateChanged.
                switch (e.toState)
                {
                    case RunState.Started:
                        EventHandler<RunStateEventArgs> startedHandler = host.started;
                        if (startedHandler != null)
                            startedHandler(host, e);
                        break;
                    case RunState.Stopped:
                        EventHandler<RunStateEventArgs> stoppedHandler = host.stopped;
                        if (stoppedHandler != null)
                            stoppedHandler(host, e);
                        break;
                    case RunState.Paused:
                        EventHandler<RunStateEventArgs> pausedHandler = host.paused;
                        if (pausedHandler != null)
                            pausedHandler(host, e);
                        break;
                }
            }

            #endregion 
        }
    }
}
