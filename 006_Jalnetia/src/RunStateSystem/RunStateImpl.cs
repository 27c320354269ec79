/*
 * Drives one host's run state. The requested state is stored as the desired state, and the
 * effective state is the lower of that and the combined state of the host's parents. The matching
 * transition hook runs, and the host's subclass may refuse it. After each evaluation the host's
 * dependency children are walked depth first so they re-evaluate against the new state, with a
 * Visited instance detecting cycles and routes already done. Work can be marshalled onto a
 * Dispatcher thread first.
 */
using System;
using System.ComponentModel;


namespace Jalnetia.RunStateSystem
{
    //Standard internal implementation for all implicit and explicit implementations of IRunState
    public abstract class RunStateImpl
    {
        public RunStateDependencies RunStateDependencies;

        protected RunStateImpl(IRunState host)
        {
            this.host = host;
            // Bound to the host, so each parent added through it registers the host as its child.
            RunStateDependencies = new RunStateDependencies(host);
        }

        public void Start()
        {
            SetRunState(RunState.Started);
        }
        public void Stop()
        {
            SetRunState(RunState.Stopped);
        }
        public void Pause()
        {
            SetRunState(RunState.Paused);
        }

        /// <summary>
        /// The desired state is stored before the checks, so it stays recorded even when this
        /// returns early or throws, and a later parent change can still raise the host up to it.
        /// </summary>
        public void SetRunState(RunState runState)
        {
            SetDesiredRunState(runState);
            if (host.CurrentRunState == runState)
            {
                return;
            }

            // Compared by enum order against the parents' combined state; the combiner defaults to
            // the parents' minimum.
            if (runState > host.RunStateDependencies.Combine())
            {
                throw new RunStateException("Cannot set state due to run-state dependencies.");
            }

            // A fresh Visited starts the walk with an empty path at this host.
            RevaluateCurrentRunState(new Visited());
        }

        public bool TryStart()
        {
            return TrySetRunState(RunState.Started);
        }
        public bool TryStop()
        {
            return TrySetRunState(RunState.Stopped);
        }
        public bool TryPause()
        {
            return TrySetRunState(RunState.Paused);
        }

        /// <summary>
        /// Returns true when the current state ends up as the one asked for, also when it already
        /// was. Returns false when the dependencies or the host refused the transition.
        /// </summary>
        public bool TrySetRunState(RunState runState)
        {
            // There is no dependency check here; the parents clamp the requested state instead,
            // and the check below reports whether the parents and the hook allowed it.
            SetDesiredRunState(runState);
            if (host.CurrentRunState == runState)
            {
                return true;
            }

            RevaluateCurrentRunState(new Visited());
            if (host.CurrentRunState == runState)
            {
                return true;
            }
            return false;
        }

        public void RevaluateCurrentRunState(Visited visited)
        {
            // When the dispatcher's thread differs from the caller's, the call is re-sent through
            // ISynchronizeInvoke.Invoke, which waits for it to finish, and this invocation then
            // returns.
            if (Dispatcher != null && Dispatcher.InvokeRequired)
            {
                if (Dispatcher.InvokeRequired)
                {
                    Dispatcher.Invoke(new VoidArg1Delegate<Visited>(this.RevaluateCurrentRunState), new object[] { visited });
                    return;
                }
            }

            // So the host never runs above what its parents allow, whatever state it asked for.
            RunState runState = RunStateUtils.Min(host.DesiredRunState, host.RunStateDependencies.Combine());
            switch (runState)
            {
                case RunState.Stopped:
                    DoStop();
                    break;
                case RunState.Paused:
                    DoPause();
                    break;
                case RunState.Started:
                    DoStart();
                    break;
            }

            // Children are walked even when no transition happened here.
            RevaluateCurrentRunStateOnChildren(visited);
        }

