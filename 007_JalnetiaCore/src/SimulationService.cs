/*
 * Steps the simulation on its own thread. Each step updates the clock, raises the tick through
 * tickEventHandler, and schedules the next step so that steps come at most MaximumFramerate times
 * a second, plus a fixed pause. Create runs Initialize, which builds the clock, timer and tick
 * event and starts the thread, returning once the thread is ready. Start, Stop and Pause only
 * signal events the loop waits on. Invoke and BeginInvoke queue delegates to run on that thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Sanford.Threading;
using ISynchronizeInvoke=System.ComponentModel.ISynchronizeInvoke;
using IAsyncResult=System.IAsyncResult;

namespace Jalnetia.Core
{
	public class SimulationService : Service, ISynchronizeInvoke
	{
		#region Singleton Implementation

		static readonly object s_singletonLock = new object();

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		private SimulationService() : base ()
		{
		}

		#endregion

		public static SimulationService Instance
		{
			get {
				if (Runtime.Instance == null) {
					throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				return (SimulationService) ServiceManager.Instance.GetService(typeof (SimulationService));
			}
		}

		public static SimulationService GetInstance(Runtime runtime)
		{
			if (runtime == null) {
				throw new System.ArgumentNullException("runtime");
			}

			return (SimulationService) runtime.GetService(typeof (SimulationService));
		}

		public static bool IsInstanced
		{
			get {
				return ServiceManager.Instance.IsCreated(typeof (SimulationService));
			}
		}

		public static SimulationService Create()
		{
			lock (s_singletonLock) {
				if (Runtime.Instance == null) {
					throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				if (ServiceManager.Instance.IsCreating (typeof (SimulationService)) == false) {
					throw new System.InvalidOperationException("Services can only be created by ServiceManager.");
				}

				SimulationService newSimulationService = new SimulationService();
				newSimulationService.Initialize();
				return newSimulationService;
			}
		}
		#endregion

		#region Lifecycle

		bool disposed = false;

		private void Initialize()
		{
			this.clock = new Jalnetia.Timing.Clock(this.timeSource);
			// Clock filtering is set once here; the arguments pass through unchanged to
			// Jalnetia.Timing.Clock.
			this.clock.SetFiltering(5, 0.033);
			this.timer = new Jalnetia.Timing.Timer(this.clock);
			this.tick = new PriorityEvent(tickEventHandler);

			CreateThread();
			// OnStart and OnStop run before the run state changes. Once it reads Started the loop is
			// woken again, so it steps at once instead of after its 10 s idle wait; once it reads
			// Stopped the caller waits out a step in progress, which could otherwise still ask the
			// service manager for a service while a dispose holds its lock and joins this thread.
			this.Started += delegate { threadStartEvent.Set(); };
			this.Stopped += delegate { if (InvokeRequired) Invoke(new ThreadStart(delegate { })); };
		}

		private void Uninitialize()
		{
			// The thread is stopped and joined before the timer, clock and time sources are
			// disposed, so no later step can use them.
			Stop();
			DestroyThread();

			this.timer.Dispose();
			this.clock.Dispose();
			this.timeSource.Dispose();
			this.m_realTime.Dispose();
			this.threadStartEvent.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed) {
				if (disposing) {
					if (ServiceManager.Instance.IsDisposing (typeof (SimulationService)) == false) {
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

		#region Fields
		Jalnetia.Timing.TimeSource timeSource = new Jalnetia.Timing.TimeSource();

		Jalnetia.Timing.Clock clock = null;
		Jalnetia.Timing.Timer timer = null;

		PriorityEvent tick = null;
		PriorityEventHandler tickEventHandler = new PriorityEventHandler();

		DelegateQueue delegateQueue = null;

		double m_lastStepStartTime = 0.0f;
		double m_lastStepEndTime = 0.0f;
		double m_nextStepStartTime = 0.0f;
		/// <summary>
		/// With this default limit the ideal interval is 1/999 s, about 1.001 ms, before
		/// m_giveAwayTime is added.
		/// </summary>
		int m_framerateLimit = 999;
		double m_giveAwayTime = 0.001;
		Jalnetia.Timing.TimeSource m_realTime = new Jalnetia.Timing.TimeSource();
#endregion Fields

		#region Service Properties
		/// <summary>
		/// Gets the simulation clock.
		/// </summary>
		public Jalnetia.Timing.Clock Clock
		{
			get {
				return this.clock;
			}
		}

		/// <summary>
		/// Gets the simulation timer.
		/// </summary>
		public Jalnetia.Timing.Timer Timer
		{
			get {
				return this.timer;
			}
		}
		#endregion Service Properties

		#region Event

		/// <summary>
		/// Gets the event raised on every simulation step.
		/// </summary>
		public PriorityEvent Tick
		{
			get {
				return this.tick;
			}
			// The setter discards its value, so a compound += or -= on Tick reads this
			// PriorityEvent, applies the operator and leaves the property unchanged. Any
			// subscription therefore depends on what that operator does to the instance.
			set {
			}
		}

		protected virtual void OnTick(TickEventArgs e)
		{
			this.tickEventHandler.Invoke(this, e);
		}

		#endregion

		#region Services

		public object Invoke(
			Delegate method,
			params object[] args)
		{
			// Queues the delegate and wakes the thread through threadInvokeEvent, so the queue
			// runs without waiting for the next step, then blocks in EndInvoke for the result.
			// BeginInvoke does the same but returns without waiting.
			IAsyncResult result = delegateQueue.BeginInvoke(method, args);
			threadInvokeEvent.Set();
			return delegateQueue.EndInvoke(result);
		}

		public IAsyncResult BeginInvoke(
			Delegate method,
			params object[] args)
		{
			IAsyncResult result = delegateQueue.BeginInvoke(method, args);
			threadInvokeEvent.Set();
			return result;
		}

		public object EndInvoke(IAsyncResult result)
		{
			return delegateQueue.EndInvoke(result);
		}

		public bool InvokeRequired
		{
			get { return delegateQueue.InvokeRequired; }
		}

		#endregion Services

		#region Methods

		protected override bool OnStart()
		{
			Trace.WriteLine("SimStart");
			threadStartEvent.Set();
			return true;
		}

		protected override bool OnStop()
		{
			Trace.WriteLine("SimStop");
			threadStopEvent.Set();
			return true;
		}

		protected override bool OnPause()
		{
			Trace.WriteLine("SimPause");
			threadPauseEvent.Set();
			return true;
		}

		private void ComputeTimeForNextStep()
		{
			// Example with MaximumFramerate 50: the ideal interval is 0.02 s. A step that took
			// 0.005 s leaves deltaTime 0.015, so the next step is due 0.016 s after this one
			// ended. A step that took 0.03 s gives a negative deltaTime, clamped to 0, so the next
			// step is due 0.001 s after the end.
			double idealTimeForNextStep = 1.0 / m_framerateLimit;
			double deltaTime = idealTimeForNextStep - (m_lastStepEndTime - m_lastStepStartTime);
			if (deltaTime < 0) {
				deltaTime = 0;
			}
			m_nextStepStartTime = m_lastStepEndTime + deltaTime + m_giveAwayTime;
		}

		private int ComputeTimeLeftUntilNextStep()
		{
			int retval;

			if (CurrentRunState == Jalnetia.RunStateSystem.RunState.Started) {
				// Milliseconds until the next step, truncated and clamped at 0 once overdue; for
				// example, next 5.0125 s and now 5.0100 s give 2. Outside Started the wait is 10
				// s, so the loop still wakes at that interval to re-check.
				retval = (int) (1000.0 * (m_nextStepStartTime - m_realTime.Time));
				if (retval < 0) {
					retval = 0;
				}
			}
			else {
				retval = 10000;
			}

			return retval;
		}

		public int MaximumFramerate
		{
			set {
				m_framerateLimit = value;
			}
			get {
				return m_framerateLimit;
			}
		}

		private void SimLoop()
		{
			// The queue is built on the loop's own thread, and threadInitEvent releases
			// CreateThread only afterwards, so Invoke and InvokeRequired have a queue once Create
			// returns.
			delegateQueue = new DelegateQueue(System.Threading.Thread.CurrentThread);

			threadInitEvent.Set();

			// WaitAny reports the lowest index among signalled handles, so this order decides
			// which event is handled first. A set auto-reset event that was not reported stays set
			// for a later pass.
			WaitHandle[] handles = new WaitHandle[] {
				threadPauseEvent,
				threadStopEvent,
				threadInvokeEvent,
				threadExitEvent,
				threadStartEvent};

			int handleIndex;

			while (true) {
				int timeLeft = ComputeTimeLeftUntilNextStep();

				handleIndex = WaitHandle.WaitAny (handles, timeLeft, false);

				// On timeout, queued delegates run first, and a step follows only if the state is
				// Started. Start, Pause and Stop just send the loop round again with a timeout
				// computed for the new state.
				if (handleIndex == WaitHandle.WaitTimeout) {
					delegateQueue.ProcessQueue();
					if (CurrentRunState == Jalnetia.RunStateSystem.RunState.Started) {
						Step();
					}
				}
				else if (handles[handleIndex] == threadStartEvent) {
					Trace.WriteLine("Sim Start Event");
				}
				else if (handles[handleIndex] == threadExitEvent) {
					Trace.WriteLine("Sim Exit Event");
					delegateQueue.Dispose();
					delegateQueue = null;
					return;
				}
				else if (handles[handleIndex] == threadPauseEvent) {
					Trace.WriteLine("Sim Pause Event");
				}
				else if (handles[handleIndex] == threadStopEvent) {
					Trace.WriteLine("Sim Stop Event");
				}
				else if (handles[handleIndex] == threadInvokeEvent) {
					delegateQueue.ProcessQueue();
				}
				else {
					break;
				}
			}

			// Should not be here ...
			throw new System.InvalidOperationException("Wrong thread event index: " + handleIndex);
		}

		private void Step()
		{
			// The clock is updated before the tick is raised. The two m_realTime readings bracket
			// OnTick, so the handlers' run time is what ComputeTimeForNextStep subtracts from the
			// ideal interval.
			this.clock.Update();
			double currentTime = this.timer.Time;

			this.m_lastStepStartTime = this.m_realTime.Time;

			this.OnTick(TickEventArgs.Empty);

			this.m_lastStepEndTime = this.m_realTime.Time;

			ComputeTimeForNextStep();
		}

		#endregion Methods

		#region Internal operation thread : always stepping simulation according to framerate limit.

		private int threadID = -1;

		public int ThreadID
		{
			get {
				return threadID;
			}
		}

		Thread thread = null;
		AutoResetEvent threadInitEvent = null;
		AutoResetEvent threadPauseEvent = null;
		AutoResetEvent threadStopEvent = null;
		AutoResetEvent threadExitEvent = null;
		AutoResetEvent threadInvokeEvent = null;
		AutoResetEvent threadStartEvent = null;

		private void CreateThread()
		{
			threadInitEvent = new AutoResetEvent(false);
			threadPauseEvent = new AutoResetEvent(false);
			threadStopEvent = new AutoResetEvent(false);
			threadExitEvent = new AutoResetEvent(false);
			threadInvokeEvent = new AutoResetEvent(false);
			threadStartEvent = new AutoResetEvent(false);

			// The events exist before the thread starts because SimLoop waits on them at once.
			// WaitOne blocks until SimLoop has built its delegate queue, and ThreadID is set after
			// that.
			this.thread = new System.Threading.Thread(new System.Threading.ThreadStart (SimLoop));
			this.thread.Name = "Jalnetia Simulation Thread (" + AppDomain.CurrentDomain.FriendlyName + ")";
			this.thread.Start();
			this.threadInitEvent.WaitOne();
			this.threadID = thread.ManagedThreadId;
		}

		private void DestroyThread()
		{
			// threadStartEvent is not closed here; Uninitialize closes it after this returns.
			// ThreadID reads -1 again once the thread is gone.
			this.threadExitEvent.Set();
			this.thread.Join();
			this.thread = null;

			this.threadInitEvent.Close();
			this.threadPauseEvent.Close();
			this.threadStopEvent.Close();
			this.threadExitEvent.Close();
			this.threadInvokeEvent.Close();
			this.threadID = -1;
		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion
	}
}
