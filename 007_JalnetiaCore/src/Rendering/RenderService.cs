/*
 * Runs a dedicated render thread that owns the native renderer and draws frames in response to
 * simulation ticks. A caller on the simulation thread sets m_renderSync and blocks on
 * m_renderSyncCompleted until the render thread has synchronized the scene graph into the
 * renderer; synchronous callers also wait on m_renderComplete for the drawn frame. The render
 * thread waits on shutdown, sync and invoke events plus window messages, and runs delegates queued
 * through ISynchronizeInvoke. For each frame it decides whether a full render is needed from paint
 * requests, window changes, sync diagnostics and the lazy-render setting. Thread start and stop
 * follow the service run state, and instances are created and disposed only through
 * ServiceManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

using Jalnetia.Configuration;
using Jalnetia.Math;
using Jalnetia.RunStateSystem;
using Jalnetia.Timing;
using Sanford.Threading;

using Jalnetia.Graphics;
using log4net;

namespace Jalnetia.Core.Rendering
{
	// Render Service ....
	[CLSCompliant (false)]
	public class RenderService : Service, ISynchronizeInvoke
	{
		#region Constructors

		/// <summary>
		/// The private constructor forces construction through Create, which ServiceManager calls.
		/// </summary>
		private RenderService ()
		{
		}

		#region Singleton

		private static readonly object s_singletonLock = new object ();

		// static so that we can get it without instance

		public static RenderService Instance
		{
			get
			{
				if (Runtime.Instance == null)
				{
					throw new InvalidOperationException ("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}
				// Resolves through the global ServiceManager, so a Runtime must already exist.
				return (RenderService) ServiceManager.Instance.GetService (typeof (RenderService));
			}
		}

		public static RenderService GetInstance (Runtime runtime)
		{
			if (runtime == null)
			{
				throw new ArgumentNullException ("runtime");
			}
			// Resolves from the given runtime instead of the global one.
			return (RenderService) runtime.GetService (typeof (RenderService));
		}

		public static bool IsInstanced
		{
			get
			{
				return ServiceManager.Instance.IsCreated (typeof (RenderService));
			}
		}

		/// <summary>
		/// Creates singleton instance.
		/// </summary>
		/// <remarks>
		/// Should be called inside the constructor of ServiceManager only.
		/// </remarks>
		/// <returns>The new instance, which needs to added to inside the instance filed of the ServiceManager class.</returns>
		public static RenderService Create ()
		{
			// The lock serializes creation. The native renderer and render thread are not made
			// here; StartRenderThread creates them when the service first starts.
			lock (s_singletonLock)
			{
				if (Runtime.Instance == null)
				{
					throw new InvalidOperationException ("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}
				if (!ServiceManager.Instance.IsCreating (typeof (RenderService)))
				{
					throw new InvalidOperationException ("Services can only be created by ServiceManager.");
				}

				RenderService instance;
				instance = new RenderService ();
				instance.Initialize ();
				return instance;
			}
		}

		#endregion

		#endregion

		#region Destructor, Dispose, IDisposable

		private bool disposed;

		/// <name>DisposePattern</name>
		protected override void Dispose (bool disposing)
		{
			// Disposing from managed code is rejected unless ServiceManager is disposing this
			// type, and Uninitialize runs only on that path. base.Dispose is called on every call,
			// including repeated ones.
			if (!disposed)
			{
				if (disposing)
				{
					if (!ServiceManager.Instance.IsDisposing (typeof (RenderService)))
					{
						throw new InvalidOperationException ("Services can only be disposed by ServiceManager.");
					}
					Uninitialize ();
				}
				disposed = true;
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Underlying Platform's Initialization and Uninitialization
		// non-reference mgmt resources that encapsulated by this class

		private void Initialize ()
		{
		}

		/// <summary>
		/// The render thread is joined first, so the events it waits on are closed only after it
		/// has exited.
		/// </summary>
		private void Uninitialize ()
		{
			// Close the render thread
			if (m_renderThread != null)
			{
				CloseRenderThread ();
				m_renderSync.Close ();
				m_renderSyncCompleted.Close ();
				m_renderInitialized.Close ();
				m_shutDownEvent.Close ();
				m_renderComplete.Close ();
			}
		}
		#endregion
		#region RunState Handling

		protected override bool OnStart ()
		{
			// Coming from Paused, the thread already runs because OnPause started it, so it is
			// only started from Stopped.
			if (CurrentRunState == RunState.Stopped)
			{
				StartRenderThread ();
			}
			// EventPriority.Low orders this handler relative to other Tick subscribers. Rendering
			// then runs on every simulation tick while running.
			SimulationService.Instance.Tick += new PriorityEventHandler (new EventHandler<TickEventArgs> (Tick), EventPriority.Low);
			return base.OnStart ();
		}

		protected override bool OnStop ()
		{
			// Unsubscribing before closing the thread stops ticks from requesting further frames.
			SimulationService.Instance.Tick -= new EventHandler<TickEventArgs> (Tick);
			CloseRenderThread ();
			return base.OnStop ();
		}

		protected override bool OnPause ()
		{
			// Pausing from Stopped still brings up the thread and renderer but drops the tick
			// subscription. Render then returns early because the state is not Started, while
			// RenderSynchrounously and SynchronizeGraphs keep working because RenderOneFrame
			// rejects only Stopped.
			if (CurrentRunState == RunState.Stopped)
			{
				StartRenderThread ();
			}
			SimulationService.Instance.Tick -= new EventHandler<TickEventArgs> (Tick);
			return base.OnPause ();
		}
		#endregion

		#region Main Loop

		public void Render ()
		{
			SimulationService ss = SimulationService.Instance;
			if (ss == null)
			{
				return;
			}
			if (ss.InvokeRequired)
			{
				// Invoke blocks until the re-entrant call has run on the simulation thread, so
				// frame requests are issued only from there.
				ss.Invoke (new VoidArg1Delegate<RenderService> ((rs) => rs.Render ()), this);
				return;
			}

			#region Pre-condition

			CheckThreadInvariant ();
			lock (m_mainLockObject) {
				// Unlike the other entry points, this one also skips Paused, since only Started
				// passes.
				if (CurrentRunState != RunState.Started)
					return;
				if (m_renderThread == null)
					return;
			}

			#endregion

			// With Normal, the render thread decides from its own state whether to draw.
			RenderOneFrame (false, RenderService.RenderOptions.Normal, Handle.Null);
		}

		public void RenderSynchrounously ()
		{
			SimulationService ss = SimulationService.Instance;
			if (ss == null)
			{
				return;
			}
			if (ss.InvokeRequired)
			{
				ss.Invoke (new VoidArg1Delegate<RenderService> ((rs) => rs.RenderSynchrounously ()), this);
				return;
			}

			#region Pre-condition

			CheckThreadInvariant ();
			#endregion

			// Forces the frame and blocks until it has been drawn, not merely synchronized.
			RenderOneFrame (true, RenderService.RenderOptions.ForceRender, Handle.Null);
		}

		public void SynchronizeGraphs ()
		{
			SimulationService ss = SimulationService.Instance;
			if (ss == null)
			{
				return;
			}
			if (ss.InvokeRequired)
			{
				ss.Invoke (new VoidArg1Delegate<RenderService> ((rs) => rs.SynchronizeGraphs ()), this);
				return;
			}

			#region Pre-condition

			CheckThreadInvariant ();
			#endregion

			// Synchronizes the graph into the renderer and skips drawing for that frame.
			RenderOneFrame (false, RenderService.RenderOptions.SyncOnly, Handle.Null);
		}


		public void WaitBackgroundJobs ()
		{
			// The main lock keeps StartRenderThread from replacing the renderer during the call.
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("No native renderer.");
				nativeRenderer.WaitBackgroundJobs ();
			}
		}

		void CheckThreadInvariant ()
		{
		}
		#endregion

		#region Access to renderer

		public Sphere GetGeometryBoundingSphere (Handle node)
		{
			Sphere result;
			// Like the accessors below, this holds the main lock and rewraps
			// NativeRendererException as InvalidOperationException, keeping the original as the
			// inner exception.
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot get bounding sphere, no native renderer");
				try {
					result = nativeRenderer.GetGeometryBoundingSphere (node);
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to get bounding sphere", ex);
				}
			}
			return result;
		}

		public Box GetGeometryBoundingBox (Handle node)
		{
			Box result;
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot get bounding box, no native renderer");
				try {
					result = nativeRenderer.GetGeometryBoundingBox (node);
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to get bounding box", ex);
				}
			}
			return result;
		}

		public Sphere GetGroupBoundingSphere (Handle node)
		{
			Sphere result;
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot get bounding sphere, no native renderer");
				try {
					result = nativeRenderer.GetNodeBoundingSphere (node);
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to get bounding sphere", ex);
				}
			}
			return result;
		}

		public Box ComputeHierarchyBoundingBox (Handle node)
		{
			Box result;
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot compute hierarchy bounding box, no native renderer");
				try {
					result = nativeRenderer.ComputeHierarchyBoundingBox (node);
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to compute hierarchy bounding box", ex);
				}
			}
			return result;
		}

		public Box ComputeHierarchyBoundingBox (Handle node, Matrix4 m)
		{
			Box result;
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot compute hierarchy bounding box, no native renderer");
				try {
					result = nativeRenderer.ComputeHierarchyBoundingBox (node, m);
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to compute hierarchy bounding box", ex);
				}
			}
			return result;
		}

		public Box ComputeHierarchyBoundingBox (Handle node, string[] excludeManagedByList)
		{
			Box result;
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot compute hierarchy bounding box, no native renderer");
				try {
					// The exclusion names are joined with semicolons, so {"a", "b"} becomes "a;b".
					string exclude = string.Join(";", excludeManagedByList);
					result = nativeRenderer.ComputeHierarchyBoundingBox (node, exclude);
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to compute hierarchy bounding box", ex);
				}
			}
			return result;
		}

		/// <summary>
		/// Each list is a path from the root to a node. All entries but the last give the world
		/// matrix, and the last node's hierarchy box is computed in that space and united into the
		/// result. For example, [root, group, shape] uses the matrix of [root, group] for shape's
		/// box, and a one-entry path uses Identity. Empty paths are skipped, and an empty selection
		/// returns null.
		/// </summary>
		public Box ComputeBoundingBox (ICollection<List<Jalnetia.Core.Node>> selection)
		{
			Box result;
			lock (m_mainLockObject) {
				if (nativeRenderer == null)
					throw new InvalidOperationException ("Cannot compute bounding box, no native renderer");
				try {
					result = null;
					foreach (List<Jalnetia.Core.Node> nodePath in selection) {
						if (nodePath.Count > 0) {
							List<Jalnetia.Core.Node> pathToWorldSpace = new List<Jalnetia.Core.Node>(nodePath);
							pathToWorldSpace.RemoveAt (pathToWorldSpace.Count - 1);
							Matrix4 m;
							if (pathToWorldSpace.Count > 0) {
								m = Scene.WorldMatrixFromNodePath (pathToWorldSpace);
							} else {
								// Pathe of size 1, just root
								m = Matrix4.Identity;
							}
							Jalnetia.Core.Node node = nodePath[nodePath.Count-1];
							Box box = nativeRenderer.ComputeHierarchyBoundingBox (node.Handle, m);
							// A null first box leaves the result null, and the next non-null box
							// then becomes the result.
							if (result == null) {
								result = box;
							} else if (box != null) {
								result = Box.Union (result, box);
							}
						}
					}
				} catch (NativeRendererException ex) {
					throw new InvalidOperationException ("Failed to compute bounding box", ex);
				}
			}
			return result;
		}

		public void ScreenDump (string aFileName)
		{
			// A forced render is flagged both before and after the dump, so those frames are drawn
			// even when lazy rendering would skip them.
			ForceNextRender ();
			NativeRenderer.ScreenDump (aFileName);
			ForceNextRender ();
		}

		public bool CheckScreenDump ()
		{
			return NativeRenderer.CheckScreenDump ();
		}

		public Jalnetia.Graphics.RawImage ReadRenderTexture (Jalnetia.Core.Node renderTexture)
		{
			if (renderTexture == null)
				throw new ArgumentNullException ("renderTexture");
			// An invalid node ID yields null instead of an exception; other exceptions propagate.
			try {
				return NativeRenderer.ReadRenderTexture (renderTexture.Handle);
			} catch (InvalidNodeIDSceneGraphNativeRendererException) {
			}
			return null;
		}

		public Jalnetia.Graphics.RawImage ReadImageResource (Handle image)
		{
			try {
				return NativeRenderer.ReadImageResource (image);
			} catch (InvalidNodeIDSceneGraphNativeRendererException) {
			}
			return null;
		}

		public void GetFullsizeRect (out int left, out int right, out int top, out int bottom)
		{
			WindowManagerService windowManager = WindowManagerService.Instance;
			IWindow mainWindow = windowManager.MainWindow;
			uint windowId = mainWindow.WindowID;
			// The rectangle is always queried for the main window's ID.
			NativeRenderer.GetFullsizeRect (windowId, out left, out right, out top, out bottom);
		}

		public float GetGLVersion ()
		{
			WindowManagerService windowManager = WindowManagerService.Instance;
			IWindow mainWindow = windowManager.MainWindow;
			uint windowId = mainWindow.WindowID;
			// Capabilities are read for the main window, as in GetGLSLLanguageVersion.
			return NativeRenderer.GetGLCapabilities (windowId).glVersion;
		}

		public float GetGLSLLanguageVersion ()
		{
			WindowManagerService windowManager = WindowManagerService.Instance;
			IWindow mainWindow = windowManager.MainWindow;
			uint windowId = mainWindow.WindowID;
			return NativeRenderer.GetGLCapabilities (windowId).glslLanguageVersion;
		}


		/// <summary>
		/// Gets the current NativeRenderer instance in use by the class.
		/// </summary>
		public NativeRenderer NativeRenderer
		{
			get
			{
				return nativeRenderer;
			}
		}

		/// <summary>
		/// RenderGraphSynchronizer is the managed code interface to the underlying scene graph
		/// and renderer. It has a reference to the graph synchronizer, message queue manager,
		/// and more. Whenever a scene is updated with a set of updates, the RenderGraphSynchronizer
		/// knows how to sync those updates.
		/// </summary>
		public RenderGraphSynchronizer RenderGraphSynchronizer
		{
			get
			{
				return renderGraphSynchronizer;
			}
			set
			{
				renderGraphSynchronizer = value;
			}
		}

		/// <summary>
		/// Check if rendering is lazy (off when only advancing animations or paging geometry).
		/// </summary>
		public bool LazyRender
		{
			get { return m_lazyRender; }
			set { m_lazyRender = value; }
		}

		/// <summary>
		/// Force next frame to be rendered.
		/// </summary>
		public void ForceNextRender ()
		{
			m_forceNextRender = true;
		}

		// Invokes each member of the delegate, posting if the target is a Node.
		private void InvokeDelegateList (Delegate[] invokeList, EventArgs e)
		{
			// Handlers whose target is a Node are posted asynchronously to the simulation thread.
			// Others run synchronously on the calling thread, which is the render thread for both
			// events, and DynamicInvoke wraps their exceptions in TargetInvocationException.
			foreach (Delegate method in invokeList) {
				if (method.Target is Node) {
					SimulationService.Instance.BeginInvoke (method, this, e);
				} else {
					method.DynamicInvoke (this, e);
				}
			}
		}

		public event EventHandler<EventArgs> PreRender;

		protected virtual void OnPreRender (EventArgs e)
		{
			if (PreRender != null) {
				InvokeDelegateList (PreRender.GetInvocationList (), e);
			}
		}

		public event EventHandler<EventArgs> RenderComplete;

		protected virtual void OnRenderComplete (EventArgs e)
		{
			if (RenderComplete != null) {
				InvokeDelegateList (RenderComplete.GetInvocationList (), e);
			}
		}
		#endregion

		#region Private implementation

		/// <summary>
		/// m_mainLockObject guards run-state checks and renderer and thread creation, while
		/// m_renderLock serializes frame requests against shutdown. CloseRenderThread nests them
		/// main-then-render, and RenderOneFrame takes them one after the other, never in reverse.
		/// </summary>
		private object m_renderLock = new object ();
		private object m_mainLockObject = new object ();

		/// <summary>
		/// m_renderSync wakes the render thread, m_renderSyncCompleted answers once synchronization
		/// is done, and m_renderComplete marks a drawn frame. The two manual-reset events stay set
		/// until StartRenderThread or CloseRenderThread resets them.
		/// </summary>
		private AutoResetEvent m_renderSync = new AutoResetEvent (false);
		private AutoResetEvent m_renderSyncCompleted = new AutoResetEvent (false);
		private AutoResetEvent m_renderComplete = new AutoResetEvent (false);
		private ManualResetEvent m_renderInitialized = new ManualResetEvent (false);
		private ManualResetEvent m_shutDownEvent = new ManualResetEvent (false);

		/// <summary>
		/// Both are created on the render thread in renderLoop and cleared when it exits, so the
		/// ISynchronizeInvoke members need a running render thread.
		/// </summary>
		private DelegateQueue delegateQueue;
		private AutoResetEvent threadInvokeEvent;

		private NativeRenderer nativeRenderer;

		private Thread m_renderThread;

		/* MANAGED WRAPPER TO JalneTia's GRAPH IMPLEMENTATION */
		private RenderGraphSynchronizer renderGraphSynchronizer = null;

		/* IF SET, FORCES RENDER PASS */
		private bool m_forceNextRender = false;

		/* IF SET, DON'T RENDER ON NEXT FRAME, JUST SYNC */
		private bool m_syncOnlyNextFrame = false;

		/* EXTRA SETTINGS */
		private bool m_lazyRender = true;

		/// <summary>
		/// Called for every simulation tick while the service is subscribed.
		/// </summary>
		private void Tick (object sender, TickEventArgs e)
		{
			Render ();
		}

		private void renderLoop ()
		{
			// Make a delegate queue for this thread.
			try {
				delegateQueue = new DelegateQueue (Thread.CurrentThread);
				threadInvokeEvent = new AutoResetEvent (false);
				// Shutdown comes first because MsgWaitForMultipleObjects reports the lowest
				// signalled index, so a shutdown request wins over pending sync or invoke signals.
				WaitHandle[] eventList = new WaitHandle[] {
					m_shutDownEvent,
					m_renderSync,
					threadInvokeEvent
				};
				MsgWaitForMultibleObjects waitHandle = new MsgWaitForMultibleObjects (eventList);

				setupRendering ();
				WindowManagerService windowManager = WindowManagerService.Instance;
				windowManager.MainWindow.InitializeWindows ();
				// This releases StartRenderThread, which waits until the renderer and windows are
				// initialized.
				m_renderInitialized.Set ();

				#region Event Handling Loop

				// sameCount counts consecutive idle frames, and the last* values remember the
				// window state to detect changes between frames.
				int sameCount = 0;
				uint lastWindowId = 0;
				int lastWidth = 0, lastHeight = 0;
				bool lastFullsize = false;
				uint lastVisualAge = 0;

				bool loopRunning = true;

				while (loopRunning) {

					// Waits without timeout for any event or any window input; the result is the
					// index of the signalled event, or the event count when input arrived.
					uint handleSignalled = waitHandle.Wait();
					if (handleSignalled == MsgWaitForMultibleObjects.WAIT_FAILED) {
						throw new Exception();
					} else if (handleSignalled == eventList.Length) {
						// A result equal to the handle count means window messages are queued, and
						// they are pumped for the main window.
						nativeRenderer.ProcessMessages (windowManager.MainWindow.WindowID);
					} else  {
						if (eventList[handleSignalled] == m_shutDownEvent)
						{
							// Exit loop
							break;
						}
						else if (eventList[handleSignalled] == threadInvokeEvent) {
							delegateQueue.ProcessQueue();
						}
						else if (eventList[handleSignalled] == m_renderSync) {
							// Resetting before the frame clears a signal left by an earlier frame,
							// so a synchronous waiter is released only by this frame.
							m_renderComplete.Reset();
							OnPreRender(new EventArgs());

							renderGraphSynchronizer.SynchronizerDiagnostics.ResetCounters();
							renderGraphSynchronizer.ResetPropertiesSyncedCount();
							double renderTime = SimulationService.Instance.Clock.Time;
							// The flags are copied before they are cleared below, so this frame
							// acts on the values set by its requester.
							bool renderRequired = m_forceNextRender;
							bool syncOnly = m_syncOnlyNextFrame;
							IWindow window = windowManager.MainWindow;
							uint windowId = window.WindowID;
							renderRequired = renderRequired || nativeRenderer.GetPaintRequest(windowId);

							// Test visual age to avoid sync and render unnecessarily
							// some time it is not viable with flat scene graph
							uint visualAge = (renderGraphSynchronizer.Scene != null) ? renderGraphSynchronizer.Scene.VisualAge : 0;
							if (renderRequired || renderGraphSynchronizer.Scene == null || visualAge > lastVisualAge)
							{
								lastVisualAge = visualAge;
								renderGraphSynchronizer.Synchronize();
							}

							// The requester is released after synchronization but before drawing,
							// so Render does not wait for the draw.
							m_renderSyncCompleted.Set();
							m_forceNextRender = false;
							m_syncOnlyNextFrame = false;

							if (syncOnly) {
								// Do nothing.
							} else {
								int width = window.Width;
								int height = window.Height;
								bool fullsize = ((View) window).Fullsize;
								// A change in size, window or fullsize state is pushed to the
								// renderer, where the explicit size is set only outside fullsize,
								// and it forces a full render.
								if (width != lastWidth
								    || height != lastHeight
								    || windowId != lastWindowId
								    || fullsize != lastFullsize) {

									nativeRenderer.SetWindowFullsize (windowId, fullsize);
									((View) window).OnFullsize (fullsize);
									if (! fullsize) {
										nativeRenderer.SetWindowSize (windowId, (uint) width, (uint) height);
									}

									lastWidth = width;
									lastHeight = height;
									lastWindowId = windowId;
									lastFullsize = fullsize;
									renderRequired = true;
								}

								// A full render happens when one is required, after more than 100
								// consecutive idle frames, with lazy rendering off, or when the
								// sync created, deleted, re-parented nodes or changed properties.
								if (renderRequired
									|| sameCount > 100
									|| !m_lazyRender
									|| renderGraphSynchronizer.SynchronizerDiagnostics.CreateCount > 0
									|| renderGraphSynchronizer.SynchronizerDiagnostics.DeleteCount > 0
									|| renderGraphSynchronizer.SynchronizerDiagnostics.AddChildCount > 0
									|| renderGraphSynchronizer.SynchronizerDiagnostics.RemoveChildCount > 0
									|| renderGraphSynchronizer.PropertiesSyncedCount > 0) {
									nativeRenderer.Render (windowId, renderTime, 0, Handle.Null);
									OnRenderComplete (new EventArgs ());
									m_renderComplete.Set ();
									sameCount = 0;
								} else {
									// Wasteful rendering: ensure CPU idles a little for efficiency
									++sameCount;
									// The idle path still calls Render and raises RenderComplete,
									// but with 1 instead of 0 as the third argument, then pumps
									// messages and yields the time slice.
									nativeRenderer.Render (windowId, renderTime, 1, Handle.Null);
									OnRenderComplete(new EventArgs ());
									m_renderComplete.Set ();
									nativeRenderer.ProcessMessages(windowId);
									Thread.Sleep (0);
								}
							}

						} else {
							// If you see this exception errr... then
							// Something has gone horribly wrong.
							throw new InvalidOperationException ("Unexpected wait handle signalled.");
						}
					}
				}
				// Disposing releases the handle references taken by MsgWaitForMultibleObjects.
				waitHandle.Dispose();
				waitHandle = null;
#endregion
			} catch (Exception) {
				throw;
			}
			teardownRendering ();
			// Clearing these makes later ISynchronizeInvoke calls depend on the next render
			// thread.
			delegateQueue = null;
			threadInvokeEvent = null;
		}

		private enum RenderOptions { Normal = 0, ForceRender = 1, SyncOnly = 2 };

		private void RenderOneFrame (bool synchrounously, RenderOptions options, Handle root)
		{
			// Stopped or threadless requests return at once, before touching the render lock.
			lock (m_mainLockObject) {
				if (CurrentRunState == RunState.Stopped)
					return;
				if (m_renderThread == null)
					return;
			}

			lock (m_renderLock) {
				// Checked again under the render lock because CloseRenderThread may have cleared
				// the thread between the two locks.
				if (m_renderThread == null) {
					return;
				}
				// m_forceNextRender will be picked up on next render from render thread, 
				// false from there, no need for additional busywait...
				if (options == RenderOptions.ForceRender) {
					m_forceNextRender = true;
				}
				if (options == RenderOptions.SyncOnly) {
					m_syncOnlyNextFrame = true;
				}

				m_renderSync.Set();

				// Blocks until the render thread has synchronized the graph for this request.
				m_renderSyncCompleted.WaitOne();

				if (synchrounously) {
					// m_renderComplete is an AutoResetEvent that is set on every rendered frame. The
					// render thread resets it when taking up this sync, so only this frame satisfies the wait.
					m_renderComplete.WaitOne ();
				}
			}
		}

		/// <summary>
		/// Because the event is auto-reset, each wait consumes one frame signal.
		/// </summary>
		public void WaitRenderComplete ()
		{
			m_renderComplete.WaitOne ();
		}

		/// <summary>
		/// The renderer and synchronizer are created once and reused across restarts. A new Thread
		/// is made whenever CloseRenderThread has cleared the previous one, and the call waits
		/// until the thread has initialized.
		/// </summary>
		private void StartRenderThread ()
		{
			lock (m_mainLockObject) {
				// Delayed creation to allow configuration before profile is set etc.
				if (nativeRenderer == null)
					nativeRenderer = new NativeRenderer ();
				if (renderGraphSynchronizer == null)
					renderGraphSynchronizer = new RenderGraphSynchronizer(nativeRenderer);

				if (m_renderThread == null) {
					m_renderThread = new Thread (renderLoop);
					m_renderThread.Name = "Jalnetia Render Thread (" + Thread.GetDomain ().FriendlyName + ")";
				}
				m_renderThread.Start ();
				m_renderInitialized.WaitOne ();
				// Runs after initialization so the synchronizer's edit object points at the
				// initialized renderer.
				renderGraphSynchronizer.NativeRenderer = nativeRenderer;
			}
		}

		private void CloseRenderThread ()
		{
			// Holding both locks keeps any frame request from running while the thread is shut
			// down. The manual events are reset afterwards so the next start waits again.
			lock (m_mainLockObject) {
				lock (m_renderLock) {
					if (m_renderThread != null) {
						m_shutDownEvent.Set ();
						m_renderThread.Join ();
						m_shutDownEvent.Reset ();
						m_renderInitialized.Reset ();
						m_renderThread = null;
					}
				}
			}
		}

		private void setupRendering ()
		{
			nativeRenderer.Initialize ();
		}

		private void teardownRendering ()
		{
		}
		#endregion

		#region ISynchronizeInvoke Members

		public object Invoke (Delegate method, params object[] args)
		{
			// The delegate is queued, then the render thread is woken through threadInvokeEvent;
			// EndInvoke blocks until it has run.
			IAsyncResult ar = delegateQueue.BeginInvoke (method, args);
			threadInvokeEvent.Set ();
			return delegateQueue.EndInvoke (ar);
		}

		public IAsyncResult BeginInvoke (Delegate method, params object[] args)
		{
			// Returns without waiting; EndInvoke collects the result.
			IAsyncResult result = delegateQueue.BeginInvoke (method, args);
			threadInvokeEvent.Set ();
			return result;
		}

		public object EndInvoke (IAsyncResult result)
		{
			return delegateQueue.EndInvoke (result);
		}

		public bool InvokeRequired
		{
			get
			{
				// Decided by the queue, which was created for the render thread.
				return delegateQueue.InvokeRequired;
			}
		}
		#endregion
	}
}
