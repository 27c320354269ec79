using System;
using System.Collections;
using System.Collections.Generic;
using Jalnetia.RunStateSystem;
using Jalnetia.Math;

namespace Jalnetia.Core.Animation
{
    /// <summary>
    /// Animation node for animating a 3d vector.
    /// </summary>
    [Node]
    public class VectorKeyframeNode : AnimationNode
    {
        #region Members

        /// <summary>
        /// We hold onto the DoubleKeyframeNode so we don't have to constantly create new instances
        /// </summary>
        private DoubleKeyframeNode m_x = new DoubleKeyframeNode();
        private DoubleKeyframeNode m_y = new DoubleKeyframeNode();
        private DoubleKeyframeNode m_z = new DoubleKeyframeNode();

        /// <summary>
        /// The list of keyframes we will use for animation.
        /// </summary>
        private SortedList<double, VectorKeyframe> vectorKeyframes = new SortedList<double, VectorKeyframe>();

        /// <summary>
        /// This property allows us to specify a list of VectorKeyframes to use for animation.
        /// </summary>
        private SimpleListProperty<VectorKeyframe> keyframeList;

        /// <summary>
        /// Allows us to know if this keyframe node's keyframes have been changed.
        /// </summary>
        private SimpleProperty<bool> keyframesHasChanged;

        /// <summary>
        /// This flag tells us if the vector keyframe node should be interpolated linearly (if false, it uses tcb).
        /// </summary>
        private SimpleProperty<bool> linear;
        #endregion //Members

        /// <summary>
        /// The sorted table that interpolation reads; OnStart rebuilds it from KeyframeList, so a
        /// list assigned here is replaced on the next start.
        /// </summary>
        public SortedList<double, VectorKeyframe> VectorKeyframes
        {
            get { return vectorKeyframes; }
            set { vectorKeyframes = value; }
        }

        #region Properties

        [Property]
        public SimpleListProperty<VectorKeyframe> KeyframeList
        {
            get { return keyframeList; }
        }

        [Property]
        public SimpleProperty<bool> KeyframesHasChanged
        {
            get { return keyframesHasChanged; }
        }

        [Property]
        public SimpleProperty<bool> Linear
        {
            get { return linear; }
        }
        #endregion  //Properties

        /// <summary>
        /// The end time is the time of the last keyframe in sorted order, or zero when there are no
        /// keyframes.
        /// </summary>
        public override double GetEndTime()
        {
            if (vectorKeyframes.Count > 0)
                return vectorKeyframes.Values[vectorKeyframes.Count - 1].Time;
            return 0;
        }

        /// <summary>
        /// Each copy gets a fresh SortedList built from the stored channel, so editing the copy's
        /// keyframes leaves m_x unchanged.
        /// </summary>
        public DoubleKeyframeNode XCopy
        {
            get
            {
                DoubleKeyframeNode node = new DoubleKeyframeNode();
                node.Keyframes = new SortedList<double, DoubleKeyframe>(m_x.Keyframes);
                return node;
            }
        }

        public DoubleKeyframeNode YCopy
        {
            get
            {
                DoubleKeyframeNode node = new DoubleKeyframeNode();
                node.Keyframes = new SortedList<double, DoubleKeyframe>(m_y.Keyframes);
                return node;
            }
        }

        public DoubleKeyframeNode ZCopy
        {
            get
            {
                DoubleKeyframeNode node = new DoubleKeyframeNode();
                node.Keyframes = new SortedList<double, DoubleKeyframe>(m_z.Keyframes);
                return node;
            }
        }

        #region Construction
        public VectorKeyframeNode() : this("")
        {
        }

        /// <summary>
        /// Init must run in the constructor because the property getters return these fields and
        /// would otherwise return null.
        /// </summary>
        public VectorKeyframeNode(string name) : base(name)
        {
            Init();
        }
        #endregion //Construction

        #region Private Initialization Functions
        private void Init()
        {
            keyframeList = new SimpleListProperty<VectorKeyframe>(this, "KeyframeList");

            keyframesHasChanged = new SimpleProperty<bool>(this, "KeyframesHasChanged");
            keyframesHasChanged.Value = false;

            linear = new SimpleProperty<bool>(this, "Linear");
            linear.Value = false;
        }
        #endregion //Private Initialization Functions

