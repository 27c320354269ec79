/*
 * Owns the application's input systems. On start it creates whichever of the DirectInput, XNA and
 * space mouse input systems can be created and registers each under a fixed name. On each
 * simulation tick while started, it updates them and tells them when the top window gains or loses
 * foreground focus. The Keyboard, Mouse, Joystick and SpaceMouse properties return the first
 * device of the matching system. When the window manager reports a new top window, every system is
 * shut down and rebuilt against it, and InputSystemsRecreated is raised. Instances are created and
 * disposed only through ServiceManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Jalnetia.Input;
using Jalnetia.RunStateSystem;
using Jalnetia.Timing;

namespace Jalnetia.Core
{
	[System.CLSCompliant(false)]
	public class PeripheralService : Service, IDisposable, ITimeDependent
	{
		#region Singleton Implementation

		static readonly object s_singletonLock = new object();

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		private PeripheralService() : base ()
		{
			RunStateDependencies.RunStateCombiner = new PeripheralServiceRunStateCombiner();
			RunStateDependencies += Jalnetia.Core.Rendering.RenderService.Instance;
		}
		#endregion

		public static PeripheralService Instance
		{
			get {
				if (Runtime.Instance == null) {
					throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				return (PeripheralService) ServiceManager.Instance.GetService(typeof (PeripheralService));
			}
		}

		public static PeripheralService GetInstance(Runtime runtime)
		{
			if (runtime == null) {
				throw new System.ArgumentNullException("runtime");
			}

			return (PeripheralService) runtime.GetService(typeof (PeripheralService));
		}

		public static bool IsInstanced
		{
			get {
				return ServiceManager.Instance.IsCreated(typeof (PeripheralService));
			}
		}

		public static PeripheralService Create()
		{
			// The lock serialises creation, and the IsCreating check makes a direct call throw
			// unless ServiceManager is creating this type right now.
			lock (s_singletonLock) {
				if (Runtime.Instance == null) {
					throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				if (ServiceManager.Instance.IsCreating (typeof (PeripheralService)) == false) {
					throw new System.InvalidOperationException("Services can only be created by ServiceManager.");
				}

				PeripheralService newPeripheralService = new PeripheralService();
				return newPeripheralService;
			}
		}

		#endregion

		#region Lifecycle

		bool disposed = false;

		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes a repeated Dispose skip Uninitialize, but base.Dispose is
			// still called each time. A managed dispose not started by ServiceManager throws
			// before anything is released.
			if (!disposed) {
				if (disposing) {
					if (ServiceManager.Instance.IsDisposing (typeof (PeripheralService)) == false) {
						throw new System.InvalidOperationException("Services can only be disposed by ServiceManager.");
					}

					Uninitialize();
				}

				disposed = true;
			}

			// Call base class's Dispose method
			base.Dispose(disposing);
		}

		#endregion

		#region Manage Input System

		/// <summary>
		/// Keys are fixed names; GetInputSystem strips any namespace prefix before lookup, so
		/// "Jalnetia.Input.DIInputSystem" and "DIInputSystem" find the same entry.
		/// </summary>
		private Dictionary<string, IInputSystem> myInputSystems = new Dictionary<string, IInputSystem>();

		private bool m_isInitialized = false;
		private SimulationService mySimulationService = null;
		private Jalnetia.Core.Rendering.RenderService myRenderService = null;
		private WindowManagerService myWindowManagerService = null;

		private void Initialize()
		{
			// OnStart calls this on every start. The flag keeps a restart from adding the same
			// keys to myInputSystems again, which Dictionary.Add would reject.
			if (m_isInitialized) {
				return;
			}

			// Get service references
			mySimulationService = SimulationService.Instance;
			myWindowManagerService = WindowManagerService.Instance;
			myRenderService = Jalnetia.Core.Rendering.RenderService.Instance;

			// Start input system
			// Create keyboard with DirectInput
			IntPtr mainWindowHandle = myRenderService.NativeRenderer.GetRenderWindowHandle(1);

			DIInputSystem diinput = DIInputSystem.Create(mySimulationService.Timer);
			// Each Create may return null; that system is then left out of myInputSystems, and the
			// device properties that rely on it return null.
			if (diinput != null) {
				IntPtr handle;
				// Prefers the window manager's top window. Failing that, it takes the process main
				// window, first calling WaitForInputIdle if that handle is still zero, and stores
				// the result back as the top window.
				if (myWindowManagerService.TopWindowHandle != System.IntPtr.Zero) {
					handle = myWindowManagerService.TopWindowHandle;
				} else {
					Process proc = Process.GetCurrentProcess();
					if (proc.MainWindowHandle == System.IntPtr.Zero) {
						proc.WaitForInputIdle();
					}
					handle = proc.MainWindowHandle;
					myWindowManagerService.TopWindowHandle = handle;
				}

				diinput.ParentWindow = handle;
				diinput.Host = this;
				myInputSystems.Add("DIInputSystem", diinput);
			}

			// Create input system with XNAframework
			XNAInputSystem xnainput = XNAInputSystem.Create(mySimulationService.Timer);
			if (xnainput != null) {
				xnainput.Host = this;
				myInputSystems.Add("XNAInputsystem", xnainput);
			}

			// Create spacemouse
			SpaceMouseInputSystem spaceMouse = SpaceMouseInputSystem.Create(mySimulationService.Timer);
			if (spaceMouse != null) {
				spaceMouse.ParentWindow = mainWindowHandle;
				spaceMouse.Host = this;
				myInputSystems.Add("SpaceMouseInputSystem", spaceMouse);
			}

			m_isInitialized = true;

			// These handlers are attached only after the systems are registered and the flag is
			// set, so the TopWindowHandle assignment above cannot reach SetNewWindowHandle through
			// this instance.
			myWindowManagerService.TopWindowHandleChanged += new EventHandler<EventArgs>(myWindowManagerService_TopWindowHandleChanged);
			myWindowManagerService.MainWindow.WindowFullsizeChanged += new EventHandler<WindowFullsizeChangedEventArgs>(MainWindow_WindowFullsizeChanged);
		}

		private void MainWindow_WindowFullsizeChanged(object sender, WindowFullsizeChangedEventArgs e)
		{
			foreach(KeyValuePair<string, IInputSystem> system in myInputSystems) {
				system.Value.SetFullscreen(e.Fullsize);
			}
		}

		private void Uninitialize()
		{
			if (m_isInitialized) {
				m_isInitialized = false;
			}
		}

		public IKeyboardDevice Keyboard
		{
			get {
				IInputSystem inputSystem = GetInputSystem("DIInputSystem");
				if (inputSystem != null) {
					// Returns the first keyboard device of the DirectInput system, or null when
					// nothing is registered under DIInputSystem.
					return ((IKeyboardDevice) inputSystem.GetDevices("keyboard")[0]);
				} else {
					return null;
				}
			}
		}

		public IMouseDevice Mouse
		{
			get {
				IInputSystem inputSystem = GetInputSystem("DIInputSystem");
				if (inputSystem != null) {
					return ((IMouseDevice) inputSystem.GetDevices("mouse")[0]);
				} else {
					return null;
				}
			}
		}

		public IJoystickDevice Joystick
		{
			get {
				IInputSystem inputSystem = GetInputSystem("DIInputSystem");
				if (inputSystem != null) {
					System.Collections.IList joysticks = inputSystem.GetDevices("joystick");
					// Both an empty joystick list and a missing DirectInput system yield null, so
					// callers must test for null.
					if (joysticks.Count == 0) {
						return null;
					}
					return ((IJoystickDevice) joysticks[0]);
				} else {
					return null;
				}
			}
		}

		public ISpaceMouseDevice SpaceMouse
		{
			get {
				IInputSystem inputSystem = GetInputSystem("SpaceMouseInputSystem");
				if (inputSystem != null) {
					System.Collections.IList spaceMice = inputSystem.GetDevices("spacemouse");
					if (spaceMice.Count == 0) {
						return null;
					}
					return ((ISpaceMouseDevice) spaceMice[0]);
				} else {
					return null;
				}
			}
		}

		protected override bool OnStart()
		{
			Initialize();
			SimulationService.Instance.Tick += new EventHandler<TickEventArgs>(this.Tick);
			return base.OnStart();
		}

		protected override bool OnStop()
		{
			SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(this.Tick);
			return base.OnStop();
		}

		protected override bool OnPause()
		{
			SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(this.Tick);
			return base.OnPause();
		}

		public virtual void Tick(object sender, TickEventArgs e)
		{
			Update();
		}

		private void myWindowManagerService_TopWindowHandleChanged(object sender, EventArgs e)
		{
			// The systems are rebuilt before InputSystemsRecreated fires, so its subscribers can
			// already read the new devices. Device references taken earlier came from the systems
			// just shut down.
			SetNewWindowHandle(myWindowManagerService.TopWindowHandle);
			if(InputSystemsRecreated != null) {
				InputSystemsRecreated(this, EventArgs.Empty);
			}
		}

		private void SetNewWindowHandle(IntPtr aHwnd)
		{
			// The service is paused with TryPause while all three systems are shut down through
			// their static Shutdown methods and rebuilt. TryStart runs only after all of them are
			// re-registered. Clearing the dictionary first means the Add calls find no existing
			// keys.
			TryPause();

			DIInputSystem.Shutdown();
			XNAInputSystem.Shutdown();
			SpaceMouseInputSystem.Shutdown();
			myInputSystems.Clear();

			IntPtr mainWindowHandle = myRenderService.NativeRenderer.GetRenderWindowHandle(1);

			DIInputSystem diinput = DIInputSystem.Create(mySimulationService.Timer);
			if (diinput != null) {
				diinput.ParentWindow = aHwnd;
				diinput.Host = this;
				myInputSystems.Add("DIInputSystem", diinput);
			}

			XNAInputSystem xnainput = XNAInputSystem.Create(mySimulationService.Timer);
			if(xnainput != null) {
				xnainput.Host = this;
				myInputSystems.Add("XNAInputsystem", xnainput);
			}

			SpaceMouseInputSystem spaceMouse = SpaceMouseInputSystem.Create(mySimulationService.Timer);
			if(spaceMouse != null) {
				spaceMouse.ParentWindow = mainWindowHandle;
				spaceMouse.Host = this;
				myInputSystems.Add("SpaceMouseInputSystem", spaceMouse);
			}

			TryStart();
		}

		/// <summary>
		/// Holds the focus state seen by the previous Update. It starts true, so if the window is
		/// not in the foreground on the first update, every system gets OnLostFocus.
		/// </summary>
		bool oldFocus = true;
		
		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();

		internal void Update()
		{
			// Can update input if it is running
			if (this.CurrentRunState != RunState.Started) {
				return;
			}

			bool currentFocus;
			// Focus means the Win32 foreground window equals the window manager's top window; any
			// other window, even one of this process, counts as unfocused.
			if (GetForegroundWindow() == myWindowManagerService.TopWindowHandle) {
				currentFocus = true;
			}
			else {
				currentFocus = false;
			}

			foreach (KeyValuePair<string, IInputSystem> system in myInputSystems) {
				system.Value.Update();

				// Only changes are reported: true to false calls OnLostFocus and false to true
				// calls OnSetFocus, each after that system's own Update.
				if (oldFocus == true && currentFocus == false) {
					system.Value.OnLostFocus();
				}
				else if (oldFocus == false && currentFocus == true) {
					system.Value.OnSetFocus();
				}
			}
			oldFocus = currentFocus;
		}

		public event EventHandler<EventArgs> InputSystemsRecreated;

		public IInputSystem GetInputSystem(string aTypeName)
		{
			// Example: "Jalnetia.Input.DIInputSystem" becomes "DIInputSystem". An empty string, or
			// one ending in a dot, becomes "" and throws ArgumentException, while an unregistered
			// name returns null.
			string typeName = GetNameFromType(aTypeName);
			if (typeName == "") {
				throw new ArgumentException("Invalid input system type name.");
			}
			if (myInputSystems.ContainsKey(typeName) == false) {
				return null;
			}
			return myInputSystems[typeName];
		}

		private string GetNameFromType(string typeName)
		{
			// The greedy ".*\." consumes everything up to the last dot, and the empty alternative
			// matches names without one. Group 1 is therefore the text after the last dot, or the
			// whole string; for example, "A.B.C" gives "C".
			Regex nameRegex = new Regex(@"(?:(?:.*\.)|(?:))(.*)");
			return nameRegex.Match(typeName).Groups[1].Value;
		}

		#endregion
	}
}
