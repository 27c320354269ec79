using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

using Jalnetia.RunStateSystem;


namespace Jalnetia.Core
{
  /// <summary>Service Manager</summary>
  /// <description>
  /// This service container handles the life-cycle of platform and end-used
  /// services.  Services are instances that perform a specific task but
  /// do not have a physical presences.  Hardware access classes are also
  /// services, e.g. network services like the name service, and file services
  /// like resource.  Virtual hardware perface devices like virtual joysticks
  /// and io interfaces can also be services.
  /// The ServiceManager is bound to a Runtime, including being once per Runtime
  /// instance.
  /// </description>
  public class ServiceManager : MarshalByRefObject, IDisposable, IRunState
  {
    private bool disposed                        = false;
    private Dictionary<Type, Service> m_services = new Dictionary<Type, Service>();
    private Type m_creatingType                  = null;
    private Type m_disposingType                 = null;

    #region Singleton/Constructor pattern

    private static ServiceManager s_instance        = null;
    private static readonly object s_singletonLock  = new object();
    private static readonly object s_lock           = new object();

    private ServiceManager() { }

    /// <value>Singleton instance.  Creates it when it does not exist yet.</value>
    public static ServiceManager Instance
    {
      get
      {
        // One lock guards both the null check and the construction, so two threads racing here
        // cannot each build and initialize an instance.
        lock (s_singletonLock)
        {
          // singleton pattern
          if (s_instance == null)
          {
            ServiceManager instance = new ServiceManager();
            // Initialize runs inside the lock, before the instance is returned, so no caller sees
            // it without a run-state implementation; if it throws, s_instance stays null.
            instance.Initialize();
            s_instance = instance;
          }
          return s_instance;
        }
      }
    }

    /// <value>Returns true if Instance has been created.</value>
    public static bool IsInstanced
    {
      // Reads the field without taking s_singletonLock, so the answer can be stale while another
      // thread is inside Instance.
      get { return s_instance != null; }
    }

    #endregion

    #region IDisposable pattern

    /// <summary>Dispose the object.</summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>Pushes the object into Dispose Pattern</summary> 
    /// <param name="disposing">If true, deterministically releases resources. If false, then ignore.</param>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          // Stop comes before the services are disposed, so run-state listeners see the manager
          // stopped while its services still exist.
          Stop();

          Uninitialize();

          // Clearing the static field lets the next Instance call build a fresh manager instead of
          // handing out a disposed one.
          s_instance = null;
        }

