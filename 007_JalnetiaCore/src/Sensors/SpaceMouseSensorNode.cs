using System;

using Jalnetia.Input;

namespace Jalnetia.Core.Sensors
{
    /// <summary>
    /// Arguments for move events from the SpaceMouseSensorNode.
    /// </summary>
    public class SpaceMouseSensorNodeMoveEventArgs : EventArgs
    {
        private float myXAxis;
        private float myXAxisRot;
        private float myYAxis;
        private float myYAxisRot;
        private float myZAxis;
        private float myZAxisRot;

        /// <summary>
        /// Constructor for SpaceMouseSensorNodeMoveEventArgs.
        /// </summary>
        /// <param name="anXAxis">forward/backward value from the device.</param>
        /// <param name="aYAxis">left/right value from the device.</param>
        /// <param name="aZAxis">up/down value from the device.</param>
        /// <param name="anXAxisRot">front/back tilt value from the device.</param>
        /// <param name="aYAxisRot">left/right tilt value from the device.</param>
        /// <param name="aZAxisRot">swivel cw/ccw value from the device.</param>
        public SpaceMouseSensorNodeMoveEventArgs(float anXAxis, float aYAxis, float aZAxis, float anXAxisRot, float aYAxisRot, float aZAxisRot)
        {
            this.myXAxis = anXAxis;
            this.myXAxisRot = anXAxisRot;
            this.myYAxis = aYAxis;
            this.myYAxisRot = aYAxisRot;
            this.myZAxis = aZAxis;
            this.myZAxisRot = aZAxisRot;
        }

        /// <summary>
        /// forward/backward value from the device.
        /// </summary>
        public float XAxis
        {
            get { return myXAxis; }
        }

        /// <summary>
        /// left/right value from the device.
        /// </summary>
        public float YAxis
        {
            get { return myYAxis; }
        }

        /// <summary>
        /// up/down value from the device.
        /// </summary>
        public float ZAxis
        {
            get { return myZAxis; }
        }

        /// <summary>
        /// front/back tilt value from the device.
        /// </summary>
        public float XAxisRotation
        {
            get { return myXAxisRot; }
        }

        /// <summary>
        /// left/right tilt value from the device.
        /// </summary>
        public float YAxisRotation
        {
            get { return myYAxisRot; }
        }

        /// <summary>
        /// swivel cw/ccw value from the device.
        /// </summary>
        public float ZAxisRotation
        {
            get { return myZAxisRot; }
        }
    }

    /// <summary>
    /// Arguments for button events from the SpaceMouseSensorNode.
    /// </summary>
    public class SpaceMouseSensorNodeButtonEventArgs : EventArgs
    {
        private SpacemouseButton myButton;
        /// <summary>
        /// Constructor for SpaceMouseSensorNodeButtonEventArgs.
        /// </summary>
        /// <param name="aButton">a SpacemouseButton.</param>
        public SpaceMouseSensorNodeButtonEventArgs(SpacemouseButton aButton)
        {
            this.myButton = aButton;
        }

        /// <summary>
        /// a SpacemouseButton
        /// </summary>
        public SpacemouseButton Button
        {
            get { return myButton; }
        }
    }

    /// <summary>
    /// Node for the user to read input from a SpaceMouse device.
    /// Will only initialize if a SpaceMouse is connected when this node is started. 
    /// Initialized and event will be thrown as events arrive from the SpaceMouseInputSystem.
    /// </summary>
    [Node()]
    public class SpaceMouseSensorNode : Node
    {
        /// <summary>
        /// Constructor for SpaceMouseSensorNode.
        /// </summary>
        public SpaceMouseSensorNode()
        {
            Init();
        }

        /// <summary>
        /// Constructor for SpaceMouseSensorNode.
        /// </summary>
        /// <param name="name">the name of the node</param>
        public SpaceMouseSensorNode(string name) : base(name)
        {
            Init();
        }

