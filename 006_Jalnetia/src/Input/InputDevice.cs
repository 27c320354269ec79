// Stand-in: a device of an input system. No device driver can be had here, so its input is what
// is posted to it through PressKey, ReleaseKey and MoveMouse; its input system raises it on the
// next update.
using System;
using System.Collections.Generic;

namespace Jalnetia.Input
{
    /// <summary>
    /// A device of any type, handed out by InputSystem as a keyboard, mouse or joystick.
    /// </summary>
    public class InputDevice : IKeyboardDevice, IMouseDevice, IJoystickDevice
    {
        private Queue<Action> myPostedEvents = new Queue<Action>();

        public event EventHandler<MouseKeyboardEventData> KeyboardPressEvent;

        public event EventHandler<MouseKeyboardEventData> KeyboardReleaseEvent;

        public event EventHandler<MouseKeyboardEventData> MouseMoveEvent;

        /// <summary>
        /// Posts a key press, raised as KeyboardPressEvent on the next update.
        /// </summary>
        public void PressKey(KeyConstant aKey, AcceleratorKeys someFlags)
        {
            MouseKeyboardEventData data = new MouseKeyboardEventData();
            data.myKeyboardData.myKey = aKey;
            data.myKeyboardData.myFlags = someFlags;
            Post(() => Raise(KeyboardPressEvent, data));
        }

        /// <summary>
        /// Posts a key release, raised as KeyboardReleaseEvent on the next update.
        /// </summary>
        public void ReleaseKey(KeyConstant aKey, AcceleratorKeys someFlags)
        {
            MouseKeyboardEventData data = new MouseKeyboardEventData();
            data.myKeyboardData.myKey = aKey;
            data.myKeyboardData.myFlags = someFlags;
            Post(() => Raise(KeyboardReleaseEvent, data));
        }

        /// <summary>
        /// Posts a mouse motion and wheel turn made with the given modifier keys held, raised as
        /// MouseMoveEvent on the next update.
        /// </summary>
        public void MoveMouse(int aFreeX, int aFreeY, int aWheelDelta, AcceleratorKeys someFlags)
        {
            MouseKeyboardEventData data = new MouseKeyboardEventData();
            data.myMouseData.myMouseFreeX = aFreeX;
            data.myMouseData.myMouseFreeY = aFreeY;
            data.myMouseData.myMouseDeltaZ = aWheelDelta;
            data.myKeyboardData.myFlags = someFlags;
            Post(() => Raise(MouseMoveEvent, data));
        }

        protected void Post(Action aRaise)
        {
            lock (myPostedEvents) {
                myPostedEvents.Enqueue(aRaise);
            }
        }

        protected void Raise<T>(EventHandler<T> aHandler, T someData)
        {
            if (aHandler != null) {
                aHandler(this, someData);
            }
        }

        internal void Update()
        {
            Action[] posted;
            lock (myPostedEvents) {
                posted = myPostedEvents.ToArray();
                myPostedEvents.Clear();
            }

            foreach (Action raise in posted) {
                raise();
            }
        }
    }
}
