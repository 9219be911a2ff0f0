namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Brings the camera's pan and tilt (1/100 degree) into one turn around 0.
    /// </summary>
    public static class RoundPTValue
    {
        /// <summary>
        /// One turn in 1/100 degree.
        /// </summary>
        private const int TURN = 36000;

        /// <summary>
        /// Brings a pan into -180 .. 180 degrees.
        /// </summary>
        /// <param name="pan">The pan (1/100 degree).</param>
        /// <returns>The pan in [-18000, 18000).</returns>
        public static int RoundPan(int pan)
        {
            int value = ((pan % TURN) + TURN) % TURN;
            return value >= TURN / 2 ? value - TURN : value;
        }

        /// <summary>
        /// Brings a tilt into -180 .. 180 degrees; half a turn goes to the side where the movable range lies.
        /// </summary>
        /// <param name="tilt">The tilt (1/100 degree).</param>
        /// <param name="isUpward">True when the movable range lies mostly above 0 (|limit min| &lt; |limit max|).</param>
        /// <returns>The tilt.</returns>
        public static int RoundTilt(int tilt, bool isUpward)
        {
            int value = RoundPan(tilt);
            return value == -TURN / 2 && isUpward ? TURN / 2 : value;
        }
    }
}
