/*
 * Provides a routing service that is reached through ServiceManager and can only be created or
 * disposed by it. While started, it subscribes its Tick handler to SimulationService, and stopping
 * or pausing removes that subscription. It keeps one RouteManager per Scene, created on first
 * request under a lock.
 */
using System;
using System.Collections.Generic;

using Jalnetia.Core.EventSystem;

namespace Jalnetia.Core
{
	public class RoutingService : Service
	{
		private static readonly object s_singletonLock = new object();

		private bool disposed = false;

		private object m_routeManagersLock = new object();
		private Dictionary<Scene, RouteManager> m_routeManagers = new Dictionary<Scene, RouteManager>();

		private RoutingService()
		{
		}

		public static RoutingService Instance
		{
			get
			{
				// Throws instead of returning null when no Runtime exists.
				if (Runtime.Instance == null)
				{
					throw new InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				return (RoutingService)ServiceManager.Instance.GetService(typeof(RoutingService));
			}
		}

		public static RoutingService GetInstance(Runtime runtime)
		{
			if (runtime == null)
			{
				throw new ArgumentNullException("runtime");
			}

			return (RoutingService)runtime.GetService(typeof(RoutingService));
		}

		public static bool IsInstanced
		{
			get
			{
				return ServiceManager.Instance.IsCreated(typeof(RoutingService));
			}
		}

		/// <summary>
		/// Callable only while ServiceManager is creating this service; a direct call throws. The
		/// static lock serializes concurrent calls.
		/// </summary>
		public static RoutingService Create()
		{
			// must be a singleton so that this function is thread safe.
			lock (s_singletonLock)
			{
				if (Runtime.Instance == null)
				{
					throw new InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");
				}

				if (!ServiceManager.Instance.IsCreating(typeof(RoutingService)))
				{
					throw new InvalidOperationException("Services can only be created by ServiceManager.");
				}

				RoutingService s = new RoutingService();
				s.Initialize();
				return s;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Disposal outside ServiceManager throws; every call that does not throw
					// reaches base.Dispose, including repeat calls.
					if (!ServiceManager.Instance.IsDisposing(typeof(RoutingService)))
					{
						throw new InvalidOperationException("Services can only be disposed by ServiceManager.");
					}

					Uninitialize();
				}

				disposed = true;
			}
			base.Dispose(disposing);
		}

		private void Initialize()
		{
		}

		private void Uninitialize()
		{
		}

		protected override bool OnStart()
		{
			// Tick is subscribed on start and removed on both stop and pause, so ticks arrive only
			// while started.
			SimulationService.Instance.Tick += Tick;
			return base.OnStart();
		}

		protected override bool OnStop()
		{
			SimulationService.Instance.Tick -= Tick;
			return base.OnStop();
		}

		protected override bool OnPause()
		{
			SimulationService.Instance.Tick -= Tick;
			return base.OnPause();
		}

		public RouteManager GetRouteManager(Scene scene)
		{
			if (scene == null)
			{
				throw new ArgumentNullException("scene");
			}

			RouteManager r;

			// Managers are created on the first request for a scene and then kept, so repeated
			// calls with the same scene return the same RouteManager; the lock keeps two threads
			// from adding the same key.
			lock (m_routeManagersLock)
			{
				if (!m_routeManagers.ContainsKey(scene))
				{
					m_routeManagers.Add(scene, new RouteManager());
				}

				r = m_routeManagers[scene];
			}

			return r;
		}

		public virtual void Tick(object sender, TickEventArgs e)
		{
		}
	}
}
