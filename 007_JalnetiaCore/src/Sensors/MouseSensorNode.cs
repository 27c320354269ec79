/*
 * Presents mouse input as node events by combining two sources. The window manager supplies clicks
 * and double-clicks of the left, middle and right buttons, and cursor positions. The peripheral
 * service's mouse device supplies free axis motion, and its keyboard device supplies presses and
 * releases of three specific keys, which are reported as button presses and releases. Cursor
 * positions from the window manager are cached and reused for the device-driven events, because
 * those events carry no window position of their own. Every subscription, including the recreate
 * hook, is attached in OnStart and detached in OnPause and OnStop.
 */
using System;

using Jalnetia.Math;
using Jalnetia.Timing;

using Jalnetia.Input;

using Jalnetia.Deployment;

namespace Jalnetia.Core.Sensors
{
    [Node]
    public class MouseSensorNode : Node
    {
        #region class members

        /// <summary>
        /// Last window cursor position seen in a CursorMoveEvent; the key-driven button handlers
        /// and the move handler read it.
        /// </summary>
        private int myCursorXPosCache;
        private int myCursorYPosCache;

        #endregion

        public MouseSensorNode()
        {
            Init();
        }

        public MouseSensorNode( string name )
            : base( name )
        {
            Init();
        }

        #region class events

        public event EventHandler<MouseSensorNodeMoveEventArgs> Moved;

        /// <summary>
        /// Button numbers are 0 for left, 1 for middle and 2 for right in click events; the
        /// key-driven press and release events reuse 0, 1 and 2 for their three keys.
        /// </summary>
        public event EventHandler<MouseSensorNodeButtonEventArgs> ButtonClicked;

        public event EventHandler<MouseSensorNodeButtonEventArgs> ButtonDoubleClicked;

        public event EventHandler<MouseSensorNodeButtonEventArgs> ButtonPressed;

        public event EventHandler<MouseSensorNodeButtonEventArgs> ButtonReleased;

        #endregion

        /// <summary>
        /// Resets the cursor cache to the window origin. Until the first CursorMoveEvent arrives,
        /// keyboard button events and Moved events report position 0,0.
        /// </summary>
        private void Init()
        {
            myCursorXPosCache = 0;
            myCursorYPosCache = 0;
        }

        /// <summary>
        /// Runs after the peripheral service rebuilds its mouse and keyboard. It attaches the
        /// device handlers to the new Mouse and Keyboard objects, which do not carry the handlers
        /// attached in OnStart. It is hooked from OnStart to OnPause or OnStop, so only a started
        /// node hears a recreate.
        /// </summary>
        private void Instance_InputSystemsRecreated( object sender, EventArgs e )
        {
            PeripheralService.Instance.Mouse.MouseMoveEvent
                    += new EventHandler<MouseKeyboardEventData>( myMouseDevice_MouseMoveEvent );

            PeripheralService.Instance.Keyboard.KeyboardPressEvent
                += new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardPressEvent );

