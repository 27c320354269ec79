namespace Jalnetia.Core.Navigation
{
    /// <summary>
    /// Moves a value in a straight line from a start to an end value over a duration, advanced by
    /// the time steps given to Interpolate.
    /// </summary>
    public class LinearInterpolator
    {
        private double myFrom;
        private double myTo;
        private double myDuration;
        private double myElapsed;
        private double myValue;

        /// <summary>
        /// The value reached so far.
        /// </summary>
        public double Value
        {
            get { return myValue; }
        }

        /// <summary>
        /// Starts over at aFrom. A negative duration is refused; a zero one ends at the first step.
        /// </summary>
        /// <returns>False if the interpolation was refused.</returns>
        public bool Setup(double aFrom, double aTo, double aDuration)
        {
            if (!(aDuration >= 0.0)) {
                return false;
            }
            myFrom = aFrom;
            myTo = aTo;
            myDuration = aDuration;
            myElapsed = 0.0;
            myValue = aFrom;
            return true;
        }

        /// <summary>
        /// Advances by aTimeStep seconds.
        /// </summary>
        /// <returns>True once the end value is reached.</returns>
        public bool Interpolate(double aTimeStep)
        {
            myElapsed += aTimeStep;
            if (myElapsed >= myDuration) {
                myValue = myTo;
                return true;
            }
            myValue = myFrom + (myTo - myFrom) * myElapsed / myDuration;
            return false;
        }
    }
}
