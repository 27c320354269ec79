/*
 * Tests keyframe animation end to end: sequencers that play double, vector and motion keyframes
 * onto a named node property, a group sequencer driving a child, pause, resume, stop and backward
 * play, keyframe text parsing, recording a moving frame and playing it back, and the motion spline
 * editor. Each test builds its scene in the first delegate given to Run and checks it in the
 * second. Play triggers a sequencer and pairs each progress time with the value read at that
 * moment. AnimationTime turns that time into the expected position in a 0.2 s animation, so most
 * expected values are 50 units per second of it.
 */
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
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so the shared
    /// runtime sees one test at a time.
    /// </summary>
    [Collection("Runtime")]
    public class AnimationTests
    {
        /// <summary>A sequencer in the scene that plays animation onto property of target.</summary>
        static SequencerNode Sequencer(RenderTestApp app, AnimationNode animation, Node target, string property, double duration)
        {
            SequencerNode sequencer = app.Child(app.Scene.Root, new SequencerNode("Sequencer"));
            // The animation node is added to the app and referenced with the Scene type; the
            // target reference below is created without a type.
            sequencer.Animation.Value = Reference.Create(app.Add(animation), ReferenceType.Scene);
            sequencer.Targets.Add(Reference.Create(target));
            // The property is chosen by name, as "Speed", "Axis" or "Transform" in the tests
            // below.
            sequencer.TargetProperty.Value = property;
            sequencer.Duration.Value = duration;
            return sequencer;
        }

        /// <summary>Triggers the sequencer and waits for its end: each progress time with what read gives then.</summary>
        static List<Tuple<double, T>> Play<T>(SequencerNode sequencer, Func<T> read)
        {
            // The progress handler appends to this list from event callbacks, and the list is
            // returned only after the finished signal, so it is complete when the caller reads it.
            var progress = new List<Tuple<double, T>>();
            var finished = new ManualResetEventSlim();
            sequencer.AnimationProgress += (s, e) => progress.Add(Tuple.Create(e.CurrentTime, read()));
            sequencer.AnimationFinished += (s, e) => finished.Set();
            // Change runs the trigger and the wait below covers the whole playback, up to 5
            // seconds before the assertion fails.
            Change(sequencer.Trig);
            Assert.True(finished.Wait(5000));
            // More than three steps keep the callers' per-step loops from passing with little or
            // nothing to check.
            Assert.True(progress.Count > 3);
            return progress;
        }

        /// <summary>The time in a 0.2 s animation that a sequencer plays at time t in the mode.</summary>
        static double AnimationTime(AnimationRepeatMode mode, double t)
        {
            // Single holds the last key once the animation ends, e.g. t = 0.35 gives 0.2.
            if (mode == AnimationRepeatMode.Single)
                return System.Math.Min(t, 0.2);
            // PingPong plays every odd period backward: t = 0.3 lies in period 1 (floor of 1.5),
            // so it gives 0.2 − 0.1 = 0.1.
            if (mode == AnimationRepeatMode.PingPong && System.Math.Floor(t / 0.2) % 2 == 1)
                return 0.2 - t % 0.2;
            // Loop, and the even periods of PingPong, restart at each 0.2 s: t = 0.45 gives 0.05.
            return t % 0.2;
        }

        /// <summary>
        /// The keys go into the node's list in the order they are given.
        /// </summary>
        static VectorKeyframeNode Vectors(params VectorKeyframe[] keys)
        {
            VectorKeyframeNode node = new VectorKeyframeNode();
            node.KeyframeList.AddRange(keys);
            return node;
        }

        /// <summary>A quarter turn about y, from none at 0 to all of it at end.</summary>
        static RotationKeyframeNode Turns(double end)
        {
            RotationKeyframeNode node = new RotationKeyframeNode();
            // The first key is the quaternion of a default Rotation; the second is π/2 about y, a
            // quarter turn.
            node.KeyframeList.Add(new QuaternionKeyframe(0, new Rotation().GetQuaternion()));
            node.KeyframeList.Add(new QuaternionKeyframe(end, new Rotation(new Vector3(0, 1, 0), System.Math.PI / 2).GetQuaternion()));
            return node;
        }

        /// <summary>A sequencer that plays the spinner's speed from 0 to 10 in end seconds.</summary>
        static SequencerNode Spinning(RenderTestApp app, RotationNode spinner, double end, double duration)
        {
            DoubleKeyframeNode keys = new DoubleKeyframeNode();
            keys.KeyframeList.Add(new DoubleKeyframe(0, 0));
            keys.KeyframeList.Add(new DoubleKeyframe(end, 10));
            // Ten over end seconds is a slope of 10 / end, e.g. 50 per second when end is 0.2.
            return Sequencer(app, keys, spinner, "Speed", duration);
        }

        /// <summary>
        /// A sequencer that moves frame 10 along x and turns it a quarter about y in end seconds,
        /// and leaves it there.
        /// </summary>
        static SequencerNode Mover(RenderTestApp app, TransformNode frame, double end, double duration)
        {
            MotionKeyframeNode motion = new MotionKeyframeNode();
            // The translation and rotation keyframe nodes are added to the app and referenced from
            // the motion node, which the sequencer then plays onto the frame's Transform.
            motion.Translation.Value = Reference.Create(app.Add(Vectors(new VectorKeyframe(0, Vector3.Zero), new VectorKeyframe(end, new Vector3(10, 0, 0)))), ReferenceType.Scene);
            motion.Rotation.Value = Reference.Create(app.Add(Turns(end)), ReferenceType.Scene);
            SequencerNode sequencer = Sequencer(app, motion, frame, "Transform", duration);
            // With ResetsOnFinished off, the frame keeps its end pose after playback, which
            // callers check after Play returns.
            sequencer.ResetsOnFinished.Value = false;
            return sequencer;
        }

        /// <summary>
        /// The test runs once per InlineData row: three repeat modes without offset, and Loop
        /// delayed by 0.1 s.
        /// </summary>
        [Theory]
        [InlineData(AnimationRepeatMode.Single, 0)]
        [InlineData(AnimationRepeatMode.Loop, 0)]
        [InlineData(AnimationRepeatMode.PingPong, 0)]
        [InlineData(AnimationRepeatMode.Loop, 0.1)]
        public void DoubleKeyframesDriveAPropertyInEachRepeatMode(AnimationRepeatMode mode, double offset)
        {
            // Both delegates use these locals: the first creates the nodes and the second reads
            // them.
            RotationNode spinner = null;
            SequencerNode sequencer = null;
            Run(app =>
            {
                spinner = app.Add(new RotationNode());
                // The keys end at 0.2 s but the sequencer runs 0.5 s, so Single holds for 0.3 s,
                // Loop repeats two and a half times and PingPong turns around twice.
                sequencer = Spinning(app, spinner, 0.2, 0.5);
                sequencer.RepeatMode.Value = mode;
                // Not relative, so the speed is the keyed value itself and does not depend on
                // where the spinner started.
                sequencer.Relative.Value = false;
                sequencer.Offset.Value = offset;
            },
            app =>
            {
                // Two keys make the TCB curve a straight line: 10 at 0.2 s is 50 per second. The
                // animation repeats its own 0.2 s from the offset on.
                var steps = Play(sequencer, () => spinner.Speed);
                // Up to the offset the speed is 0; after it, for Loop with offset 0.1 at t = 0.35,
                // the animation time is 0.25 % 0.2 = 0.05, so the speed is 2.5.
                foreach (var step in steps)
                    Assert.Equal(step.Item1 > offset ? 50 * AnimationTime(mode, step.Item1 - offset) : 0, step.Item2, 9);
                // Past its duration the sequencer plays its last step at the duration itself.
                Assert.Equal(0.5, steps.Last().Item1);
            });
        }

        /// <summary>
        /// The group has a duration but no animation of its own; its only child sequencer carries
        /// the keyframes.
        /// </summary>
        [Fact]
        public void ASequencerInAGroupPlaysFromItsOffsetOnTheGroupsClockAndTheGroupPauses()
        {
            RotationNode spinner = null;
            SequencerNode group = null;
            Run(app =>
            {
                spinner = app.Add(new RotationNode());
                group = app.Child(app.Scene.Root, new SequencerNode("Group"));
                // The group's 0.5 s is the clock the child's 0.1 s offset is measured on.
                group.Duration.Value = 0.5;
                // Targets without an animation are left to the children.
                group.Targets.Add(Reference.Create(spinner));
                SequencerNode child = Spinning(app, spinner, 0.2, 0.5);
                child.Offset.Value = 0.1;
                child.Relative.Value = false;
                // The child becomes part of the group through the group's Properties list, with
                // both Scene and Property reference types.
                group.Properties.Add(Reference.Create(child, ReferenceType.Scene, ReferenceType.Property));
                // The document starts the child and its animation; the group drives them.
                child.DesiredRunState = RunState.Started;
                ((Node)child.Animation.Value.Target).DesiredRunState = RunState.Started;
            },
            app =>
            {
                // The group takes the child's offset off once: 50 per second from 0.1 s on.
                foreach (var step in Play(group, () => spinner.Speed))
                    Assert.Equal(50 * AnimationTime(AnimationRepeatMode.Single, System.Math.Max(step.Item1 - 0.1, 0)), step.Item2, 9);
                // A group without an animation of its own pauses too.
                Change(group.Trig);
                Change(() => group.DesiredRunState = RunState.Paused);
                // The current run state is read straight after the change, with no wait.
                Assert.Equal(RunState.Paused, group.CurrentRunState);
            });
        }

        /// <summary>
        /// Relative by default: the keyed vector is added to the axis the spinner had, so x stays
        /// at 1.
        /// </summary>
        [Fact]
        public void VectorKeyframesMoveAPropertyFromWhereItStood()
        {
            RotationNode spinner = null;
            SequencerNode sequencer = null;
            Run(app =>
            {
                spinner = app.Add(new RotationNode());
                spinner.Axis = new Vector3(1, 0, 0);
                // The duration of 0.3 s outlasts the 0.2 s of keys, so the last 0.1 s holds the
                // end value.
                sequencer = Sequencer(app, Vectors(new VectorKeyframe(0, Vector3.Zero), new VectorKeyframe(0.2, new Vector3(0, 10, -10))), spinner, "Axis", 0.3);
            },
            app =>
            {
                foreach (var step in Play(sequencer, () => spinner.Axis))
                {
                    // At t = 0.1 the offset along y is 5 and along z −5, giving an axis of (1, 5,
                    // −5).
                    double along = 50 * AnimationTime(AnimationRepeatMode.Single, step.Item1);
                    Assert.Equal(1, step.Item2.X, 9);
                    Assert.Equal(along, step.Item2.Y, 9);
                    Assert.Equal(-along, step.Item2.Z, 9);
                }
                // The sequencer puts its targets back when it finishes.
                Assert.Equal(new Vector3(1, 0, 0), spinner.Axis);
                // The keys played are there to read, each at its own time.
                Assert.Equal(new Vector3(0, 10, -10), ((VectorKeyframeNode)sequencer.Animation.Value.Target).GetKeyframeValues(0.2));
            });
        }

        /// <summary>
        /// Each progress step is checked against a straight move and a steady turn, and the final
        /// pose is checked after playback has finished.
        /// </summary>
        [Fact]
        public void MotionKeyframesMoveAndTurnAFrameAndLeaveItAtTheEnd()
        {
            TransformNode frame = null;
            SequencerNode sequencer = null;
            Run(app =>
            {
                frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                sequencer = Mover(app, frame, 0.2, 0.3);
            },
            app =>
            {
                foreach (var step in Play(sequencer, () => frame.Transform))
                {
                    // The time is a fraction of the 0.2 s keys, from 0 to 1, and held at 1 after
                    // the last key.
                    double at = AnimationTime(AnimationRepeatMode.Single, step.Item1) / 0.2;
                    Assert.Equal(10 * at, step.Item2.Translation.X, 1e-6);
                    Quaternion turned = step.Item2.Rotation.GetQuaternion();
                    // A turn of θ about y has scalar cos(θ/2) and y part sin(θ/2); θ is the
                    // fraction times π/2, hence π/4. At the end both are √0.5.
                    Assert.Equal(System.Math.Cos(at * System.Math.PI / 4), turned.S, 1e-6);
                    Assert.Equal(System.Math.Sin(at * System.Math.PI / 4), turned.V.Y, 1e-6);
                }
                // These reads come after AnimationFinished and still show the end pose, because
                // Mover turned ResetsOnFinished off.
                Assert.Equal(10, frame.Transform.Translation.X, 1e-6);
                Assert.Equal(System.Math.PI / 2, frame.Transform.Rotation.Angle, 1e-6);
            });
        }

        /// <summary>
        /// The spinner starts at 3 and the keys add 0 to 10 over 1 s, so any moment of play is easy
        /// to predict.
        /// </summary>
        [Fact]
        public void SequencerPausesResumesWhereItStoodAndStopsBackToTheStart()
        {
            RotationNode spinner = null;
            SequencerNode sequencer = null;
            Run(app =>
            {
                spinner = app.Add(new RotationNode());
                spinner.Speed = 3;
                sequencer = Spinning(app, spinner, 1, 1);
            },
            app =>
            {
                var times = new List<double>();
                int finished = 0;
                // The progress handler fills the list under the same lock, so the count and the
                // indexed read below never race an append.
                Func<int> count = () => { lock (times) { return times.Count; } };
                sequencer.AnimationProgress += (s, e) => { lock (times) { times.Add(e.CurrentTime); } };
                // Counts finishes, which a stop must not produce.
                sequencer.AnimationFinished += (s, e) => finished++;

                Change(sequencer.Trig);
                // Three steps give a running sequencer to pause, well before its 1 s end.
                Assert.True(SpinWait.SpinUntil(() => count() >= 3, 5000));
                Change(() => sequencer.DesiredRunState = RunState.Paused);
                int paused = count();
                double pausedAt = sequencer.Time;
                // Relative by default: the keyed value is added to the value the target had.
                Assert.Equal(3 + 10 * pausedAt, spinner.Speed, 9);
                // While paused, neither progress steps nor the sequencer's time may move during
                // 100 ms.
                Thread.Sleep(100);
                Assert.Equal(paused, count());
                Assert.Equal(pausedAt, sequencer.Time);

                // Triggering a paused sequencer resumes it.
                Change(sequencer.Trig);
                Assert.True(SpinWait.SpinUntil(() => count() > paused, 5000));
                lock (times)
                {
                    // The first step after the resume lies at most 0.05 s past the pause time, so
                    // play went on from where it stood rather than from 0.
                    Assert.InRange(times[paused] - pausedAt, 0.0, 0.05);
                }
                // Triggering a running sequencer stops it: the time goes back to 0, the target
                // goes back to its speed of 3, and no finish is reported.
                Change(sequencer.Trig);
                Assert.Equal(RunState.Stopped, sequencer.CurrentRunState);
                Assert.Equal(0, sequencer.Time);
                Assert.Equal(3, spinner.Speed);
                Assert.Equal(0, finished);
            });
        }

        /// <summary>
        /// The mover goes 10 along x in 1 s; the recorder samples the frame, and its keys then
        /// drive a second frame.
        /// </summary>
        [Fact]
        public void RecordingNodeSamplesAMovingFrameWhichPlaysBackFromItsKeys()
        {
            TransformNode frame = null;
            SequencerNode mover = null;
            RecordingNode recorder = null;
            Run(app =>
            {
                frame = app.Child(app.Scene.Root, new TransformNode("Frame"));
                mover = Mover(app, frame, 1, 1);
                // The recorder samples the node that its TargetNode references.
                recorder = app.Child(app.Scene.Root, new RecordingNode());
                recorder.TargetNode.Value = Reference.Create(frame);
            },
            app =>
            {
                // The recording starts on the tick the motion does: a sample every 0.4 s, each
                // within a frame (at most 0.033 s) of where the motion had the frame.
                Change(() => recorder.DesiredRunState = RunState.Started);
                // Only the end of playback matters here, so the read value is a constant.
                Play(mover, () => 0);
                Change(() => recorder.DesiredRunState = RunState.Stopped);
                List<VectorKeyframe> places = recorder.TranslationKeys.ToList();
                List<QuaternionKeyframe> turns = recorder.RotationKeys.ToList();
                // One second sampled every 0.4 s gives two or three keys, and every translation
                // key has a rotation key to match.
                Assert.InRange(places.Count, 2, 3);
                Assert.Equal(places.Count, turns.Count);
                Assert.InRange(places[1].Time - places[0].Time, 0.4, 0.45);
                // At 10 per second a frame of 0.033 s is 0.33 along x, hence the bound of 0.34.
                Assert.InRange(places[0].Value.X - 10 * places[0].Time, -0.34, 0.34);

                TransformNode copy = null;
                SequencerNode player = null;
                Change(() =>
                {
                    copy = app.Child(app.Scene.Root, new TransformNode("Copy"));
                    MotionKeyframeNode replay = new MotionKeyframeNode();
                    replay.Translation.Value = Reference.Create(app.Add(Vectors(places.ToArray())), ReferenceType.Scene);
                    RotationKeyframeNode turning = app.Add(new RotationKeyframeNode());
                    turning.KeyframeList.AddRange(turns);
                    replay.Rotation.Value = Reference.Create(turning, ReferenceType.Scene);
                    // The player lasts until the last recorded key; Relative off makes the copy
                    // take the recorded values as they are, and ResetsOnFinished off keeps the end
                    // pose to compare.
                    player = Sequencer(app, replay, copy, "Transform", places.Last().Time);
                    player.ResetsOnFinished.Value = false;
                    player.Relative.Value = false;
                });
                Play(player, () => 0);
                Assert.Equal(places.Last().Value.X, copy.Transform.Translation.X, 6);
                // q and −q give the same rotation, so the absolute dot product is 1 whichever sign
                // the replay ends on.
                Assert.Equal(1, System.Math.Abs(copy.Transform.Rotation.GetQuaternion().Dot(turns.Last().Value)), 6);
            });
        }

        [Fact]
        public void MovedAndScaledKeyframesKeepTheirTimes()
        {
            // The list keys and the keyframes' own times start out equal: 0, 2 and 5.
            var keys = new SortedList<double, DoubleKeyframe> { { 0, new DoubleKeyframe(0, 1) }, { 2, new DoubleKeyframe(2, 2) }, { 5, new DoubleKeyframe(5, 3) } };
            // The moved list comes back as the return value, which replaces keys; the asserts pin
            // its times and values.
            keys = DoubleKeyframeNode.MoveKeyframe(keys, 0, 3);
            Assert.Equal(new double[] { 0, 1, 3 }, keys.Keys);
            Assert.Equal(new double[] { 2, 1, 3 }, keys.Values.Select(k => k.Value));

            // A scaled timeline stays scaled when the node starts.
            DoubleKeyframeNode numbers = null;
            RotationKeyframeNode turns = null;
            Run(app =>
            {
                numbers = app.Child(app.Scene.Root, new DoubleKeyframeNode());
                numbers.KeyframeList.Add(new DoubleKeyframe(1, 0));
                // Scaling by 2 moves the single key from 1 s to 2 s.
                numbers.ScaleTime(2);
                turns = app.Child(app.Scene.Root, Turns(1));
                turns.ScaleTime(2);
            },
            app =>
            {
                // Both nodes start in one change; the end times read after it must still be the
                // scaled 2 s.
                Change(() => numbers.DesiredRunState = turns.DesiredRunState = RunState.Started);
                Assert.Equal(2, numbers.GetEndTime());
                Assert.Equal(2, turns.GetEndTime());
            });
        }

        /// <summary>
        /// The frame never moves, so the test checks only key counts, times and the x value kept
        /// from the old keys.
        /// </summary>
        [Fact]
        public void ARecordingStartedAgainAfterAStopIsANewTakeFromItsFirstSample()
        {
            RecordingNode recorder = null;
            Run(app =>
            {
                recorder = app.Child(app.Scene.Root, new RecordingNode());
                recorder.TargetNode.Value = Reference.Create(app.Child(app.Scene.Root, new TransformNode("Frame")));
                // x is not recorded: each take keeps it from the old keys.
                recorder.XRecord.Value = false;
                recorder.OldTranslationKeys.Add(new VectorKeyframe(0, new Vector3(5, 0, 0)));
            },
            app =>
            {
                // The key count is read through InputScene.Sim, as the other reads of recorder
                // lists in this file are.
                Func<int> samples = () => InputScene.Sim(() => recorder.TranslationKeys.Count);
                Change(() => recorder.DesiredRunState = RunState.Started);
                // Two samples in the first take; the first carries x = 5 from the old keys, since
                // x is not recorded.
                Assert.True(SpinWait.SpinUntil(() => samples() == 2, 5000));
                Assert.Equal(5, recorder.TranslationKeys[0].Value.X);
                Change(() => recorder.DesiredRunState = RunState.Stopped);
                // Stopping and starting again begins a new take, so the count falls back to a
                // single sample.
                Change(() => recorder.DesiredRunState = RunState.Started);
                Assert.True(SpinWait.SpinUntil(() => samples() == 1, 5000));
                // A pause and a start again resume the take.
                Change(() => recorder.DesiredRunState = RunState.Paused);
                Change(() => recorder.DesiredRunState = RunState.Started);
                Assert.Equal(1, samples());
                Change(() => recorder.DesiredRunState = RunState.Stopped);
                // The take's key time lies in the same 0.4 to 0.45 s window as the sample spacing
                // in the recording test above, and x is still taken from the old keys.
                Assert.InRange(recorder.TranslationKeys[0].Time, 0.4, 0.45);
                Assert.Equal(5, recorder.TranslationKeys[0].Value.X);
                Assert.Single(recorder.RotationKeys);
            });
        }

        /// <summary>
        /// Backward play starts at the last key and runs to the first, and a negative Scale makes
        /// UpdateTarget throw.
        /// </summary>
        [Fact]
        public void SequencerPlaysBackwardFromItsDurationAndRefusesANegativeSpeed()
        {
            RotationNode spinner = null;
            SequencerNode sequencer = null;
            Run(app =>
            {
                spinner = app.Add(new RotationNode());
                // The keys and the duration are both 0.2 s, so the whole run is mapped once with
                // nothing held at the end.
                sequencer = Spinning(app, spinner, 0.2, 0.2);
                sequencer.PlayForward.Value = false;
                sequencer.Relative.Value = false;
                sequencer.ResetsOnFinished.Value = false;
            },
            app =>
            {
                foreach (var step in Play(sequencer, () => spinner.Speed))
                    Assert.Equal(50 * (0.2 - step.Item1), step.Item2, 9);
                // The speed ends at the first key's 0 and stays there, because ResetsOnFinished is
                // off.
                Assert.Equal(0, spinner.Speed, 9);

                Change(() => sequencer.Scale.Value = -1);
                Exception refused = Record.Exception(() => Change(() => sequencer.UpdateTarget(0.1)));
                // GetBaseException unwraps whatever exceptions the change wraps the error in, down
                // to the range error itself.
                Assert.IsType<ArgumentOutOfRangeException>(refused.GetBaseException());
            });
        }

        /// <summary>
        /// Each keyframe is formatted with the invariant culture and parsed back; the fields must
        /// come back unchanged.
        /// </summary>
        [Fact]
        public void KeyframesRoundTripThroughTheirTextAndRefuseMalformedText()
        {
            IFormatProvider invariant = System.Globalization.CultureInfo.InvariantCulture;
            // The five constructor values are time, value, tension, continuity and bias, read back
            // in that order.
            DoubleKeyframe number = DoubleKeyframe.Parse(new DoubleKeyframe(0.5, 2.25, 0.1, -0.2, 0.3).ToString(null, invariant), invariant);
            Assert.Equal(new[] { 0.5, 2.25, 0.1, -0.2, 0.3 }, new[] { number.Time, number.Value, number.Tension, number.Continuity, number.Bias });
            VectorKeyframe place = VectorKeyframe.Parse(new VectorKeyframe(1, new Vector3(1, -2, 3.5), 0, 0.5, 0).ToString(null, invariant), invariant);
            Assert.Equal(new Vector3(1, -2, 3.5), place.Value);
            Assert.Equal(0.5, place.Continuity);
            QuaternionKeyframe turn = QuaternionKeyframe.Parse(new QuaternionKeyframe(2, new Quaternion(0.5, 0.5, 0.5, 0.5), 0, 0, -1).ToString(null, invariant), invariant);
            // The quaternion's scalar and vector parts both survive the text, along with a bias of
            // −1.
            Assert.Equal(new[] { 0.5, 0.5, 0.5, 0.5, -1 }, new[] { turn.Value.S, turn.Value.V.X, turn.Value.V.Y, turn.Value.V.Z, turn.Bias });
            // Without the third part the tension, continuity and bias are zero.
            Assert.Equal(0, DoubleKeyframe.Parse("1;2", invariant).Tension);

            // A null string is refused with ArgumentNullException; the malformed strings below
            // throw a plain Exception with an inner exception.
            Assert.Throws<ArgumentNullException>(() => DoubleKeyframe.Parse(null, invariant));
            // A single field has no value part after the time.
            Assert.NotNull(Assert.Throws<Exception>(() => DoubleKeyframe.Parse("1", invariant)).InnerException);
            // A vector value with two numbers instead of three is refused.
            Assert.NotNull(Assert.Throws<Exception>(() => VectorKeyframe.Parse("1;2 3", invariant)).InnerException);
            // A quaternion value whose first number is not a number is refused.
            Assert.NotNull(Assert.Throws<Exception>(() => QuaternionKeyframe.Parse("1;x 0 0 0", invariant)).InnerException);
        }

        /// <summary>
        /// The spline node reads a motion node's keys and draws the path, one handle per key and a
        /// manipulator, and it redraws after the keyframe lists change.
        /// </summary>
        [Fact]
        public void MotionSplineDrawsThePathAndKeysAndFollowsKeyframeChanges()
        {
            TransformNode box = null;
            VectorKeyframeNode moves = null;
            RotationKeyframeNode turns = null;
            MotionKeyframeNode motion = null;
            MotionKeyframeSplineNode spline = null;
            Run(app =>
            {
                GroupNode document = app.Child(app.Scene.Root, new GroupNode("Document"));
                box = app.Child(document, new TransformNode("Box"));
                // The box stands at x = 5, which differs from every key position checked below.
                box.Transform = new Transform(new Vector3(5, 0, 0));
                app.Child(box, new GroupNode("Shape"));
                moves = app.Add(Vectors(new VectorKeyframe(0, Vector3.Zero), new VectorKeyframe(0.1, new Vector3(3, 0, 0))));
                turns = app.Add(Turns(0.1));
                motion = app.Add(new MotionKeyframeNode());
                // These references have no reference type, unlike the Scene references the
                // sequencer tests use.
                motion.Translation.Value = Reference.Create(moves);
                motion.Rotation.Value = Reference.Create(turns);
                spline = app.Child(app.Scene.Root, new MotionKeyframeSplineNode());
            },
            app =>
            {
                Change(() =>
                {
                    // Both references are set in one change, after the keyframe lists were filled
                    // in the first delegate.
                    spline.MotionKeyframeNode.Value = Reference.Create(motion);
                    spline.TargetTransformNode.Value = Reference.Create(box);
                });
                // The keyframe lists were filled before, so the first tick draws again and clears
                // their change flags. The path is sampled every 0.03 s from the first key, to the
                // last key.
                Assert.True(SpinWait.SpinUntil(() => !moves.KeyframesHasChanged.Value && !turns.KeyframesHasChanged.Value, 5000));
                var tree = Renderer();
                string path = Field(tree.Values.Single(l => l.Contains(" Coordinates ")), "values");
                // Every third number is an x coordinate: 3 over 0.1 s is 30 per second, so each
                // 0.03 s step adds 0.9, and the path ends on the last key's 3. Rounding to five
                // places absorbs floating-point error.
                Assert.Equal(new[] { 0, 0.9, 1.8, 2.7, 3 }, path.Split(' ').Where((v, i) => i % 3 == 0).Select(v => System.Math.Round(double.Parse(v), 5)));
                List<Handle> keys = InputScene.Sim(() => spline.KeyframeHandles.ToList());
                Assert.Equal(2, keys.Count);
                // The second handle's matrix text is compared by its start, which carries the end
                // key's turn and position.
                Assert.StartsWith("2.22044605e-16 0 1 3 0 1 0 0 -1 0", Field(tree[keys[1].ID], "matrix"));
                TransformNode manipulator = (TransformNode)spline.ManipulatorTargetNode.Value.Target;
                // Outside keyframe mode the manipulator stands at the origin.
                Assert.Equal(Vector3.Zero, manipulator.Transform.Translation);

                // A changed keyframe list is drawn again on the next tick.
                Change(() =>
                {
                    moves.KeyframeList.Add(new VectorKeyframe(0.2, new Vector3(3, 3, 0)));
                    turns.KeyframeList.Add(new QuaternionKeyframe(0.2, new Rotation().GetQuaternion()));
                });
                // The handle list is read again on each poll until the third key's handle appears.
                Assert.True(SpinWait.SpinUntil(() => { keys = InputScene.Sim(() => spline.KeyframeHandles.ToList()); return keys.Count == 3; }, 5000));
                Assert.EndsWith(" 3 3 0", Field(Renderer().Values.Single(l => l.Contains(" Coordinates ")), "values"));

                // In keyframe mode the manipulator stands on the selected key and carries the key
                // box, also when the keyframe list changes in the step that switched the mode.
                Change(() =>
                {
                    // The mode switch, the selection and the replacement of the selected key's
                    // translation all happen in one step; the manipulator must still follow the
                    // new key.
                    spline.TargetMode.Value = TargetMode.KeyFrame;
                    spline.SelectedKeyIndex.Value = 2;
                    moves.KeyframeList.RemoveAt(2);
                    moves.KeyframeList.Add(new VectorKeyframe(0.2, new Vector3(3, 4, 0)));
                });
                Assert.True(SpinWait.SpinUntil(() => !moves.KeyframesHasChanged.Value, 5000));
                // The step that drew again has synced; the renderer is read as that sync left it.
                keys = InputScene.Sim(() => spline.KeyframeHandles.ToList());
                tree = Renderer(false);
                // The AutoTransform line's id is the key box, which must be among the
                // manipulator's children.
                Assert.Contains(tree.Values.Single(l => l.Contains(" AutoTransform ")).Split(' ')[0], Field(Line(tree, manipulator), "children").Split(' '));
                Assert.EndsWith(" 3 4 0", Field(tree.Values.Single(l => l.Contains(" Coordinates ")), "values"));
                // The manipulator stands on the replaced key at (3, 4, 0), not on the old (3, 3,
                // 0).
                Assert.Equal(new Vector3(3, 4, 0), manipulator.Transform.Translation);
                Assert.Equal(keys[2], spline.SelectedKeyHandle.Value);

                // With every key removed nothing is drawn, and a key added again is drawn and
                // selected.
                Change(() =>
                {
                    moves.KeyframeList.Clear();
                    turns.KeyframeList.Clear();
                });
                Assert.True(SpinWait.SpinUntil(() => !moves.KeyframesHasChanged.Value && !turns.KeyframesHasChanged.Value, 5000));
                // With both lists empty the spline has no handles at all.
                Assert.Empty(InputScene.Sim(() => spline.KeyframeHandles.ToList()));
                Change(() =>
                {
                    moves.KeyframeList.Add(new VectorKeyframe(0, Vector3.Zero));
                    turns.KeyframeList.Add(new QuaternionKeyframe(0, new Rotation().GetQuaternion()));
                });
                Assert.True(SpinWait.SpinUntil(() => !moves.KeyframesHasChanged.Value && !turns.KeyframesHasChanged.Value, 5000));
                keys = InputScene.Sim(() => spline.KeyframeHandles.ToList());
                // With a single key, its handle is the selected one.
                Assert.Equal(keys.Single(), spline.SelectedKeyHandle.Value);
            });
        }
    }
}
