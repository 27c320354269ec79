/*
 * Tests screen overlays: trigger bars that list sequencers or camera poses, the container that
 * stacks them under a navigation node, a screen that places labels, buttons, statistics and an
 * axis widget, and a button that pauses picking while hovered. Scenes are built in
 * InputScene.Run's first delegate or inside Change once the scene is running. Checks move and
 * click the mouse with InputScene.Mouse, read node state through InputScene.Sim, and read the
 * renderer's text lines through Renderer, Line and Field. Triggable makes a sequencer with a GUI
 * name and a slot; a bar shows the name on a button and bar.Trig picks a sequencer by the slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalnetia.Core;
using Jalnetia.Core.Animation;
using Jalnetia.Core.Navigation;
using Jalnetia.Core.Overlay;
using Jalnetia.Core.Visuals;
using Jalnetia.Math;
using Jalnetia.RunStateSystem;
using Xunit;
using static Jalnetia.Tests.Core.RenderingTests;

namespace Jalnetia.Tests.Core
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so input and
    /// rendering are not shared between tests at once.
    /// </summary>
    [Collection("Runtime")]
    public class OverlayTests
    {
        static SequencerNode Triggable(RenderTestApp app, GroupNode parent, string name, int slot)
        {
            // The sequencer is a child of the given group, such as a sequencer manager, whose
            // children the manager puts on its bar.
            SequencerNode sequencer = app.Child(parent, new SequencerNode(name));
            sequencer.GuiName = name;
            sequencer.SlotId = slot;
            return sequencer;
        }

        /// <summary>The numbers the renderer holds for an overlay: position, depth, size, flags, then its own.</summary>
        static double[] Settings(Dictionary<uint, string> tree, Node node)
        {
            // The settings field is split on spaces and each number parsed, so callers can index
            // the overlay's own values after the common ones.
            return Field(Line(tree, node), "settings").Split(' ').Select(double.Parse).ToArray();
        }

        static List<string> ButtonTexts(TriggerBarNode bar)
        {
            // Buttons with an empty text are left out, so only the buttons named after triggables
            // are compared, in child order.
            return InputScene.Sim(() => bar.Children.Select(r => r.Target).OfType<ButtonNode>().Select(b => b.Text.Value).Where(t => t != "").ToList());
        }

        [Fact]
        public void SequencerManagerPutsABarOfItsSequencersInTheNavigationContainer()
        {
            NavigationNode navigation = null;
            SequencerManagerNode manager = null;
            SequencerNode close = null;
            InputScene.Run(app =>
            {
                navigation = app.Child(InputScene.Eye, new NavigationNode("Navigation"));
                navigation.Id = "__SceneNavigation__";
                // With CameraViewsOverlay on, the navigation has a bar of its own; it becomes the
                // container's first child, ahead of the manager's.
                navigation.CameraViewsOverlay.Value = true;
                manager = app.Child(app.Scene.Root, new SequencerManagerNode());
                manager.TriggerBarVisible.Value = true;
                Triggable(app, manager, "Open", 1);
                close = Triggable(app, manager, "Close", 2);
            }, () =>
            {
                // The manager waits for the running navigation node, then adds its bar below the
                // navigation's own bar.
                TriggerBarContainerNode container = navigation.TriggerBarContainer;
                // Two children mean both bars are in the container.
                InputScene.Until(() => InputScene.Sim(() => container.Children.Count) == 2);
                TriggerBarNode bar = (TriggerBarNode)container.Children[1].Target;
                Assert.Equal(new[] { "Open", "Close" }, ButtonTexts(bar));
                var tree = Renderer();
                // Both bars start at x 8; the manager's stands at y 0 and the navigation's at y
                // 50, one bar height up.
                Assert.StartsWith("8 0 ", Field(Line(tree, bar), "settings"));
                Assert.StartsWith("8 50 ", Field(Line(tree, (Node)container.Children[0].Target), "settings"));
                // Its background is the default skin's placeholder image.
                TextureNode background = (TextureNode)((MaterialNode)bar.Material.Value.Target).DiffuseTexture.Value.Target;
                Assert.Equal("Jalnetia.Core.DefaultSkin.trigbar_bgResource", background.Image.TypeName);
                // The texture's first link is the renderer line of its image data, which is
                // checked for its byte count.
                Assert.Contains(" bytes=68", tree[uint.Parse(Field(Line(tree, background), "links").Split(' ')[0])]);

                int finished = 0;
                close.AnimationFinished += (sender, e) => finished++;
                // Slot 2 is the Close sequencer, so Trig(2) must lead to its finish.
                Change(() => bar.Trig(2));
                // Volatile.Read makes each poll see the handler's latest increment.
                InputScene.Until(() => Volatile.Read(ref finished) == 1);

                // A sequencer added later joins the bar when the manager is synced, here through
                // its remote object.
                Change(() => Triggable(RenderTestApp.Current, manager, "Later", 3));
                ((ISequencerManager)manager.RemoteObject).SyncTrigBar();
                Assert.Equal(new[] { "Open", "Close", "Later" }, ButtonTexts(bar));

                Change(() => manager.TriggerBarVisible.Value = false);
                // Hiding the bar takes the manager's bar out and leaves the navigation's own.
                Assert.Equal(1, InputScene.Sim(() => container.Children.Count));
            });
        }

        [Fact]
        public void APoseTriggeredFromTheBarMovesTheCameraAndReachesRemoteListeners()
        {
            NavigationNode navigation = null;
            SceneViewingPoseNode pose = null;
            InputScene.Run(app =>
            {
                navigation = app.Child(InputScene.Eye, new NavigationNode("Navigation"));
                // A transition of 0.1 s keeps the wait for the camera to reach the pose short.
                navigation.AutoTransitionTime.Value = 0.1;
                navigation.CameraViewsOverlay.Value = true;
                // The pose is added as a property of the navigation, under a name that carries the
                // number 3.
                pose = app.Property(navigation, new SceneViewingPoseNode("Cam_3"));
                pose.Transform = new Transform(new Vector3(4, 2, 6));
            }, () =>
            {
                var slots = new List<int>();
                int renamed = 0;
                ISceneViewingPoseNode remote = (ISceneViewingPoseNode)pose.RemoteObject;
                remote.PoseNodeTriggedEvent += (sender, e) => slots.Add(e.SlotId);
                remote.PoseNodeGuiNameUpdatedEvent += (sender, e) => renamed++;
                // The navigation names its poses after the number in their names.
                TriggerBarNode bar = (TriggerBarNode)navigation.TriggerBarContainer.Children[0].Target;
                Assert.Equal(new[] { "View 3" }, ButtonTexts(bar));

                Change(() => bar.Trig(3));
                // The remote event has fired by the time the change returns, with the slot taken
                // from the pose's name.
                Assert.Equal(new[] { 3 }, slots);
                // The eye reaches the pose's position within the transition time.
                InputScene.Until(() => (InputScene.Eye.Transform.Translation - pose.Transform.Translation).Length() < 1e-6);

                Change(() => pose.GuiName = "Door");
                // One rename raises the GUI-name event once.
                Assert.Equal(1, renamed);
            });
        }

        [Fact]
        public void TheScreenOrdersItsOverlaysWhichTheRendererPlacesAndUpdates()
        {
            ScreenNode screen = null;
            TextlabelNode label = null;
            ButtonNode button = null;
            StatisticsLabelNode statistics = null;
            AxisWidgetNode axis = null;
            // The starting value is overwritten with the statistics label's default alignment
            // inside the change, and checked below.
            TextAlignment bottomAlignment = TextAlignment.TopLeft;
            // Overlays come into a running scene, as the program makes them: a button attaches
            // its label when it starts.
            InputScene.Run(app => { }, () =>
            {
                Change(() =>
                {
                    RenderTestApp app = RenderTestApp.Current;
                    screen = app.Child(app.Scene.Root, new ScreenNode("Screen"));
                    // A screen of 1 by 1 puts overlay positions in fractions of the screen, such
                    // as 0.25 and 0.5 for the label.
                    screen.Size.Value = new Vector2(1, 1);
                    label = app.Child(screen, new TextlabelNode("Label"));
                    label.Text.Value = "Hello";
                    label.Position.Value = new Vector2(0.25, 0.5);
                    PanelNode panel = app.Child(screen, new PanelNode("Panel"));
                    button = app.Child(panel, new ButtonNode("Button"));
                    button.Position.Value = new Vector2(0.5, 0.5);
                    statistics = app.Child(screen, new StatisticsLabelNode("Statistics"));
                    bottomAlignment = statistics.Alignment.Value;
                    statistics.OverlayPosition.Value = StatisticsOverlayPosition.TopLeftCorner;
                    axis = app.Child(screen, new AxisWidgetNode("Axis"));
                    axis.CameraTransform = InputScene.Eye;
                });
                // Each tick the screen numbers its overlays' depth: -100 itself, one more a level.
                InputScene.Steps();
                var tree = Renderer();
                Assert.StartsWith("0 0 0 1 1 1 1", Field(Line(tree, screen), "settings"));
                Assert.StartsWith("0.25 0.5 -99 ", Field(Line(tree, label), "settings"));
                Assert.Contains(" textLength=5", Line(tree, label));
                // The button sits inside the panel, two levels below the screen, so its depth is
                // −98.
                Assert.StartsWith("0.5 0.5 -98 ", Field(Line(tree, button), "settings"));
                // A statistics label starts at the bottom left, its text standing on that corner.
                Assert.Equal(TextAlignment.BottomLeft, bottomAlignment);
                double[] placed = Settings(tree, statistics);
                Assert.Equal(0.02, placed[0], 6);
                Assert.Equal(0.98, placed[1], 6);
                // The last setting is the text alignment: TopLeft, so the text hangs from the
                // top-left corner at (0.02, 0.98).
                Assert.Equal((int)TextAlignment.TopLeft, placed.Last());
                Assert.EndsWith(" 0 0 0 1", Field(Line(tree, axis), "settings"));

                // The axis widget shows the camera's turn inverted.
                Change(() =>
                {
                    // The eye turns a quarter about y while the label text changes, so one tick
                    // updates both.
                    InputScene.Eye.Transform = new Transform(new Vector3(0, 0, 10), new Rotation(new Vector3(0, 1, 0), System.Math.PI / 2));
                    label.Text.Value = "Hi";
                });
                InputScene.Steps();
                tree = Renderer();
                // The first nine numbers are skipped; the rest are the widget's own. The inverse
                // of a quarter turn about y has a y part of −√0.5 and a scalar part of √0.5.
                double[] turned = Settings(tree, axis).Skip(9).ToArray();
                Assert.Equal(-System.Math.Sqrt(0.5), turned[1], 6);
                Assert.Equal(System.Math.Sqrt(0.5), turned[3], 6);
                // The shorter text reaches the renderer on the next tick as a length of 2.
                Assert.Contains(" textLength=2", Line(tree, label));
            });
        }

        [Fact]
        public void TriggerBarExpandsOnHoverTriggersOnClickFadesOnLeaveAndStaysOpenPinned()
        {
            TriggerBarNode bar = null;
            SequencerNode open = null;
            InputScene.Run(app => { }, () =>
            {
                Change(() =>
                {
                    RenderTestApp app = RenderTestApp.Current;
                    ScreenNode screen = app.Child(app.Scene.Root, new ScreenNode("Screen"));
                    TriggerBarContainerNode container = app.Child(screen, new TriggerBarContainerNode("Container"));
                    bar = app.Child(container, new TriggerBarNode("Bar"));
                    // The sequencers live outside the container, under the root, and join the bar
                    // only through its Triggables list.
                    open = Triggable(app, app.Scene.Root, "Open", 1);
                    bar.Triggables.Add(Reference.Create(open));
                    bar.Triggables.Add(Reference.Create(Triggable(app, app.Scene.Root, "Close", 2)));
                });
                // The container stacks its one bar at its foot; the bar starts collapsed to its
                // 64 by 50 icon.
                Func<TriggerBarState> state = () => InputScene.Sim(() => bar.State.Value);
                Func<ButtonNode> first = () => InputScene.Sim(() => bar.Children.Select(r => r.Target).OfType<ButtonNode>().Single(b => b.Text.Value == "Open"));
                Assert.Equal(TriggerBarState.Collapsed, state());
                Assert.StartsWith("8 0 ", Field(Line(Renderer(), bar), "settings"));
                // The collapsed size of 64 by 50 is the icon alone, which the pointer at (30, 20)
                // hovers below.
                Assert.Equal(new Vector2(64, 50), bar.Size.Value);

                InputScene.Mouse(0, 30, 20);
                Assert.Equal(TriggerBarState.Expanded, state());
                // Hovering the icon expands the bar to 992 wide, and its first button starts at x
                // 72, past the 64-wide icon.
                Assert.Equal(new Vector2(992, 50), bar.Size.Value);
                Assert.StartsWith("72 8 ", Field(Line(Renderer(), first()), "settings"));
                Assert.True(first().Visible.Value);

                int started = 0;
                open.Started += (sender, e) => started++;
                // The two calls with 1 at the same point make a click, here on the Open button at
                // x 100, which starts its sequencer.
                InputScene.Mouse(1, 100, 20, true, 1);
                InputScene.Mouse(1, 100, 20);
                InputScene.Until(() => Volatile.Read(ref started) == 1);

                // Leaving the icon fades the bar shut after FadeTime.
                InputScene.Mouse(0, 30, 20);
                // Moving off a hovered icon puts the bar in Collapsing first; it reaches Collapsed
                // later and hides its buttons.
                InputScene.Mouse(0, 500, 400);
                Assert.Equal(TriggerBarState.Collapsing, state());
                InputScene.Until(() => state() == TriggerBarState.Collapsed);
                Assert.False(first().Visible.Value);

                // A click on the icon pins the bar open until the next click.
                InputScene.Mouse(0, 30, 20);
                // A click on the icon pins the bar; leaving it and waiting 400 ms must not close
                // it.
                InputScene.Mouse(1, 30, 20, true, 1);
                InputScene.Mouse(1, 30, 20);
                InputScene.Mouse(0, 500, 400);
                Thread.Sleep(400);
                Assert.Equal(TriggerBarState.Pinned, state());
                InputScene.Mouse(0, 30, 20);
                InputScene.Mouse(1, 30, 20, true, 1);
                InputScene.Mouse(1, 30, 20);
                // A second click on the pinned icon collapses the bar at once, with no Collapsing
                // phase.
                Assert.Equal(TriggerBarState.Collapsed, state());
            });
        }

        [Fact]
        public void AButtonStoppedUnderTheCursorGivesPickingBack()
        {
            ButtonNode button = null;
            InputScene.Run(app => { }, () =>
            {
                Change(() =>
                {
                    RenderTestApp app = RenderTestApp.Current;
                    button = app.Child(app.Child(app.Scene.Root, new ScreenNode("Screen")), new ButtonNode("Button"));
                    // Absolute coordinates on both axes make the 64 by 50 size pixels, so the
                    // pointer at (30, 20) lands on the button.
                    button.AbsoluteXAxisCoordinates.Value = true;
                    button.AbsoluteYAxisCoordinates.Value = true;
                    button.Size.Value = new Vector2(64, 50);
                });
                // Hovering the button pauses picking; stopping it under the cursor gives picking back.
                Renderer();
                InputScene.Mouse(0, 30, 20);
                // While the pointer is over the button, IntersectService is paused.
                Assert.Equal(RunState.Paused, IntersectService.Instance.CurrentRunState);
                // Stopping the button while the pointer is still over it must clear OverOverlay
                // and set the service running again.
                Change(() => button.Stop());
                Assert.False(IntersectService.Instance.OverOverlay);
                Assert.Equal(RunState.Started, IntersectService.Instance.CurrentRunState);
            });
        }

        [Fact]
        public void TriggerBarsRefuseWhatTheyCannotShow()
        {
            InputScene.Run(app => { }, () =>
            {
                TriggerBarContainerNode container = null;
                TriggerBarNode bar = null;
                SequencerNode first = null;
                Change(() =>
                {
                    RenderTestApp app = RenderTestApp.Current;
                    container = app.Child(app.Scene.Root, new TriggerBarContainerNode("Container"));
                    bar = app.Child(container, new TriggerBarNode("Bar"));
                    // A bar with a single button can hold one triggable at most.
                    bar.MaxNumButtons.Value = 1;
                    first = Triggable(app, app.Scene.Root, "First", 1);
                });
                // Each refused change is run through Change and unwrapped to its base exception,
                // so the checks see the type the bar threw.
                Func<Action, Exception> refused = change => Record.Exception(() => Change(change)).GetBaseException();

                // A node that is not triggable, and more triggables than buttons, are refused.
                Assert.IsType<InvalidOperationException>(refused(() => bar.Triggables.Add(Reference.Create(container))));
                // The list is cleared before the valid triggable goes in.
                Change(() => bar.Triggables.Clear());
                Change(() => bar.Triggables.Add(Reference.Create(first)));
                Assert.Equal(new[] { "First" }, ButtonTexts(bar));
                // A second triggable would need a second button; it is refused and the bar keeps
                // its one button.
                Assert.IsType<InvalidOperationException>(refused(() => bar.Triggables.Add(Reference.Create(Triggable(RenderTestApp.Current, RenderTestApp.Current.Scene.Root, "Second", 2)))));
                Assert.Equal(new[] { "First" }, ButtonTexts(bar));
                // A container lines its bars up at the foot of the screen only.
                Assert.IsType<NotSupportedException>(refused(() => container.ContainerPosition.Value = TriggerBarContainerPosition.Top));
            });
        }
    }
}
