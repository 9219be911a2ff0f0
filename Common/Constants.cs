namespace Selnevel.Common
{
    /// <summary>
    /// Constants shared by the tools.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Minutes in an hour.
        /// </summary>
        public const int MinutesPerHour = 60;
    }
}
