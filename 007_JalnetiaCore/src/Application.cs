/*
 * Hosts a Scene and drives it through the Started, Paused and Stopped run states, and lets a
 * keyboard shortcut toggle the main window between full screen and windowed. Start, Stop, Pause
 * and the Try variants forward to a nested RunStateImpl subclass. That subclass calls back into
 * the virtual OnStart, OnStop and OnPause, writes the current and desired state fields, and raises
 * the change events. OnStart validates the scene, ties it to the render graph synchronizer and
 * subscribes to peripheral events, and OnStop and OnPause remove those subscriptions. A combiner
 * holds the application at Stopped unless ApplicationManager is among its dependencies and hosts
 * it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using log4net;

using Jalnetia.Core.Rendering;
using Jalnetia.Input;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Core
{
	public class Application : IDisposable, IRunState, IRemotable, IFullScreen
	{
		/// <summary>
		/// Written only by MyRunStateImpl.SetDesiredRunState; the public DesiredRunState setter
		/// requests a transition instead of assigning here.
		/// </summary>
		private RunState desiredRunState = RunState.Started;
		private Scene m_scene;
		private bool disposed = false;
		private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly ResourceManager s_resources = new ResourceManager("CoreResources", Assembly.GetExecutingAssembly());
		private RemoteObject remoteObject;

		//IRunState Stuff
		private MyRunStateImpl runStateImpl;

		protected Scene InnerScene
		{
			get { return m_scene; }
		}

		/// <summary>
		/// Attach and detach go straight to the scene created in Construct, so both work from
		/// construction onward, whatever the run state.
		/// </summary>
		public void AttachNode(Node node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			m_scene.AttachNode(node);
		}

		public void DetachNode(Node node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			m_scene.DetatchNode(node);
		}

		public void WriteToXMLStream(Stream fs)
		{
			// The serializer is built for the runtime type, so a subclass is written with its own
			// public members, not only Application's.
			XmlSerializer SerializerObj = new XmlSerializer(GetType());
			TextWriter WriteFileStream = new StreamWriter(fs);
			SerializerObj.Serialize(WriteFileStream, this);
			// Closing the StreamWriter flushes it and also closes the caller's stream fs, so fs
			// cannot be written to after this call.
			WriteFileStream.Close();
		}

		#region Windows Specific

		private void Construct()
		{
			// runStateImpl must exist before the next line, because the RunStateDependencies
			// property reads and writes through it and would fail on null.
			runStateImpl = new MyRunStateImpl(this, new ApplicationRunStateCombiner(this));
			// Adding ApplicationManager.Instance as a dependency is what lets
			// ApplicationRunStateCombiner find a manager; without it the combiner returns Stopped.
			RunStateDependencies += ApplicationManager.Instance;

			m_scene = new Scene(this);
		}

		public Application()
		{
			Construct();
			remoteObject = new ApplicationRemoteObject(this);
		}

		/// <summary>
		/// Lets a subclass supply its own remote object in place of the ApplicationRemoteObject
		/// that the public constructor creates.
		/// </summary>
		protected Application(RemoteObject ro)
		{
			Construct();
			remoteObject = ro;
		}

		protected virtual void OnPropertyChanged(string fieldName)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Stop runs only on an explicit Dispose; the finalizer passes false and skips it,
				// so no run-state code runs during finalization.
				if (disposing)
				{
					//Stop the Application before getting rid of it (run any "Stop/Cleanup" code that needs to be executed)
					Stop();
				}

				// Note that this is not thread safe.
				// Another thread could start disposing the object
				// after the managed resources are disposed,
				// but before the disposed flag is set to true.
				// If thread safety is necessary, it must be
				// implemented by the client.

				disposed = true;
			}
		}

		~Application()
		{
			Dispose(false);
		}

		protected virtual bool OnStart()
		{
			// A scene that fails validation is logged and the start is refused by returning false,
			// before any render or input hookup happens.
			ValidationResult r = m_scene.Validate(ValidateTypes.Everything);
			if (!r.Valid)
			{
				s_log.Error(r.ToString());
				return false;
			}

			// start the render graph synchronizer only if we are rendering
			if (RenderService.Instance.CurrentRunState == RunState.Started)
			{
				RenderService.Instance.RenderGraphSynchronizer.Initialize(m_scene, m_scene.Root);
			}

			FullscreenOnStart();
			return true;
		}

		protected virtual bool OnStop()
		{
			// Uninitializes whenever the render service is not Stopped, a wider test than the
			// Started check that OnStart uses before initializing.
			if (RenderService.Instance.CurrentRunState != RunState.Stopped)
			{
				RenderService.Instance.RenderGraphSynchronizer.Uninitialize();
			}

			FullscreenOnStop();
			return true;
		}

		protected virtual bool OnPause()
		{
			FullscreenOnPause();
			return true;
		}

		#endregion

		protected void SetRemoteObject(RemoteObject ro)
		{
			remoteObject = ro;
		}

		public RemoteObject RemoteObject
		{
			get { return remoteObject; }
		}

		#region Implementation of IRunState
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
			get { return m_currentRunState; }
		}

		public RunState DesiredRunState
		{
			get { return desiredRunState; }
			// desiredRunState changes only if the run-state implementation calls
			// SetDesiredRunState during TrySetRunState.
			set { TrySetRunState(value); }
		}

		public RunStateDependencies RunStateDependencies
		{
			get { return runStateImpl.RunStateDependencies; }
			set { runStateImpl.RunStateDependencies = value; }
		}

		/// <summary>
		/// Starts at Stopped and is changed only through MyRunStateImpl.SetCurrentRunState.
		/// </summary>
		private RunState m_currentRunState = RunState.Stopped;
		public event EventHandler<RunStateEventArgs> RunStateChanged;

		public event EventHandler<RunStateEventArgs> Started;
		public event EventHandler<RunStateEventArgs> Stopped;
		public event EventHandler<RunStateEventArgs> Paused;

		/// <summary>
		/// Adapts the shared RunStateImpl machinery to Application: the state-change hooks call the
		/// host's virtual methods so subclasses can override them, and state values are written
		/// back into the host's private fields.
		/// </summary>
		private class MyRunStateImpl : RunStateImpl
		{
			private Application host;

			public MyRunStateImpl(Application host, IRunStateCombiner runStateCombiner)
				: base(host)
			{
				this.host = host;
				RunStateDependencies.RunStateCombiner = runStateCombiner;
				Dispatcher = SimulationService.Instance;
			}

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

			protected override void SetCurrentRunState(RunState runState)
			{
				host.m_currentRunState = runState;
			}

			protected override void SetDesiredRunState(RunState runState)
			{
				host.desiredRunState = runState;
			}

			protected override void RaisePostStateChangeEvents(RunStateEventArgs e)
			{
				EventHandler<RunStateEventArgs> handler;

				// Raise global event for this an any other state changes
				handler = host.RunStateChanged;
				if (handler != null)
				{
					handler(host, e);
				}

				// After the general event, only the event matching the new state is raised; a
				// transition to Paused fires RunStateChanged, then Paused. Any other target state
				// raises nothing further.
				switch (e.toState)
				{
					case RunState.Started:
						handler = host.Started;
						if (handler != null)
						{
							handler(host, e);
						}
						break;
					case RunState.Stopped:
						handler = host.Stopped;
						if (handler != null)
						{
							handler(host, e);
						}
						break;
					case RunState.Paused:
						handler = host.Paused;
						if (handler != null)
						{
							handler(host, e);
						}
						break;
				}
			}
		}
		#endregion

		#region IFullScreen
		public virtual bool IsWindowModeSupported(WindowMode mode)
		{
			return true;
		}

		public virtual void SwitchToWindowMode(WindowMode mode)
		{
			WindowManagerService windowManager = WindowManagerService.Instance;
			View mainWindow = windowManager.MainWindow;

			// Modes other than FullScreen and Window leave the window unchanged.
			if (mode == WindowMode.FullScreen)
			{
				mainWindow.Fullsize = true;
			}
			else if (mode == WindowMode.Window)
			{
				mainWindow.Fullsize = false;
			}
		}

		public virtual WindowMode CurrentWindowMode
		{
			get
			{
				WindowManagerService windowManager = WindowManagerService.Instance;
				View mainWindow = windowManager.MainWindow;

				if (mainWindow.Fullsize)
				{
					return WindowMode.FullScreen;
				}
				else
				{
					return WindowMode.Window;
				}
			}
		}

		public virtual bool IsWindowModeSwitchKeySupported()
		{
			return true;
		}

		private bool m_fullscreenSwitchKeyEnable = true;
		public virtual bool WindowModeSwitchKeyEnable
		{
			get { return m_fullscreenSwitchKeyEnable; }
			set
			{
				m_fullscreenSwitchKeyEnable = value;
			}
		}

		private KeyConstant m_fullscreenSwitchKey = KeyConstant.KP_0;
		public virtual KeyConstant WindowModeSwitchKey
		{
			get { return m_fullscreenSwitchKey; }
			set { m_fullscreenSwitchKey = value; }
		}

		private AcceleratorKeys m_fullscreenSwitchAccelerators = AcceleratorKeys.Ctrl;
		public virtual AcceleratorKeys WindowModeSwitchAcceleratorKey
		{
			get { return m_fullscreenSwitchAccelerators; }
			set { m_fullscreenSwitchAccelerators = value; }
		}

		/// <summary>
		/// Peripheral subscriptions exist only while started; pausing or stopping removes them, so
		/// the switch key does nothing in those states.
		/// </summary>
		private void FullscreenOnStart()
		{
			RegisterEvents();
		}

		private void FullscreenOnPause()
		{
			UnregisterEvents();
		}

		private void FullscreenOnStop()
		{
			UnregisterEvents();
		}

		private void ToggleFullscreen()
		{
			WindowManagerService windowManager = WindowManagerService.Instance;
			View mainWindow = windowManager.MainWindow;
			mainWindow.Fullsize = !mainWindow.Fullsize;
		}

		private void PeripheralService_Keyboard_KeyboardPressEvent(object aSender, MouseKeyboardEventData e)
		{
			// Only allow toggling the fullscreen state if that keyboard event was enabled.
			if (!m_fullscreenSwitchKeyEnable)
			{
				return;
			}

			AcceleratorKeys flags = e.myKeyboardData.myFlags;
			// The key must match and at least one of the configured accelerator flags must be
			// held. With the defaults, Ctrl with KP_0 toggles, while KP_0 pressed without Ctrl is
			// ignored.
			if ((e.myKeyboardData.myKey == this.m_fullscreenSwitchKey) &&
				((flags & this.m_fullscreenSwitchAccelerators) != AcceleratorKeys.None))
			{
				ToggleFullscreen();
			}
		}

		private void PeripheralService_RunStateChanged(object sender, RunStateEventArgs e)
		{
			// Resubscribing after the peripheral service changes state attaches the key handler to
			// whatever keyboard it now exposes; removing first keeps the handlers from being added
			// twice.
			UnregisterEvents();
			RegisterEvents();
		}

		private void PeripheralService_InputSystemsRecreated(object sender, EventArgs e)
		{
			UnregisterEvents();
			RegisterEvents();
		}

		private void RegisterEvents()
		{
			PeripheralService peripheralService = PeripheralService.Instance;
			peripheralService.RunStateChanged += new EventHandler<RunStateEventArgs>(PeripheralService_RunStateChanged);
			peripheralService.InputSystemsRecreated += new EventHandler<EventArgs>(PeripheralService_InputSystemsRecreated);

			//Register for keyboard events
			IKeyboardDevice keyboard = peripheralService.Keyboard;
			if (keyboard != null)
			{
				keyboard.KeyboardPressEvent += new EventHandler<MouseKeyboardEventData>(PeripheralService_Keyboard_KeyboardPressEvent);
			}
		}

		private void UnregisterEvents()
		{
			PeripheralService peripheralService = PeripheralService.Instance;
			// Removal with a new delegate works because delegates to the same method on the same
			// instance compare equal; removing one that was never added does nothing.
			peripheralService.RunStateChanged -= new EventHandler<RunStateEventArgs>(PeripheralService_RunStateChanged);
			peripheralService.InputSystemsRecreated -= new EventHandler<EventArgs>(PeripheralService_InputSystemsRecreated);

			//Unregister from keyboard events
			IKeyboardDevice keyboard = peripheralService.Keyboard;
			if (keyboard != null)
			{
				keyboard.KeyboardPressEvent -= new EventHandler<MouseKeyboardEventData>(PeripheralService_Keyboard_KeyboardPressEvent);
			}
		}
		#endregion
	}

	/// <summary>
	/// Computes the application's run state from its dependencies by folding their current states
	/// with RunStateUtils.Min, starting from Started. That result is used only if an
	/// ApplicationManager was among the dependencies and ApplicationManager.Instance reports that
	/// it hosts this application. Otherwise the answer is Stopped, which also covers an empty
	/// dependency list.
	/// </summary>
	internal class ApplicationRunStateCombiner : IRunStateCombiner
	{
		private Application application;

		public ApplicationRunStateCombiner(Application application)
		{
			this.application = application;
		}

		public RunState Combine(System.Collections.Generic.IEnumerable<IRunState> entities)
		{
			RunState runState = RunState.Started;
			ApplicationManager applicationManager = null;
			foreach (IRunState rs in entities)
			{
				runState = RunStateUtils.Min(runState, rs.CurrentRunState);
				if (rs is ApplicationManager)
				{
					applicationManager = (ApplicationManager)rs;
				}
			}

			if (applicationManager != null && ApplicationManager.Instance.IsHosting(application))
			{
				return runState;
			}
			else
			{
				return RunState.Stopped;
			}
		}
	}
}
