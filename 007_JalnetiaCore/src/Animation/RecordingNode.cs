/*
 * Records a target node's position and rotation as keyframes while this node is started, sampling
 * on simulation ticks. OnStart resets the recording unless it is resuming from a pause, fills
 * time-sorted lookup tables from the old keys and subscribes OnTick. OnPause and OnStop
 * unsubscribe, and only OnStop arms a fresh reset. OnTick adds up frame durations and calls
 * CreateSample once deltaTime has passed since the last sample. CreateSample reads the target's
 * transform and, for each axis whose record flag is off, uses a value from the old keys, or zero
 * when there are none, then appends one translation and one rotation keyframe.
 */
using System;
using System.Collections.Generic;

using Jalnetia;
using Jalnetia.RunStateSystem;
using Jalnetia.Timing;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
    public class RecordingNode : Node
    {

        /// <summary>
        /// Minimum simulated seconds between samples. With a FrameDuration of 0.1, recordingTime -
        /// lastSampleTime reaches 0.4 after about four ticks, so samples fall near 0.4, 0.8 and so
        /// on; floating-point sums can push one sample a tick later.
        /// </summary>
        private double deltaTime = 0.4;
        /// <summary>
        /// Gate read by OnTick; it is true only between OnStart and the next OnPause or OnStop.
        /// </summary>
        private bool isRecording = false;
        private bool restart = true;
        private double lastSampleTime = 0;
        private double recordingTime = 0;
        private SimpleListProperty<QuaternionKeyframe> rotationKeys = null;
        private SimpleListProperty<VectorKeyframe> translationKeys = null;
        private SimpleListProperty<VectorKeyframe> oldTranslationKeys = null;
        private SimpleListProperty<QuaternionKeyframe> oldRotationKeys = null;
        private ReferenceProperty targetNode = null;
        private SimpleProperty<bool> xRecord = null;
        private SimpleProperty<bool> yRecord = null;
        private SimpleProperty<bool> zRecord = null;
        private SimpleProperty<bool> hRecord = null;
        private SimpleProperty<bool> pRecord = null;

        /// <summary>
        /// Keyed by keyframe time for the Interpolator. SortedList.Add throws ArgumentException
        /// when two old keys share a time, so OnStart fails on such input.
        /// </summary>
        SortedList<double, VectorKeyframe> myOldTranslationKeys = new SortedList<double, VectorKeyframe>();
        SortedList<double, QuaternionKeyframe> myOldRotationKeys = new SortedList<double, QuaternionKeyframe>();

        [Property]
        public SimpleListProperty<QuaternionKeyframe> RotationKeys
        {
            get { return rotationKeys; }
        }
        [Property]
        public SimpleListProperty<VectorKeyframe> TranslationKeys
        {
            get { return translationKeys; }
        }

        [Property]
        public SimpleListProperty<VectorKeyframe> OldTranslationKeys
        {
            get { return oldTranslationKeys; }
        }
        [Property]
        public SimpleListProperty<QuaternionKeyframe> OldRotationKeys
        {
            get { return oldRotationKeys; }
        }
        [Property]
        public ReferenceProperty TargetNode
        {
            get { return targetNode; }
        }
        [Property]
        public SimpleProperty<bool> XRecord
        {
            get { return xRecord; }
        }
        [Property]
        public SimpleProperty<bool> YRecord
        {
            get { return yRecord; }
        }
        [Property]
        public SimpleProperty<bool> ZRecord
        {
            get { return zRecord; }
        }
        [Property]
        public SimpleProperty<bool> HRecord
        {
            get { return hRecord; }
        }
        [Property]
        public SimpleProperty<bool> PRecord
        {
            get { return pRecord; }
        }

        public RecordingNode()
        {
            // The node starts in the stopped state, so recording waits for an explicit start.
            base.DesiredRunState = RunState.Stopped;
            Init();
        }

        private void Init()
        {
            // All five record flags default to true, so by default every component comes from the
            // live target.
            xRecord = new SimpleProperty<bool>(this, "XRecord");
            xRecord.Value = true;
            yRecord = new SimpleProperty<bool>(this, "YRecord");
            yRecord.Value = true;
            zRecord = new SimpleProperty<bool>(this, "ZRecord");
            zRecord.Value = true;
            hRecord = new SimpleProperty<bool>(this, "HRecord");
            hRecord.Value = true;
            pRecord = new SimpleProperty<bool>(this, "PRecord");
            pRecord.Value = true;
     
            targetNode = new ReferenceProperty(this, "TargetNode");
            translationKeys = new SimpleListProperty<VectorKeyframe>(this, "TranslationKeys");
            rotationKeys = new SimpleListProperty<QuaternionKeyframe>(this, "RotationKeys");
            oldTranslationKeys = new SimpleListProperty<VectorKeyframe>(this, "OldTranslationKeys");
            oldRotationKeys = new SimpleListProperty<QuaternionKeyframe>(this, "OldRotationKeys");
        }

        protected override bool OnStart()
        {
            // restart is set at first and by OnStop, and cleared here, so resuming after OnPause
            // keeps the recording time and the keys already collected.
            if (restart)
            {
                recordingTime = 0;
                lastSampleTime = 0;
                translationKeys.Clear();
                rotationKeys.Clear();
                myOldTranslationKeys.Clear();
                myOldRotationKeys.Clear();
                restart = false;

                // The lookup tables are filled from the old keys for the axes not recorded.
                foreach (VectorKeyframe tKeyframe in oldTranslationKeys)
                {
                    myOldTranslationKeys.Add(tKeyframe.Time, tKeyframe);
                }

                foreach (QuaternionKeyframe qKeyframe in oldRotationKeys)
                {
                    myOldRotationKeys.Add(qKeyframe.Time, qKeyframe);
                }
            }
        
            isRecording = true;
            // Each start adds a handler, and OnPause or OnStop removes it. Removing a newly built
            // delegate works because delegates with the same target and method compare equal.
            SimulationService.Instance.Tick += new EventHandler<TickEventArgs>(OnTick);
            return base.OnStart();
        }

        protected override bool OnPause()
        {
            isRecording = false;
            SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(OnTick);
            return base.OnPause();
        }

        protected override bool OnStop()
        {
            isRecording = false;
            SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(OnTick);
            restart = true;
            return base.OnStop();
        }


        protected void OnTick(Object sender, TickEventArgs tick)
        {
            if (isRecording)
            {
                // Time advances by the simulator's frame duration, not by wall-clock time, so
                // keyframe times are simulation seconds since the recording began.
                recordingTime += SimulationService.Instance.Timer.FrameDuration;

                if (recordingTime - lastSampleTime >= deltaTime)
                {
                    CreateSample(recordingTime);
                    // lastSampleTime takes the actual sample time, not a multiple of deltaTime, so
                    // any overshoot is not carried forward. Ticks of 0.3 give samples at 0.6, 1.2
                    // and 1.8.
                    lastSampleTime = recordingTime;
                }
            }
        }

        private void CreateSample(double time)
        {
            // This is checked on every sample, so a target that is not an ITransform throws out of
            // OnTick.
            if (targetNode.Value.Target as ITransform == null)
            {
                throw new ArgumentException("TargetNode for recording does not implement ITransform");
            }

            double tx = (targetNode.Value.Target as ITransform).Transform.Translation.X;
            double ty = (targetNode.Value.Target as ITransform).Transform.Translation.Y;
            double tz = (targetNode.Value.Target as ITransform).Transform.Translation.Z;

            // An unrecorded X uses the TCB-interpolated old track at this time. With no old keys
            // it becomes zero rather than the live value, and Y and Z follow the same rule.
            if (!XRecord.Value && oldTranslationKeys.Count != 0)
            {
                tx = Interpolator.TcbInterpolation(myOldTranslationKeys, time).X;
            }
            else if (!XRecord.Value && oldTranslationKeys.Count == 0)
            {
                tx = 0;
            }
            if (!YRecord.Value && oldTranslationKeys.Count != 0)
            {
                ty = Interpolator.TcbInterpolation(myOldTranslationKeys, time).Y;
            }
            else if (!YRecord.Value && oldTranslationKeys.Count == 0)
            {
                ty = 0;
            }
            if (!ZRecord.Value && oldTranslationKeys.Count != 0)
            {
                tz = Interpolator.TcbInterpolation(myOldTranslationKeys, time).Z;
            }
            else if (!ZRecord.Value && oldTranslationKeys.Count == 0)
            {
                tz = 0;
            }

            Vector3 translation = new Vector3(tx, ty, tz);
            VectorKeyframe vkey = new VectorKeyframe(time, translation);

            // Only the quaternion's Y component (H flag) and X component (P flag) can be replaced.
            // Z and the scalar S always come from the live rotation, and the components are
            // combined one by one.
            double r2 = (targetNode.Value.Target as ITransform).Transform.Rotation.GetQuaternion().V.Y;
            double r1 = (targetNode.Value.Target as ITransform).Transform.Rotation.GetQuaternion().V.X;
            double r3 = (targetNode.Value.Target as ITransform).Transform.Rotation.GetQuaternion().V.Z;
            double r0 = (targetNode.Value.Target as ITransform).Transform.Rotation.GetQuaternion().S;

            if (!HRecord.Value && oldRotationKeys.Count != 0)
            {
                r2 = Interpolator.RotationInterpolation(myOldRotationKeys, time).V.Y;
            }
            else if (!HRecord.Value && oldRotationKeys.Count == 0)
            {
                r2 = 0;
            }
            if (!PRecord.Value && oldRotationKeys.Count != 0)
            {
                r1 = Interpolator.RotationInterpolation(myOldRotationKeys, time).V.X;
            }
            else if (!PRecord.Value && oldRotationKeys.Count == 0)
            {
                r1 = 0;
            }

            Quaternion rotation = new Quaternion(r0, new Vector3(r1, r2, r3));
            QuaternionKeyframe qkey = new QuaternionKeyframe(time, rotation);

            // Both keyframes carry the same time, so the two lists grow in step, one pair per
            // sample.
            translationKeys.Add(vkey);
            rotationKeys.Add(qkey);
        }


    }
}
