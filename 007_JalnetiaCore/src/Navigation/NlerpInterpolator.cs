using Jalnetia.Math;

namespace Jalnetia.Core.Navigation
{
    /// <summary>
    /// Turns an orientation to another over a duration by normalized linear interpolation, along
    /// the shorter way.
    /// </summary>
    public class NlerpInterpolator
    {
        private LinearInterpolator myAlpha = new LinearInterpolator();
        private Quaternion myFrom;
        private Quaternion myTo;

        /// <summary>
        /// The orientation reached so far.
        /// </summary>
        public Quaternion Value
        {
            get { return Quaternion.Nlerp(myFrom, myTo, myAlpha.Value, true); }
        }

        /// <summary>
        /// Starts over at aFrom. A zero quaternion, which is no orientation, or a negative duration
        /// is refused.
        /// </summary>
        /// <returns>False if the interpolation was refused.</returns>
        public bool Setup(Quaternion aFrom, Quaternion aTo, double aDuration)
        {
            if (aFrom.LengthSqr() == 0.0 || aTo.LengthSqr() == 0.0 || !myAlpha.Setup(0.0, 1.0, aDuration)) {
                return false;
            }
            myFrom = aFrom.Normalize();
            myTo = aTo.Normalize();
            return true;
        }

        /// <returns>True once the end orientation is reached.</returns>
        public bool Interpolate(double aTimeStep)
        {
            return myAlpha.Interpolate(aTimeStep);
        }
    }
}