        #region Base Overrides
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only a change to KeyframeList raises the flag; nothing here clears it again, so
            // whoever reads it is expected to reset it.
            if (e.PropertyName == "KeyframeList")
            {
                keyframesHasChanged.Value = true;
            }
        }
        #endregion //Base Overrides

        #region KeyframeNode Functions

        /// <summary>
        /// This function can be used to retrieve this animation node's vector values at a given point in time.
        /// </summary>
        /// <param name="time">The time to test</param>
        /// <returns>A 3d vector that represents the value of this vector keyframe node at a specified time.</returns>
        public Vector3 GetKeyframeValues(double time)
        {
            // These read the per-axis nodes, which OnStart fills from the same keyframes as
            // vectorKeyframes.
            double vX = m_x.GetKeyframe(time).Value;
            double vY = m_y.GetKeyframe(time).Value;
            double vZ = m_z.GetKeyframe(time).Value;

            return new Vector3(vX, vY, vZ);
        }

        public override object GetAnimationValue(double time)
        {
            // Linear is a SimpleProperty<bool> used directly as a condition, which relies on its
            // conversion to bool.
            if (linear)
                return Interpolator.LinearInterpolation(vectorKeyframes, time);

            return Interpolator.TcbInterpolation(vectorKeyframes, time);
        }

        /// <summary>
        /// This function retrieves an animation value that can be used to set the value of a SimpleProperty<Vector3>
        /// </summary>
        /// <param name="time">Time to retrieve the value at.</param>
        /// <param name="relativeValue">
        /// The original, de-animated value, so retrieved values will be relative to 
        /// the given relative value
        /// </param>
        /// <returns>A vector representing the animated value</returns>
        public override object GetAnimationValue(double time, object relativeValue)
        {
            // The interpolated vector is added as an offset to the de-animated value, so a
            // keyframe of (0,0,0) leaves the object at its original position.
            Vector3 relVector = relativeValue as Vector3;

            Vector3 returnValue;
            if (linear)
                returnValue = Interpolator.LinearInterpolation(vectorKeyframes, time)+relVector;
            else
                returnValue = Interpolator.TcbInterpolation(vectorKeyframes, time) + relVector;

            return returnValue;
        }
        #endregion //KeyframeNode Functions

        #region Keyframe Manipulation Functions
        //------------------------------------------------------
        // IndexOfKey
        //
        /// <summary>
        /// Retrieve the index of a keyframe with the given time.
        /// </summary>
        /// <param name="array">The array to search.</param>
        /// <param name="time">The time to search for.</param>
        /// <returns>The index of the keyframe with the given time.</returns>
        //
        //------------------------------------------------------
        public static int IndexOfKey(List<VectorKeyframe> array, double time)
        {
            // Returns -1 when no keyframe has exactly this time; the comparison is exact equality
            // on doubles.
            int index = -1;
            for(int i = 0; i < array.Count; i++)
            {
                if(array[i].Time == time)
                    return i;
            }

            return index;
        }

        //------------------------------------------------------
        // SetKeyframe
        //
        /// <summary>
        /// Sets the value of a keyframe for a given time on a array.
        /// </summary>
        /// <param name="list">The list to modify.</param>
        /// <param name="value">The keyframe to add to the list.</param>
        /// <returns>The modified list.</returns>
        //
        //------------------------------------------------------
        public static SortedList<double, VectorKeyframe> SetKeyframe(SortedList<double, VectorKeyframe> list, VectorKeyframe value)
        {
            try
            {
                // Add throws ArgumentException for a key already present, which the catch turns
                // into a replace of that keyframe.
                list.Add(value.Time, value);
                // A negative time becomes the new first frame, so every time is shifted to start
                // at zero. Example: times -2, 0, 3 become 0, 2, 5.
                if (value.Time < 0)
                    list = UpdateList(list);
            }
            catch (ArgumentException)
            {
                list[value.Time] = value;
            }

            return list;
        }

