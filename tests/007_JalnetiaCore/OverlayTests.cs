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
    [Collection("Runtime")]
    public class OverlayTests
    {
        static SequencerNode Triggable(RenderTestApp app, GroupNode parent, string name, int slot)
        {
            SequencerNode sequencer = app.Child(parent, new SequencerNode(name));
            sequencer.GuiName = name;
            sequencer.SlotId = slot;
            return sequencer;
        }

        static List<string> ButtonTexts(TriggerBarNode bar)
        {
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
                InputScene.Until(() => InputScene.Sim(() => container.Children.Count) == 2);
                TriggerBarNode bar = (TriggerBarNode)container.Children[1].Target;
                Assert.Equal(new[] { "Open", "Close" }, ButtonTexts(bar));
                var tree = Renderer();
                Assert.StartsWith("8 0 ", Field(Line(tree, bar), "settings"));
                Assert.StartsWith("8 50 ", Field(Line(tree, (Node)container.Children[0].Target), "settings"));
                // Its background is the default skin's placeholder image.
                TextureNode background = (TextureNode)((MaterialNode)bar.Material.Value.Target).DiffuseTexture.Value.Target;
                Assert.Equal("Jalnetia.Core.DefaultSkin.trigbar_bgResource", background.Image.TypeName);
                Assert.Contains(" bytes=68", tree[uint.Parse(Field(Line(tree, background), "links").Split(' ')[0])]);

                int finished = 0;
                close.AnimationFinished += (sender, e) => finished++;
                InputScene.Sim(() => bar.Trig(2));
                InputScene.Until(() => Volatile.Read(ref finished) == 1);

                // A sequencer added later joins the bar when the manager is synced, here through
                // its remote object.
                InputScene.Sim(() => Triggable(RenderTestApp.Current, manager, "Later", 3));
                ((ISequencerManager)manager.RemoteObject).SyncTrigBar();
                Assert.Equal(new[] { "Open", "Close", "Later" }, ButtonTexts(bar));

                InputScene.Sim(() => manager.TriggerBarVisible.Value = false);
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
                navigation.AutoTransitionTime.Value = 0.1;
                navigation.CameraViewsOverlay.Value = true;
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

                InputScene.Sim(() => bar.Trig(3));
                Assert.Equal(new[] { 3 }, slots);
                InputScene.Until(() => (InputScene.Eye.Transform.Translation - pose.Transform.Translation).Length() < 1e-6);

                InputScene.Sim(() => pose.GuiName = "Door");
                Assert.Equal(1, renamed);
            });
        }
    }
}
