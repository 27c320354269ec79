/*
 * Holds a node's run-state fields and the adapter that connects them to the shared RunStateImpl
 * machinery. MyRunStateImpl is created in Node's constructor and installs a
 * NodeMaxRunStateCombiner on the node's run-state dependencies. It routes the Start, Stop and
 * Pause callbacks to the node's overridable hooks and writes the current and desired states back
 * into the node's fields. After each change it raises the node's events.
 */
using System;
using System.Runtime.CompilerServices;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Core
{
    public abstract partial class Node
    {
        /// <summary>
        /// Initial states: current is Stopped, and desired is Started until Initialize replaces it
        /// with the configured default.
        /// </summary>
        private RunState currentRunState = RunState.Stopped;
        RunState desiredRunState = RunState.Started;

        MyRunStateImpl runStateImpl;

        private class MyRunStateImpl : RunStateImpl
        {
            private Node host;

            /// <summary>
            /// The dispatcher is set only when a Runtime exists at construction time; a node built
            /// without one keeps whatever the base class provides.
            /// </summary>
            public MyRunStateImpl(Node host)
              : base(host)
            {
                this.host = host;
                this.RunStateDependencies.RunStateCombiner = new NodeMaxRunStateCombiner(host);

                if (Runtime.Instance != null)
                {

                    this.Dispatcher = SimulationService.Instance;
                }
            }

            /// <summary>
            /// Each transition hook requires a Runtime instance and throws otherwise; the host's
            /// result is passed back unchanged.
            /// </summary>
            protected override bool OnStart()
            {
                if (Runtime.Instance == null)
                {
                    throw new InvalidOperationException(
                        "It should not be possible to manipulate the runstate of a node when there is no instance of Jalnetia.Core.Runtime in the AppDomain.");
                }
                return host.OnStart();

            }

            protected override bool OnStop()
            {
                if (Runtime.Instance == null)
                {
                    throw new InvalidOperationException(
                        "It should not be possible to manipulate the runstate of a node when there is no instance of Jalnetia.Core.Runtime in the AppDomain.");
                }
                return host.OnStop();

            }

            protected override bool OnPause()
            {
                if (Runtime.Instance == null)
                {
                    throw new InvalidOperationException(
                        "It should not be possible to manipulate the runstate of a node when there is no instance of Jalnetia.Core.Runtime in the AppDomain.");
                }
                return host.OnPause();

            }

            /// <summary>
            /// Apart from the field initializers and Initialize, these two overrides are the only
            /// writers of the host's run-state fields.
            /// </summary>
            protected override void SetCurrentRunState(RunState runState)
            {
                host.currentRunState = runState;
            }

            protected override void SetDesiredRunState(RunState runState)
            {
                host.desiredRunState = runState;
            }

            /// <summary>
            /// Being nested in Node, this class can invoke the host's field-like events directly.
            /// RunStateChanged fires for every change, followed by at most one state-specific event
            /// chosen by e.toState; any other state raises only RunStateChanged.
            /// </summary>
            protected override void RaisePostStateChangeEvents(RunStateEventArgs e)
            {

                if (host.RunStateChanged != null)
                {

                    host.RunStateChanged(host, e);

                }


                switch (e.toState)
                {
                    case RunState.Started:
                        if (host.Started != null)
                        {
                            host.Started(host, e);
                        }

                        break;
                    case RunState.Stopped:
                        if (host.Stopped != null)
                        {

                            host.Stopped(host, e);

                        }
                        break;

                    case RunState.Paused:
                        if (host.Paused != null)
                        {
                            host.Paused(host, e);
                        }
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
