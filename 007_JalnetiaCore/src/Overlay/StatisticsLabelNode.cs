using System;

using Jalnetia.Graphics;
using Jalnetia.Math;

namespace Jalnetia.Core.Overlay {
	
	[ NodeAttribute() ]
	public class StatisticsLabelNode : TextlabelNode
	{
		private SimpleProperty<StatisticsOverlayPosition>          myOverlayPosition;
		private SimpleProperty<Double>                             myUpdateInterval;
		private Double                                             myUpdateSimFpsTime;
		
		public StatisticsLabelNode() { Init(); }
		public StatisticsLabelNode( String aName ) : base( aName ) { Init(); }
		
		[ PropertyAttribute() ]
		public SimpleProperty<StatisticsOverlayPosition> OverlayPosition {
			get { return myOverlayPosition; }
		}
		
		[ PropertyAttribute() ]
		public SimpleProperty<Double> UpdateInterval {
			get { return myUpdateInterval; }
		}
		
		private void Init() {
			myOverlayPosition = new SimpleProperty<StatisticsOverlayPosition>( this, "OverlayPosition" );
			myUpdateInterval = new SimpleProperty<Double>( this, "UpdateInterval" );
			myUpdateInterval.Value = 3.0; // Once every three seconds

			Statistics.Value = true;
			Color.Value = new ColorRGBA(1f, 1f, 1f, 1f);
			FontHeight.Value = 18;
			Alignment.Value = Jalnetia.Core.TextAlignment.TopLeft;
			// After the alignment, so the one the position sets in OnPropertyChanged stays.
			myOverlayPosition.Value = StatisticsOverlayPosition.BottomLeftCorner;

			// Without a running runtime the simulation service is not read and the rate stays 0.
			if ( Runtime.Instance != null ) {
				SimulationFPS.Value = SimulationService.Instance.Clock.FrameRate;
			} else {
				SimulationFPS.Value = 0;
			}

			// Called once here so the first refresh happens at construction; myUpdateSimFpsTime
			// starts at 0.
			SubUpdate();
		}
		

		/* BEGIN SubUpdate functions */
		internal override void SubUpdate () {
			/* Update FPS in a particular frequency in order to avoid unreadable text */
			if ( Runtime.Instance != null && SimulationService.Instance.Timer.Time >= myUpdateSimFpsTime ) {
				SimulationFPS.Value = SimulationService.Instance.Clock.FrameRate;
				myUpdateSimFpsTime = SimulationService.Instance.Timer.Time + UpdateInterval.Value;
			}
			base.SubUpdate();
		}
		/* END SubUpdate functions */
		
		/* BEGIN Overloaded methods for ObserveProperty */
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e ) {
			if ( e.PropertyName == "OverlayPosition" ) {
				switch ( OverlayPosition.Value ) {
				case StatisticsOverlayPosition.BottomLeftCorner:
					// Two percent in from the left and bottom edges, assuming coordinates in the 0
					// to 1 range.
					Position.Value = new Vector2(2.0f / 100.0f, 2.0f / 100.0f);
					Size.Value = new Vector2( 1f, 1f );
					Alignment.Value = Jalnetia.Core.TextAlignment.BottomLeft;
					break;
				case StatisticsOverlayPosition.TopLeftCorner:
					// Two percent in from the left and top edges, so Y is 0.98.
					Position.Value = new Vector2(2.0f / 100.0f, ( 100.0f - 2.0f ) / 100.0f);
					Size.Value = new Vector2( 1f, 1f );
					Alignment.Value = Jalnetia.Core.TextAlignment.TopLeft;
					break;
				// Any other position value leaves Position, Size and Alignment unchanged.
				default: break;
				}
			}
			base.OnPropertyChanged( e );
		}
		/* END Overloaded methods for ObserveProperty */
		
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
