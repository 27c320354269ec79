using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jalnetia.Core;
using Jalnetia.Core.Animation;
using Jalnetia.Math;
using Jalnetia.RunStateSystem;
using Xunit;
using static Jalnetia.Tests.Core.RenderingTests;

namespace Jalnetia.Tests.Core
{
    [Collection("Runtime")]
    public class AnimationTests
    {
        /// <summary>A sequencer in the scene that plays animation onto property of target.</summary>
        static SequencerNode Sequencer(RenderTestApp app, AnimationNode animation, Node target, string property, double duration)
        {
            SequencerNode sequencer = app.Child(app.Scene.Root, new SequencerNode("Sequencer"));
            sequencer.Animation.Value = Reference.Create(app.Add(animation), ReferenceType.Scene);
            sequencer.Targets.Add(Reference.Create(target));
            sequencer.TargetProperty.Value = property;
            sequencer.Duration.Value = duration;
            return sequencer;
        }

        /// <summary>Triggers the sequencer and waits for its end: each progress time with what read gives then.</summary>
        static List<Tuple<double, T>> Play<T>(SequencerNode sequencer, Func<T> read)
        {
            var progress = new List<Tuple<double, T>>();
            var finished = new ManualResetEventSlim();
            sequencer.AnimationProgress += (s, e) => progress.Add(Tuple.Create(e.CurrentTime, read()));
            sequencer.AnimationFinished += (s, e) => finished.Set();
            Change(sequencer.Trig);
            Assert.True(finished.Wait(5000));
            Assert.True(progress.Count > 3);
            return progress;
        }

        /// <summary>The time in a 0.2 s animation that a sequencer plays at time t in the mode.</summary>
        static double AnimationTime(AnimationRepeatMode mode, double t)
        {
            if (mode == AnimationRepeatMode.Single)
                return System.Math.Min(t, 0.2);
            if (mode == AnimationRepeatMode.PingPong && System.Math.Floor(t / 0.2) % 2 == 1)
                return 0.2 - t % 0.2;
            return t % 0.2;
        }

        static VectorKeyframeNode Vectors(params VectorKeyframe[] keys)
        {
            VectorKeyframeNode node = new VectorKeyframeNode();
            node.KeyframeList.AddRange(keys);
            return node;
        }

        [Theory]
        [InlineData(AnimationRepeatMode.Single)]
        [InlineData(AnimationRepeatMode.Loop)]
        [InlineData(AnimationRepeatMode.PingPong)]
        public void DoubleKeyframesDriveAPropertyInEachRepeatMode(AnimationRepeatMode mode)
        {
            Run(app => { }, app =>
            {
                RotationNode spinner = app.Add(new RotationNode());
                DoubleKeyframeNode keys = new DoubleKeyframeNode();
                keys.KeyframeList.Add(new DoubleKeyframe(0, 0));
                keys.KeyframeList.Add(new DoubleKeyframe(0.2, 10));
                SequencerNode sequencer = null;
                Change(() =>
                {
                    sequencer = Sequencer(app, keys, spinner, "Speed", 0.5);
                    sequencer.RepeatMode.Value = mode;
                    sequencer.Relative.Value = false;
                });

                // Two keys make the TCB curve a straight line: 10 at 0.2 s is 50 per second.
                var steps = Play(sequencer, () => spinner.Speed);
                foreach (var step in steps)
                    Assert.Equal(50 * AnimationTime(mode, step.Item1), step.Item2, 9);
                // Past its duration the sequencer plays its last step at the duration itself.
                Assert.Equal(0.5, steps.Last().Item1);
            });
        }

        [Fact]
        public void VectorKeyframesMoveAPropertyFromWhereItStood()
        {
            Run(app => { }, app =>
            {
                RotationNode spinner = app.Add(new RotationNode());
                spinner.Axis = new Vector3(1, 0, 0);
                SequencerNode sequencer = null;
                Change(() => sequencer = Sequencer(app, Vectors(new VectorKeyframe(0, Vector3.Zero), new VectorKeyframe(0.2, new Vector3(0, 10, -10))), spinner, "Axis", 0.3));

                foreach (var step in Play(sequencer, () => spinner.Axis))
                {
                    double along = 50 * AnimationTime(AnimationRepeatMode.Single, step.Item1);
                    Assert.Equal(1, step.Item2.X, 9);
                    Assert.Equal(along, step.Item2.Y, 9);
                    Assert.Equal(-along, step.Item2.Z, 9);
                }
                // The sequencer puts its targets back when it finishes.
                Assert.Equal(new Vector3(1, 0, 0), spinner.Axis);
            });
        }

        [Fact]
        public void MotionKeyframesMoveAndTurnAFrameAndLeaveItAtTheEnd()
        {
            Run(app => { }, app =>
            {
                TransformNode frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                RotationKeyframeNode turns = app.Add(new RotationKeyframeNode());
                turns.KeyframeList.Add(new QuaternionKeyframe(0, new Rotation().GetQuaternion()));
                turns.KeyframeList.Add(new QuaternionKeyframe(0.2, new Rotation(new Vector3(0, 1, 0), System.Math.PI / 2).GetQuaternion()));
                MotionKeyframeNode motion = new MotionKeyframeNode();
                motion.Translation.Value = Reference.Create(app.Add(Vectors(new VectorKeyframe(0, Vector3.Zero), new VectorKeyframe(0.2, new Vector3(10, 0, 0)))), ReferenceType.Scene);
                motion.Rotation.Value = Reference.Create(turns, ReferenceType.Scene);
                SequencerNode sequencer = null;
                Change(() =>
                {
                    sequencer = Sequencer(app, motion, frame, "Transform", 0.3);
                    sequencer.ResetsOnFinished.Value = false;
                });

                foreach (var step in Play(sequencer, () => frame.Transform))
                {
                    double at = AnimationTime(AnimationRepeatMode.Single, step.Item1) / 0.2;
                    Assert.Equal(10 * at, step.Item2.Translation.X, 6);
                    Quaternion turned = step.Item2.Rotation.GetQuaternion();
                    Assert.Equal(System.Math.Cos(at * System.Math.PI / 4), turned.S, 6);
                    Assert.Equal(System.Math.Sin(at * System.Math.PI / 4), turned.V.Y, 6);
                }
                Assert.Equal(10, frame.Transform.Translation.X, 6);
                Assert.Equal(System.Math.PI / 2, frame.Transform.Rotation.Angle, 6);
            });
        }
    }
}
