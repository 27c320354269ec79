/*
 * Drives a NavigationNode hung under InputScene.Eye with mouse, wheel, keyboard and space-mouse
 * input from InputScene, and checks where the camera goes. Run builds a fresh scene for each test
 * through InputScene.Run. It resets the static fields that record mode cycles and finished
 * navigations, and hooks the node's events before build adds anything else. Place and Looking read
 * the eye's transform, and Near compares within 1e-6. Change, imported from RenderingTests, makes
 * property changes on the simulation thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalnetia.Core;
using Jalnetia.Core.Navigation;
using Jalnetia.Input;
using Jalnetia.Math;
using Xunit;
using static Jalnetia.Tests.Core.RenderingTests;

namespace Jalnetia.Tests.Core
{
    /// <summary>
    /// A NavigationNode drives Eye, the camera of InputScene, which looks at the box in Frame at
    /// the origin from (0, 0, 10).
    /// </summary>
    [Collection("Runtime")]
    public class NavigationTests
    {
        /// <summary>
        /// Static so that the lambdas passed to Run can reach them; Run resets them for every test.
        /// </summary>
        static NavigationNode s_nav;
        static List<Mode> s_cycled;
        /// <summary>
        /// Written with Interlocked and read with Volatile.Read, so the test thread sees each count
        /// the event handler adds.
        /// </summary>
        static int s_navigated;

        static void Run(Action<RenderTestApp> build, Action test)
        {
            InputScene.Run(app =>
            {
                s_nav = app.Child(InputScene.Eye, new NavigationNode("Nav"));
                s_cycled = new List<Mode>();
                s_navigated = 0;
                s_nav.ModeCycledEvent += (sender, e) => s_cycled.Add(e.NavigationMode);
                s_nav.NavigatedEvent += (sender, e) => Interlocked.Increment(ref s_navigated);
                build(app);
            }, test);
        }

        static Vector3 Place
        {
            get { return InputScene.Eye.Transform.Translation; }
        }

        /// <summary>Where the camera looks: its -Z axis.</summary>
        static Vector3 Looking
        {
            // Rotates the -Z axis by the eye's rotation; at the starting pose this gives (0, 0,
            // -1), toward the box at the origin.
            get { return Vector3.Multiply(new Vector3(0, 0, -1), InputScene.Eye.Transform.Rotation.GetQuaternion()); }
        }

        static void Near(double expected, double actual)
        {
            Assert.InRange(actual, expected - 1e-6, expected + 1e-6);
        }

        [Fact]
        public void WorldModeWalksOnTheGroundTurnsAndElevatesWhileAButtonIsDraggedAndCoastsToAStop()
        {
            Run(app => { }, () =>
            {
                Change(() => s_nav.Mode.Value = Mode.WorldNavigation);
                // Setting the mode directly raises ModeCycled exactly once.
                Assert.Equal(Mode.WorldNavigation, s_cycled.Single());

                // The left button held above where it was pressed walks forward, and to its left
                // turns left too.
                InputScene.Mouse(1, 320, 240, true, 1);
                InputScene.Mouse(0, 280, 200, false, 1);
                // Steps until the walk has carried the eye past z 9.9. Walking keeps the eye at
                // height 0 and the view level, and an X below 0 shows the left turn.
                InputScene.Until(() => Place.Z < 9.9);
                Near(0, Place.Y);
                Assert.True(Looking.X < 0);
                Near(0, Looking.Y);

                InputScene.Mouse(1, 280, 200);
                // Releasing the button starts the coast, and Navigated fires once the coast ends;
                // three more steps after that leave the place unchanged.
                InputScene.Until(() => Volatile.Read(ref s_navigated) == 1);
                Vector3 stopped = Place;
                InputScene.Steps(3);
                Assert.Equal(stopped, Place);

                // The right button held above elevates straight up.
                InputScene.Mouse(3, 320, 240, true, 4);
                InputScene.Mouse(0, 320, 200, false, 4);
                InputScene.Until(() => Place.Y > 0.01);
                // Elevating changes only the height, so X and Z stay where the walk stopped.
                Near(stopped.X, Place.X);
                Near(stopped.Z, Place.Z);
            });
        }

        [Fact]
        public void ObjectModeOrbitsZoomsAndSpinsAroundTheOrbitPoint()
        {
            Run(app => { }, () =>
            {
                // A left drag orbits: the camera keeps its distance and looks at the orbit point.
                InputScene.Mouse(1, 320, 240, true, 1);
                InputScene.Mouse(0, 260, 230, false, 1);
                InputScene.Mouse(1, 260, 230);
                // Orbiting about the origin keeps the distance at 10, and a dot product of -1 with
                // the unit position means the eye looks straight back at the origin.
                Assert.True(Place.X > 0.1);
                Near(10, Place.Length());
                Near(-1, Vector3.DotProduct(Looking, Place.Normalize()));
                Near(10, s_nav.GetCurrentRadius());

                // The wheel zooms out, unless Ctrl is held.
                InputScene.MouseDevice.MoveMouse(0, 0, 5, AcceleratorKeys.None);
                InputScene.Steps(3);
                double zoomed = Place.Length();
                Assert.True(zoomed > 10);
                // With Ctrl, the same wheel turn leaves the distance as it was.
                InputScene.MouseDevice.MoveMouse(0, 0, 5, AcceleratorKeys.Ctrl);
                InputScene.Steps(3);
                Near(zoomed, Place.Length());

                // The spin key turns the camera around the orbit point until it is pressed again.
                Vector3 before = Place;
                InputScene.Keyboard.PressKey(KeyConstant.d, AcceleratorKeys.None);
                InputScene.Steps(5);
                Assert.NotEqual(before, Place);
                // The spin moves the eye but keeps the zoomed distance.
                Near(zoomed, Place.Length());
                InputScene.Keyboard.PressKey(KeyConstant.d, AcceleratorKeys.None);
                // Two steps let the second press take effect, and three more then leave the place
                // still.
                InputScene.Steps(2);
                Vector3 spun = Place;
                InputScene.Steps(3);
                Assert.Equal(spun, Place);
            });
        }

        [Fact]
        public void SpaceMouseMovesTheCameraInEachModeAndItsLeftButtonSwapsModes()
        {
            Run(app => { }, () =>
            {
                // Object mode: a twist of the cap orbits.
                InputScene.SpaceMouse.Move(0, 0, 0, 0, 0.0005f, 0);
                InputScene.Steps(3);
                Assert.True(System.Math.Abs(Place.X) > 0.1);
                // The twist moves the eye sideways while keeping it 10 from the origin.
                Near(10, Place.Length());

                InputScene.SpaceMouse.Press(SpacemouseButton.Right);
                InputScene.Steps();
                // The right button cycles nothing, and only the left one swaps to world mode.
                Assert.Empty(s_cycled);
                InputScene.SpaceMouse.Press(SpacemouseButton.Left);
                InputScene.Steps();
                Assert.Equal(Mode.WorldNavigation, s_cycled.Single());

                // World mode: pushing the cap forward walks forward.
                Vector3 before = Place;
                InputScene.SpaceMouse.Move(0, 0, 0.01f, 0, 0, 0);
                InputScene.Steps(3);
                // The move has a positive component along the view, and the height stays the same.
                Assert.True(Vector3.DotProduct(Place - before, Looking) > 0.01);
                Near(before.Y, Place.Y);
            });
        }

        [Fact]
        public void CycleAndMomentarySwitchKeysSwapModesAndRaiseModeCycled()
        {
            Run(app => { }, () =>
            {
                // Without its Ctrl the cycle key does nothing.
                InputScene.Keyboard.PressKey(KeyConstant.t, AcceleratorKeys.None);
                InputScene.Keyboard.PressKey(KeyConstant.t, AcceleratorKeys.Ctrl);
                InputScene.Steps();
                // Only the press with Ctrl registers, giving one cycle to world mode.
                Assert.Equal(new[] { Mode.WorldNavigation }, s_cycled.ToArray());
                Assert.Equal(Mode.WorldNavigation, s_nav.Mode.Value);

                // Back in object mode the orbit point is picked at the window's centre, on the
                // box's near face.
                InputScene.Keyboard.PressKey(KeyConstant.t, AcceleratorKeys.Ctrl);
                InputScene.Steps(3);
                Assert.Equal(Mode.ObjectNavigation, s_cycled.Last());
                // The eye at z 10 and the box's near face at z 1 give an orbit radius of 9.
                Near(9, s_nav.GetCurrentRadius());

                // The space bar swaps only while it is held.
                InputScene.Keyboard.PressKey(KeyConstant.Space, AcceleratorKeys.None);
                InputScene.Steps();
                Assert.Equal(Mode.WorldNavigation, s_nav.Mode.Value);
                InputScene.Keyboard.ReleaseKey(KeyConstant.Space, AcceleratorKeys.None);
                InputScene.Steps();
                // The press and the release each swap the mode and raise ModeCycled, after the two
                // Ctrl+T cycles.
                Assert.Equal(new[] { Mode.WorldNavigation, Mode.ObjectNavigation, Mode.WorldNavigation, Mode.ObjectNavigation }, s_cycled.ToArray());
            });
        }

        [Fact]
        public void ANumpadKeyMovesTheCameraToItsPoseOverTheTransitionTime()
        {
            // A unit quaternion, since cos² 0.3 + sin² 0.3 = 1, placed at (4, 2, 6).
            Transform pose = new Transform(new Vector3(4, 2, 6), new Rotation(new Quaternion(System.Math.Cos(0.3), 0, System.Math.Sin(0.3), 0)));
            Run(app =>
            {
                // The pose node hangs on the navigation node as a property, MapToNumpadButtons
                // makes numpad keys reach poses, and a transition takes 0.25.
                app.Property(s_nav, new SceneViewingPoseNode("Cam_1")).Transform = pose;
                s_nav.MapToNumpadButtons.Value = true;
                s_nav.AutoTransitionTime.Value = 0.25;
            }, () =>
            {
                int navigating = 0;
                s_nav.NavigatingEvent += (sender, e) => navigating++;
                InputScene.Keyboard.PressKey(KeyConstant.KEY_SP_KP2, AcceleratorKeys.None);
                InputScene.Keyboard.PressKey(KeyConstant.KEY_SP_KP1, AcceleratorKeys.None);
                InputScene.Steps();
                // Two numpad presses and one pose in the scene: NavigatingEvent fires once.
                Assert.Equal(1, navigating);
                Assert.Equal(0, Volatile.Read(ref s_navigated));
                // One step in, the transition is under way: Navigated has not fired and the eye is
                // not yet at the pose.
                Assert.NotEqual(pose.Translation, Place);

                InputScene.Until(() => Volatile.Read(ref s_navigated) == 1);
                // Arriving at a pose leaves the node in world mode.
                Assert.Equal(Mode.WorldNavigation, s_nav.Mode.Value);
                Vector3 offset = Place - pose.Translation;
                Near(0, offset.Length());
                // The absolute dot product is 1 when the orientations match, because q and -q are
                // the same rotation.
                Near(1, System.Math.Abs(InputScene.Eye.Transform.Rotation.GetQuaternion().Dot(pose.Rotation.GetQuaternion())));
            });
        }

        [Fact]
        public void AutoTransitionsRefuseNoOrientationAndNegativeTimesAndSnapWhenNotSmooth()
        {
            Run(app => { }, () =>
            {
                // The target orientation starts as the zero quaternion, which is no orientation.
                Assert.False(InputScene.Sim(() => s_nav.StartAutoTransition(true)));
                Change(() =>
                {
                    s_nav.TargetPosition.Value = new Vector3(1, 2, 3);
                    s_nav.TargetOrientation.Value = new Quaternion(1, 0, 0, 0);
                    s_nav.AutoTransitionTime.Value = -1;
                });
                // Still refused, this time for the negative transition time, and the eye stays at
                // its start (0, 0, 10).
                Assert.False(InputScene.Sim(() => s_nav.StartAutoTransition(true)));
                InputScene.Steps();
                Assert.Equal(new Vector3(0, 0, 10), Place);

                Change(() => s_nav.SmoothAutoTransition.Value = false);
                // Without smoothing, the eye jumps to the target within the call and Navigated
                // fires once.
                Assert.True(InputScene.Sim(() => s_nav.StartAutoTransition(true)));
                Assert.Equal(new Vector3(1, 2, 3), Place);
                Assert.Equal(1, Volatile.Read(ref s_navigated));
            });
        }

        [Fact]
        public void WithoutWorldNavigationTheModeStaysObject()
        {
            Run(app => s_nav.WorldNavigationAvailable.Value = false, () =>
            {
                // Swap refuses, because build turned world navigation off.
                Assert.False(InputScene.Sim(() => s_nav.Swap(true)));
                Change(() => s_nav.Mode.Value = Mode.WorldNavigation);
                InputScene.Keyboard.PressKey(KeyConstant.t, AcceleratorKeys.Ctrl);
                InputScene.Steps();
                // Neither setting Mode nor pressing the cycle key leaves the node in world mode,
                // and neither raises ModeCycled.
                Assert.Equal(Mode.ObjectNavigation, s_nav.Mode.Value);
                Assert.Empty(s_cycled);
            });
        }

        [Fact]
        public void ASecondButtonPressedDuringADragStartsFromItsOwnPressPoint()
        {
            Run(app => { }, () =>
            {
                Change(() => s_nav.Mode.Value = Mode.WorldNavigation);
                InputScene.Mouse(1, 320, 240, true, 1);
                InputScene.Mouse(0, 320, 200, false, 1);
                InputScene.Steps(3);
                // Elevating from where the right button goes down: no height until the cursor moves.
                InputScene.Mouse(3, 320, 200, true, 5);
                InputScene.Steps(5);
                Near(0, Place.Y);
            });
        }
    }
}
