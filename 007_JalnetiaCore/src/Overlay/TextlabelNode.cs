/*
 * Text label widget: it adds text, font, font height, alignment, statistics and frame-rate
 * properties with defaults, and reports cursor hover and leave by hit-testing its native handle on
 * each cursor move. The cursor handler is attached in OnStart and detached in OnPause and OnStop,
 * so hover events only fire while the node runs. SubUpdate does nothing here; StatisticsLabelNode
 * extends it to refresh SimulationFPS, and ButtonNode calls its inner label's SubUpdate from its
 * own.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;


using Jalnetia.Graphics;
using Jalnetia.Math;

using Jalnetia.Core;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core.Overlay {
	[ NodeAttribute() ]
	public class TextlabelNode : WidgetNode
	{
		/// <summary>
		/// Event triggered when the cursor hovers the label
		/// </summary>
		public event EventHandler<EventArgs> TextlabelNodeHoverEvent;
		/// <summary>
		/// Event triggered when the cursor leaves the label
		/// </summary>
		public event EventHandler<EventArgs> TextlabelNodeLeaveEvent;
		
		private SimpleProperty<String>           myText;
		private SimpleProperty<String>           myFont;
		private SimpleProperty<UInt32>           myFontHeight;
		private SimpleProperty<Boolean>          myAutoFontHeightFlag;
		private SimpleProperty<Double>           myAutoFontHeightFactor;
		private SimpleProperty<Boolean>          myStatisticsFlag;
		private SimpleProperty<TextAlignment>    myTextAlignment;
		private SimpleProperty<Double>           mySimulationFPS;
		
		/// <summary>
		/// True between a hit and the first miss after it; this lets the leave event fire once per
		/// hover rather than on every miss.
		/// </summary>
		private Boolean                          myHoveringFlag;
		
		public TextlabelNode() { Init(); }
		public TextlabelNode( String aName ) : base( aName ) { Init(); }
		
		[ PropertyAttribute() ]
		public SimpleProperty<TextAlignment> Alignment {
			get { return myTextAlignment; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<Boolean> Statistics {
			get { return myStatisticsFlag; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<String> Text {
			get { return myText; }
		}
		[ PropertyAttribute() ] 
		public SimpleProperty<String> Font {
			get { return myFont; }
		}
		[ PropertyAttribute() ]
		[ CLSCompliant( false ) ]
		public SimpleProperty<UInt32> FontHeight {
			get { return myFontHeight; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<Boolean> AutoFontHeight {
			get { return myAutoFontHeightFlag; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<Double> AutoFontHeightFactor {
			get { return myAutoFontHeightFactor; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<Double> SimulationFPS {
			get { return mySimulationFPS; }
		}
		
		/* BEGIN Overloaded methods for ObserveProperty */
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e ) {
			base.OnPropertyChanged( e );
		}
		/* END Overloaded methods for ObserveProperty */
		
		private void Init() {
			// StatisticsLabelNode's own Init runs after this one and overrides several of these
			// defaults, such as FontHeight 18 and Statistics true; ButtonNode sets its inner
			// label's values after constructing it.
			mySimulationFPS = new SimpleProperty<Double>( this, "SimulationFPS" );
			mySimulationFPS.Value = 0;
			myStatisticsFlag = new SimpleProperty<Boolean>( this, "Statistics" );
			myStatisticsFlag.Value = false;
			// Auto font height
			myAutoFontHeightFlag = new SimpleProperty<Boolean>( this, "AutoFontHeight" );
			myAutoFontHeightFlag.Value = false;
			myAutoFontHeightFactor = new SimpleProperty<Double>( this, "AutoFontHeightFactor" );
			myAutoFontHeightFactor.Value = 0.6;
			// Text
			myText = new SimpleProperty<String>( this, "Text" );
			myText.Value = String.Empty;
			myFont = new SimpleProperty<String>( this, "Font" );
			// DefaultFont is the constant inherited from OverlayNode.
			myFont.Value = DefaultFont;
			myFontHeight = new SimpleProperty<UInt32>( this, "FontHeight" );
			myFontHeight.Value = 10;
			myTextAlignment = new SimpleProperty<TextAlignment>( this, "Alignment" );
			myTextAlignment.Value = TextAlignment.TopLeft;
		}
		
		/* BEGIN Event handler */
		private void Instance_CursorMoveEvent(object sender, MouseEventArgs e) {
			// The hit test uses the native widget handle and the cursor position; while the cursor
			// stays inside, the hover event fires again on every move, not only on entry.
			if ( RenderService.Instance.NativeRenderer.WidgetHitTest( this.Handle, 
																												e.CursorXPosition, 
																												e.CursorYPosition, 
																												e.LeftMouseButtonState ) ) {
				myHoveringFlag = true;
				if ( TextlabelNodeHoverEvent != null ) {
					TextlabelNodeHoverEvent( this, EventArgs.Empty );
				}
			}
			else {
				// A miss only matters right after hovering, so the leave event fires once and
				// later misses are ignored.
				if ( myHoveringFlag ) {
					myHoveringFlag = false;
					if ( TextlabelNodeLeaveEvent != null ) {
						TextlabelNodeLeaveEvent( this, EventArgs.Empty );
					}
				}
			}
		}
		/* END Event handler */
		
		/* BEGIN SubUpdate functions */
		internal override void SubUpdate () {
		}
		/* END SubUpdate functions */
		
		/* BEGIN Action Overrides */
		protected override bool OnStart() {
			// Subscribing here and unsubscribing in OnPause and OnStop ties hover tracking to the
			// running state; myHoveringFlag is not reset on pause, so a leave can still fire on
			// the first miss after a restart.
			WindowManagerService.Instance.CursorMoveEvent += Instance_CursorMoveEvent;
			return base.OnStart();
		}
		
		protected override bool OnPause() {
			WindowManagerService.Instance.CursorMoveEvent -= Instance_CursorMoveEvent;
			return base.OnPause();
		}
		
		protected override bool OnStop() {
			WindowManagerService.Instance.CursorMoveEvent -= Instance_CursorMoveEvent;
			return base.OnStop();
		}
		/* END Action Overrides */
		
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