        /// <summary>
        /// Internal initialization method.
        /// Hooks up to the PeripheralService to handle InputSystemsRecreated events.
        /// </summary>
        private void Init()
        {
            // The node can be built without a running Runtime, in which case it never hears of
            // recreated input systems and only subscribes in OnStart.
            if (Runtime.Instance != null)
            {
                PeripheralService.Instance.InputSystemsRecreated +=
                    new EventHandler<EventArgs>(Instance_InputSystemsRecreated);
            }
        }

        /// <summary>
        /// Handles situations where the input systems are recreated.
        /// This will add the event handlers to the device of the SpaceMouseInputSystem.
        /// </summary>
        /// <param name="sender">Caller for the event.</param>
        /// <param name="e">Arguments.</param>
        void Instance_InputSystemsRecreated(object sender, EventArgs e)
        {
            if (CurrentRunState != Jalnetia.RunStateSystem.RunState.Started)
            {
                return;
            }
            // Only the first device reported under "spacemouse" is subscribed; GetDevices must
            // return at least one entry or the indexer throws before the null check runs.
            SpaceMouseInputSystem isystem =
                (SpaceMouseInputSystem)PeripheralService.Instance.GetInputSystem("SpaceMouseInputSystem");

            if (isystem != null)
            {
                SpaceMouseDevice mouseDevice =
                    (SpaceMouseDevice)isystem.GetDevices("spacemouse")[0];

                if (mouseDevice != null)
                {
                    // The handlers are added again each time the input systems are recreated, with
                    // no prior removal, so a device object that survives a recreation can end up
                    // raising each event more than once.
                    mouseDevice.SpacemouseMoveEvent +=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseMoveEvent);

                    mouseDevice.SpacemousePressEvent +=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemousePressEvent);

                    mouseDevice.SpacemouseReleaseEvent +=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseReleaseEvent);
                }
            }
        }

        /// <summary>
        /// Initializes the SpaceMouseSensorNode, hookup the SpaceMouseInputSystem.
        /// </summary>
        /// <returns>true if successful.</returns>
        protected override bool OnStart()
        {
            SpaceMouseInputSystem isystem =
                (SpaceMouseInputSystem)PeripheralService.Instance.GetInputSystem("SpaceMouseInputSystem");
            
            if (isystem != null)
            {
                // The device lookup is repeated here rather than cached, so each start binds to
                // whatever device the peripheral service holds at that moment.
                SpaceMouseDevice mouseDevice =
                    (SpaceMouseDevice)isystem.GetDevices("spacemouse")[0];
                
                if (mouseDevice != null)
                {
                    // These += and the -= in OnPause and OnStop must stay paired; a second start
                    // without a pause or stop in between adds each handler twice and doubles every
                    // event.
                    mouseDevice.SpacemouseMoveEvent +=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseMoveEvent);

                    mouseDevice.SpacemousePressEvent +=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemousePressEvent);

                    mouseDevice.SpacemouseReleaseEvent +=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseReleaseEvent);
                }
            }
            return base.OnStart();
        }

        /// <summary>
        /// Handles pausing the SpaceMouseSensorNode.
        /// </summary>
        /// <returns>true if successful.</returns>
        protected override bool OnPause()
        {
            SpaceMouseInputSystem isystem =
                (SpaceMouseInputSystem)PeripheralService.Instance.GetInputSystem("SpaceMouseInputSystem");

            if (isystem != null)
            {
                SpaceMouseDevice mouseDevice =
                    (SpaceMouseDevice)isystem.GetDevices("spacemouse")[0];

                if (mouseDevice != null)
                {
                    // Removing with a new delegate works because delegate equality compares target
                    // and method, so it matches the instance added in OnStart.
                    mouseDevice.SpacemouseMoveEvent -=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseMoveEvent);

                    mouseDevice.SpacemousePressEvent -=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemousePressEvent);

                    mouseDevice.SpacemouseReleaseEvent -=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseReleaseEvent);
                }
            }
            return base.OnPause();
        }

        /// <summary>
        /// Stops the SpaceMouseSensorNode.
        /// </summary>
        /// <returns>true if successful.</returns>
        protected override bool OnStop()
        {
            SpaceMouseInputSystem isystem =
                (SpaceMouseInputSystem)PeripheralService.Instance.GetInputSystem("SpaceMouseInputSystem");

            if (isystem != null)
            {
                SpaceMouseDevice mouseDevice =
                    (SpaceMouseDevice)isystem.GetDevices("spacemouse")[0];

                if (mouseDevice != null)
                {
                    // Same removal as in OnPause, repeated so a node stopped without first pausing
                    // also drops its handlers; removing a handler that is not attached does
                    // nothing.
                    mouseDevice.SpacemouseMoveEvent -=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseMoveEvent);

                    mouseDevice.SpacemousePressEvent -=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemousePressEvent);

                    mouseDevice.SpacemouseReleaseEvent -=
                        new EventHandler<SpacemouseEventData>(myMouseDevice_SpacemouseReleaseEvent);
                }
            }
            return base.OnStop();
        }

        /// <summary>
        /// Forwards the device event to subscribers of ButtonReleased with this node as sender; no
        /// event is raised when nobody is subscribed.
        /// </summary>
        private void myMouseDevice_SpacemouseReleaseEvent(object aSender, SpacemouseEventData someData)
        {
            if (buttonReleased != null)
            {
                buttonReleased(this, new SpaceMouseSensorNodeButtonEventArgs(someData.myButton));
            }
        }

        private void myMouseDevice_SpacemousePressEvent(object aSender, SpacemouseEventData someData)
        {
            if (buttonPressed != null)
            {
                buttonPressed(this, new SpaceMouseSensorNodeButtonEventArgs(someData.myButton));
            }
        }

        private void myMouseDevice_SpacemouseMoveEvent(object aSender, SpacemouseEventData someData)
        {
            if (moved != null)
            {
                // The argument order is X, Y, Z, then the three rotations, matching the
                // constructor; passing these out of order would silently swap axes.
                moved(this, new SpaceMouseSensorNodeMoveEventArgs(someData.myXAxis,
                                                                  someData.myYAxis,
                                                                  someData.myZAxis,
                                                                  someData.myXAxisRot,
                                                                  someData.myYAxisRot,
                                                                  someData.myZAxisRot));
            }
        }

        /// <summary>
        /// Backing field for Moved; kept as an explicit field so the device handlers can test it
        /// for null and invoke it directly.
        /// </summary>
        private EventHandler<SpaceMouseSensorNodeMoveEventArgs> moved;

        /// <summary>
        /// The event invoked when the user moves the SpaceMouse.
        /// </summary>
        public event EventHandler<SpaceMouseSensorNodeMoveEventArgs> Moved
        {
            add
            {
                moved += value;
            }
            remove
            {
                moved -= value;
            }
        }

        private EventHandler<SpaceMouseSensorNodeButtonEventArgs> buttonReleased;

        /// <summary>
        /// The event invoked when the user releases a button on the SpaceMouse.
        /// </summary>
        public event EventHandler<SpaceMouseSensorNodeButtonEventArgs> ButtonReleased
        {
            add
            {
                buttonReleased += value;
            }
            remove
            {
                buttonReleased -= value;
            }
        }

        private EventHandler<SpaceMouseSensorNodeButtonEventArgs> buttonPressed;

        /// <summary>
        /// The event invoked when the user pushes a button on the SpaceMouse.
        /// </summary>
        public event EventHandler<SpaceMouseSensorNodeButtonEventArgs> ButtonPressed
        {
            add
            {
                buttonPressed += value;
            }
            remove
            {
                buttonPressed -= value;
            }

        }
    }
}
