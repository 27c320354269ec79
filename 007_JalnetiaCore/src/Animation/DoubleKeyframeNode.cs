using System;
using System.Collections.Generic;

using Jalnetia.RunStateSystem;

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// Animation node interpolating double values between keyframes.
	/// </summary>
    [Node()]
    public class DoubleKeyframeNode : AnimationNode
    {
        #region Members
        /// <summary>
        /// linear is true when the interpolator is linear
        /// rather than the default TCB interpolation
        /// </summary>
        private bool m_linear;

        /// <summary>
        /// List of keyframes
        /// </summary>
        private SortedList<double, DoubleKeyframe> m_doubleKeyframes;
        #endregion

        #region Accessors
        /// <summary>
        /// Gets or sets the keyframe list
        /// </summary>
        public SortedList<double, DoubleKeyframe> Keyframes
        {
            get
            {
                return m_doubleKeyframes;
            }
            set
            {
                m_doubleKeyframes = value;
            }
        }

        /// <summary>
        /// Holds the keyframes as edited; the sorted list used for interpolation is rebuilt from it
        /// only in OnStart.
        /// </summary>
        private SimpleListProperty<DoubleKeyframe> keyframeList;

        [Property()]
        public SimpleListProperty<DoubleKeyframe> KeyframeList
        {
            get { return keyframeList; }
        }
        #endregion

		/// <summary>
		/// The key with the highest time is the last one because the list is sorted by key; an
		/// empty list reports an end time of 0.
		/// </summary>
		public override double	GetEndTime() 
		{
			if ( m_doubleKeyframes.Values.Count == 0 )
				return (0);
			else
				return ( 
					m_doubleKeyframes.Values[ m_doubleKeyframes.Values.Count-1 ]
					).Time;
		}

        private void Init()
        {
            m_doubleKeyframes = new SortedList<double, DoubleKeyframe>();
            keyframeList = new SimpleListProperty<DoubleKeyframe>(this, "KeyframeList");
        }

        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        public DoubleKeyframeNode() : this("") { }

        #region Technical Construction
        public DoubleKeyframeNode(string name)
            : base(name)
        {
            Init();
        }
        #endregion

        #region Misc
        public DoubleKeyframe GetKeyframe(double time)
        {
            if (m_doubleKeyframes.ContainsKey(time))
            {
                return m_doubleKeyframes[time];
            }
            else
            {
                Console.WriteLine("No key was found");
                return null;
            }
        }

        /// <summary>
        /// sets a keyframe to the list. smart set
        /// </summary>
        /// <param name="list">list</param>
        /// <param name="value">DoubleKeyFrame</param>
        /// <returns></returns>
        public static SortedList<double, DoubleKeyframe> SetKeyframe(SortedList<double, DoubleKeyframe> list, DoubleKeyframe value)
        {
            try
            {
                // Add throws ArgumentException on a duplicate time, and the catch then replaces
                // the existing keyframe in place.
                list.Add(value.Time, value);
                // A negative time shifts every key so the earliest starts at 0; a key added at -2
                // to keys at 0 and 3 gives keys at 0, 2 and 5.
                if (value.Time < 0)
                {
                    list = DoubleKeyframeNode.UpdateList(list);
                }
            }
            catch (ArgumentException)
            {
                list[value.Time] = value;
            }
            return list;
        }

        /// <summary>
        /// Sets a keyframe on this node. Does nothing.
        /// </summary>
        /// <param name="d">DoubleKeyFrame</param>
        public void SetKeyframe(DoubleKeyframe d)
        {
        }

        /// <summary>
        /// Removes a keyframe from the list
        /// </summary>
        /// <param name="list"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public static SortedList<double, DoubleKeyframe> RemoveKeyframe(SortedList<double, DoubleKeyframe> list, double time)
        {
            // The index is read before the removal. Removing the first key rebases the rest so the
            // new first key starts at 0, and a time that is not present gives -1 and leaves the
            // list unchanged.
            int index = list.IndexOfKey(time);
            list.Remove(time);
            if (index == 0)
                list = UpdateList(list);
            return list;
        }

        /// <summary>
        /// moves a keyframe in the list
        /// </summary>
        /// <param name="list"></param>
        /// <param name="currentTime"></param>
        /// <param name="destinationTime"></param>
        /// <returns></returns>
        public static SortedList<double, DoubleKeyframe> MoveKeyframe(
                SortedList<double, DoubleKeyframe> list, double currentTime, double destinationTime)
        {
            int index = list.IndexOfKey(currentTime);
            // Throws KeyNotFoundException when no keyframe has currentTime.
            DoubleKeyframe keyframe = list[currentTime];
            DoubleKeyframe newKey =
                            new DoubleKeyframe(destinationTime, keyframe.Value, keyframe.Tension,
                                                keyframe.Continuity, keyframe.Bias);
            // The key is removed without rebasing and inserted at destinationTime; when the moved
            // key was the first, the whole list is rebased afterwards so relative timing is kept.
            list.Remove(currentTime);
            list = SetKeyframe(list, newKey);
            if (index == 0)
                list = UpdateList(list);
            return list;
        }

        /// <summary>
        /// Scales the entire animation timeline
        /// </summary>
        /// <param name="factor">scale factor</param>
        public void ScaleTime(double factor)
        {
            SortedList<double, DoubleKeyframe> tempList = new SortedList<double, DoubleKeyframe>();
            for (int i = 0; i < m_doubleKeyframes.Count; i++)
            {
                DoubleKeyframe oldKeyFrame = m_doubleKeyframes.Values[i];
                // A factor of 0 maps every key to time 0, so the second Add throws on a duplicate
                // key; a negative factor reverses the key order.
                DoubleKeyframe newKeyFrame = new DoubleKeyframe(oldKeyFrame.Time * factor,
                                                                oldKeyFrame.Value,
                                                                oldKeyFrame.Tension,
                                                                oldKeyFrame.Continuity,
                                                                oldKeyFrame.Bias);
                tempList.Add(newKeyFrame.Time, newKeyFrame);
            }
            // The sorted list is replaced, not changed in place, and keyframeList is scaled too,
            // since the next OnStart rebuilds the sorted list from it.
            m_doubleKeyframes = tempList;
            for (int i = 0; i < keyframeList.Count; i++)
            {
                DoubleKeyframe key = keyframeList[i];
                keyframeList[i] = new DoubleKeyframe(key.Time * factor, key.Value, key.Tension, key.Continuity, key.Bias);
            }
        }
        #endregion

        #region Animation
        /// <summary>
        /// Gets the animation value in the given time
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public override object GetAnimationValue(double time)
        {
            double val = 0;
            // TCB interpolation is used unless m_linear is set, and nothing in this class sets it.
            if (!m_linear)
                val = Interpolator.TcbInterpolation(m_doubleKeyframes, time);
            else
                val = Interpolator.LinearInterpolation(m_doubleKeyframes, time);
            return val;
        }

        /// <summary>
        /// Gets animation value at specified time and adds the value to the relative value
        /// </summary>
        /// <param name="time"></param>
        /// <param name="relativeValue"></param>
        /// <returns></returns>
        public override object GetAnimationValue(double time, object relativeValue)
        {
            double val = 0;
            // The cast requires a boxed double; any other type, or null, throws.
            double d = (double)relativeValue;
            if (!m_linear)
                val = d + Interpolator.TcbInterpolation(m_doubleKeyframes, time);
            else
                val = d + Interpolator.LinearInterpolation(m_doubleKeyframes, time);
            return val;
        }

        /// <summary>
        /// Sets the tension of the first keyframe in the list for a smooth start.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static SortedList<double, DoubleKeyframe> SetSmoothStart(SortedList<double, DoubleKeyframe> list)
        {
            if (list.Count == 0)
            {
                return list;
            }
            DoubleKeyframe first = list.Values[0];
            DoubleKeyframe toAdd = new DoubleKeyframe(first.Time,
                                                    first.Value,
                                                    1,
                                                    first.Continuity,
                                                    first.Bias);
            // The first key is rebuilt with tension 1 and its other values kept.
            list[first.Time] = toAdd;
            return list;
        }

        public static SortedList<double, DoubleKeyframe> SetSmoothStop(SortedList<double, DoubleKeyframe> list)
        {
            if (list.Count == 0)
            {
                return list;
            }
            DoubleKeyframe last = list.Values[list.Count - 1];
            DoubleKeyframe toAdd = new DoubleKeyframe(last.Time,
                                                    last.Value,
                                                    -1,
                                                    last.Continuity,
                                                    last.Bias);
            // The last key is rebuilt with tension -1 and its other values kept.
            list[last.Time] = toAdd;
            return list;
        }

        private static SortedList<double, DoubleKeyframe> UpdateList(SortedList<double, DoubleKeyframe> list)
        {
            if (list.Count == 0)
                return list;
            IEnumerator<KeyValuePair<double, DoubleKeyframe>> enumerator = list.GetEnumerator();
            enumerator.MoveNext();
            DoubleKeyframe thefirst = enumerator.Current.Value;

            // Every key is shifted by the first key's time, which makes the earliest key 0; keys
            // at 2 and 5 become 0 and 3.
            double time = thefirst.Time;
            SortedList<double, DoubleKeyframe> tempList = new SortedList<double, DoubleKeyframe>();
            foreach (DoubleKeyframe temp in list.Values)
            {
                DoubleKeyframe newTemp = new DoubleKeyframe(temp.Time - time, temp.Value,
                                                            temp.Tension, temp.Continuity,
                                                            temp.Bias);
                tempList.Add(newTemp.Time, newTemp);
            }
            return tempList;
        }

        public static int IndexOfKey(List<DoubleKeyframe> array, double time)
        {
            int res = -1;
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i].Time == time)
                    return i;
            }
            return res;
        }

        protected override bool OnStart()
        {
            // Rebuilt from the property list on every start; when several keyframes share a time,
            // the first one in the list wins.
            m_doubleKeyframes.Clear();
            foreach (DoubleKeyframe keyframe in keyframeList)
            {
                if (!m_doubleKeyframes.ContainsKey(keyframe.Time))
                {
                    m_doubleKeyframes.Add(keyframe.Time, keyframe);
                }
            }
            return base.OnStart();
        }

        #endregion
	}

}
