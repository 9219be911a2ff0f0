namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// The progress a background job reports: the main page adds it to the progress value.
    /// </summary>
    internal enum ProgressReportType
    {
        /// <summary>
        /// The job starts: nothing done yet.
        /// </summary>
        INITIALIZE = 0,

        /// <summary>
        /// One more entry done.
        /// </summary>
        DOING = 1,
    }
}
