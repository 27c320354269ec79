using Jalnetia.Math;

namespace Jalnetia.Core.Navigation
{
    /// <summary>
    /// Moves a point to another over a duration, starting and stopping gently: the share of the
    /// way covered follows 3t^2 - 2t^3 of the share of the time passed.
    /// </summary>
    public class EaseInEaseOutVector3Interpolator
    {
        private LinearInterpolator myTime = new LinearInterpolator();
        private Vector3 myFrom;
        private Vector3 myTo;

        /// <summary>
        /// The point reached so far.
        /// </summary>
        public Vector3 Value
        {
            get {
                double t = myTime.Value;
                return myFrom + (t * t * (3.0 - 2.0 * t)) * (myTo - myFrom);
            }
        }

        /// <summary>
        /// Starts over at aFrom. A negative duration is refused.
        /// </summary>
        /// <returns>False if the interpolation was refused.</returns>
        public bool Setup(Vector3 aFrom, Vector3 aTo, double aDuration)
        {
            if (!myTime.Setup(0.0, 1.0, aDuration)) {
                return false;
            }
            myFrom = aFrom;
            myTo = aTo;
            return true;
        }

        /// <returns>True once the end point is reached.</returns>
        public bool Interpolate(double aTimeStep)
        {
            return myTime.Interpolate(aTimeStep);
        }
    }
}
