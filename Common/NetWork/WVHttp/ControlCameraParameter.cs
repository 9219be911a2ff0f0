namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// A camera move: pan, tilt and zoom in 1/100 degree (integer text); null or "" leaves one as it is.
    /// </summary>
    public class ControlCameraParameter
    {
        /// <summary>
        /// Gets or sets the pan.
        /// </summary>
        public string Pan { get; set; }

        /// <summary>
        /// Gets or sets the tilt.
        /// </summary>
        public string Tilt { get; set; }

        /// <summary>
        /// Gets or sets the zoom.
        /// </summary>
        public string Zoom { get; set; }
    }
}
