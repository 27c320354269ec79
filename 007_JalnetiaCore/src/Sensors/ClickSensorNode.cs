/*
 * Turns mouse button events from the window manager into scene-level click notifications. While
 * the sensor is started it listens to nine press, click and double-click events, and each handler
 * forwards to ActOnEvent only when the configured button and click type match, plus the flank for
 * single clicks. ActOnEvent picks through the viewport at the cursor and chooses the first hit
 * that lands on a target node. It stores that node in Target, stores the hit point in
 * TargetLocalClickPoint, and raises Clicked. Pausing or stopping detaches the handlers again, so
 * no clicks are seen while the node is not running.
 */
using System;
using Jalnetia.Core.Sensors;
using Jalnetia.Deployment;
using Jalnetia.Math;

namespace Jalnetia.Core.Sensors
{
    /// <summary>
    /// Carries the data of one Clicked event; the values are fixed at construction and exposed
    /// read-only.
    /// </summary>
    public class ClickSensorNodeEventArgs : EventArgs
    {
        private int myCursorXPos;
        private int myCursorYPos;
        private Node myClickedNode;

        /// <summary>
        /// The coordinates come from the window manager event, and ClickedNode is the node the
        /// sensor resolved, which may be an ancestor of the geometry that was actually hit.
        /// </summary>
        public ClickSensorNodeEventArgs( int aCursorXPos, int aCursorYPos,
            Node aClickedNode)
        {
            myCursorXPos = aCursorXPos;
            myCursorYPos = aCursorYPos;
            myClickedNode = aClickedNode;
            
        }

        /// <summary>
        /// The cursor X position
        /// </summary>
        public int CursorXPosition
        {
            get { return myCursorXPos; }            
        }

        /// <summary>
        /// The cursor Y position
        /// </summary>
        public int CursorYPosition
        {
            get { return myCursorYPos; }            
        }

        /// <summary>
        /// The node that has been clicked
        /// </summary>
        public Node ClickedNode
        {
            get { return myClickedNode; }
            
        }        

    }

    /// <summary>
    /// A node that is able to detect clicks on nodes in the scene.
    /// </summary>
    [Node]
    public class ClickSensorNode : Node
    {
        #region class members

        /// <summary>
        /// Raised only when a click resolves to a node; clicks on empty space or on unrelated
        /// geometry set Target to null but raise nothing.
        /// </summary>
        public event EventHandler<ClickSensorNodeEventArgs> Clicked;

        /// <summary>
        /// Output: the chosen hit's LocalIntersectPoint, reset at the start of every accepted
        /// click.
        /// </summary>
        private SimpleProperty<Vector3> myTargetLocalClickPoint;

        /// <summary>
        /// Input: the nodes to test against; when the list is empty the sensor searches its scene
        /// parents and their children instead.
        /// </summary>
        private ReferenceListProperty myTargets;

        /// <summary>
        /// Output: backs Target, the node chosen by the last accepted click.
        /// </summary>
        private ReferenceProperty myNode;

        /// <summary>
        /// Backs Viewport; ActOnEvent may fill it with the default viewport when it is unset.
        /// </summary>
        private ReferenceProperty myViewportNode;

        private SimpleProperty<MouseButton> myMouseButton;

        private SimpleProperty<ClickType> myClickType;

        /// <summary>
        /// Together with myMouseButton and myClickType this decides which of the nine window
        /// manager handlers forward to ActOnEvent.
        /// </summary>
        private SimpleProperty<Flank> myFlank;

        #endregion

        /// <summary>
        /// Both constructors run Init so every property object exists before a handler or accessor
        /// touches it.
        /// </summary>
        public ClickSensorNode()
        {
            Init();
        }

        public ClickSensorNode( string name )
            : base( name )
        {
            Init();
        }

        #region class methods

        /// <summary>
        /// Double-click handlers ignore ClickGeneratingFlank: with Type set to DoubleClick only the
        /// button has to match.
        /// </summary>
        private void myWindowManagerService_MiddleButtonDoubleClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            if ( Button.Value == MouseButton.Middle &&
                Type.Value == ClickType.DoubleClick )
            {
                ActOnEvent( someArgs );
            }
        }