        public void ForceCurrentRunState(RunState runState, Visited visited)
        {
            if (Dispatcher != null && Dispatcher.InvokeRequired)
            {
                if (Dispatcher.InvokeRequired)
                {
                    Dispatcher.Invoke(
                        new VoidArg2Delegate<RunState, Visited>(this.ForceCurrentRunState),
                        new object[]
                            {
                                runState,
                                visited
                            });
                    return;
                }
            }

            // Works like re-evaluation, but the given state takes the place of the desired state,
            // which is left unchanged.
            RunState newRunState = RunStateUtils.Min(runState, host.RunStateDependencies.Combine());
            switch (newRunState)
            {
                case RunState.Stopped:
                    DoStop();
                    break;
                case RunState.Paused:
                    DoPause();
                    break;
                case RunState.Started:
                    DoStart();
                    break;
            }

            // The requested state goes down, not the clamped one, so each child clamps it against
            // its own parents.
            ForceCurrentRunStateOnChildren(runState, visited);
        }
        private void DoStart()
        {
            // Nothing happens, no hook and no event, when the host is already in the state or
            // changes are disabled. A hook returning false also leaves the state as it is and
            // raises nothing.
            if (host.CurrentRunState == RunState.Started || DisableRunStateChange)
            {
                return;
            }
            if (OnStart())
            {
                RunState old = host.CurrentRunState;
                SetCurrentRunState(RunState.Started);
                // Sends the state held before the update as fromState.
                RaisePostStateChangeEvents(new RunStateEventArgs(old, RunState.Started));
            }
        }

        private void DoStop()
        {
            if (host.CurrentRunState == RunState.Stopped || DisableRunStateChange)
            {
                return;
            }
            if (OnStop())
            {
                RunState old = host.CurrentRunState;
                SetCurrentRunState(RunState.Stopped);
                RaisePostStateChangeEvents(new RunStateEventArgs(old, RunState.Stopped));
            }
        }

        private void DoPause()
        {
            if (host.CurrentRunState == RunState.Paused || DisableRunStateChange)
            {
                return;
            }
            if (OnPause())
            {
                RunState old = host.CurrentRunState;
                SetCurrentRunState(RunState.Paused);
                RaisePostStateChangeEvents(new RunStateEventArgs(old, RunState.Paused));
            }
        }

        private void RevaluateCurrentRunStateOnChildren(Visited visited)
        {
            // Meeting the host again on the current path means the child links loop back to it.
            if (visited.PathContains(host))
            {
                throw new RunStateException("Cyclic run-state dependency at: " + host.ToString());
            }
            // Here Path holds only the ancestors, the same list the host is recorded with below,
            // so the host is skipped only when reached again by the same route. In a diamond A→B→D
            // and A→C→D, D is walked once under [A,B] and once under [A,C].
            if (visited.Contains(host, visited.Path))
            {
                return;
            }
            visited.PathPush(host);
            // A child that finishes its walk through RunStateImpl records itself at this path, so
            // the next lookup moves on to the next child.
            IRunState child = GetUnvisitedChild(visited);
            while (child != null)
            {
                child.RevaluateCurrentRunState(visited);
                child = GetUnvisitedChild(visited);
            }
            visited.PathPop();
            visited.Add(host, visited.Path);
        }

        private void ForceCurrentRunStateOnChildren(RunState runState, Visited visited)
        {
            if (visited.PathContains(host))
            {
                throw new RunStateException("Cyclic run-state dependency at: " + host.ToString());
            }
            // The forced state is pushed to each child not yet done at this path.
            visited.PathPush(host);
            IRunState child = GetUnvisitedChild(visited);
            while (child != null)
            {
                child.ForceCurrentRunState(runState, visited);
                child = GetUnvisitedChild(visited);
            }
            visited.PathPop();
            visited.Add(host, visited.Path);
        }

        /// <summary>
        /// Rescans from the first child on each call and returns the first one not recorded at the
        /// current path, or null once all are done.
        /// </summary>
        private IRunState GetUnvisitedChild(Visited visited)
        {
            foreach (IRunState entity in host.RunStateDependencies.Children)
            {
                if (visited.Contains(entity, visited.Path) == false)
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// While set, the host keeps its current state: no transition runs.
        /// </summary>
        public bool DisableRunStateChange { get; set; }

        /// <summary>
        /// Null keeps every call on the caller's thread.
        /// </summary>
        public ISynchronizeInvoke Dispatcher
        {
            get
            {
                return dispatcher;
            }
            set
            {
                dispatcher = value;
            }
        }
        /// <summary>
        /// Each hook may return false to refuse; the state then stays as it was and no event is
        /// raised.
        /// </summary>
        protected abstract bool OnStart();
        protected abstract bool OnStop();
        protected abstract bool OnPause();
        /// <summary>
        /// The Do methods and TrySetRunState read the result back through host.CurrentRunState.
        /// </summary>
        protected abstract void SetCurrentRunState(RunState runState);
        protected abstract void SetDesiredRunState(RunState runState);
        protected abstract void RaisePostStateChangeEvents(RunStateEventArgs e);

        
        private IRunState host;


        private ISynchronizeInvoke dispatcher;

    }
}
