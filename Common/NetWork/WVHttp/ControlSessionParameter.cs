namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// What a camera session shows: the whole image of a size, or a crop stream.
    /// </summary>
    public class ControlSessionParameter
    {
        /// <summary>
        /// How the session is opened.
        /// </summary>
        public enum OpenType
        {
            /// <summary>An administrator's session.</summary>
            AdminWhole,
        }

        /// <summary>
        /// Gets or sets how the session is opened.
        /// </summary>
        public OpenType OpnType { get; set; }

        /// <summary>
        /// Gets or sets the size of the whole image (when not in crop mode).
        /// </summary>
        public VideoType VidType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the session shows a crop stream.
        /// </summary>
        public bool IsCropMode { get; set; }

        /// <summary>
        /// Gets or sets the crop stream (in crop mode).
        /// </summary>
        public CropImageParameter CropParam { get; set; }
    }
}
