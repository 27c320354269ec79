using System;
using System.Security;
using System.Reflection;
using System.Diagnostics;

using Jalnetia.Deployment;


using Jalnetia.Math;
using Jalnetia.Timing;

using Jalnetia.RunStateSystem;




namespace Jalnetia.Core
{
	/// <summary>
	///		ApplicationManager is responsible for the loading and unloading of a Application.
	///		For clients to the DAL, the Application class will have the needed functionalities.
	/// </summary>
	public class ApplicationManager : MarshalByRefObject, 
								      IDisposable, 
								      IRunState
	{
	#region Dispose/finalization Implementation
		/// <summary>
		/// Set by the first Dispose call; later calls and the finalizer then do nothing.
		/// </summary>
		bool disposed = false;
		
		/// <summary>
		/// Created lazily by Instance and cleared on explicit Dispose, so the next Instance call
		/// builds and initializes a fresh manager.
		/// </summary>
		private static ApplicationManager s_instance = null;
		private static readonly object s_singletonLock = new object();

		/// <summary>
		/// Serializes the string and URI load paths. LoadApplication(Type) does not take this lock,
		/// so loads through it can overlap with locked loads.
		/// </summary>
		private static readonly object s_lock = new object();

		/// <summary>Dispose the allocated resources and exit this application</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>For internal use only</summary>
		/// <param name="disposing">if self disposing, disposing=true, otherwise false</param>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if (disposing)
				{
					// Release managed resources

					Uninitialize();

					// Only the explicit Dispose path clears the singleton. A finalizer run leaves
					// s_instance untouched, although s_instance keeps the object reachable anyway.
					s_instance = null;
				}

				// Release unmanaged resources. If disposing is false,
				// only the following code is executed.

                disposed = true;
			}
		}

		/// <summary>For internal use only</summary>
		~ApplicationManager()
		{
			// Finalizer path: passes false, so the application is not unloaded from here.
			Dispose(false);
		}