            PeripheralService.Instance.Keyboard.KeyboardReleaseEvent
                += new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardReleaseEvent );
        }

        #region class methods

        /// <summary>
        /// Attaches to seven window manager events, three device events and InputSystemsRecreated,
        /// then lets the base class start and returns its result unchanged. Every handler added
        /// here needs a matching removal in both OnPause and OnStop, or a paused node would keep
        /// raising events.
        /// </summary>
        protected override bool OnStart() 
        {
            WindowManagerService.Instance.LeftButtonClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonClickedEvent );

            WindowManagerService.Instance.LeftButtonDoubleClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDoubleClickedEvent );

            WindowManagerService.Instance.MiddleButtonClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonClickedEvent );

            WindowManagerService.Instance.MiddleButtonDoubleClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDoubleClickedEvent );

            WindowManagerService.Instance.RightButtonClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonClickedEvent );

            WindowManagerService.Instance.RightButtonDoubleClickedEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDoubleClickedEvent );

            WindowManagerService.Instance.CursorMoveEvent
                += new EventHandler<MouseEventArgs>( myWindowManagerService_CursorMoveEvent );

            PeripheralService.Instance.Mouse.MouseMoveEvent
                += new EventHandler<MouseKeyboardEventData>( myMouseDevice_MouseMoveEvent );

            PeripheralService.Instance.Keyboard.KeyboardPressEvent
                += new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardPressEvent );

            PeripheralService.Instance.Keyboard.KeyboardReleaseEvent
                += new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardReleaseEvent );

            PeripheralService.Instance.InputSystemsRecreated
                += new EventHandler<EventArgs>( Instance_InputSystemsRecreated );

            return base.OnStart();
        }

        /// <summary>
        /// Removes the same eleven handlers that OnStart added; a freshly created delegate removes
        /// them because delegates compare equal when their target and method match.
        /// </summary>
        protected override bool OnPause()
        {
            WindowManagerService.Instance.LeftButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonClickedEvent );

            WindowManagerService.Instance.LeftButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDoubleClickedEvent );

            WindowManagerService.Instance.MiddleButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonClickedEvent );

            WindowManagerService.Instance.MiddleButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDoubleClickedEvent );

            WindowManagerService.Instance.RightButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonClickedEvent );

            WindowManagerService.Instance.RightButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDoubleClickedEvent );

            WindowManagerService.Instance.CursorMoveEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_CursorMoveEvent );

            PeripheralService.Instance.Mouse.MouseMoveEvent
                -= new EventHandler<MouseKeyboardEventData>( myMouseDevice_MouseMoveEvent );

            PeripheralService.Instance.Keyboard.KeyboardPressEvent
                -= new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardPressEvent );

            PeripheralService.Instance.Keyboard.KeyboardReleaseEvent
                -= new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardReleaseEvent );

            PeripheralService.Instance.InputSystemsRecreated
                -= new EventHandler<EventArgs>( Instance_InputSystemsRecreated );

            return base.OnPause();
        }

        /// <summary>
        /// Mirrors OnPause, so a node that is stopped without first being paused is also fully
        /// detached.
        /// </summary>
        protected override bool OnStop()
        {
            WindowManagerService.Instance.LeftButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonClickedEvent );

            WindowManagerService.Instance.LeftButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_LeftButtonDoubleClickedEvent );

            WindowManagerService.Instance.MiddleButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonClickedEvent );

            WindowManagerService.Instance.MiddleButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_MiddleButtonDoubleClickedEvent );

            WindowManagerService.Instance.RightButtonClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonClickedEvent );

            WindowManagerService.Instance.RightButtonDoubleClickedEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_RightButtonDoubleClickedEvent );

            WindowManagerService.Instance.CursorMoveEvent
                -= new EventHandler<MouseEventArgs>( myWindowManagerService_CursorMoveEvent );

            PeripheralService.Instance.Mouse.MouseMoveEvent
                -= new EventHandler<MouseKeyboardEventData>( myMouseDevice_MouseMoveEvent );

            PeripheralService.Instance.Keyboard.KeyboardPressEvent
                -= new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardPressEvent );

            PeripheralService.Instance.Keyboard.KeyboardReleaseEvent
                -= new EventHandler<MouseKeyboardEventData>( myKeyboardDevice_KeyboardReleaseEvent );

            PeripheralService.Instance.InputSystemsRecreated
                -= new EventHandler<EventArgs>( Instance_InputSystemsRecreated );

            return base.OnStop();
        }

        /// <summary>
        /// Maps three keys to button numbers: LeftMeta to 0, RightMeta to 1 and Menu to 2; any
        /// other key leaves button at -1, and nothing is raised.
        /// </summary>
        private void myKeyboardDevice_KeyboardReleaseEvent( object aSender, MouseKeyboardEventData someData )
        {
            int button = -1;

            if ( someData.myKeyboardData.myKey == KeyConstant.LeftMeta ) {
                button = 0;
            }
            else if ( someData.myKeyboardData.myKey == KeyConstant.RightMeta ) {
                button = 1;
            }
            else if ( someData.myKeyboardData.myKey == KeyConstant.Menu ) {
                button = 2;
            }

            if ( button != -1 ) {
                // The position comes from the cursor cache, not the key event. The two booleans
                // are taken from the Ctrl and Shift bits of the keyboard modifier flags.
                MouseSensorNodeButtonEventArgs lArgs 
                    = new MouseSensorNodeButtonEventArgs( button, myCursorXPosCache, myCursorYPosCache,
                    ( ( someData.myKeyboardData.myFlags & AcceleratorKeys.Ctrl )
                    != 0 ) ? true : false,
                    ( ( someData.myKeyboardData.myFlags & AcceleratorKeys.Shift )
                    != 0 ) ? true : false );

                if ( ButtonReleased != null )
                { 
                    ButtonReleased( this, lArgs );

                }
            }
        }

        /// <summary>
        /// Uses the same key mapping and argument construction as the release handler but raises
        /// ButtonPressed instead, so a change to the mapping has to be made in both.
        /// </summary>
        private void myKeyboardDevice_KeyboardPressEvent( object aSender, MouseKeyboardEventData someData )
        {
            int button = -1;

            if ( someData.myKeyboardData.myKey == KeyConstant.LeftMeta ) {
                button = 0;
            }
            else if ( someData.myKeyboardData.myKey == KeyConstant.RightMeta ) {
                button = 1;
            }
            else if ( someData.myKeyboardData.myKey == KeyConstant.Menu ) {
                button = 2;
            }

            if ( button != -1 ) {
                // Example: Menu pressed with Ctrl held while the cache holds 120,45 gives button 2
                // at 120,45 with CtrlState true and ShiftState false.
                MouseSensorNodeButtonEventArgs lArgs
                    = new MouseSensorNodeButtonEventArgs( button, myCursorXPosCache, myCursorYPosCache,
                    ( ( someData.myKeyboardData.myFlags & AcceleratorKeys.Ctrl )
                    != 0 ) ? true : false,
                    ( ( someData.myKeyboardData.myFlags & AcceleratorKeys.Shift )
                    != 0 ) ? true : false );

                if ( ButtonPressed != null ) {
                    ButtonPressed( this, lArgs );

                }
            }
        }

        /// <summary>
        /// Reports the cached window cursor position alongside the device's free X and Y axis
        /// values, and takes the modifier states from the keyboard part of the same event data. It
        /// updates no cache, so the cursor fields change only through CursorMoveEvent.
        /// </summary>
        private void myMouseDevice_MouseMoveEvent( object aSender, MouseKeyboardEventData someData )
        {
            MouseSensorNodeMoveEventArgs lArgs =
                new MouseSensorNodeMoveEventArgs( myCursorXPosCache, myCursorYPosCache, 
                someData.myMouseData.myMouseFreeX, someData.myMouseData.myMouseFreeY,
                ( ( someData.myKeyboardData.myFlags & AcceleratorKeys.Ctrl )
                != 0 ) ? true : false,
                ( ( someData.myKeyboardData.myFlags & AcceleratorKeys.Shift )
                != 0 ) ? true : false );

            if ( Moved != null ) 
            {
                Moved( this, lArgs );
            }
        }

        /// <summary>
        /// Only refreshes the cache and raises no node event; Moved is driven by the mouse device
        /// instead.
        /// </summary>
        private void myWindowManagerService_CursorMoveEvent( object aSender, MouseEventArgs someArgs )
        {
            myCursorXPosCache = someArgs.CursorXPosition;
            myCursorYPosCache = someArgs.CursorYPosition;
        }

        /// <summary>
        /// Reports the right button as 2. Unlike in the key-driven events, position and modifiers
        /// come straight from the window manager's arguments.
        /// </summary>
        private void myWindowManagerService_RightButtonDoubleClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            MouseSensorNodeButtonEventArgs lArgs =
                new MouseSensorNodeButtonEventArgs( 2, someArgs.CursorXPosition, someArgs.CursorYPosition,
                someArgs.CtrlButtonState, someArgs.ShiftButtonState );

            if ( ButtonDoubleClicked != null )
            {
                ButtonDoubleClicked( this, lArgs );
            }
        }

        private void myWindowManagerService_RightButtonClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            MouseSensorNodeButtonEventArgs lArgs =
                new MouseSensorNodeButtonEventArgs( 2, someArgs.CursorXPosition, someArgs.CursorYPosition,
                someArgs.CtrlButtonState, someArgs.ShiftButtonState );

            if ( ButtonClicked != null ) 
            {
                ButtonClicked( this, lArgs );
            }
        }

        /// <summary>
        /// Reports the middle button as 1.
        /// </summary>
        private void myWindowManagerService_MiddleButtonDoubleClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            MouseSensorNodeButtonEventArgs lArgs =
                new MouseSensorNodeButtonEventArgs( 1, someArgs.CursorXPosition, someArgs.CursorYPosition,
                someArgs.CtrlButtonState, someArgs.ShiftButtonState );

            if ( ButtonDoubleClicked != null ) 
            {
                ButtonDoubleClicked( this, lArgs );
            }
        }

        private void myWindowManagerService_MiddleButtonClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            MouseSensorNodeButtonEventArgs lArgs =
                new MouseSensorNodeButtonEventArgs( 1, someArgs.CursorXPosition, someArgs.CursorYPosition,
                someArgs.CtrlButtonState, someArgs.ShiftButtonState );

            if ( ButtonClicked != null )
            {
                ButtonClicked( this, lArgs );
            }
        }

        /// <summary>
        /// Reports the left button as 0.
        /// </summary>
        private void myWindowManagerService_LeftButtonDoubleClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            MouseSensorNodeButtonEventArgs lArgs =
                new MouseSensorNodeButtonEventArgs( 0, someArgs.CursorXPosition, someArgs.CursorYPosition,
                someArgs.CtrlButtonState, someArgs.ShiftButtonState );

            if ( ButtonDoubleClicked != null )
            {
                ButtonDoubleClicked( this, lArgs );
            }
        }

        private void myWindowManagerService_LeftButtonClickedEvent( object aSender, MouseEventArgs someArgs )
        {
            MouseSensorNodeButtonEventArgs lArgs =
                new MouseSensorNodeButtonEventArgs( 0, someArgs.CursorXPosition, someArgs.CursorYPosition,
                someArgs.CtrlButtonState, someArgs.ShiftButtonState );

            if ( ButtonClicked != null )
            {
                ButtonClicked( this, lArgs );
            }
        }

        #endregion
    }
}
