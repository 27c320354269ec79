using System;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Binary;


using Jalnetia.Math;
using Jalnetia.Graphics;

using Jalnetia.Core;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core.Overlay
{
	[ NodeAttribute() ]
	public class ScreenNode : OverlayNode
	{		
		public ScreenNode() { Init(); }
		public ScreenNode( String aName ) : base( aName ) { Init(); }
		private void Init() { }
		
		/* BEGIN SubUpdate functions */
		internal override void SubUpdate () {
		}
		/* END SubUpdate functions */
		
		/* BEGIN Action Overrides */
		protected override bool OnStart() {
			// Each simulation tick reassigns ZOrders over the whole subtree below this screen.
			SimulationService.Instance.Tick += Tick;
			return base.OnStart();
		}
		
		protected override bool OnPause() {
			// Unsubscribing on both pause and stop means a paused screen stops refreshing its
			// children.
			SimulationService.Instance.Tick -= Tick;
			return base.OnPause();
		}
		
		protected override bool OnStop() {
			SimulationService.Instance.Tick -= Tick;
			return base.OnStop();
		}
		/* END Action Overrides */
		
		/* BEGIN Event handler */
		private void Tick(object sender, TickEventArgs e) {
			// The screen is the root of the walk; overlay nodes outside a started screen are never
			// updated by a tick.
			Update();
		}
		/* END Event handler */
		
		bool disposed = false;
		
		/// <summary>
		/// Protected implementation of Dispose pattern.
		/// </summary>
		/// <param name="disposing">
		/// If true, it is a call from Dispose();
		/// </param>
		protected override void Dispose(bool disposing) {
			if (!disposed) {
				disposed = true;
			}
			base.Dispose(disposing);
		}
	}
}
