/*
 * Combines a translation track and a rotation track, held as reference properties, into one
 * Transform per time. GetKeyframe and GetAnimationValue evaluate both tracks and build the
 * transform; the relative overload then composes the result with a starting transform. Start and
 * stop requests are passed on to both referenced targets before the base handling runs. Init
 * creates the three properties during construction, so they exist before any other member is used.
 */
using System;
using System.Xml.Serialization;
using Jalnetia.Core.Animation;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
    [Node()]
    public class MotionKeyframeNode : AnimationNode
    {
        private ReferenceProperty m_translation;
        private ReferenceProperty m_rotation;
        private SimpleProperty<string> description;

        public override double GetEndTime()
        {
            // Both references are converted to their keyframe node types, and the node ends when
            // the later of its two tracks ends.
            return System.Math.Max(((VectorKeyframeNode)m_translation).GetEndTime(), ((RotationKeyframeNode)m_rotation).GetEndTime());
        }

        [Property()]
        public ReferenceProperty Translation
        {
            get { return m_translation; }
        }
        [Property()]
        public ReferenceProperty Rotation
        {
            get { return m_rotation; }
        }
        [Property()]
        public SimpleProperty<string> Description
        {
            get { return description; }
        }
        private void Init()
        {
            m_rotation = new ReferenceProperty(this, "Rotation");
            m_translation = new ReferenceProperty(this, "Translation");
            description = new SimpleProperty<string>(this, "Description");
            description.Value = "";
        }
        public MotionKeyframeNode()
            : this(string.Empty)
        {
        }
        public MotionKeyframeNode(string name)
            : base(name)
        {
            Init();            
        }
        public Jalnetia.Math.Transform GetKeyframe(double time)
        {
            // Reads the raw keyframe values through GetKeyframeValues and GetKeyframe, unlike
            // GetAnimationValue, which goes through each track's animation evaluation.
            Jalnetia.Math.Vector3 v = ((VectorKeyframeNode)m_translation).GetKeyframeValues(time);
            Quaternion q = ((RotationKeyframeNode)m_rotation).GetKeyframe(time).Value;

            return new Jalnetia.Math.Transform(v, new Jalnetia.Math.Rotation(q));
        }

        public override object GetAnimationValue(double time)
        {
            Jalnetia.Math.Vector3 v = (Jalnetia.Math.Vector3)((VectorKeyframeNode)m_translation).GetAnimationValue(time);
            Quaternion q = (Quaternion)((RotationKeyframeNode)m_rotation).GetAnimationValue(time);

            return new Jalnetia.Math.Transform(v, new Jalnetia.Math.Rotation(q));
        }
        public override object GetAnimationValue(double time, object relativeValue)
        {
            // relativeValue must be a Transform; otherwise the as cast yields null and the matrix
            // call throws. The starting matrix is multiplied on the left of the keyframed matrix,
            // and the product is converted back into a Transform.
            Jalnetia.Math.Transform initialTransform = relativeValue as Jalnetia.Math.Transform;
            Jalnetia.Math.Vector3 v = (Jalnetia.Math.Vector3)((VectorKeyframeNode)m_translation).GetAnimationValue(time);
            Jalnetia.Math.Quaternion q = (Jalnetia.Math.Quaternion)((RotationKeyframeNode)m_rotation).GetAnimationValue(time);
            //add keyframed transform to the initial transform
            Jalnetia.Math.Transform t = new Jalnetia.Math.Transform(v, new Jalnetia.Math.Rotation(q));
            Jalnetia.Math.Transform temp = Jalnetia.Math.Transform.CreateFromMatrix(initialTransform.ToMatrix4() * t.ToMatrix4());
            return temp;
        }

        /// <summary>
        /// Stops both referenced tracks before the base stop logic, mirroring OnStart.
        /// </summary>
        protected override bool OnStop()
        {
            ((Jalnetia.RunStateSystem.IRunState)Translation.Value.Target).DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
            ((Jalnetia.RunStateSystem.IRunState)Rotation.Value.Target).DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
            return base.OnStop();
        }

        protected override bool OnStart()
        {
            ((Jalnetia.RunStateSystem.IRunState)Translation.Value.Target).DesiredRunState = Jalnetia.RunStateSystem.RunState.Started;
            ((Jalnetia.RunStateSystem.IRunState)Rotation.Value.Target).DesiredRunState = Jalnetia.RunStateSystem.RunState.Started;
            return base.OnStart();
        }
    }
}
