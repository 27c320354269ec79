/*
 * Reports which scene node the mouse cursor is over, on every cursor move while the sensor runs.
 * OnStart attaches a single cursor-move handler, and OnPause and OnStop remove it. For each move
 * the handler picks through the configured viewport and matches the hit to a node the way
 * ClickSensorNode does. It stores that node in Target and raises MouseOver when something matched.
 */
using System;
using Jalnetia.Core.Sensors;
using Jalnetia.Deployment;

namespace Jalnetia.Core.Sensors
{
    /// <summary>
    /// Carries one MouseOver notification; the values are fixed at construction.
    /// </summary>
    public class MouseOverSensorNodeEventArgs : EventArgs
    {
        private int myCursorXPos;
        private int myCursorYPos;
        private Node myHoveredNode;

        public MouseOverSensorNodeEventArgs( int aCursorXPos, int aCursorYPos,
            Node aHoveredNode )
        {
            myCursorXPos = aCursorXPos;
            myCursorYPos = aCursorYPos;
            myHoveredNode = aHoveredNode;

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
        /// The node the cursor is over
        /// </summary>
        public Node HoveredNode
        {
            get { return myHoveredNode; }

        }

    }

    /// <summary>
    /// A node that is able to detect when the mouse moves over 
    /// scenegraph nodes.
    /// </summary>
    [Node]
    public class MouseOverSensorNode : Node
    {
        #region class members

        /// <summary>
        /// Raised on every cursor move that lands on a matching node, not only on entering it, so
        /// subscribers get repeated events while the cursor moves across the same node.
        /// </summary>
        public event EventHandler<MouseOverSensorNodeEventArgs> MouseOver;

        /// <summary>
        /// Input: when the list is empty, the sensor's scene parents and their direct children are
        /// searched instead.
        /// </summary>
        private ReferenceListProperty myTargets;

        /// <summary>
        /// Output: backs Target and is rewritten on every cursor move.
        /// </summary>
        private ReferenceProperty myNode;

        /// <summary>
        /// Must be set before the first cursor move; unlike ClickSensorNode there is no fallback to
        /// a default viewport.
        /// </summary>
        private ReferenceProperty myViewportNode;

        #endregion

        public MouseOverSensorNode()
        {
            Init();
        }

        public MouseOverSensorNode( string name )
            : base( name )
        {
            Init();
        }

        #region class methods

        /// <summary>
        /// No defaults are assigned, so Viewport, Target and Targets start unset.
        /// </summary>
        private void Init()
        {
            myViewportNode = new ReferenceProperty( this, "Viewport" );

            myNode = new ReferenceProperty( this, "Target" );

            myTargets = new ReferenceListProperty( this, "Targets" );
        }

        protected override bool OnStart()
        {
            WindowManagerService.Instance.CursorMoveEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_CursorMoveEvent );

            return base.OnStart();
        }

        /// <summary>
        /// OnPause and OnStop both remove the handler; delegate equality on object and method
        /// matches the one added in OnStart.
        /// </summary>
        protected override bool OnPause()
        {
            WindowManagerService.Instance.CursorMoveEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_CursorMoveEvent );
            return base.OnPause();
        }

        protected override bool OnStop()
        {
            WindowManagerService.Instance.CursorMoveEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_CursorMoveEvent );

            return base.OnStop();
        }

        private void myWindowManagerService_CursorMoveEvent( object aSender, MouseEventArgs someArgs )
        {
            // Cleared first so that moving off every target leaves Target null; no event reports
            // that change, only MouseOver stopping.
            myNode.Value = Reference.Null;

            // An unset Viewport makes this handler throw on the first cursor move after start.
            if ( Viewport.Value.IsNull() )
            {
                throw new InvalidOperationException( "Viewport property not set" );
            }

            if ( !Viewport.Value.IsNull() )
            {
                // Viewport must reference a ViewportNode, or the cast throws InvalidCastException.
                HitCollection lCollection =
                    IntersectService.Instance.Pick( someArgs.CursorXPosition, someArgs.CursorYPosition,
                    (ViewportNode)Viewport.Value.Target );

                // Same matching rules as ClickSensorNode. The Targets list takes priority;
                // otherwise the sensor's parents and their direct children are searched, and the
                // nearest matching hit is the one reported.
                foreach ( Hit lHit in lCollection )
                {
                    if ( !myNode.Value.IsNull() )
                    {
                        break;
                    }
                    if ( Targets.Count != 0 )
                    {
                        // Example: with Targets [Table, Cup] and a hit whose NodePath holds both,
                        // Table is reported because list order decides.
                        foreach ( Reference lReference in Targets )
                        {
                            if ( lHit.NodePath.Contains( (Node)lReference.Target ) )
                            {
                               
                                myNode.Value = (Reference)lReference.Clone();
                                break;
                            }
                        }
                    }
                    else
                    {

                        foreach ( Node lNode in SceneParents )
                        {
                            if ( lHit.NodePath.Contains( lNode ) )
                            {
                               
                                myNode.Value = Reference.Create( lNode );
                                break;
                            }
                            else
                            {
                                // The break on a child match leaves only this inner loop, so a
                                // later parent or its child on the same path can replace the
                                // match.
                                foreach ( Node lNode2 in lNode.SceneChildren )
                                {
                                    if ( lHit.NodePath.Contains( lNode2 ) )
                                    {
                                        
                                        myNode.Value = Reference.Create( lNode2 );
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The cursor coordinates passed on are those of the move event, not of the hit
                // point.
                if ( !myNode.Value.IsNull() )
                {
                    if ( MouseOver != null )
                    {
                        MouseOver( this, new MouseOverSensorNodeEventArgs( someArgs.CursorXPosition,
                            someArgs.CursorYPosition, (Node)myNode.Value.Target ) );
                    }
                }
            }
        }

        #endregion

        #region class properties

        /// <summary>
        /// The viewport in which geometry this node should work on.
        /// </summary>
        [PropertyAttribute]
        public ReferenceProperty Viewport
        {
            get { return myViewportNode; }
        }

        /// <summary>
        /// The node the cursor is over.
        /// </summary>
        [PropertyAttribute]
        public ReferenceProperty Target
        {
            get { return myNode; }
        }

        /// <summary>
        /// A list of all nodes that should be examined for
        /// the cursor moving over them.
        /// </summary>
        [PropertyAttribute]
        public ReferenceListProperty Targets
        {
            get { return myTargets; }

        }             

        #endregion
    }
}