        //------------------------------------------------------
        // RemoveKeyframe
        //
        /// <summary>
        /// Removes the keyframe with the specified time from the array.
        /// </summary>
        /// <param name="list">The list to remove the keyframe from.</param>
        /// <param name="time">The time of the keyframe that will be removed.</param>
        /// <returns>The modified list.</returns>
        //
        //------------------------------------------------------
        public static SortedList<double, VectorKeyframe> RemoveKeyframe(SortedList<double, VectorKeyframe> list, double time)
        {
            // The index is taken before removal, because afterwards the key is gone and its
            // position is lost.
            int oldIndex = list.IndexOfKey(time);
            list.Remove(time);

            // If we're removing the start frame, update time zero frame.
            if (oldIndex == 0)
                list = UpdateList(list);

            return list;
        }

        //------------------------------------------------------
        // MoveKeyframe
        //
        /// <summary>
        /// Move a keyframe at a given time to a new time.
        /// </summary>
        /// <param name="list">The list of keyframes.</param>
        /// <param name="currentTime">The keyframe's current time position.</param>
        /// <param name="destinationTime">The keyframe's desired time position.</param>
        /// <returns>The modified list.</returns>
        //
        //------------------------------------------------------
        public static SortedList<double, VectorKeyframe> MoveKeyframe(SortedList<double, VectorKeyframe> list, double currentTime, double destinationTime)
        {
            // Throws KeyNotFoundException when no keyframe has currentTime.
            VectorKeyframe keyframe = list[currentTime];

            VectorKeyframe updatedKeyframe = new VectorKeyframe(destinationTime, keyframe.Value, keyframe.Tension, keyframe.Continuity, keyframe.Bias);

            // Removal runs before insertion so that a move onto the keyframe's own time is not
            // rejected as a duplicate; moving the first frame rebases the times after the new
            // one is added.
            int oldIndex = list.IndexOfKey(currentTime);
            list.Remove(currentTime);
            list = SetKeyframe(list, updatedKeyframe);
            if (oldIndex == 0)
                list = UpdateList(list);

            return list;
        }
        #endregion Keyframe Manipulation Functions

        /// <summary>
        /// Returns a new list with every time reduced by the first frame's time, so the earliest
        /// keyframe ends up at zero; an empty list is returned unchanged.
        /// </summary>
        private static SortedList<double, VectorKeyframe> UpdateList(SortedList<double, VectorKeyframe> list)
        {
            if (list.Count == 0)
                return list;

            IEnumerator<KeyValuePair<double, VectorKeyframe>> enumerator = list.GetEnumerator();
            // The first entry of a SortedList is the smallest key, so this is the earliest frame.
            enumerator.MoveNext();
            VectorKeyframe startFrame = enumerator.Current.Value;

            double startFrameTime = startFrame.Time;

            SortedList<double, VectorKeyframe> newList = new SortedList<double, VectorKeyframe>();
            foreach (VectorKeyframe frame in list.Values)
            {
                VectorKeyframe newFrame = new VectorKeyframe(frame.Time - startFrameTime, frame.Value, frame.Tension, frame.Continuity, frame.Bias);
                newList.Add(newFrame.Time, newFrame);
            }
            return newList;
        }


        protected override bool OnStart()
        {
            vectorKeyframes.Clear();
            m_x.Keyframes.Clear();
            m_y.Keyframes.Clear();
            m_z.Keyframes.Clear();

            foreach (VectorKeyframe keyframe in keyframeList)
            {
                // Keyframes with a time already seen are skipped, so the first one in KeyframeList
                // wins; each per-axis node gets that keyframe's coordinate.
                if (!vectorKeyframes.ContainsKey(keyframe.Time))
                {
                    vectorKeyframes.Add(keyframe.Time, keyframe);
                    m_x.Keyframes.Add(keyframe.Time, new DoubleKeyframe(keyframe.Time, keyframe.Value.X, keyframe.Tension, keyframe.Continuity, keyframe.Bias));
                    m_y.Keyframes.Add(keyframe.Time, new DoubleKeyframe(keyframe.Time, keyframe.Value.Y, keyframe.Tension, keyframe.Continuity, keyframe.Bias));
                    m_z.Keyframes.Add(keyframe.Time, new DoubleKeyframe(keyframe.Time, keyframe.Value.Z, keyframe.Tension, keyframe.Continuity, keyframe.Bias));
                }
            }

            return base.OnStart();
        }
    }
}
