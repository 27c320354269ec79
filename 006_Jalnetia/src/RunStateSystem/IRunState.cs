using System;

namespace Jalnetia.RunStateSystem
{
    /// <summary>
    /// Entities that can be running, stopped or paused must be implement this interface.
    /// </summary>
    public interface IRunState
    {
        /// <summary>
        /// Convenience method to start the service.
        /// </summary>
        void Start();

        /// <summary>
        /// Convenience method to stop the service.
        /// </summary>
        void Stop();

        /// <summary>
        /// Conveniece method to pause the service.
        /// </summary>
        void Pause();

        /// <summary>
        /// Sets desired run state to a given value.
        /// </summary>
        void SetRunState(RunState runState);

        /// <summary>
        /// Tries to set desired run state to started.
        /// </summary>
        bool TryStart();

        /// <summary>
        /// Tries to set desired run state to stopped.
        /// </summary>
        bool TryStop();

        /// <summary>
        /// Tries to set desired run state to paused.
        /// </summary>
        bool TryPause();

        /// <summary>
        /// Tries to set desired run state to a given run state.
        /// </summary>
        /// <param name="runState">value to set run state to</param>
        /// <returns><value>true</value> if operation was successfull
        /// <value>false</value> if operation was not successful and desired run state was not changed</returns>
        bool TrySetRunState(RunState runState);

        /// <summary>
        /// Based on desired run state and DAG starts or stops entity.
        /// </summary>
        /// <param name="visited">contains set of <see cref="IRunState"/> objects where recursion should stop</param>
        void RevaluateCurrentRunState(Visited visited);

        /// <summary>
        /// Set this entity current run state to a given value and revaluates dependant entities.
        /// </summary>
        /// <param name="runState">value to set run state to</param>
        /// <param name="visited">contains set of <see cref="IRunState"/> objects where recursion should stop</param>
        void ForceCurrentRunState(RunState runState, Visited visited);

        /// <summary>
        /// Get/Set for <see cref="RunStateDependencies"/> object.
        /// </summary>
        RunStateDependencies RunStateDependencies { get; set; }

        /// <summary>
        /// Get <see cref="CurrentRunState"/> value.
        /// </summary>
        RunState CurrentRunState { get; }

        /// <summary>
        /// Get/Set <see cref="DesiredRunState"/> value.
        /// </summary>
        RunState DesiredRunState { get; set; }

        /// <summary>
        /// Event invoked when run state of object changes.
        /// </summary>
        event EventHandler<RunStateEventArgs> RunStateChanged;

        /// <summary>
        /// Event invoked when service has started.
        /// </summary>
        event EventHandler<RunStateEventArgs> Started;

        /// <summary>
        /// Event is invoked when service has stopped.
        /// </summary>
        event EventHandler<RunStateEventArgs> Stopped;

        /// <summary>
        /// Event is invoked when service has paused.
        /// </summary>
        event EventHandler<RunStateEventArgs> Paused;
    }
}
