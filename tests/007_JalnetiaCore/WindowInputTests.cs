using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Jalnetia.Core;
using Jalnetia.Input;
using Xunit;

namespace Jalnetia.Tests.Core
{
    [Collection("Runtime")]
    public class WindowInputTests
    {
        /// <summary>Feeds the native renderer stand-in's event queue of the windows made in host.</summary>
        [DllImport("JalnetiaOSGRenderer")]
        static extern int JalnetiaOSGRenderer_PostMouseEvent(IntPtr host, int kind, int x, int y, int positiveFlank, int state);

        [DllImport("JalnetiaOSGRenderer")]
        static extern int JalnetiaOSGRenderer_PostKeyEvent(IntPtr host, int character, int repeat);

        /// <summary>Posts on the simulation thread, so the window manager's update reads it whole.</summary>
        static void Post(Func<int> post)
        {
            Assert.Equal(1, SimulationService.Instance.Invoke(post));
        }

        static T Next<T>(BlockingCollection<T> events)
        {
            T e;
            Assert.True(events.TryTake(out e, 5000));
            return e;
        }

        [Fact]
        public void WindowManagerRaisesTheMainWindowsMouseAndKeyEvents()
        {
            IntPtr host = new IntPtr(4711);
            using (Runtime runtime = Runtime.Create())
            {
                WindowManagerService windows = WindowManagerService.Instance;
                windows.HostWindowHandle = host;
                BlockingCollection<MouseEventArgs> moves = new BlockingCollection<MouseEventArgs>();
                BlockingCollection<MouseEventArgs> downs = new BlockingCollection<MouseEventArgs>();
                BlockingCollection<MouseEventArgs> clicks = new BlockingCollection<MouseEventArgs>();
                BlockingCollection<KeyboardEventArgs> keys = new BlockingCollection<KeyboardEventArgs>();
                windows.CursorMoveEvent += new EventHandler<MouseEventArgs>((s, e) => moves.Add(e));
                windows.RightButtonDownEvent += new EventHandler<MouseEventArgs>((s, e) => downs.Add(e));
                windows.RightButtonClickedEvent += new EventHandler<MouseEventArgs>((s, e) => clicks.Add(e));
                windows.KeyboardEvent += new EventHandler<KeyboardEventArgs>((s, e) => keys.Add(e));
                runtime.Start();

                Post(() => JalnetiaOSGRenderer_PostMouseEvent(host, 0, 10, 20, 0, 8));
                MouseEventArgs move = Next(moves);
                Assert.Equal(MouseButton.None, move.Button);
                Assert.True(move.ShiftButtonState);
                Assert.Equal(10, windows.CursorXPosition);
                Assert.Equal(20, windows.CursorYPosition);

                Post(() => JalnetiaOSGRenderer_PostMouseEvent(host, 3, 30, 40, 1, 4));
                MouseEventArgs down = Next(downs);
                Assert.Equal(MouseButton.Right, down.Button);
                Assert.True(down.RightMouseButtonState);
                Assert.False(down.LeftMouseButtonState);
                Post(() => JalnetiaOSGRenderer_PostMouseEvent(host, 3, 30, 40, 0, 0));
                Assert.Equal(30, Next(clicks).CursorXPosition);
                Assert.Equal(0, downs.Count);

                Post(() => JalnetiaOSGRenderer_PostKeyEvent(host, 'a', 2));
                KeyboardEventArgs key = Next(keys);
                Assert.Equal('a', key.CharacterCode);
                Assert.Equal(2, key.RepeatCount);
            }
        }

        [Fact]
        public void SwitchKeyTogglesTheMainWindowBetweenWindowAndFullsize()
        {
            DIInputSystem.Connect("keyboard");
            using (Runtime runtime = Runtime.Create())
            {
                runtime.Start();
                runtime.ApplicationManager.LoadApplication(typeof(Application));
                runtime.ApplicationManager.Start();
                View view = WindowManagerService.Instance.MainWindow;
                BlockingCollection<WindowSizeChangedEventArgs> sizes = new BlockingCollection<WindowSizeChangedEventArgs>();
                view.WindowSizeChanged += (s, e) => sizes.Add(e);
                view.SetSize(640, 480);
                Assert.Equal(640, Next(sizes).Width);

                PeripheralService peripherals = PeripheralService.Instance;
                Assert.Same(peripherals.GetInputSystem("DIInputSystem"), peripherals.GetInputSystem("Jalnetia.Input.DIInputSystem"));
                Assert.Null(peripherals.SpaceMouse);
                Assert.Throws<ArgumentException>(() => peripherals.GetInputSystem("Jalnetia.Input."));

                // Without its accelerator the switch key is ignored; with it the window goes fullsize.
                InputDevice keyboard = (InputDevice)peripherals.Keyboard;
                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.None);
                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                Next(sizes);
                Assert.True(view.Fullsize);
                Assert.Equal(WindowMode.FullScreen, runtime.ApplicationManager.Application.CurrentWindowMode);
                Assert.Throws<InvalidOperationException>(() => view.SetSize(800, 600));
                view.SetWindowModeSize(800, 600);
                Assert.Equal(0, sizes.Count);

                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                WindowSizeChangedEventArgs restored = Next(sizes);
                Assert.False(view.Fullsize);
                Assert.Equal(800, restored.Width);
                Assert.Equal(600, view.Height);

                // A new top window (set between steps, where the systems are polled) recreates the
                // input systems; the application then listens to the new keyboard only.
                SimulationService.Instance.Invoke(new Action(() => WindowManagerService.Instance.TopWindowHandle = new IntPtr(5)));
                InputDevice newKeyboard = (InputDevice)peripherals.Keyboard;
                Assert.NotSame(keyboard, newKeyboard);
                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                newKeyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                Next(sizes);
                Assert.True(view.Fullsize);
                Assert.Equal(0, sizes.Count);
            }
        }
    }
}