        private void myWindowManagerService_RightButtonDoubleClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            if ( Button.Value == MouseButton.Right &&
                Type.Value == ClickType.DoubleClick )
            {
                ActOnEvent( someArgs );
            }
        }

        private void myWindowManagerService_LeftButtonDoubleClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            if ( Button.Value == MouseButton.Left &&
                Type.Value == ClickType.DoubleClick )
            {
                ActOnEvent( someArgs );
            }
        }

        /// <summary>
        /// Clicked handlers act only when ClickGeneratingFlank is Up, and the ButtonDown handlers
        /// act only when it is Down, so a single click is acted on through exactly one of the two
        /// event kinds.
        /// </summary>
        private void myWindowManagerService_MiddleButtonClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            if ( Button.Value == MouseButton.Middle &&
                 Type.Value == ClickType.SingleClick &&
                 ClickGeneratingFlank.Value == Flank.Up )
            {
                ActOnEvent( someArgs );
            }

        }

        private void myWindowManagerService_RightButtonClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            if ( Button.Value == MouseButton.Right &&
                 Type.Value == ClickType.SingleClick &&
                 ClickGeneratingFlank.Value == Flank.Up )
            {
                ActOnEvent( someArgs );
            }
        }

        /// <summary>
        /// The properties are read on every event, so changing Button, Type or the flank while the
        /// sensor runs takes effect with the next mouse event without resubscribing.
        /// </summary>
        private void myWindowManagerService_LeftButtonClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            if ( Button.Value == MouseButton.Left &&
                 Type.Value == ClickType.SingleClick &&
                 ClickGeneratingFlank.Value == Flank.Up )
            {
                ActOnEvent( someArgs );
            }
        }

        /// <summary>
        /// Example: with Button Right, Type SingleClick and Flank Down, this handler calls
        /// ActOnEvent, while the right-button clicked and double-clicked handlers return without
        /// acting.
        /// </summary>
        private void myWindowManagerService_RightButtonDownEvent( object sender, MouseEventArgs e )
        {
            if ( Button.Value == MouseButton.Right &&
                 Type.Value == ClickType.SingleClick &&
                 ClickGeneratingFlank.Value == Flank.Down )
            {
                ActOnEvent( e );
            }

        }

        private void myWindowManagerService_MiddleButtonDownEvent( object sender, MouseEventArgs e )
        {
            if ( Button.Value == MouseButton.Middle &&
                 Type.Value == ClickType.SingleClick &&
                 ClickGeneratingFlank.Value == Flank.Down )
            {
                ActOnEvent( e );
            }
        }

        private void myWindowManagerService_LeftButtonDownEvent( object sender, MouseEventArgs e )
        {
            if ( Button.Value == MouseButton.Left &&
                 Type.Value == ClickType.SingleClick &&
                 ClickGeneratingFlank.Value == Flank.Down )
            {
                ActOnEvent( e );
            }
        }

        /// <summary>
        /// Defaults make the sensor react to a left-button single click on Flank.Up; Viewport,
        /// Target and Targets start unset. The name strings match the public property names below.
        /// </summary>
        private void Init()
        {
            myFlank = new SimpleProperty<Flank>( this, "ClickGeneratingFlank" );
            myFlank.Value = Flank.Up;

            myMouseButton = new SimpleProperty<MouseButton>( this, "Button" );
            myMouseButton.Value = MouseButton.Left;

            myClickType = new SimpleProperty<ClickType>( this, "Type" );
            myClickType.Value = ClickType.SingleClick;

            myTargetLocalClickPoint = new SimpleProperty<Vector3>( this, "TargetLocalClickPoint" );
            myTargetLocalClickPoint.Value = new Vector3( 0, 0, 0 );

            myViewportNode = new ReferenceProperty( this, "Viewport" );

            myNode = new ReferenceProperty( this, "Target" );

            myTargets = new ReferenceListProperty( this, "Targets" );
        }

        /// <summary>
        /// Resolves the node under the cursor for one accepted mouse event and publishes it through
        /// Target, TargetLocalClickPoint and Clicked.
        /// </summary>
        private void ActOnEvent( MouseEventArgs someArgs )
        {
            // The previous result is cleared first, so a click that matches nothing leaves Target
            // null, and the loop below can treat a non-null Target as its found flag.
            myNode.Value = Reference.Null;

            myTargetLocalClickPoint.Value = null;

            // When no viewport was configured, the node with id __DefaultViewport__ is looked up
            // and its reference is written into Viewport itself, so later clicks skip this lookup.
            if ( Viewport.Value.IsNull() )
            {
                myViewportNode.Value = Reference.Create( Scene.FindNodeById( "__DefaultViewport__" ) );

                if ( myViewportNode.Value == null )
                {
                    throw new InvalidOperationException( "Viewport property not set" );
                }
            }

            if ( !Viewport.Value.IsNull() )
            {
                // The referenced node is cast to ViewportNode, so Viewport must point at a
                // ViewportNode; any other node type throws InvalidCastException here.
                HitCollection lCollection =
                    IntersectService.Instance.Pick( someArgs.CursorXPosition, someArgs.CursorYPosition,
                    (ViewportNode)Viewport.Value.Target );

                // The hits come nearest first, and the walk stops at the first hit that matches,
                // so the node reported is the one the cursor is on, not one hidden behind it.
                foreach ( Hit lHit in lCollection )
                {
                    if ( !myNode.Value.IsNull() )
                    {
                        break;
                    }
                    // A non-empty Targets list replaces the scene-based search entirely, and the
                    // first listed target found in the hit's NodePath wins. Example: with Targets
                    // [Car, Wheel] and a hit whose path holds both, Car is reported.
                    if ( Targets.Count != 0 )
                    {
                        foreach ( Reference lReference in Targets )
                        {
                            if ( lHit.NodePath.Contains( (Node)lReference.Target ) )
                            {
                                myTargetLocalClickPoint.Value = lHit.LocalIntersectPoint;
                                // The list entry is cloned so that Target holds its own Reference
                                // rather than the object stored in Targets.
                                myNode.Value = (Reference)lReference.Clone();                                
                                break;
                            }
                        }
                    }
                    else
                    {

                        // Without Targets, the candidates are each scene parent of this sensor and
                        // then that parent's direct scene children; a parent found on the path is
                        // taken before its children are looked at.
                        foreach ( Node lNode in SceneParents )
                        {
                            if ( lHit.NodePath.Contains( lNode ) )
                            {
                                myTargetLocalClickPoint.Value = lHit.LocalIntersectPoint;

                                myNode.Value = Reference.Create( lNode );
                                break;
                            }
                            else
                            {
                                foreach ( Node lNode2 in lNode.SceneChildren )
                                {
                                    if ( lHit.NodePath.Contains( lNode2 ) )
                                    {
                                        myTargetLocalClickPoint.Value = lHit.LocalIntersectPoint;

                                        myNode.Value = Reference.Create( lNode2 );
                                        // This break leaves only the children loop, and the parent
                                        // loop keeps going, so a later parent or one of its
                                        // children on the same NodePath replaces this match.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Subscribers see only successful matches, and the coordinates passed on are those
                // of the window event, not of the hit.
                if ( !myNode.Value.IsNull() )
                {
                    if ( Clicked != null )
                    {
                        Clicked( this, new ClickSensorNodeEventArgs( someArgs.CursorXPosition,
                            someArgs.CursorYPosition, (Node)myNode.Value.Target ) );
                    }
                }
            }
        }

        /// <summary>
        /// All nine handlers are subscribed whatever Button, Type and the flank are, since the
        /// filtering happens inside each handler at event time.
        /// </summary>
        protected override bool OnStart()
        {
            WindowManagerService.Instance.LeftButtonDownEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDownEvent );

            WindowManagerService.Instance.MiddleButtonDownEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDownEvent );

            WindowManagerService.Instance.RightButtonDownEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDownEvent );

            WindowManagerService.Instance.LeftButtonClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonClickedEvent );

            WindowManagerService.Instance.RightButtonClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonClickedEvent );

            WindowManagerService.Instance.MiddleButtonClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonClickedEvent );

            WindowManagerService.Instance.LeftButtonDoubleClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDoubleClickedEvent );

            WindowManagerService.Instance.RightButtonDoubleClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDoubleClickedEvent );

            WindowManagerService.Instance.MiddleButtonDoubleClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDoubleClickedEvent );

            return base.OnStart();
        }

        

        /// <summary>
        /// A delegate built from the same method on the same object compares equal to the one added
        /// in OnStart, so each -= removes that earlier subscription.
        /// </summary>
        protected override bool OnPause()
        {
            WindowManagerService.Instance.LeftButtonDownEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDownEvent );

            WindowManagerService.Instance.MiddleButtonDownEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDownEvent );

            WindowManagerService.Instance.RightButtonDownEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDownEvent );

            WindowManagerService.Instance.LeftButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonClickedEvent );

            WindowManagerService.Instance.RightButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonClickedEvent );

            WindowManagerService.Instance.MiddleButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonClickedEvent );

            WindowManagerService.Instance.LeftButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDoubleClickedEvent );

            WindowManagerService.Instance.RightButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDoubleClickedEvent );

            WindowManagerService.Instance.MiddleButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDoubleClickedEvent );
            return base.OnPause();
        }

        /// <summary>
        /// Detaches the same nine handlers as OnPause, so a sensor stopped straight from running
        /// receives no further mouse events.
        /// </summary>
        protected override bool OnStop()
        {
            WindowManagerService.Instance.LeftButtonDownEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDownEvent );

            WindowManagerService.Instance.MiddleButtonDownEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDownEvent );

            WindowManagerService.Instance.RightButtonDownEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDownEvent );

            WindowManagerService.Instance.LeftButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonClickedEvent );

            WindowManagerService.Instance.RightButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonClickedEvent );

            WindowManagerService.Instance.MiddleButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonClickedEvent );

            WindowManagerService.Instance.LeftButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDoubleClickedEvent );

            WindowManagerService.Instance.RightButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDoubleClickedEvent );

            WindowManagerService.Instance.MiddleButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDoubleClickedEvent );            

            return base.OnStop();
        }

        #endregion

        #region class properties

        /// <summary>
        /// The flank that generates the click.
        /// </summary>
        [PropertyAttribute]
        public SimpleProperty<Flank> ClickGeneratingFlank
        {
            get{ return myFlank; }            
        }        

        /// <summary>
        /// The mouse button that the sensor should react on.
        /// </summary>
        [PropertyAttribute]
        public SimpleProperty<MouseButton> Button
        {
            get { return myMouseButton; }
        }

        /// <summary>
        /// The click type detected.
        /// </summary>
        [PropertyAttribute]
        public SimpleProperty<ClickType> Type
        {
            get { return myClickType; }            
        }

        /// <summary>
        /// The viewport in which geometry this node should work on.
        /// </summary>
        [PropertyAttribute]
        public ReferenceProperty Viewport
        {
            get { return myViewportNode; }            
        }

        /// <summary>
        /// The node that has been clicked.
        /// </summary>
        [PropertyAttribute]
        public ReferenceProperty Target
        {
            // Written by ActOnEvent on every accepted click, and null after a click that matched
            // no target.
            get { return myNode; }            
        }

        /// <summary>
        /// A list of all nodes that should be examined for
        /// clicks.
        /// </summary>
        [PropertyAttribute]
        public ReferenceListProperty Targets
        {
            get { return myTargets; }
            
        }        

        /// <summary>
        /// The local click position in the target node space.
        /// </summary>
        [PropertyAttribute]
        public SimpleProperty<Vector3> TargetLocalClickPoint
        {
            // Holds the LocalIntersectPoint of the hit that chose Target.
            get { return myTargetLocalClickPoint; }            
        }

        #endregion
    }
}
