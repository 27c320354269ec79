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
	public abstract class WidgetNode : OverlayNode
	{
		private SimpleProperty<ColorRGBA>  myColor;
		private SimpleProperty<ColorRGBA>  myDisabledColor;
		private SimpleProperty<ColorRGBA>  myMouseoverColor;
		private ReferenceProperty          myMaterial;
		private ReferenceProperty          myDisabledMaterial;
		private ReferenceProperty          myMouseoverMaterial;
		
		protected WidgetNode() { Init(); }
		protected WidgetNode( String aName ) : base( aName ) { Init(); }
		
		[ PropertyAttribute() ]
		public SimpleProperty<ColorRGBA> Color {
			get { return myColor; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<ColorRGBA> DisabledColor {
			get { return myDisabledColor; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<ColorRGBA> MouseoverColor {
			get { return myMouseoverColor; }
		}
		[ PropertyAttribute() ]
		public ReferenceProperty Material {
			get { return myMaterial; }
		}
		[ PropertyAttribute() ]
		public ReferenceProperty DisabledMaterial {
			get { return myDisabledMaterial; }
		}
		[ PropertyAttribute() ]
		public ReferenceProperty MouseoverMaterial {
			get { return myMouseoverMaterial; }
		}
		
		/* BEGIN Overloaded methods for ObserveProperty */
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e ) {
			base.OnPropertyChanged( e );
		}
		/* END Overloaded methods for ObserveProperty */
		
		private void Init() {
			myColor = new SimpleProperty<ColorRGBA>( this, "Color" );
			myColor.Value = new ColorRGBA();
			myDisabledColor = new SimpleProperty<ColorRGBA>( this, "DisabledColor" );
			// Disabled widgets default to half-intensity, half-transparent grey.
			myDisabledColor.Value = new ColorRGBA(0.5f, 0.5f, 0.5f, 0.5f);
			myMouseoverColor = new SimpleProperty<ColorRGBA>( this, "MouseoverColor" );
			myMouseoverColor.Value = new ColorRGBA(); // Let the implementation decide
			myMaterial = new ReferenceProperty( this, "Material" );
			myDisabledMaterial = new ReferenceProperty( this, "DisabledMaterial" );
			myMouseoverMaterial = new ReferenceProperty( this, "MouseoverMaterial" );
		}
		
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
	
	[ NodeAttribute() ]
	public class PanelNode: WidgetNode
	{
		public PanelNode() { Init(); }
		public PanelNode( String aName ) : base( aName ) { Init(); }
		
		/* BEGIN SubUpdate functions */
		private void Init() {
		}
		
		internal override void SubUpdate () {
		}
		/* END SubUpdate functions */
		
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

	[ NodeAttribute() ]
	public class ButtonNode : PanelNode
	{
		/// <summary>
		/// Event triggered when the button is left clicked
		/// </summary>
		public event EventHandler<EventArgs> ButtonNodeLeftClickedEvent;
		/// <summary>
		/// Event triggered when the button is right clicked
		/// </summary>
		public event EventHandler<EventArgs> ButtonNodeRightClickedEvent;
		/// <summary>
		/// Event triggered when the cursor hovers the button  
		/// </summary>
		public event EventHandler<EventArgs> ButtonNodeHoverEvent;
		/// <summary>
		/// Event triggered when the cursor leaves the button  
		/// </summary>
		public event EventHandler<EventArgs> ButtonNodeLeaveEvent;
		
		private Boolean                     myHoveringFlag;
		private Boolean                  	 myStartedFlag;
		private TextlabelNode            	 myLabelNode;
		private SimpleProperty<ColorRGBA>      myMousedownColor;
		private ReferenceProperty            myMousedownMaterial;
		
		public ButtonNode() { Init(); }
		public ButtonNode( String aName ) : base( aName ) { Init(); }
		
		[ PropertyAttribute() ]
		public ReferenceProperty MousedownMaterial {
			get { return myMousedownMaterial; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<ColorRGBA> MousedownColor {
			get { return myMousedownColor; }
		}
		
		/* BEGIN Properties are copied from the label */
		[ PropertyAttribute() ]
		public SimpleProperty<String> Text {
			// These properties forward to the inner label, so they are valid only after Init has
			// run.
			get { return myLabelNode.Text; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<String> Font {
			get { return myLabelNode.Font; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<ColorRGBA> TextColor {
			get { return myLabelNode.Color; }
		}
		[ PropertyAttribute() ]
		public SimpleProperty<ColorRGBA> TextMouseoverColor {
			get { return myLabelNode.MouseoverColor; }
		}
		[ PropertyAttribute() ]
		[ CLSCompliant( false ) ]
		public SimpleProperty<UInt32> FontHeight {
			get { return myLabelNode.FontHeight; }
		}
		/* END Properties copied from label */
		
		/// <summary>
		/// Overridden to apply to children too
		/// </summary>
		[ PropertyAttribute() ]
		public override SimpleProperty<bool> Enabled { get { return base.Enabled; } }
		
		/* BEGIN Overloaded methods for ObserveProperty */
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e ) {
			// Enabled and Visible are mirrored onto the inner label so it hides and disables
			// together with the button; the null check covers changes raised before Init creates
			// the label.
			if ( e.PropertyName == "Enabled" && myLabelNode != null ) {
				myLabelNode.Enabled.Value = Enabled.Value;
			}
			if ( e.PropertyName == "Visible" && myLabelNode != null ) {
				myLabelNode.Visible.Value = Visible.Value;
			}
			base.OnPropertyChanged( e );
		}
		/* END Overloaded methods for ObserveProperty */
		
		/* BEGIN Initializtion methods */
		public void Init() {
			myMousedownColor = new SimpleProperty<ColorRGBA>( this, "MousedownColor" );
			myMousedownColor.Value = new ColorRGBA(); // Let the implementation decide
			myMousedownMaterial = new ReferenceProperty( this, "MousedownMaterial" );
			myLabelNode = new TextlabelNode();
			// The label is a child of the button, so Update walks into it and gives it a ZOrder
			// one above the button's.
			Children.Add( new NodeReferenceValue( myLabelNode, new ReferenceType[] { ReferenceType.Visual, ReferenceType.Scene } ) );
			// Label geometry is set relative to the button; the auto font height is off, so the
			// factor below has effect only if AutoFontHeight is turned back on.
			myLabelNode.Position.Value = new Vector2( 0.5, 0.5 );
			myLabelNode.Size.Value = new Vector2( 1.5, 1.5 );
			myLabelNode.AutoFontHeight.Value = false;
			myLabelNode.AutoFontHeightFactor.Value = 0.7;
			myLabelNode.Alignment.Value = TextAlignment.CenterCenter;
			myLabelNode.Statistics.Value = false;
			myLabelNode.MouseoverColor.Value = new ColorRGBA( 1.0f, 1.0f, 1.0f, 1.0f );
			myLabelNode.Color.Value = new ColorRGBA( 1.0f, 1.0f, 1.0f, 1.0f );
			myLabelNode.Visible.Value = Visible.Value;
			myLabelNode.Enabled.Value = Enabled.Value;
		}
		/* END Initialization methods */
		
		/* BEGIN Event handler */
		private void Instance_LeftButtonDownEvent(object sender, MouseEventArgs e) {
			if ( RenderService.Instance.NativeRenderer.WidgetHitTest( this.Handle, 
																												e.CursorXPosition, 
																												e.CursorYPosition, 
																												e.LeftMouseButtonState ) ) {
				// Marks the press as consumed by the button, without raising any button event.
				e.Handled = true;
			}
		}
		private void Instance_CursorMoveEvent(object sender, MouseEventArgs e) {
			if ( RenderService.Instance.NativeRenderer.WidgetHitTest( this.Handle, 
																												e.CursorXPosition, 
																												e.CursorYPosition, 
																												e.LeftMouseButtonState ) ) {
				// Hovering a button tells the intersect service the cursor is over the overlay and
				// pauses it; the matching restart happens on the leave path or on pause or stop,
				// once per hover.
				IntersectService.Instance.OverOverlay = true;
				IntersectService.Instance.TryPause();
				myHoveringFlag = true;
				if ( ButtonNodeHoverEvent != null ) {
					ButtonNodeHoverEvent( this, EventArgs.Empty );
				}
			}
			else {
				// The flag makes the leave event and the intersect restart fire once when the
				// cursor exits, not on every move outside.
				if ( myHoveringFlag ) {
					EndHover();
					if ( ButtonNodeLeaveEvent != null ) {
						ButtonNodeLeaveEvent( this, EventArgs.Empty );
					}
				}
			}
		}
		
		// Gives picking back to the intersect service at the end of a hover.
		private void EndHover() {
			IntersectService.Instance.OverOverlay = false;
			IntersectService.Instance.TryStart();
			myHoveringFlag = false;
		}

		private void Instance_RightButtonClickedEvent(object sender, MouseEventArgs e) {
			if ( RenderService.Instance.NativeRenderer.WidgetHitTest( this.Handle, 
																												e.CursorXPosition, 
																												e.CursorYPosition, 
																												e.LeftMouseButtonState ) ) {
				e.Handled = true;
				if ( ButtonNodeRightClickedEvent != null ) {
					ButtonNodeRightClickedEvent( this, EventArgs.Empty );
				}
			}
		}
		private void Instance_LeftButtonClickedEvent(object sender, MouseEventArgs e) {
			if ( RenderService.Instance.NativeRenderer.WidgetHitTest( this.Handle, 
																												e.CursorXPosition, 
																												e.CursorYPosition, 
																												e.LeftMouseButtonState ) ) {
				e.Handled = true;
				if ( ButtonNodeLeftClickedEvent != null ) {
					ButtonNodeLeftClickedEvent( this, EventArgs.Empty );
				}
			}
		}
		/* END Event handler */
		
		/* BEGIN Action Overrides */
		protected override bool OnStart() {
			WindowManagerService.Instance.LeftButtonDownEvent += Instance_LeftButtonDownEvent;
			WindowManagerService.Instance.LeftButtonClickedEvent += Instance_LeftButtonClickedEvent;
			WindowManagerService.Instance.RightButtonClickedEvent += Instance_RightButtonClickedEvent;
			WindowManagerService.Instance.CursorMoveEvent += Instance_CursorMoveEvent;
			// The label is attached to the scene only on the first start, so pausing and
			// restarting does not attach it twice.
			if (!myStartedFlag) {
				Scene.AttachNode( myLabelNode );
				myStartedFlag = true;
			}
			return base.OnStart();
		}
		
		protected override bool OnPause() {
			// Pause and stop both detach all four mouse handlers, so a paused button raises no
			// hover or click events.
			WindowManagerService.Instance.LeftButtonDownEvent -= Instance_LeftButtonDownEvent;
			WindowManagerService.Instance.LeftButtonClickedEvent -= Instance_LeftButtonClickedEvent;
			WindowManagerService.Instance.RightButtonClickedEvent -= Instance_RightButtonClickedEvent;
			WindowManagerService.Instance.CursorMoveEvent -= Instance_CursorMoveEvent;
			if ( myHoveringFlag ) {
				EndHover();
			}
			return base.OnPause();
		}
		
		protected override bool OnStop() {
			WindowManagerService.Instance.LeftButtonDownEvent -= Instance_LeftButtonDownEvent;
			WindowManagerService.Instance.LeftButtonClickedEvent -= Instance_LeftButtonClickedEvent;
			WindowManagerService.Instance.RightButtonClickedEvent -= Instance_RightButtonClickedEvent;
			WindowManagerService.Instance.CursorMoveEvent -= Instance_CursorMoveEvent;
			if ( myHoveringFlag ) {
				EndHover();
			}
			return base.OnStop();
		}
		/* END Action Overrides */
		
		/* BEGIN SubUpdate functions */
		internal override void SubUpdate () {
			// The label is updated here as well as by the child walk in Update, so its SubUpdate
			// runs twice per tick.
			myLabelNode.SubUpdate();
		}
		/* END SubUpdate functions */

		bool disposed = false;
		
		/// <summary>
		/// Protected implementation of Dispose pattern.
		/// </summary>
		/// <param name="disposing">
		/// If true, it is a call from Dispose();
		/// </param>
		protected override void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					// The button owns the label it created and disposes it only on an explicit
					// Dispose call.
					myLabelNode.Dispose();
				}
				disposed = true;
			}
			base.Dispose(disposing);
		}
	}
}
