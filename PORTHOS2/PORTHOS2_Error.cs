namespace PORTHOS2
{
    /// <summary>
    /// PORTHOS2 dll error message
    /// </summary>
    public class PORTHOS2_ErrorCode
    {
        /// <summary>
        ///  PORTHOS2 dll error code
        /// </summary>
        public enum PTS2_ErrorCodes_t : uint
        {
            /// <summary>
            /// Success
            /// </summary>
            PTS_Success = 0,

            /// <summary>
            /// Error
            /// </summary>
            PTS_Error = 1,

            /// <summary>
            /// Not Initialized
            /// </summary>
            PTS_NotInitialized = 2,

            /// <summary>
            /// Invalid mask status
            /// </summary>
            PTS_InvalidMask = 10000,

            /// <summary>
            /// Invalid bitmap size status
            /// </summary>
            PTS_InvalidBitmapSize = 10001,

            /// <summary>
            /// Invalid input
            /// </summary>
            PTS_ValidationInvalidInput = 20000,

            /// <summary>
            /// Invalid output
            /// </summary>
            PTS_ValidationInvalidOutput = 20001,

            /// <summary>
            /// System not expected
            /// </summary>
            PTS_SystemNotExpected = 60000,

            /// <summary>
            /// Unknown error 
            /// </summary>
            PTS_ErrorUnknown = 60001
        };            
    }
}
