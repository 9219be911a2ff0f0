namespace Selnevel.Common.NetWork.WVHttp.VideoImage
{
    /// <summary>
    /// A request of one video image.
    /// </summary>
    public class VideoImageParameter
    {
        /// <summary>
        /// Gets or sets the serial number handed back with the image.
        /// </summary>
        public int SerialNumber { get; set; }
    }
}
