using System.Collections.Generic;

using Jalnetia.RunStateSystem;

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// AnimationNode base class - abstract class that defines an
    /// interface which Animation nodes must implement.
	/// </summary>
    [Node()]
	public abstract class AnimationNode : Node
	{
        protected AnimationNode() : this("") { }

        /// <summary>
        /// This list is private to the base class and nothing in it ever adds to it.
        /// </summary>
        private List<Node> animationParents = new List<Node>();
        protected AnimationNode(string name)
            : base(name) 
        {
            // Animation nodes ask for no run state by default, so they are not started unless
            // something else requests it.
            base.DesiredRunState = RunState.Stopped;
        }

        /// <summary>
        /// Calculates the animation value for the given time
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public abstract object GetAnimationValue(double time);
        /// <summary>
        /// Calculates an animation value based on an initial value
        /// </summary>
        /// <param name="time">time in the animation</param>
        /// <param name="relativeValue">initial value</param>
        /// <returns></returns>
        public abstract object GetAnimationValue(double time, object relativeValue);

        /// <summary>
        /// Returns the time of the last keyframe
        /// </summary>
        /// <returns></returns>
        public abstract double GetEndTime();
	}
}
