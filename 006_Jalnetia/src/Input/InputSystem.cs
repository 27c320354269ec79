// Stand-in: the base of the input systems that PeripheralService creates (DirectInput, XNA and
// 3D mouse). No device driver can be had here, so a system reports only the devices that were
// connected to its type through Connect, and Create gives null while there is none.
using System;
using System.Collections;
using System.Collections.Generic;
using Jalnetia.Timing;

namespace Jalnetia.Input
{
    /// <summary>
    /// An input system of type T. Create, Connect and Shutdown act on every system of that type.
    /// </summary>
    public abstract class InputSystem<T> : IInputSystem where T : InputSystem<T>, new()
    {
        static readonly object s_lock = new object();
        static readonly List<string> s_connectedDeviceTypes = new List<string>();
        static readonly List<T> s_systems = new List<T>();

        private Dictionary<string, ArrayList> myDevices = new Dictionary<string, ArrayList>();
        private bool myShutdown = false;
        private object myHost;
        private IntPtr myParentWindow;

        /// <summary>
        /// Plugs in a device of the given type ("keyboard", "mouse", "joystick", "spacemouse");
        /// every system of this type created from now on holds it.
        /// </summary>
        public static void Connect(string aDeviceType)
        {
            lock (s_lock) {
                s_connectedDeviceTypes.Add(aDeviceType);
            }
        }

        /// <summary>
        /// Unplugs a device of the given type; systems created from now on no longer hold it.
        /// </summary>
        public static void Disconnect(string aDeviceType)
        {
            lock (s_lock) {
                s_connectedDeviceTypes.Remove(aDeviceType);
            }
        }

        /// <summary>
        /// Creates a system with one new device for each device connected, or null when no device
        /// is connected.
        /// </summary>
        public static T Create(Timer aTimer)
        {
            lock (s_lock) {
                if (s_connectedDeviceTypes.Count == 0) {
                    return null;
                }

                T system = new T();
                foreach (string deviceType in s_connectedDeviceTypes) {
                    ArrayList devices;
                    if (system.myDevices.TryGetValue(deviceType, out devices) == false) {
                        devices = new ArrayList();
                        system.myDevices.Add(deviceType, devices);
                    }
                    devices.Add(deviceType == "spacemouse" ? new SpaceMouseDevice() : new InputDevice());
                }
                s_systems.Add(system);
                return system;
            }
        }

        /// <summary>
        /// Shuts down every system of this type; their devices raise no more events.
        /// </summary>
        public static void Shutdown()
        {
            lock (s_lock) {
                foreach (T system in s_systems) {
                    system.myShutdown = true;
                }
                s_systems.Clear();
            }
        }

        public object Host
        {
            get { return myHost; }
            set { myHost = value; }
        }

        /// <summary>
        /// The window whose input the system reads.
        /// </summary>
        public IntPtr ParentWindow
        {
            get { return myParentWindow; }
            set { myParentWindow = value; }
        }

        public IList GetDevices(string aDeviceType)
        {
            ArrayList devices;
            if (myDevices.TryGetValue(aDeviceType, out devices)) {
                return devices;
            }
            return new ArrayList();
        }

        /// <summary>
        /// Raises the input posted to the devices since the last update.
        /// </summary>
        public void Update()
        {
            if (myShutdown) {
                return;
            }
            foreach (ArrayList devices in myDevices.Values) {
                foreach (InputDevice device in devices) {
                    device.Update();
                }
            }
        }

        /// <summary>
        /// There is no device to acquire exclusively or release, so the mode and focus changes
        /// leave the devices as they are.
        /// </summary>
        public void SetFullscreen(bool aFullscreen)
        {
        }

        public void OnLostFocus()
        {
        }

        public void OnSetFocus()
        {
        }
    }
}
