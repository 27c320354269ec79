/*
 * Drives real input through a running render app and checks what each sensor node reports.
 * InputScene.Run builds a fixed scene, lets the test add its sensors, sizes and renders the
 * window, hooks a step counter into the simulation tick, and then runs the test body. Window
 * events are posted on the simulation thread through Sim, while device events are made on the
 * input devices directly. Steps then waits for the counter to advance before anything is asserted.
 * Frame, Eye, Viewport and the counter are shared static state that each Run sets again, and the
 * Runtime collection keeps two tests from using them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalnetia.Core;
using Jalnetia.Core.Rendering;
using Jalnetia.Core.Sensors;
using Jalnetia.Core.Visuals;
using Jalnetia.Input;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Core
{
    /// <summary>
    /// A running RenderTestApp in a 640x480 window: a 2x2x2 box in Frame at the origin, seen from
    /// Eye at (0, 0, 10) through the default viewport, with a 3D mouse connected beside the
    /// keyboard and the mouse. Input is posted as the windowing system and the devices post it
    /// (window input between two steps, as the window manager clears what it has read at the end
    /// of a step), and each post waits until the simulation has handled it.
    /// </summary>
    public static class InputScene
    {
        /// <summary>
        /// Moved on by one at the start of each Run; both Mouse and Character post to the current
        /// value.
        /// </summary>
        static IntPtr s_hostWindow = new IntPtr(4800);
        /// <summary>
        /// Raised on the simulation thread by the tick handler and read on the test thread, hence
        /// Interlocked and Volatile. It is never reset, since Steps only compares against the value
        /// it read itself.
        /// </summary>
        static int s_steps;

        /// <summary>
        /// Set by Run before the test's build callback, so both build and test can use them; each
        /// run overwrites the nodes of the run before it.
        /// </summary>
        public static TransformNode Frame;
        public static TransformNode Eye;
        public static ViewportNode Viewport;

        public static void Run(Action<RenderTestApp> build, Action test)
        {
            // Connected before the app runs and disconnected in the finally block, so a failing
            // test does not leave the device connected for the next one.
            SpaceMouseInputSystem.Connect("spacemouse");
            // A host window of its own, which no window of an earlier runtime shares.
            s_hostWindow += 1;
            try
            {
                RenderingTests.Run(app =>
                {
                    // The scene is filled before build runs, so a build can parent a sensor under
                    // Frame or list Frame as a target.
                    Frame = Box(app, "Frame", Vector3.Zero);
                    Eye = app.Child(app.Scene.Root, new TransformNode("Eye"));
                    Eye.Transform = new Transform(new Vector3(0, 0, 10));
                    // The camera is a property of Eye, so it sits at (0, 0, 10). The tests show
                    // that the window centre then looks onto Frame's box.
                    app.Property(Eye, new CameraNode("Camera"));
                    Viewport = app.Child(app.Scene.Root, new ViewportNode("Viewport"));
                    Viewport.Id = "__DefaultViewport__";
                    // The viewport sees through Eye's camera, and the click test expects a
                    // ClickSensorNode's Viewport to point at this node.
                    Viewport.Camera.Value = RenderTestApp.Ref(Eye);
                    build(app);
                }, app =>
                {
                    // A fixed 640x480 window makes (320, 240) its centre, the pixel the tests use
                    // to hit the boxes. A synchronous render follows before any input is posted.
                    WindowManagerService.Instance.MainWindow.SetSize(640, 480);
                    RenderService.Instance.RenderSynchrounously();
                    // Counted last in each step, after the services and nodes have handled their input.
                    SimulationService.Instance.Tick += new PriorityEventHandler(new EventHandler<TickEventArgs>((sender, e) => Interlocked.Increment(ref s_steps)), int.MaxValue);
                    // The body runs while the simulation keeps stepping, which is why posts go
                    // through Sim and checks wait through Steps.
                    test();
                }, s_hostWindow);
            }
            finally
            {
                SpaceMouseInputSystem.Disconnect("spacemouse");
            }
        }

        /// <summary>
        /// Kind 0 is a move, 1 to 3 a left, middle or right press (or, with press false, the click
        /// that ends it), 4 to 6 a double click; state bits are 1 left, 2 middle, 4 right held, 8
        /// shift, 16 ctrl.
        /// </summary>
        public static void Mouse(int kind, int x, int y, bool press = false, int state = 0)
        {
            // The renderer entry point is called on the simulation thread and must return 1 for
            // the post to count; two steps are then awaited so the sensors have handled it. For
            // example, Mouse(2, 30, 40, false, 16) is a middle click at (30, 40) with ctrl held.
            Assert.Equal(1, Sim(() => RenderingTests.JalnetiaOSGRenderer_PostMouseEvent(s_hostWindow, kind, x, y, press ? 1 : 0, state)));
            Steps();
        }

        public static void Character(char character, int repeat)
        {
            // Posts a character with its repeat count to the same host window, checked and awaited
            // in the same way as Mouse.
            Assert.Equal(1, Sim(() => RenderingTests.JalnetiaOSGRenderer_PostKeyEvent(s_hostWindow, character, repeat)));
            Steps();
        }

        public static InputDevice Keyboard
        {
            // Cast to InputDevice so tests can call PressKey and ReleaseKey, which feed the device
            // path rather than the window.
            get { return (InputDevice)PeripheralService.Instance.Keyboard; }
        }

        public static InputDevice MouseDevice
        {
            get { return (InputDevice)PeripheralService.Instance.Mouse; }
        }

        public static SpaceMouseDevice SpaceMouse
        {
            get { return (SpaceMouseDevice)PeripheralService.Instance.SpaceMouse; }
        }

        /// <summary>Waits for n more simulation steps, so that what was posted has been handled.</summary>
        public static void Steps(int n = 2)
        {
            // Steps only counts forward from the value read here. With the default of 2 and a read
            // of 7, it waits for 9: if the read falls inside a step, that step's end gives 8, and
            // one whole step after the post gives 9.
            int start = Volatile.Read(ref s_steps);
            Until(() => Volatile.Read(ref s_steps) >= start + n);
        }

        public static void Until(Func<bool> condition)
        {
            // Waits at most 10000 ms, then fails the assertion instead of hanging the test run.
            Assert.True(SpinWait.SpinUntil(condition, 10000));
        }

        /// <summary>Runs a call on the simulation thread, where the program runs its nodes.</summary>
        public static T Sim<T>(Func<T> call)
        {
            // Invoke returns an object, which is cast back to T; callers with nothing to return
            // pass a lambda that returns 0.
            return (T)SimulationService.Instance.Invoke(call);
        }

        /// <summary>A 2x2x2 box shape in a transform at the given place.</summary>
        public static TransformNode Box(RenderTestApp app, string name, Vector3 place)
        {
            // The box spans one unit on either side of place on each axis. Frame at the origin
            // therefore has its front face at z = 1, and Behind at z = -5 lies between z = -6 and
            // z = -4, behind Frame as seen from the eye.
            TransformNode frame = app.Child(app.Scene.Root, new TransformNode(name));
            frame.Transform = new Transform(place);
            // The shape sits in frame's properties, and its geometry links to a box node added to
            // the scene on its own.
            app.Property(frame, new ShapeNode(name + "Shape")).Geometry.Value = RenderTestApp.Ref(app.Add(new BoxNode(name + "Box", new Vector3(2, 2, 2))));
            return frame;
        }
    }

    [Collection("Runtime")]
    public class SensorTests
    {
        [Fact]
        public void ClickSensorNodeReportsTheClickedShapeUnderItsParentAndWhereItWasHit()
        {
            ClickSensorNode click = null;
            // The sensor is a child of Frame, so a click on Frame's box is reported as Frame.
            InputScene.Run(app => click = app.Child(InputScene.Frame, new ClickSensorNode("Click")), () =>
            {
                List<ClickSensorNodeEventArgs> clicked = new List<ClickSensorNodeEventArgs>();
                click.Clicked += (sender, e) => clicked.Add(e);

                // A left press with the left button held; with the sensor's default settings,
                // nothing is raised until the click that ends the press.
                InputScene.Mouse(1, 320, 240, true, 1);
                Assert.Empty(clicked);
                InputScene.Mouse(1, 320, 240);
                Assert.Same(InputScene.Frame, clicked.Single().ClickedNode);
                Assert.Equal(320, clicked[0].CursorXPosition);
                // The hit is also kept in the sensor's Target and Viewport references.
                Assert.Same(InputScene.Frame, click.Target.Value.Target);
                Assert.Same(InputScene.Viewport, click.Viewport.Value.Target);
                // The nearest face, where the ray enters the box.
                Assert.Equal(new Vector3(0, 0, 1), click.TargetLocalClickPoint.Value);

                // A click beside the box clears the target and raises nothing.
                InputScene.Mouse(1, 10, 10);
                Assert.Single(clicked);
                Assert.True(click.Target.Value.IsNull());
                Assert.Null(click.TargetLocalClickPoint.Value);
            });
        }

        [Fact]
        public void ClickSensorNodeFollowsItsButtonTypeFlankAndTargetsList()
        {
            ClickSensorNode click = null;
            TransformNode behind = null;
            InputScene.Run(app =>
            {
                // Behind sits at z = -5, in line with Frame as seen from the eye, and is listed
                // first. The test expects Frame, the nearer node, rather than the first one
                // listed.
                behind = InputScene.Box(app, "Behind", new Vector3(0, 0, -5));
                // This sensor sits at the root rather than under a box, so hits reach it through
                // Targets.
                click = app.Child(app.Scene.Root, new ClickSensorNode("Click"));
                click.Targets.Add(RenderTestApp.Ref(behind));
                click.Targets.Add(RenderTestApp.Ref(InputScene.Frame));
                click.Button.Value = MouseButton.Right;
                // Down makes the press raise Clicked, rather than the click that ends it.
                click.ClickGeneratingFlank.Value = Flank.Down;
            }, () =>
            {
                List<Node> clicked = new List<Node>();
                click.Clicked += (sender, e) => clicked.Add(e.ClickedNode);

                // A listed node counts when it lies on the hit's path; of two, the nearer one.
                InputScene.Mouse(1, 320, 240, true, 1);
                // Neither the left press nor this right click raises anything: one uses the wrong
                // button, the other the wrong flank.
                InputScene.Mouse(3, 320, 240);
                Assert.Empty(clicked);
                // A right press with the right button held (state 4), which matches both settings.
                InputScene.Mouse(3, 320, 240, true, 4);
                Assert.Same(InputScene.Frame, clicked.Single());

                // Once Type is DoubleClick, the right press below and the left double click (kind
                // 4) are ignored; only the right double click (kind 6) counts.
                click.Type.Value = ClickType.DoubleClick;
                InputScene.Mouse(3, 320, 240, true, 4);
                InputScene.Mouse(4, 320, 240);
                Assert.Single(clicked);
                InputScene.Mouse(6, 320, 240);
                Assert.Equal(2, clicked.Count);
            });
        }

        [Fact]
        public void MouseSensorNodeReportsWindowClicksDeviceMovesAndMouseKeys()
        {
            MouseSensorNode mouse = null;
            InputScene.Run(app => mouse = app.Child(app.Scene.Root, new MouseSensorNode("Mouse")), () =>
            {
                List<MouseSensorNodeButtonEventArgs> clicked = new List<MouseSensorNodeButtonEventArgs>();
                List<MouseSensorNodeButtonEventArgs> doubleClicked = new List<MouseSensorNodeButtonEventArgs>();
                List<MouseSensorNodeButtonEventArgs> pressed = new List<MouseSensorNodeButtonEventArgs>();
                List<MouseSensorNodeButtonEventArgs> released = new List<MouseSensorNodeButtonEventArgs>();
                List<MouseSensorNodeMoveEventArgs> moved = new List<MouseSensorNodeMoveEventArgs>();
                mouse.ButtonClicked += (sender, e) => clicked.Add(e);
                mouse.ButtonDoubleClicked += (sender, e) => doubleClicked.Add(e);
                mouse.ButtonPressed += (sender, e) => pressed.Add(e);
                mouse.ButtonReleased += (sender, e) => released.Add(e);
                mouse.Moved += (sender, e) => moved.Add(e);

                // Kind 2 without press is a middle click, and state 16 is ctrl. The sensor numbers
                // buttons from 0, so middle is reported as 1, and kind 6, a right double click, is
                // reported as 2.
                InputScene.Mouse(2, 30, 40, false, 16);
                Assert.Equal(1, clicked.Single().Button);
                Assert.Equal(40, clicked[0].CursorYPosition);
                Assert.True(clicked[0].CtrlState);
                Assert.False(clicked[0].ShiftState);
                InputScene.Mouse(6, 50, 60, false, 8);
                Assert.Equal(2, doubleClicked.Single().Button);
                Assert.True(doubleClicked[0].ShiftState);

                // Device moves carry the window position of the last cursor move.
                InputScene.Mouse(0, 100, 50);
                // A device move of 3 and -2 on two axes, made after the cursor move above set the
                // window position to (100, 50).
                InputScene.MouseDevice.MoveMouse(3, -2, 0, AcceleratorKeys.Shift);
                InputScene.Steps();
                Assert.Equal(new[] { 100, 50, 3, -2 }, new[] { moved.Single().CursorXPosition, moved[0].CursorYPosition, moved[0].XAxisPosition, moved[0].YAxisPosition });
                Assert.True(moved[0].ShiftState);
                Assert.False(moved[0].CtrlState);

                // The meta and menu keys act as the left, middle and right buttons; other keys don't.
                InputScene.Keyboard.PressKey(KeyConstant.LeftMeta, AcceleratorKeys.Ctrl);
                InputScene.Keyboard.PressKey(KeyConstant.Space, AcceleratorKeys.None);
                // Releasing Menu gives a release of button 2 with alt, and alt does not show up as
                // ctrl.
                InputScene.Keyboard.ReleaseKey(KeyConstant.Menu, AcceleratorKeys.Alt);
                InputScene.Steps();
                Assert.Equal(0, pressed.Single().Button);
                Assert.True(pressed[0].CtrlState);
                // The press carries the window position of the last cursor move, x = 100.
                Assert.Equal(100, pressed[0].CursorXPosition);
                Assert.Equal(2, released.Single().Button);
                Assert.False(released[0].CtrlState);
            });
        }

        [Fact]
        public void MouseOverSensorNodeReportsTheNodeTheCursorEntersAndClearsItOnLeaving()
        {
            MouseOverSensorNode over = null;
            InputScene.Run(app =>
            {
                over = app.Child(app.Scene.Root, new MouseOverSensorNode("Over"));
                // This sensor is pointed at Viewport explicitly and, as in the click test, lists
                // Behind before Frame.
                over.Viewport.Value = RenderTestApp.Ref(InputScene.Viewport);
                over.Targets.Add(RenderTestApp.Ref(InputScene.Box(app, "Behind", new Vector3(0, 0, -5))));
                over.Targets.Add(RenderTestApp.Ref(InputScene.Frame));
            }, () =>
            {
                List<MouseOverSensorNodeEventArgs> hovered = new List<MouseOverSensorNodeEventArgs>();
                over.MouseOver += (sender, e) => hovered.Add(e);

                // Of the two listed boxes in line, the one in front.
                InputScene.Mouse(0, 330, 250);
                Assert.Same(InputScene.Frame, hovered.Single().HoveredNode);
                Assert.Equal(330, hovered[0].CursorXPosition);
                // The hovered node is also kept in the sensor's Target reference.
                Assert.Same(InputScene.Frame, over.Target.Value.Target);

                // Moving off both boxes clears Target without raising another MouseOver.
                InputScene.Mouse(0, 10, 10);
                Assert.Single(hovered);
                Assert.True(over.Target.Value.IsNull());
            });
        }

        [Fact]
        public void KeyboardSensorNodeReportsWindowCharactersAndDeviceKeysWithTheirAcceleratorKeys()
        {
            KeyboardSensorNode keyboard = null;
            InputScene.Run(app => keyboard = app.Child(app.Scene.Root, new KeyboardSensorNode("Keyboard")), () =>
            {
                List<KeyboardSensorNodeCharEventArgs> characters = new List<KeyboardSensorNodeCharEventArgs>();
                List<KeyboardSensorNodeKeyEventArgs> pressed = new List<KeyboardSensorNodeKeyEventArgs>();
                List<KeyboardSensorNodeKeyEventArgs> released = new List<KeyboardSensorNodeKeyEventArgs>();
                keyboard.Character += (sender, e) => characters.Add(e);
                keyboard.KeyPressed += (sender, e) => pressed.Add(e);
                keyboard.KeyReleased += (sender, e) => released.Add(e);

                // Posted through the window, this gives one Character event with the code and
                // repeat count unchanged.
                InputScene.Character('a', 2);
                Assert.Equal('a', characters.Single().CharacterCode);
                Assert.Equal(2, characters[0].RepeatCount);

                // Device keys carry the accelerator keys of their own call: the press has ctrl and
                // shift, and the release has only alt.
                InputScene.Keyboard.PressKey(KeyConstant.t, AcceleratorKeys.Ctrl | AcceleratorKeys.Shift);
                InputScene.Keyboard.ReleaseKey(KeyConstant.t, AcceleratorKeys.Alt);
                // Device calls are not posted through Sim, so the test waits for the steps itself.
                InputScene.Steps();
                Assert.Equal(KeyConstant.t, pressed.Single().KeyConstant);
                Assert.True(pressed[0].CtrlState && pressed[0].ShiftState && !pressed[0].AltState);
                Assert.Equal(KeyConstant.t, released.Single().KeyConstant);
                Assert.True(released[0].AltState && !released[0].CtrlState && !released[0].ShiftState);
            });
        }

        [Fact]
        public void SensorNodesHearNoKeysWhileStoppedAndEachKeyOnceWhenStarted()
        {
            KeyboardSensorNode keyboard = null;
            MouseSensorNode mouse = null;
            InputScene.Run(app =>
            {
                keyboard = app.Child(app.Scene.Root, new KeyboardSensorNode("Keyboard"));
                mouse = app.Child(app.Scene.Root, new MouseSensorNode("Mouse"));
                // The mouse sensor begins stopped; the keyboard sensor is stopped on the
                // simulation thread below.
                mouse.DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
            }, () =>
            {
                List<string> heard = new List<string>();
                keyboard.KeyPressed += (sender, e) => heard.Add("key");
                mouse.ButtonPressed += (sender, e) => heard.Add("button");
                // A new top window recreates the input systems while both nodes are stopped.
                InputScene.Sim(() => { keyboard.Stop(); WindowManagerService.Instance.TopWindowHandle = new IntPtr(5); return 0; });
                // LeftMeta would count both as a key and as the left button, yet neither stopped
                // sensor hears it.
                InputScene.Keyboard.PressKey(KeyConstant.LeftMeta, AcceleratorKeys.None);
                InputScene.Steps();
                Assert.Empty(heard);
                // Once started again after the input systems were recreated, each sensor is
                // expected to hear a single press exactly once.
                InputScene.Sim(() => { keyboard.Start(); mouse.Start(); return 0; });
                InputScene.Keyboard.PressKey(KeyConstant.LeftMeta, AcceleratorKeys.None);
                InputScene.Steps();
                // Sorted because the order in which the two handlers run is not part of the check.
                Assert.Equal(new[] { "button", "key" }, heard.OrderBy(h => h));
            });
        }

        [Fact]
        public void SpaceMouseSensorNodeTurnsTheDevicesMovesAndButtonsIntoItsEvents()
        {
            SpaceMouseSensorNode sensor = null;
            InputScene.Run(app => sensor = app.Child(app.Scene.Root, new SpaceMouseSensorNode("SpaceMouse")), () =>
            {
                List<SpaceMouseSensorNodeMoveEventArgs> moved = new List<SpaceMouseSensorNodeMoveEventArgs>();
                List<SpacemouseButton> pressed = new List<SpacemouseButton>();
                List<SpacemouseButton> released = new List<SpacemouseButton>();
                sensor.Moved += (sender, e) => moved.Add(e);
                sensor.ButtonPressed += (sender, e) => pressed.Add(e.Button);
                sensor.ButtonReleased += (sender, e) => released.Add(e.Button);

                // Six values, three moves and three rotations, are passed straight through to the
                // event fields in order.
                InputScene.SpaceMouse.Move(1, 2, 3, 4, 5, 6);
                InputScene.SpaceMouse.Press(SpacemouseButton.Right);
                InputScene.SpaceMouse.Release(SpacemouseButton.Left);
                // One Steps call covers all three device calls, which are expected to give one
                // move, one press and one release.
                InputScene.Steps();
                SpaceMouseSensorNodeMoveEventArgs move = moved.Single();
                Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6 }, new[] { move.XAxis, move.YAxis, move.ZAxis, move.XAxisRotation, move.YAxisRotation, move.ZAxisRotation });
                Assert.Equal(SpacemouseButton.Right, pressed.Single());
                Assert.Equal(SpacemouseButton.Left, released.Single());
            });
        }
    }
}
