namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// The crop stream that a session shows.
    /// </summary>
    public class CropImageParameter
    {
        /// <summary>
        /// On or off.
        /// </summary>
        public enum OnOff
        {
            /// <summary>Off.</summary>
            Off,

            /// <summary>On.</summary>
            On,
        }

        /// <summary>
        /// Gets or sets the number of the crop stream.
        /// </summary>
        public int StreamNumber { get; set; }

        /// <summary>
        /// Gets or sets the crop mode of the stream.
        /// </summary>
        public OnOff CropMode { get; set; }
    }
}
