namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// The camera's answer to a session change.
    /// </summary>
    public class SessionInformation
    {
        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets what the session shows: "WxH" for the whole image, or "stream:on|off" for a crop stream.
        /// </summary>
        public string Video { get; set; }
    }
}
