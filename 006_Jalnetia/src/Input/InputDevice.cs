// Stand-in: a device of an input system. No device driver can be had here, so its input is what
// is posted to it through PressKey; its input system raises it on the next update.
using System;
using System.Collections.Generic;

namespace Jalnetia.Input
{
    /// <summary>
    /// A device of any type, handed out by InputSystem as a keyboard, mouse, joystick or 3D mouse.
    /// </summary>
    public class InputDevice : IKeyboardDevice, IMouseDevice, IJoystickDevice, ISpaceMouseDevice
    {
        private Queue<MouseKeyboardEventData> myKeyPresses = new Queue<MouseKeyboardEventData>();

        public event EventHandler<MouseKeyboardEventData> KeyboardPressEvent;

        /// <summary>
        /// Posts a key press, raised as KeyboardPressEvent on the next update.
        /// </summary>
        public void PressKey(KeyConstant aKey, AcceleratorKeys someFlags)
        {
            MouseKeyboardEventData data = new MouseKeyboardEventData();
            data.myKeyboardData.myKey = aKey;
            data.myKeyboardData.myFlags = someFlags;
            lock (myKeyPresses) {
                myKeyPresses.Enqueue(data);
            }
        }

        internal void Update()
        {
            MouseKeyboardEventData[] keyPresses;
            lock (myKeyPresses) {
                keyPresses = myKeyPresses.ToArray();
                myKeyPresses.Clear();
            }

            foreach (MouseKeyboardEventData data in keyPresses) {
                EventHandler<MouseKeyboardEventData> handler = KeyboardPressEvent;
                if (handler != null) {
                    handler(this, data);
                }
            }
        }
    }
}
