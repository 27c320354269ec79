/*
 * Drives a started runtime with a simulated keyboard and checks how the main window switches
 * between a window and fullsize. Each WindowSizeChanged event is queued in a blocking collection,
 * and Next waits for the next one, so each step asserts only after the handler has run. The steps
 * depend on their order: the window is sized, switched to fullsize, resized while fullsize,
 * restored, and then the top window is replaced. The "Runtime" collection puts it with the other
 * tests of that collection, which xUnit never runs in parallel.
 */
using System;
using System.Collections.Concurrent;
using Jalnetia.Core;
using Jalnetia.Input;
using Xunit;

namespace Jalnetia.Tests.Core
{
    [Collection("Runtime")]
    public class WindowInputTests
    {
        /// <summary>
        /// Takes events in arrival order and fails the test if none comes within 5000 ms, so a
        /// missing event fails instead of hanging the run.
        /// </summary>
        static T Next<T>(BlockingCollection<T> events)
        {
            T e;
            Assert.True(events.TryTake(out e, 5000));
            return e;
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
                // The handler is attached before SetSize, so the event for the 640 x 480 size is
                // caught.
                view.WindowSizeChanged += (s, e) => sizes.Add(e);
                view.SetSize(640, 480);
                Assert.Equal(640, Next(sizes).Width);

                PeripheralService peripherals = PeripheralService.Instance;
                // The short name and the namespace-qualified name give the same instance, while a
                // name that ends at the namespace dot is rejected.
                Assert.Same(peripherals.GetInputSystem("DIInputSystem"), peripherals.GetInputSystem("Jalnetia.Input.DIInputSystem"));
                Assert.Null(peripherals.SpaceMouse);
                Assert.Throws<ArgumentException>(() => peripherals.GetInputSystem("Jalnetia.Input."));

                // Without its accelerator the switch key is ignored; with it the window goes fullsize.
                InputDevice keyboard = (InputDevice)peripherals.Keyboard;
                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.None);
                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                // Only one event is taken for the two presses; had the unaccelerated press also
                // switched, an extra event would be left and later Count checks would fail.
                Next(sizes);
                Assert.True(view.Fullsize);
                Assert.Equal(WindowMode.FullScreen, runtime.ApplicationManager.Application.CurrentWindowMode);
                // While fullsize, SetSize throws, but SetWindowModeSize is allowed and raises no
                // event, as the empty queue on the next check shows.
                Assert.Throws<InvalidOperationException>(() => view.SetSize(800, 600));
                view.SetWindowModeSize(800, 600);
                Assert.Equal(0, sizes.Count);

                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                // Switching back uses the 800 x 600 stored while fullsize, not the earlier 640 x
                // 480.
                WindowSizeChangedEventArgs restored = Next(sizes);
                Assert.False(view.Fullsize);
                Assert.Equal(800, restored.Width);
                Assert.Equal(600, view.Height);

                // A new top window (set between steps, where the systems are polled) recreates the
                // input systems; the application then listens to the new keyboard only.
                SimulationService.Instance.Invoke(new Action(() => WindowManagerService.Instance.TopWindowHandle = new IntPtr(5)));
                InputDevice newKeyboard = (InputDevice)peripherals.Keyboard;
                Assert.NotSame(keyboard, newKeyboard);
                // Both keyboards get the switch key. Had the old one still acted, the window would
                // switch twice and leave a second event, so the zero Count below shows only the
                // new keyboard is heard.
                keyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                newKeyboard.PressKey(KeyConstant.KP_0, AcceleratorKeys.Ctrl);
                Next(sizes);
                Assert.True(view.Fullsize);
                Assert.Equal(0, sizes.Count);
            }
        }
    }
}