        disposed = true;
      }
    }

    /// <summary>Destructor</summary>
    ~ServiceManager() // the finalizer
    {
      Dispose(false);
    }

    #endregion

    /// <summary>
    /// Throws when no Runtime exists, so the half-built manager is never stored in s_instance.
    /// Registering the Runtime as a dependency makes its run state feed into this manager's
    /// combined state.
    /// </summary>
    private void Initialize()
    {
      if (Runtime.Instance == null)
        throw new System.InvalidOperationException("The ServiceManager can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");

      runStateImpl = new MyRunStateImpl(this);

      this.RunStateDependencies += Runtime.Instance;
    }

    private void Uninitialize()
    {
      // The enumerator is fetched again after each disposal because DisposeService removes the
      // entry, and continuing with an enumerator over a changed Dictionary throws. The loop ends
      // when the dictionary is empty.
      IDictionaryEnumerator e = (IDictionaryEnumerator)m_services.GetEnumerator();
      while (e.MoveNext())
      {
        // Goes through DisposeService so that s_lock is taken and m_disposingType names the type the
        // service checks for.
        DisposeService((Type)e.Key);
        e = (IDictionaryEnumerator)m_services.GetEnumerator();
      }
    }


    /// <summary>Create service.</summary>
    /// <param name="serviceType">Type</param>
    public void CreateService(Type serviceType)
    {
      // s_lock is static, so every create, dispose and lookup on the manager is serialized
      // process-wide.
      lock (s_lock)
      {
        CreateServiceRaw(serviceType);
      }
    }

    /// <summary>Dispose service.</summary>
    /// <param name="serviceType">Type</param>
    public void DisposeService(Type serviceType)
    {
      lock (s_lock)
      {
        DisposeServiceRaw(serviceType);
      }
    }

    /// <summary>Get service.</summary>
    /// <param name="serviceType">Type</param>
    /// <returns>service</returns>
    public Service GetService(Type serviceType)
    {
      lock (s_lock)
      {
        return GetServiceRaw(serviceType);
      }
    }

    /// <summary>Determines if a type of Service has been created.</summary>
    /// /// <param name="serviceType">Type of service</param>
    /// <returns>true if type is created.</returns>
    public bool IsCreated(System.Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      lock (s_lock)
      {
        return m_services.ContainsKey(serviceType);
      }
    }

    /// <summary>Determines if a type of service is currently being created.</summary>
    /// /// <param name="serviceType">Type of service</param>
    /// <returns>true if type is being created.</returns>
    public bool IsCreating(System.Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      lock (s_lock)
      {
        return m_creatingType == serviceType;
      }
    }

    /// <summary>Determines if a type of service is currently being disposed.</summary>
    /// /// <param name="serviceType">Type of service</param>
    /// <returns>true if type is being disposed.</returns>
    public bool IsDisposing(System.Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      lock (s_lock)
      {
        return m_disposingType == serviceType;
      }
    }

    /// <summary>Determines if the runtime is hosting a service.</summary>
    /// /// <param name="service">Type of service</param>
    /// <returns>true if this type is being hosted.</returns>
    public bool IsHosting(Service service)
    {
      lock (s_lock)
      {
        return IsHostingRaw(service);
      }
    }

    //
    //  private implementations
    //

    private void CreateServiceRaw(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      // make isCreating flag to indicate self to self that creating
      m_creatingType = serviceType;

      // check to see if service has already been created
      if (m_services.ContainsKey(serviceType))
        return;
      
      // Calls a static method named Create with no arguments, public or not. An exception from
      // Create leaves m_creatingType set and nothing added; a type without such a method fails here.
      Service serv = (Service)serviceType.InvokeMember(
        "Create", 
          BindingFlags.Public
        | BindingFlags.NonPublic
        | BindingFlags.Static
        | BindingFlags.InvokeMethod,
        null, null, null);

      // Add follows the invocation so a failed Create never leaves an entry behind.
      m_services.Add(serviceType, serv);
      m_creatingType = null;
    }

    private void DisposeServiceRaw(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      // make isDisposing flag to indicate self to self that disposing
      m_disposingType = serviceType;

      // check to see if service has been created
      if (!m_services.ContainsKey(serviceType))
        return;

      // Dispose runs while the entry is still in the map, so the service stays reachable through
      // GetService during its own teardown.
      m_services[serviceType].Dispose();
      m_services.Remove(serviceType);

      m_disposingType = null;
    }

    private Service GetServiceRaw(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");

      // Lookup creates on demand, so GetService never returns null for a registered type; a failed
      // creation throws instead.
      if (!m_services.ContainsKey(serviceType))
        CreateServiceRaw(serviceType);
      
      return m_services[serviceType];
    }

    /// <summary>Determines if the Service is being hosted by this runtime instance.</summary>
    /// <param name="service">Service to check if hosted</param>
    public bool IsHostingRaw(Service service)
    {
      if (service == null)
        throw new ArgumentNullException("service");

      foreach (Service serv in Instance.m_services.Values)
      {
        // Compares references, so an equal but distinct service instance is not counted as hosted.
        if (serv == service)
          return true;
      }
      
      return false;
    }
	

		#region IRunState Members

    /// <summary>To be implemented in the derived class for extra steps needed
    /// when the override IRunState OnStart is activated.   The return value
    /// needs to be true to return desiredRunState to RunState.Start</summary>
    protected virtual bool OnStart() { return true; }

    /// <summary>To be implemented in the derived class for extra steps needed
    /// when the override IRunState OnStop is activated.   The return value
    /// needs to be true to return desiredRunState to RunState.Stop</summary>
    protected virtual bool OnStop() { return true; }

    /// <summary>To be implemented in the derived class for extra steps needed
    /// when the override IRunState OnPause is activated.   The return value
    /// needs to be true to return desiredRunState to RunState.Pause</summary>
    protected virtual bool OnPause() { return true; }

    /// <summary>
    /// Bridges the shared run-state machinery to this class: the state callbacks and stored states
    /// are forwarded to the protected members and fields of the host.
    /// </summary>
    private class MyRunStateImpl : RunStateImpl
    {
      private ServiceManager host;


      public MyRunStateImpl( ServiceManager host ) : base( host )
      {
        this.host = host;
      }

      public MyRunStateImpl( ServiceManager host,
                             IRunStateCombiner runStateCombiner ) : base( host )
      {
        this.host = host;
        // The combiner decides how the dependencies' states merge into one resultant state.
        this.RunStateDependencies.RunStateCombiner = runStateCombiner;
      }

      protected override bool OnStart() { return host.OnStart(); }

      protected override bool OnStop() { return host.OnStop(); }

      protected override bool OnPause() { return host.OnPause(); }

      protected override void SetCurrentRunState( RunState runState )
      { host.currentRunState = runState; }

      protected override void SetDesiredRunState( RunState runState )
      { host.desiredRunState = runState; }
  
      protected override void RaisePostStateChangeEvents( RunStateEventArgs e )
      {
        // Reads the delegate field once into a local, so a handler removed on another thread
        // cannot null it between the check and the call.
        EventHandler<RunStateEventArgs> eh = host.runStateChanged;

        if ( eh != null )
        {
          // RunStateChanged always fires first; one of the state-specific events follows only when
          // the target state is Start, Stop or Pause.
          eh( host, e );
        }

        switch ( e.toState )
        {
          case RunState.Started:
            eh = host.started;
            if ( eh != null )
            {
              eh( host, e );
            }
            break;

          case RunState.Stopped:
            eh = host.stopped;
            if ( eh != null )
            {
              eh( host, e );
            }
            break;

          case RunState.Paused:
            eh = host.paused;
            if ( eh != null )
            {
              eh( host, e );
            }
            break;
        }

      }
    }

    private MyRunStateImpl runStateImpl;
    /// <summary>
    /// Defaults to Start, so a new manager wants to run until told otherwise.
    /// </summary>
    private RunState desiredRunState = RunState.Started;
    private RunState currentRunState;

    
    /// <summary>The current run state of the object</summary>
    public RunState CurrentRunState
    {
      get { return this.currentRunState; }
    }

    /// <summary>The desired run state of the object.  Used as the internal
    /// container for the run state but can be used without alerting any of
    /// the priority or security locks so caution of its use is advised
    /// unless needed when returning an object to its desiredRunState.</summary>
    public Jalnetia.RunStateSystem.RunState DesiredRunState
    {
      get { return this.desiredRunState; }
      // Setting goes through TrySetRunState, so the assignment can be refused, and the value read
      // back may differ from the one assigned.
      set { TrySetRunState( value ); }
    }

    /// <summary>Lists on RunState Dependencies used in
    /// RevaluateCurrentRunState and SetCurrentRunState.</summary>
    public RunStateDependencies RunStateDependencies
    {
      get { return this.runStateImpl.RunStateDependencies; }
      set { this.runStateImpl.RunStateDependencies = value; }
    }


    private EventHandler<RunStateEventArgs> runStateChanged;

    /// <summary>EventHandler for RunStateEventArgs for RunStateChanged events.</summary>
    public event EventHandler<RunStateEventArgs> RunStateChanged
    {
      // Synchronized locks on the instance, so concurrent subscriptions cannot lose each other's
      // handlers.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this.runStateChanged += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this.runStateChanged -= value; }
    }

    private EventHandler<RunStateEventArgs> started;

    /// <summary>EventHandler for RunStateEventArgs to RunState.Started state events.</summary>
    public event EventHandler<RunStateEventArgs> Started
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this.started += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this.started -= value; }
    }

    private EventHandler<RunStateEventArgs> stopped;

    /// <summary>EventHandler for RunStateEventArgs toState == RunState.Stopped events.</summary>
    public event EventHandler<RunStateEventArgs> Stopped
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this.stopped += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this.stopped -= value; }
    }

    private EventHandler<RunStateEventArgs> paused;

    /// <summary>EventHandler for RunStateEventArgs toState == RunState.Paused events.</summary>
    public event EventHandler<RunStateEventArgs> Paused
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this.paused += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this.paused -= value; }
    }

    /// <summary>Sets the desiredRunState to RunState.Start to be used in
    /// RevaluateCurrentRunState and SetCurrentRunState</summary>
    public void Start() { this.runStateImpl.Start(); }

    /// <summary>Sets the desiredRunState to RunState.Stop to be used in
    /// RevaluateCurrentRunState and SetCurrentRunState</summary>
    public void Stop() { this.runStateImpl.Stop(); }

    /// <summary>Sets the desiredRunState to RunState.Pause to be used in
    /// RevaluateCurrentRunState and SetCurrentRunState</summary>
    public void Pause() { this.runStateImpl.Pause(); }

    /// <summary>Sets the desiredRunState to runState to be used in
    /// RevaluateCurrentRunState and SetCurrentRunState</summary>
    /// <param name="runState">desiredRunState to be set</param>
    public void SetRunState( RunState runState ) { this.runStateImpl.SetRunState( runState ); }
 
    /// <summary>Sets the desiredRunState to RunState.Start.  Unlike Start(),
    /// this method does not force a RevaluateCurrentRunState/SetCurrentRunState
    /// implementation and only returns a bool on whether or not this
    /// call succeeds in setting the desiredRunState as TrySetRunState.  The bool
    /// can be discarded if treated as a Void method.</summary>
    /// <returns>true: desiredRunState was set as was requested</returns>
    public bool TryStart() { return runStateImpl.TryStart(); }

    /// <summary>Sets the desiredRunState to RunState.Stop.  Unlike Stop(),
    /// this method does not force a RevaluateCurrentRunState/SetCurrentRunState
    /// implementation and only returns a bool on whether or not this
    /// call succeeds in setting the desiredRunState as TrySetRunState.  The bool
    /// can be discarded if treated as a Void method.</summary>
    /// <returns>true: desiredRunState was set as was requested</returns>
    public bool TryStop() { return runStateImpl.TryStop(); }

    /// <summary>Sets the desiredRunState to RunState.Pause.  Unlike Pause(),
    /// this method does not force a RevaluateCurrentRunState/SetCurrentRunState
    /// implementation and only returns a bool on whether or not this
    /// call succeeds in setting the desiredRunState as TrySetRunState.  The bool
    /// can be discarded if treated as a Void method.</summary>
    /// <returns>true: desiredRunState was set as was requested</returns>
    public bool TryPause() { return runStateImpl.TryPause(); }

    /// <summary>Sets the desiredRunState to runState.  Unlike SetRunState(),
    /// this method does not force a RevaluateCurrentRunState/SetCurrentRunState
    /// implementation and only returns a bool on whether or not this
    /// call succeeds in setting the desiredRunState as TrySetRunState.  The bool
    /// can be discarded if treated as a Void method.</summary>
    /// <param name="runState">desiredRunState to be set</param>
    /// <returns>true: desiredRunState was set as was requested</returns>
    public bool TrySetRunState( RunState runState ) { return runStateImpl.TrySetRunState( runState ); }
 
    /// <summary>Performs a revaluation of RunStateDependencies entries to evaluate
    /// the desiredRunState of this object using RunStateContainer
    /// 2.RevaluateCurrentRunState method assisted by the RunStateCombiner.
    /// This method only evaluates the currentRunState and does not perform any
    /// methods or actions to actually set the state of the currentRunState
    /// itself.</summary>
    /// <param name="vistited">Provides a visited list to make sure that we
    /// haven't already been here.  If the new object is already in the visited
    /// list it is a circular reference and needs to return to prevent a stack
    /// overlfow.</param>
    public void RevaluateCurrentRunState( Visited vistited )
    { runStateImpl.RevaluateCurrentRunState( vistited ); }

    /// <summary>Forces the currentRunState to the RunState defined without
    /// being affected by desiredRunState.  It then forces an reevaluation
    /// of the desiredRunState from RevaluateCurrentRunState.</summary>
    /// <param name="runState">Run state to set currentRunState to.</param>
    /// <param name="vistited">Provides a visited list to make sure that we
    /// haven't already been here.  If the new object is already in the visited
    /// list it is a circular reference and needs to return to prevent a stack
    /// overlfow.</param>
    public void ForceCurrentRunState( RunState runState, Visited vistited )
    { runStateImpl.ForceCurrentRunState( runState, vistited ); }
		#endregion
	}
}
