namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// The settings of one HTTP request.
    /// </summary>
    public class RequestSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestSettings"/> class with the defaults of HttpWebRequest.
        /// </summary>
        public RequestSettings()
        {
            this.KeepAlive = true;
            this.ConnectTimeout = 100000;
            this.ReadTimeout = 300000;
            this.WriteTimeout = 300000;
        }

        /// <summary>
        /// Gets or sets whether the connection is kept open.
        /// </summary>
        public bool KeepAlive { get; set; }

        /// <summary>
        /// Gets or sets the time to get the response (ms).
        /// </summary>
        public int ConnectTimeout { get; set; }

        /// <summary>
        /// Gets or sets the time a read of the response may take (ms).
        /// </summary>
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Gets or sets the time a write of the request may take (ms).
        /// </summary>
        public int WriteTimeout { get; set; }
    }
}
