namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// The size of the video images.
    /// </summary>
    public class VideoType
    {
        /// <summary>
        /// Gets or sets the width in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height in pixels.
        /// </summary>
        public int Height { get; set; }
    }
}