#endregion

		private Application m_application = null;

		private ApplicationManager.MyRunStateImpl runStateImpl;
		/// <summary>
		/// Adapts the generic run-state machine to this manager. It forwards the start, stop and
		/// pause checks to the host's virtual methods and writes state changes back into the host's
		/// fields.
		/// </summary>
		class MyRunStateImpl : RunStateImpl
		{
			ApplicationManager host = null;

			public MyRunStateImpl(ApplicationManager host)
				: base(host)
			{
				this.host = host;
			}

			public MyRunStateImpl(ApplicationManager host, IRunStateCombiner runStateCombiner)
				: base(host)
			{
				this.host = host;
				// This overload also installs a combiner on the dependency set. Initialize uses
				// the single-argument constructor, so the shown code never takes this path.
				RunStateDependencies.RunStateCombiner = runStateCombiner;
			}

			protected override bool OnStart ()
			{
 				return host.OnStart();
			}
			
			protected override bool OnStop ()
			{
				return host.OnStop();
			}
			
			protected override bool OnPause ()
			{
				return host.OnPause();
			}
			
			protected override void SetCurrentRunState (RunState runState)
			{
				host.currentRunState = runState;
			}			
			
			protected override void SetDesiredRunState (RunState runState)
			{
				host.desiredRunState = runState;
			}
			
			protected override void RaisePostStateChangeEvents (RunStateEventArgs e)
			{
				// The delegate is copied to a local before the null check, so a handler removed
				// between the check and the call does not cause a null dereference.
				EventHandler<RunStateEventArgs> d = host.RunStateChanged;
				if(d!=null)
				{
					d(host, e);
				}
				// RunStateChanged fires first on every transition. Then at most one state-specific
				// event fires, and any other target state raises nothing more.
				switch(e.toState)
				{
				case RunState.Started:
					d = host.Started; 
					if(d!=null)
					{
						d(host, e);
					}
					break;
				case RunState.Stopped:
					d = host.Stopped; 
					if(d!=null)
					{
						d(host, e);
					}
					break;
				case RunState.Paused:
					d = host.Paused; 
					if(d!=null)
					{
						d(host, e);
					}
					break;
				default:
					break;
				}
				
			}
		}

		RunState currentRunState = RunState.Stopped;


		/// <summary>Get the single instance of ApplicationManager</summary>
		public static ApplicationManager Instance
		{
			get
			{
				lock(s_singletonLock)
				{
					// The check runs inside the lock, so concurrent first callers create and
					// initialize only one manager.
					if(s_instance==null)
					{
						ApplicationManager instance = new ApplicationManager();
						
						// Initialize runs before the instance is returned. If it throws,
						// s_instance stays null and a later call tries again.
						instance.Initialize();
						s_instance = instance;
					}
					
					return s_instance;
				}
			}
		}
		
		/// <summary>
		/// indicates whether the sigelton is already construted
		/// </summary>
		public static bool IsInstanced
		{
			get
			{
				// This is read without s_singletonLock, so it may briefly disagree with a
				// concurrent Instance call.
				return s_instance!=null;
			}
		}

		ApplicationManager ()
		{
		}

		void Initialize()
		{

			// A Runtime must exist first because it is added below as a run-state dependency.
			if(Runtime.Instance==null)
			{
				throw new InvalidOperationException("The ServiceManager can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
			}

			// The impl must exist before the next line, because RunStateDependencies reads and
			// writes through runStateImpl.
			runStateImpl = new MyRunStateImpl(this);

			// Makes this manager's run state depend on the Runtime's run state.
			this.RunStateDependencies += Runtime.Instance;
		}

		void Uninitialize()
		{
			UnloadApplication();
		}
		
		/// <summary>
		/// Starts as STARTED while currentRunState starts as STOPPED, so the manager wants to run
		/// from the outset. The impl writes these fields through SetDesiredRunState and
		/// SetCurrentRunState.
		/// </summary>
		private RunState desiredRunState = RunState.Started;

		/// <summary>
		/// Load an Application type into the current execution context, all subsequent 
		/// invocations will be executed on the application's window thread. If none suitable
		/// constructor is found for the type, then a TypeLoadException is thrown.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If <code>type</code> is <code>null</code></exception>
		/// <exception cref="T:System.TypeLoadException">If <code>type</code> does not derive from base class Jalnetia.Core.Application or the constructor of the Application is invalid</exception>
		/// <param name="type">The type of the application</param>
		/// <returns>The remote object provide an access to the application.</returns>
		public RemoteObject LoadApplication(Type type)
		{
			// Unlike the string and URI overloads, this takes no lock.
			return LoadApplicationRaw(type);
		}
		
		/// <summary>
		/// Load an Application type into the current execution context, all subsequent 
		/// invocations will be executed on the application's window thread. If none suitable
		/// constructor is found for the type, then a TypeLoadException is thrown.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If the method found parameter <code>assemblyName</code> to be <code>null</code> </exception>
		/// <exception cref="T:System.ArgumentException">If the method found parameter <code>assemblyName</code> to be an empty string or the string is not a valid file name for an assembly</exception>
		/// <exception cref="T:System.TypeLoadException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.IO.FileNotFoundException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.NotSupportedException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.BadImageFormatException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.ExecutionEngineException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <param name="assemblyName">The name of the assembly used for loading the application</param>
		/// <returns>The remote object provide an access to the application.</returns>
		public RemoteObject LoadApplication(string assemblyName)
		{
			return LoadApplication(assemblyName, null);
		}
		
		/// <summary>
		/// Load an application from an assembly, the application type will be the first type derived 
		/// from Jalnetia.Core.Application in this assembly. The application constructor must take zero argructment.
		/// If the load is successfull the application can be accessed through property Application.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If the method found parameter <code>assemblyName</code> to be <code>null</code> </exception>
		/// <exception cref="T:System.ArgumentException">If the method found parameter <code>assemblyName</code> to be an empty string or the string is not a valid file name for an assembly</exception>
		/// <exception cref="T:System.TypeLoadException">If <code>typeName</code> is not a type derived from Jalnetia.Core.Application or the constructor of the Application is invalid</exception>		
		/// <exception cref="T:System.IO.FileNotFoundException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.NotSupportedException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.BadImageFormatException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <exception cref="T:System.ExecutionEngineException">see <code>AssemblyLoader.Load(assemblyName)</code></exception>
		/// <param name="assemblyName">The name of the assembly used for loading the application</param>
		/// <param name="typeName">If <code>null</code>, the first type derive from Jalnetia.Core.Application is used for the application type</param>
		/// <returns>The remote object provide an access to the application.</returns>
		public RemoteObject LoadApplication(string assemblyName, string typeName)
		{
			RemoteObject instance;

			// The lock covers the assembly load, the type lookup and the instantiation, so two
			// loads cannot interleave their writes to m_application.
			lock(s_lock)
			{

				instance = LoadApplicationRaw(assemblyName, typeName);

			}
			return instance;
		}
		
		/// <summary>
		/// Load an application from a URI assembly, the application type will be the first type derived 
		/// from Jalnetia.Core.Application in this assembly. The application constructor must take zero argructment.
		/// If the load is successfull the application can be accessed through property Application.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If the method found parameter <code>uri</code> to be <code>null</code> </exception>
		/// <exception cref="T:System.TypeLoadException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.IO.FileNotFoundException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.NotSupportedException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.BadImageFormatException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.AppDomainUnloadedException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.ExecutionEngineException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <param name="uri">The URI of the assembly file used for loading the application</param>
		/// <returns>The remote object provide an access to the application.</returns>
		public RemoteObject LoadApplicationFrom(Uri uri)
		{
			return LoadApplicationFrom(uri, null);
		}
		
		/// <summary>
		/// Load an application from an assembly, the application type is specified by <code>typeName</code> parameter. 
		/// The application constructor must take zero argructment.
		/// If the load is successfull the application can be accessed through property Application.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">If the method found parameter <code>uri</code> to be <code>null</code> </exception>
		/// <exception cref="T:System.TypeLoadException">If <code>typeName</code> is not a type derived from Jalnetia.Core.Application or the constructor of the Application is invalid</exception>		
		/// <exception cref="T:System.TypeLoadException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.IO.FileNotFoundException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.NotSupportedException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.BadImageFormatException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.AppDomainUnloadedException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <exception cref="T:System.ExecutionEngineException">see <code>AssemblyLoader.LoadFrom(uri)</code></exception>
		/// <param name="uri">The URI of the assembly file used for loading the application</param>
		/// <param name="typeName">If <code>null</code>, the first type derive from Jalnetia.Core.Application is used for the application type</param>
		/// <returns>The remote object provide an access to the application.</returns>
		public RemoteObject LoadApplicationFrom(Uri uri, string typeName)
		{
			RemoteObject instance;

			lock(s_lock)
			{
				instance = LoadApplicationFromRaw(uri, typeName);

			}
			return instance;
		}

		/// <summary>
		/// Unload the applicaion.
		/// </summary>
		public void UnloadApplication()
		{
            // Does nothing when no application is loaded, so repeated calls and calls from Dispose
            // are harmless.
            if(m_application!=null)
            {
				// Disposal is marshalled onto the simulation service's thread when the caller is
				// on another thread, so the application is torn down on the thread it runs on.
				if(SimulationService.Instance.InvokeRequired)
				{
					SimulationService.Instance.Invoke(new VoidArg0Delegate(m_application.Dispose), new object[0]);
				}
				else
				{
					m_application.Dispose();
				}

                // Cleared only after Dispose returns. If Dispose throws, the reference stays set.
                m_application = null;
            }
		}

		/// <summary>
		/// Get the Application instances for this application domain. 
		/// </summary>
		public Application Application
		{
			get
			{
				return m_application;
			}
			// Replaces the hosted application without disposing the old one.
			set
			{
				m_application = value;
			}
		}

		/// <summary>
		/// Check if an Application is the current hosting application. 
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">if parameter <code>application</code> is null</exception> 
		/// <returns>If parameter <c>application</c> is currently being hosted</returns>
		public bool IsHosting(Application application)
		{
			if(application==null)
			{
				throw new ArgumentNullException("application");
			}

			// The casts force a reference comparison, so an overloaded == on Application cannot
			// affect the result.
			if((object)application == (object)m_application)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets a lifetime service object to control the lifetime policy for this instance. 
		/// This method ensures this instance stays alive indefinitely until Dal.Core.ApplicationManager.Dispose is called. 
		/// </summary>
		public override object InitializeLifetimeService()
        {
            // A null lease means the remoting infrastructure never expires this object while
            // remote clients hold it.
            return null;
        }

		private RemoteObject LoadApplicationRaw(string assemblyName, string typeName)
		{
			if(assemblyName == null)
			{
				throw new ArgumentNullException("assemblyName");
			}

			// Only the exact empty string is rejected here. Whitespace-only names reach
			// AssemblyLoader.
			if(assemblyName=="")
			{
				throw new ArgumentException("assemblyName not defined");
			}			
			
			Assembly assembly = AssemblyLoader.Instance.Load(assemblyName);
			
			return LoadApplicationRaw(assembly, typeName);
		}

		private RemoteObject LoadApplicationFromRaw(Uri uri, string typeName)
		{
			if(uri==null)
			{
				throw new ArgumentNullException("uri");
			}
			
			Assembly assembly = AssemblyLoader.Instance.LoadFrom(uri);
			return LoadApplicationRaw(assembly, typeName);
		}

		private RemoteObject LoadApplicationRaw(Assembly assembly, string typeName)
		{
			Type type=null;
			// A null or empty typeName both select the first Application-derived type that
			// TypeLoader finds.
			if(typeName==null || typeName=="")
			{
				type = TypeLoader.FindTypeDerivedFrom(typeof(Application), assembly);
				if(type==null)
				{
					throw new TypeLoadException("Could not find any application type derived from Jalnetia.Core.Application, assembly: " + assembly.FullName);
				}
				
			}
			else
			{
				// assembly.GetType with one argument returns null rather than throwing when the
				// name is not found, hence the explicit check.
				type = assembly.GetType(typeName);
				if(type==null)
				{
					throw new TypeLoadException(string.Format("Could not the application type in the assembly: {0}, {1}", typeName, assembly.FullName));
				}
			}

			return LoadApplicationRaw(type);

		}

		private RemoteObject LoadApplicationRaw(Type type)
		{
			if(type==null)
			{
				throw new ArgumentNullException("type");
			}
			// Needs a public parameterless constructor. A previously loaded application is
			// unloaded first.
			if(!typeof(Application).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes)==null)
			{
				throw new TypeLoadException("The type is not a Jalnetia.Core.Application with a public parameterless constructor: " + type.FullName);
			}
			UnloadApplication();
			m_application = (Application)Activator.CreateInstance(type);
			// Settles the new application's run state right after construction, starting from an
			// empty visited set.
			m_application.RevaluateCurrentRunState(new Visited());

			return m_application.RemoteObject;
		}
		
		public void Start()
		{
			runStateImpl.Start();
		}

		public void Stop()
		{
			runStateImpl.Stop();
		}

		public void Pause()
		{
			runStateImpl.Pause();
		}

		public void SetRunState(RunState runState)
		{
			runStateImpl.SetRunState(runState);
		}

		public bool TryStart()
		{
			return runStateImpl.TryStart();
		}

		public bool TryStop()
		{
			return runStateImpl.TryStop();
		}

		public bool TryPause()
		{
			return runStateImpl.TryPause();
		}

		public bool TrySetRunState(RunState runState)
		{
			return runStateImpl.TrySetRunState(runState);
		}

		public void RevaluateCurrentRunState(Visited vistited)
		{
			runStateImpl.RevaluateCurrentRunState(vistited);
		}

		public void ForceCurrentRunState(RunState runState, Visited vistited)
		{
			runStateImpl.ForceCurrentRunState(runState, vistited);
		}

		public RunState CurrentRunState
		{
			get
			{
				return currentRunState;
			}
		}

		public RunState DesiredRunState
		{
			get
			{
				return desiredRunState;
			}
			set
			{
				// Assigning tries the change and silently ignores a refusal, so the value read
				// back may differ from the value assigned.
				TrySetRunState(value);
			}
		}

		public RunStateDependencies RunStateDependencies
		{
			get
			{
				return runStateImpl.RunStateDependencies;
			}
			set
			{
				runStateImpl.RunStateDependencies=value;
			}
		}


		#region Events 

		public event EventHandler<RunStateEventArgs> RunStateChanged;

		public event EventHandler<RunStateEventArgs> Started;
		
		public event EventHandler<RunStateEventArgs> Stopped;
		
		public event EventHandler<RunStateEventArgs> Paused;


		#endregion

		protected virtual bool OnStart()
		{
        	// These hooks assume the impl has not disabled run-state changes. The asserts only run
        	// in debug builds.
        	Debug.Assert(!runStateImpl.DisableRunStateChange);
			return true;
		}
		
		protected virtual bool OnStop()
		{
        	Debug.Assert(!runStateImpl.DisableRunStateChange);
			return true;
		}
		
		protected virtual bool OnPause()
		{
        	Debug.Assert(!runStateImpl.DisableRunStateChange);
			return true;
		}
	}
}
