/*
 * Exercises the process-wide runtime: repeated creation returning one instance, start, pause and
 * stop reaching its services and application manager, disposal clearing the singleton, log routing
 * through a setup appender, hosting in another application domain behind a remoting proxy, loading
 * and rejecting applications, and the simulation tick loop. Each test disposes its runtime before
 * returning, because later tests expect Runtime.Instance to be null and a fresh runtime to be
 * buildable. That shared static state is why the class sits in the "Runtime" collection, which
 * runs without parallelism.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using Jalnetia.Core;
using Jalnetia.RunStateSystem;
using log4net;
using log4net.Appender;
using Xunit;

namespace Jalnetia.Tests.Core
{
	/// <summary>
	/// The runtime is one per domain: every test that creates one runs in this collection, alone.
	/// </summary>
	[CollectionDefinition("Runtime", DisableParallelization = true)]
	public class RuntimeCollection
	{
	}

	/// <summary>
	/// An application with no members, used as the load target; its assembly is this test assembly,
	/// so its assembly name, full type name and file location feed the three load paths.
	/// </summary>
	public class EmptyApplication : Application
	{
	}

	[Collection("Runtime")]
	public class RuntimeTests
	{
		[Fact]
		public void RuntimeStartsPausesAndStopsItsServices()
		{
			Runtime runtime = Runtime.Create();
			try
			{
				// A second Create while a runtime exists returns that same instance, so the single
				// Dispose below is enough.
				Assert.Same(runtime, Runtime.Create());
				Service simulation = runtime.GetService(typeof(SimulationService));

				runtime.Start();
				Assert.Equal(RunState.Started, simulation.CurrentRunState);
				Assert.Equal(RunState.Started, runtime.ApplicationManager.CurrentRunState);
				runtime.Pause();
				Assert.Equal(RunState.Paused, simulation.CurrentRunState);
				runtime.Stop();
				Assert.Equal(RunState.Stopped, simulation.CurrentRunState);
			}
			finally
			{
				// Disposal sits in finally so a failed assertion does not leave the singleton
				// alive for the tests that follow.
				runtime.Dispose();
			}
			Assert.Null(Runtime.Instance);
		}

		[Fact]
		public void AServiceManagerRefusedWithoutARuntimeIsBuiltForTheNextRuntime()
		{
			// With no live runtime, the service manager refuses access; the runtime created next
			// must still come with a working one.
			Assert.Throws<InvalidOperationException>(() => ServiceManager.Instance);
			using (Runtime runtime = Runtime.Create())
			{
				runtime.Start();
				Assert.Equal(RunState.Started, runtime.ServiceManager.CurrentRunState);
			}
		}

		[Fact]
		public void RuntimeSetupLogAppenderGetsTheLogUntilTheRuntimeIsDisposed()
		{
			// MemoryAppender keeps the logged events in memory so their messages can be checked
			// after the runtime is gone.
			MemoryAppender appender = new MemoryAppender();
			RuntimeSetup setup = new RuntimeSetup();
			setup.LogAppender = appender;
			setup.ErrorManager = ErrorManager.Instance;
			ILog log = LogManager.GetLogger(typeof(RuntimeTests));

			using (Runtime.Create(setup))
			{
				log.Info("while running");
			}
			// This message is logged after the using block has disposed the runtime, and the last
			// assertion requires that it never reaches the appender.
			log.Info("after dispose");

			string[] messages = appender.GetEvents().Select(e => e.RenderedMessage).ToArray();
			Assert.Contains("while running", messages);
			Assert.DoesNotContain("after dispose", messages);
		}

		[Fact]
		public void RuntimeManagerRunsARuntimeInItsOwnDomain()
		{
			RuntimeSetup setup = new RuntimeSetup();
			setup.ErrorManager = ErrorManager.Instance;

			// The runtime is built in a separate domain, so this domain receives a transparent
			// proxy and its own Runtime.Instance stays null.
			Runtime runtime = RuntimeManager.CreateRuntime(setup);
			Assert.True(RemotingServices.IsTransparentProxy(runtime));
			Assert.Null(Runtime.Instance);
			runtime.Start();
			Assert.Equal(RunState.Started, runtime.ServiceManager.CurrentRunState);

			RuntimeManager.DisposeRuntime(runtime);
			// After DisposeRuntime, any call through the stale proxy must throw; the test accepts
			// any exception type.
			Assert.ThrowsAny<Exception>(() => runtime.CurrentRunState);
		}

		[Fact]
		public void ApplicationManagerLoadsByTypeByAssemblyNameAndFromUriAndUnloads()
		{
			using (Runtime runtime = Runtime.Create())
			{
				ApplicationManager manager = runtime.ApplicationManager;
				string assemblyName = typeof(EmptyApplication).Assembly.GetName().Name;
				string typeName = typeof(EmptyApplication).FullName;
				// The runtime is started before loading, which is why the loaded application is
				// expected to be Started at once.
				runtime.Start();

				Assert.NotNull(manager.LoadApplication(typeof(EmptyApplication)));
				Application application = manager.Application;
				Assert.IsType<EmptyApplication>(application);
				Assert.Equal(RunState.Started, application.CurrentRunState);
				// Unloading stops the application and empties the manager's slot; the local
				// reference is kept so its state can still be read.
				manager.UnloadApplication();
				Assert.Null(manager.Application);
				Assert.Equal(RunState.Stopped, application.CurrentRunState);

				manager.LoadApplication(assemblyName, typeName);
				Assert.IsType<EmptyApplication>(manager.Application);
				// The instance is kept so the next load can be shown to stop it.
				application = manager.Application;

				// A further load unloads the loaded application first.
				manager.LoadApplicationFrom(new Uri(typeof(EmptyApplication).Assembly.Location), typeName);
				Assert.IsType<EmptyApplication>(manager.Application);
				Assert.Equal(RunState.Stopped, application.CurrentRunState);
				manager.UnloadApplication();
			}
		}

		[Fact]
		public void ApplicationManagerRejectsBadNamesAndTypesThatAreNotApplications()
		{
			using (Runtime runtime = Runtime.Create())
			{
				ApplicationManager manager = runtime.ApplicationManager;
				string assemblyName = typeof(EmptyApplication).Assembly.GetName().Name;

				// Each bad request fails with its own exception: null name, empty name, unknown
				// assembly, null Uri, a type that is not an Application, and a missing type in an
				// existing assembly.
				Assert.Throws<ArgumentNullException>(() => manager.LoadApplication((string)null));
				Assert.Throws<ArgumentException>(() => manager.LoadApplication(""));
				Assert.Throws<FileNotFoundException>(() => manager.LoadApplication("No.Such.Assembly"));
				Assert.Throws<ArgumentNullException>(() => manager.LoadApplicationFrom(null));
				Assert.Throws<TypeLoadException>(() => manager.LoadApplication(typeof(object)));
				Assert.Throws<TypeLoadException>(() => manager.LoadApplication(assemblyName, "No.Such.Type"));
				// None of the failed loads leaves an application behind.
				Assert.Null(manager.Application);
			}
		}

		[Fact]
		public void SimulationTicksAdvanceTimeOnlyWhileStartedWithoutJumpingOverAPauseAndInvokeRunsOnItsThread()
		{
			using (Runtime runtime = Runtime.Create())
			{
				SimulationService simulation = SimulationService.Instance;
				List<double> tickTimes = new List<double>();
				// Ticks are raised on the simulation thread, so the list is locked both there and
				// when the test thread counts it.
				EventHandler<TickEventArgs> onTick = (sender, e) => { lock (tickTimes) { tickTimes.Add(simulation.Clock.Time); } };
				Func<int> tickCount = () => { lock (tickTimes) { return tickTimes.Count; } };
				simulation.Tick += onTick;

				runtime.Start();
				Assert.True(SpinWait.SpinUntil(() => tickCount() >= 3, 5000));
				Assert.True(simulation.Timer.Time > 0.0);

				runtime.Pause();
				// The 50 ms wait lets any tick already under way finish; across the next 100 ms
				// neither the tick count nor the clock may move.
				Thread.Sleep(50);
				int pausedTicks = tickCount();
				double pausedTime = simulation.Clock.Time;
				Thread.Sleep(100);
				Assert.Equal(pausedTicks, tickCount());
				Assert.Equal(pausedTime, simulation.Clock.Time);

				// The pause is not counted as one long frame: the first frame after it is cut short.
				runtime.Start();
				Assert.True(SpinWait.SpinUntil(() => tickCount() > pausedTicks, 5000));
				lock (tickTimes)
				{
					// The first tick after resuming sits at index pausedTicks; its clock time may
					// exceed the paused time by at most 0.034, so the time spent paused is not
					// added to the clock.
					Assert.InRange(tickTimes[pausedTicks] - pausedTime, 0.0, 0.034);
				}

				Assert.True(simulation.InvokeRequired);
				// From the test thread InvokeRequired is true, and Invoke runs the delegate on the
				// simulation thread, returning that thread's id.
				Assert.Equal(simulation.ThreadID, simulation.Invoke(new Func<int>(() => Thread.CurrentThread.ManagedThreadId)));
				simulation.Tick -= onTick;
			}
		}
	}
}
