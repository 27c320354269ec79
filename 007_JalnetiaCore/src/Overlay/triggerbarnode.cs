/*
 * Shows a horizontal bar with an icon button followed by one button for each ITriggable in
 * Triggables. Clicking a button calls that triggable's Trig, and Trig(slot) fires triggables by
 * SlotId. The State property drives the bar. Collapsed shows only the 64x50 icon. Hovering expands
 * it, which shows the buttons and restores the size saved by Sync. Leaving starts Collapsing with
 * a deadline FadeTime ahead, and OnTick collapses the bar once simulation time reaches it.
 * Clicking the icon toggles Pinned, which ignores leave events. Handlers on the icon and the
 * simulation tick are added in OnStart and removed in OnPause and OnStop.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;

using Jalnetia.Core;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Jalnetia.Timing;

namespace Jalnetia.Core.Overlay
{
    [Node]
    public class TriggerBarNode : PanelNode
    {
        /// <summary>
        /// Maps each triggable reference to its button. It is ordered by
        /// TriggableReferenceComparer, so SyncGraphics places buttons in that comparer's order
        /// rather than insertion order.
        /// </summary>
        private SortedDictionary< Reference, ButtonNode > myButtons = null;
        private ReferenceListProperty myTriggables = null;

        private SimpleProperty< ColorRGBA > myButtonColor = null;
        private SimpleProperty< ColorRGBA > myButtonDisabledColor = null;
        private SimpleProperty< ColorRGBA > myButtonMousedownColor = null;
        private SimpleProperty< ColorRGBA > myButtonMouseoverColor = null;
        private SimpleProperty< ColorRGBA > myButtonTextColor = null;
        private SimpleProperty< string > myButtonFont = null;

        private SimpleProperty< int > myMaxNumButtons = null;
        private SimpleProperty< uint > myButtonFontSize = null;

        private SimpleProperty< TriggerBarState > myState = null;

        private SimpleProperty< double > myFadeTime = null;

        private ReferenceProperty myIconButtonMaterial = null;
        private ReferenceProperty myIconButtonPinnedMaterial = null;

        private ReferenceProperty myButtonMaterial = null;
        private ReferenceProperty myButtonMousedownMaterial = null;
        private ReferenceProperty myButtonMouseoverMaterial = null;

        /// <summary>
        /// The icon sits at local 0,0 and is 64x50, which is the whole bar size while collapsed.
        /// </summary>
        private ButtonNode myIconButton = null;

        /// <summary>
        /// Makes the icon's AttachNode happen only on the first OnStart, while handlers are
        /// re-added on every start.
        /// </summary>
        private bool myStartedFlag = false;

        /// <summary>
        /// Expanded size saved by Sync and Init. Collapse overwrites Size with 64x50, and Expand
        /// puts this value back.
        /// </summary>
        Vector2 myOldSize = null;

        /// <summary>
        /// Simulation time at which a Collapsing bar collapses. Collapsing sets it and OnTick
        /// compares against it.
        /// </summary>
        double myTimeToFade;

        /// <summary>
        /// Set when a click unpins the bar, so the hover event that follows does not reopen it.
        /// Cleared on the next icon leave.
        /// </summary>
        bool myJustUnPinnedFlag = false;

        public TriggerBarNode()
            : base()
        {
            Init();
        }

        public TriggerBarNode( string aName )
            : base( aName )
        {
            Init();
        }

        /// <summary>
        /// Called by the container after it assigns Position and Size. The size must be saved
        /// before Collapse replaces it with 64x50, or Expand would restore the collapsed size.
        /// </summary>
        public void Sync()
        {
            myOldSize = Size.Value;
            SyncGraphics();
            if ( State.Value == TriggerBarState.Collapsed || State.Value == TriggerBarState.Undefined )
            {
                Collapse();
            }
        }

        private void Init()
        {
            myIconButtonMaterial = new ReferenceProperty( this, "IconButtonMaterial" );
            myIconButtonPinnedMaterial = new ReferenceProperty( this, "IconButtonPinnedMaterial" );

            myButtonMaterial = new ReferenceProperty( this, "ButtonMaterial" );
            myButtonMousedownMaterial = new ReferenceProperty( this, "ButtonMousedownMaterial" );
            myButtonMouseoverMaterial = new ReferenceProperty( this, "ButtonMouseoverMaterial" );

            myTriggables = new ReferenceListProperty( this, "Triggables" );

            // Button keys are compared with TriggableReferenceComparer, so ContainsKey and
            // ordering follow that comparer, not reference identity.
            myButtons = new SortedDictionary< Reference, ButtonNode >( new TriggableReferenceComparer() );

            myButtonColor = new SimpleProperty< ColorRGBA >( this, "ButtonColor" );
            myButtonColor.Value = new ColorRGBA( 1f, 1f, 1f, 1f );

            myButtonDisabledColor = new SimpleProperty< ColorRGBA >( this, "ButtonDisabledColor" );
            myButtonDisabledColor.Value = new ColorRGBA( 0.5f, 0.5f, 0.5f, 0.5f );

            myButtonFont = new SimpleProperty< string >( this, "ButtonFont" );
            myButtonFont.Value = DefaultFont;

            myButtonMousedownColor = new SimpleProperty< ColorRGBA >( this, "ButtonMousedownColor" );
            myButtonMousedownColor.Value = new ColorRGBA( 0.7f, 0.7f, 0.7f, 1f );

            myButtonMouseoverColor = new SimpleProperty< ColorRGBA >( this, "ButtonMouseoverColor" );
            myButtonMouseoverColor.Value = new ColorRGBA( 1f, 0f, 1f, 1f );
    

            myButtonTextColor = new SimpleProperty< ColorRGBA >( this, "ButtonTextColor" );
            myButtonTextColor.Value = new ColorRGBA();

            myMaxNumButtons = new SimpleProperty< int >( this, "MaxNumButtons" );
            // Also caps Triggables: a change to more entries than this throws in
            // OnPropertyChanged.
            myMaxNumButtons.Value = 9;

            myButtonFontSize = new SimpleProperty< uint >( this, "ButtonFontSize" );
            myButtonFontSize.Value = 16;

            myState = new SimpleProperty< TriggerBarState >( this, "State" );
            // Stays Undefined only until the Collapse call at the end of Init sets Collapsed.
            myState.Value = TriggerBarState.Undefined;

            myFadeTime = new SimpleProperty<double>( this, "FadeTime" );
            myFadeTime.Value = 0.3;
           
            AbsoluteXAxisCoordinates.Value = true;
            AbsoluteYAxisCoordinates.Value = true;

            myIconButton = new ButtonNode();
            // Added as a child here but attached to the scene only in OnStart.
            Children.Add( Reference.Create( myIconButton, new ReferenceType[] { ReferenceType.Visual, ReferenceType.Scene } ) );
            // All three icon colours are copied from the panel colour, so hover and press do not
            // change the icon tint.
            myIconButton.Color.Value = Color.Value;
            myIconButton.MousedownColor.Value = Color.Value;
            myIconButton.MouseoverColor.Value = Color.Value;
            myIconButton.Position.Value = new Vector2( 0f, 0f );
            myIconButton.Size.Value = new Vector2( 64, 50 );
            myIconButton.Material.Value = IconButtonMaterial.Value;
            myIconButton.MousedownMaterial.Value = IconButtonMaterial.Value;
            myIconButton.MouseoverMaterial.Value = IconButtonMaterial.Value;
            myIconButton.Font.Value = ButtonFont.Value;
            myIconButton.FontHeight.Value = ButtonFontSize.Value;
            myIconButton.TextColor.Value = ButtonTextColor.Value;
            myIconButton.TextMouseoverColor.Value = ButtonTextColor.Value;
            myIconButton.Visible.Value = Visible.Value;
            myIconButton.AbsoluteXAxisCoordinates.Value = true;
            myIconButton.AbsoluteYAxisCoordinates.Value = true;
            

            // Saves the construction-time size in case Expand runs before any Sync.
            myOldSize = Size.Value;

            foreach ( Reference v in Triggables )
            {
                // Every entry must implement ITriggable, since buttons read GuiName and click
                // handling casts to it.
                if ( !( v.Target is ITriggable ) )
                {
                    throw new System.InvalidOperationException( "Nodes in Triggables must inherit from ITriggable" );
                }

                // Entries the comparer treats as equal get a single button.
                if ( !myButtons.ContainsKey( v ) )
                {
                    CreateButtonForTriggable( v );
                }
            }
            // Lays out the buttons, then collapses so the bar starts as the icon alone in the
            // Collapsed state.
            SyncGraphics();
            Collapse();
        }

        protected override void OnPropertyChanged( NodePropertyChangedEventArgs e )
        {
            if ( e.PropertyName == "Triggables" )
            {
                // Checked before any teardown, so an oversized list throws and leaves the current
                // buttons in place.
                if ( Triggables.Count > MaxNumButtons.Value )
                {
                    throw new System.InvalidOperationException( "Number of ITriggables is greater than MaxNumButtons" );
                }

                // Rebuilds from scratch: each old button loses its click handler and is deleted
                // from the scene before the map is cleared.
                foreach ( KeyValuePair< Reference, ButtonNode > v in myButtons )
                {
                    v.Value.ButtonNodeLeftClickedEvent -= new EventHandler<EventArgs>( b_ButtonNodeLeftClickedEvent );
                    Scene.DeleteNode( v.Value );
                }
                myButtons.Clear();

                foreach ( Reference v in Triggables )
                {
                    if ( !( v.Target is ITriggable ) )
                    {
                        throw new System.InvalidOperationException( "Nodes in Triggables must inherit from ITriggable" );
                    }

                    if ( !myButtons.ContainsKey( v ) )
                    {
                        CreateButtonForTriggable( v );
                    }
                }


                SyncGraphics();
            }
            if ( e.PropertyName == "ButtonMaterial" || e.PropertyName == "ButtonMouseoverMaterial" || e.PropertyName == "ButtonMousedownMaterial" )
            {
                // Any one of the three material properties changing re-clones all three onto every
                // button, so each button holds its own copy.
                foreach ( KeyValuePair< Reference, ButtonNode > v in myButtons )
                {
                    v.Value.Material.Value = ( Reference )ButtonMaterial.Value.Clone();
                    v.Value.MousedownMaterial.Value = (Reference)ButtonMousedownMaterial.Value.Clone();
                    v.Value.MouseoverMaterial.Value = (Reference)ButtonMouseoverMaterial.Value.Clone();
                }
            }
            if ( e.PropertyName == "IconButtonMaterial" )
            {
                myIconButton.Material.Value = ( Reference )IconButtonMaterial.Value.Clone();
                myIconButton.MousedownMaterial.Value = ( Reference )IconButtonMaterial.Value.Clone();
            }
            if ( e.PropertyName == "Visible" )
            {
                // Null checks cover a Visible change that arrives before Init has created the icon
                // and the button map.
                if ( myIconButton != null )
                {
                    myIconButton.Visible.Value = Visible.Value;
                }
                if ( myButtons != null )
                {
                    foreach( KeyValuePair< Reference, ButtonNode > v in myButtons )
                    {
                        // Buttons show only when the bar is visible and also Expanded or Pinned,
                        // while the icon follows Visible alone.
                        v.Value.Visible.Value = (Visible.Value && ( State.Value == TriggerBarState.Expanded || State.Value == TriggerBarState.Pinned ) );
                    }
                }
            }

            base.OnPropertyChanged( e );
        }

        /// <summary>
        /// Lays out the buttons left to right after the icon. Each slot is 912 / MaxNumButtons wide
        /// and starts where the previous one ends. Example: with the default 9 buttons the slot is 912 / 9 =
        /// 101 (integer division). The first button then starts at x = 8 + 64 = 72 and is 101 wide.
        /// </summary>
        private void SyncGraphics()
        {
            double buttonWidth = 64;
            // Integer division, so MaxNumButtons of 0 throws DivideByZeroException.
            double buttonMaxWidth = 912 / MaxNumButtons.Value;
            if ( myButtons != null )
            {
                foreach ( KeyValuePair< Reference, ButtonNode > bt in myButtons )
                {
                    // y = 8 and height 42 keep each button inside the 50-tall row.
                    bt.Value.Position.Value = new Vector2( 8 + buttonWidth, 8 );
                    bt.Value.Size.Value = new Vector2( buttonMaxWidth, 42 );
                    buttonWidth += buttonMaxWidth;
                }
            }
        }

        /// <summary>
        /// Creates, attaches and registers one button for a triggable, then adds the click, hover
        /// and leave handlers. Hovering any button keeps the bar expanded, and leaving one starts
        /// the fade, just as the icon does. Callers check ITriggable first, so the as-cast is not
        /// null here.
        /// </summary>
        private void CreateButtonForTriggable( Reference aTriggable )
        {
            ITriggable triggable = aTriggable.Target as ITriggable;
            ButtonNode node = new ButtonNode();
            Scene.AttachNode( node );
            Children.Add( Reference.Create( node, new ReferenceType[] { ReferenceType.Visual, ReferenceType.Scene } ) );
            myButtons.Add( aTriggable, node );
            node.ButtonNodeLeftClickedEvent += new EventHandler<EventArgs>( b_ButtonNodeLeftClickedEvent );
            node.ButtonNodeHoverEvent += new EventHandler<EventArgs>( b_ButtonNodeHoverEvent );
            node.ButtonNodeLeaveEvent += new EventHandler<EventArgs>( b_ButtonNodeLeaveEvent );
            node.Color.Value = ButtonColor.Value;
            node.DisabledColor.Value = ButtonDisabledColor.Value;
            node.MousedownColor.Value = ButtonMousedownColor.Value;
            node.MouseoverColor.Value = ButtonMouseoverColor.Value;
            node.TextColor.Value = ButtonTextColor.Value;
            node.TextMouseoverColor.Value = ButtonTextColor.Value;
            node.Font.Value = ButtonFont.Value;
            node.FontHeight.Value = ButtonFontSize.Value;
            // These fractional values last only until SyncGraphics runs after the creating loop
            // and sets the pixel layout.
            node.Position.Value = new Vector2( 0.1, 0.1 );
            node.Size.Value = new Vector2( 1.0 / MaxNumButtons.Value, 0.9 );
            node.Text.Value = triggable.GuiName;            
            node.Material.Value = ( Reference )ButtonMaterial.Value.Clone();
            node.MousedownMaterial.Value = ( Reference )ButtonMousedownMaterial.Value.Clone();
            node.MouseoverMaterial.Value = ( Reference )ButtonMouseoverMaterial.Value.Clone();
            // A new button matches the current state: hidden unless the bar is Expanded or Pinned.
            node.Visible.Value = ( State.Value == TriggerBarState.Expanded || State.Value == TriggerBarState.Pinned );
            node.AbsoluteXAxisCoordinates.Value = true;
            node.AbsoluteYAxisCoordinates.Value = true;
        }

        void b_ButtonNodeLeaveEvent( object sender, EventArgs e )
        {
            Collapsing();
        }

        void b_ButtonNodeHoverEvent( object sender, EventArgs e )
        {
            Expand();
        }

        void b_ButtonNodeLeftClickedEvent( object sender, EventArgs e )
        {
            // Linear scan for the button that raised the click. Only its triggable fires.
            foreach ( KeyValuePair< Reference, ButtonNode > v in myButtons )
            {
                if ( v.Value.Equals( sender ) )
                {
                    ( ( ITriggable )v.Key.Target ).Trig();
                }
            }
        }

        /// <summary>
        /// Fires every triggable whose SlotId equals aSlotId. Several matches all fire, and no
        /// match does nothing.
        /// </summary>
        public void Trig( int aSlotId )
        {
            foreach ( KeyValuePair<Reference, ButtonNode> v in myButtons )
            {
                if ( ( ( ITriggable )v.Key.Target ).SlotId == aSlotId )
                {
                    ( ( ITriggable )v.Key.Target ).Trig();
                }
            }
        }

        protected override bool OnStart()
        {
           // The icon is attached to the scene once, even if the node is started again after a
           // pause.
           if ( !myStartedFlag )
           {
                Scene.AttachNode( myIconButton );
                myStartedFlag = true;
           }
           myIconButton.ButtonNodeHoverEvent += new EventHandler<EventArgs>( myIconButton_ButtonNodeHoverEvent );
           myIconButton.ButtonNodeLeaveEvent += new EventHandler<EventArgs>( myIconButton_ButtonNodeLeaveEvent );
           myIconButton.ButtonNodeLeftClickedEvent += new EventHandler<EventArgs>( myIconButton_ButtonNodeLeftClickedEvent );
           // OnTick drives the delayed collapse, so no fade completes while the node is paused or
           // stopped.
           SimulationService.Instance.Tick += OnTick;
           return base.OnStart();
        }

        protected override bool OnPause()
        {
            myIconButton.ButtonNodeHoverEvent -= new EventHandler<EventArgs>( myIconButton_ButtonNodeHoverEvent );
            myIconButton.ButtonNodeLeaveEvent -= new EventHandler<EventArgs>( myIconButton_ButtonNodeLeaveEvent );
            myIconButton.ButtonNodeLeftClickedEvent -= new EventHandler<EventArgs>( myIconButton_ButtonNodeLeftClickedEvent );
            SimulationService.Instance.Tick -= OnTick;
            return base.OnPause();
        }

        protected override bool OnStop()
        {
            myIconButton.ButtonNodeHoverEvent -= new EventHandler<EventArgs>( myIconButton_ButtonNodeHoverEvent );
            myIconButton.ButtonNodeLeaveEvent -= new EventHandler<EventArgs>( myIconButton_ButtonNodeLeaveEvent );
            myIconButton.ButtonNodeLeftClickedEvent -= new EventHandler<EventArgs>( myIconButton_ButtonNodeLeftClickedEvent );
            SimulationService.Instance.Tick -= OnTick;
            return base.OnStop();
        }


        /// <summary>
        /// Collapses only if the bar is still Collapsing at the deadline. A hover in the meantime
        /// sets Expanded, so an old deadline is ignored.
        /// </summary>
        void OnTick( object sender, EventArgs e )
        {
            if ( SimulationService.Instance.Timer.Time >= myTimeToFade )
            {
                if ( State.Value == TriggerBarState.Collapsing )
                {
                    Collapse();
                }
            }
        }

        void myIconButton_ButtonNodeLeftClickedEvent( object sender, EventArgs e )
        {
            Pin();
        }

        /// <summary>
        /// Toggles pinning. From Pinned it collapses and sets myJustUnPinnedFlag, because the
        /// pointer is still over the icon and its hover would reopen the bar. Otherwise it expands,
        /// switches the icon to the pinned materials and sets Pinned. Expand acts only from
        /// Collapsed or Collapsing, so an already Expanded bar keeps its layout and just becomes
        /// Pinned.
        /// </summary>
        void Pin()
        {
            if ( State.Value == TriggerBarState.Pinned )
            {
                Collapse();
                myJustUnPinnedFlag = true;
                return;
            }
            else
            {
                Expand();
            }
            myIconButton.Material.Value = (Reference)myIconButtonPinnedMaterial.Value.Clone();
            myIconButton.MousedownMaterial.Value = (Reference)myIconButtonPinnedMaterial.Value.Clone();
            State.Value = TriggerBarState.Pinned;
        }

        void myIconButton_ButtonNodeLeaveEvent( object sender, EventArgs e )
        {
            // Has no effect while Pinned, so a pinned bar stays open when the pointer leaves.
            Collapsing();


            if ( myJustUnPinnedFlag )
            {
                myJustUnPinnedFlag = false;
                return;
            }
        }

        /// <summary>
        /// Starts the fade unless the bar is pinned. Example: at time 10.0 with FadeTime 0.3, the
        /// first tick at or after 10.3 collapses the bar, as long as it is still Collapsing.
        /// </summary>
        void Collapsing()
        {
            if ( State.Value != TriggerBarState.Pinned )
            {
                State.Value = TriggerBarState.Collapsing;
                myTimeToFade = SimulationService.Instance.Timer.Time + FadeTime.Value;
            }           
        }

        /// <summary>
        /// Hides all trigger buttons, shrinks the bar to the icon's 64x50 and restores the unpinned
        /// icon materials. It leaves myOldSize alone, so a later Expand can restore the full size.
        /// </summary>
        public void Collapse()
        {
            if ( State.Value == TriggerBarState.Expanded ||
                State.Value == TriggerBarState.Pinned ||
                State.Value == TriggerBarState.Undefined ||
                State.Value == TriggerBarState.Collapsing || 
                State.Value == TriggerBarState.Collapsed )
            {
                foreach ( KeyValuePair< Reference, ButtonNode > v in myButtons )
                {
                    v.Value.Visible.Value = false;
                }
                Size.Value = new Vector2( 64, 50 );

                myIconButton.Material.Value = (Reference)myIconButtonMaterial.Value.Clone();
                myIconButton.MousedownMaterial.Value = (Reference)myIconButtonMaterial.Value.Clone();

                State.Value = TriggerBarState.Collapsed;
            }               
        }

        void myIconButton_ButtonNodeHoverEvent( object sender, EventArgs e )
        {
            if ( !myJustUnPinnedFlag )
            {
                Expand();
            }
        }

        /// <summary>
        /// Acts only when the bar is visible and Collapsed or Collapsing. It shows the buttons,
        /// restores the saved size and lays the buttons out again.
        /// </summary>
        void Expand()
        {
            if ( Visible.Value )
            {
                if ( State.Value == TriggerBarState.Collapsed || State.Value == TriggerBarState.Collapsing )
                {
                    foreach ( KeyValuePair<Reference, ButtonNode> v in myButtons )
                    {
                        v.Value.Visible.Value = true;
                    }
                    Size.Value = myOldSize;

                    State.Value = TriggerBarState.Expanded;
                    SyncGraphics();
                }
            }
        }

        [Property]
        public ReferenceProperty IconButtonMaterial
        {
            get
            {
                return myIconButtonMaterial;
            }
        }

        [Property]
        public ReferenceProperty IconButtonPinnedMaterial
        {
            get
            {
                return myIconButtonPinnedMaterial;
            }
        }

        [Property]
        public ReferenceProperty ButtonMousedownMaterial
        {
            get
            {
                return myButtonMousedownMaterial;
            }
        }

        [Property]
        public ReferenceProperty ButtonMouseoverMaterial
        {
            get
            {
                return myButtonMouseoverMaterial;
            }
        }

        [Property]
        public ReferenceProperty ButtonMaterial
        {
            get
            {
                return myButtonMaterial;
            }
        }

        /// <summary>
        /// Delay in simulation timer units between leaving the bar and its collapse.
        /// </summary>
        [Property]
        public SimpleProperty< double > FadeTime
        {
            get
            {
                return myFadeTime;
            }
        }

        /// <summary>
        /// Written by Pin, Collapsing, Collapse and Expand as the user interacts. Sync collapses
        /// the bar when it is Collapsed or Undefined.
        /// </summary>
        [Property]
        public SimpleProperty< TriggerBarState > State
        {
            get
            {
                return myState;
            }
        }

        [Property]
        [CLSCompliant(false)]
        public SimpleProperty<uint> ButtonFontSize
        {
            get
            {
                return myButtonFontSize;
            }
        }

        /// <summary>
        /// Divides the 912-wide button area into slots and caps the size of Triggables.
        /// </summary>
        [Property]
        public SimpleProperty< int > MaxNumButtons
        {
            get
            {
                return myMaxNumButtons;
            }
        }

        [Property]
        public SimpleProperty<ColorRGBA> ButtonColor
        {
            get
            {
                return myButtonColor;
            }
        }

        [Property]
        public SimpleProperty<ColorRGBA> ButtonDisabledColor
        {
            get
            {
                return myButtonDisabledColor;
            }
        }

        [Property]
        public SimpleProperty<ColorRGBA> ButtonMousedownColor
        {
            get
            {
                return myButtonMousedownColor;
            }
        }

        [Property]
        public SimpleProperty<ColorRGBA> ButtonMouseoverColor
        {
            get
            {
                return myButtonMouseoverColor;
            }
        }

        [Property]
        public SimpleProperty<ColorRGBA> ButtonTextColor
        {
            get
            {
                return myButtonTextColor;
            }
        }

        [Property]
        public SimpleProperty<string> ButtonFont
        {
            get
            {
                return myButtonFont;
            }
        }

        /// <summary>
        /// Any change rebuilds all buttons. Entries must implement ITriggable and must not
        /// outnumber MaxNumButtons.
        /// </summary>
        [Property]
        public ReferenceListProperty Triggables
        {
            get
            {
                return myTriggables;
            }
        }
    }
}
