using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;

namespace Selnevel.Common.NetWork
{
    /// <summary>
    /// The base of the classes that send one HTTP request to the camera and read its answer.
    /// HTTP errors surface as a WebException with its Response; a "Livescope-Status: code" header
    /// from the camera as a WebException whose Message is "Livescope-Status:code".
    /// </summary>
    public class HttpProtocol
    {
        /// <summary>
        /// The camera's header that reports a refused WV-HTTP request.
        /// </summary>
        private const string LIVESCOPE_STATUS = "Livescope-Status";

        /// <summary>
        /// The connection.
        /// </summary>
        protected ConnectionData connectionData;

        /// <summary>
        /// The worker of the asynchronous requests (set by the derived classes).
        /// </summary>
        protected BackgroundWorker backgroundWorker;

        /// <summary>
        /// The response of the open request.
        /// </summary>
        protected HttpWebResponse httpWebResponse;

        /// <summary>
        /// Called when a request was cancelled.
        /// </summary>
        public CancelledDelegate Cancelled;

        /// <summary>
        /// Called when a request failed.
        /// </summary>
        public ExceptionDelegate Except;

        /// <summary>
        /// The response body being read.
        /// </summary>
        private Stream responseStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpProtocol"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        public HttpProtocol(ConnectionData connectionData)
        {
            this.connectionData = connectionData;
        }

        /// <summary>
        /// Called when a request failed.
        /// </summary>
        /// <param name="exception">The error.</param>
        public delegate void ExceptionDelegate(Exception exception);

        /// <summary>
        /// Called when a request was cancelled.
        /// </summary>
        public delegate void CancelledDelegate();

        /// <summary>
        /// Sends a GET request to the camera and opens its response.
        /// </summary>
        /// <param name="relativeCommand">The path and query, relative to the camera's root.</param>
        /// <param name="settings">The request settings.</param>
        /// <returns>True when the response is open.</returns>
        protected bool Connect(string relativeCommand, RequestSettings settings)
        {
            this.Disconnect();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.connectionData.RootUri + relativeCommand);
            request.KeepAlive = settings.KeepAlive;
            request.Timeout = settings.ConnectTimeout;
            request.ReadWriteTimeout = Math.Max(settings.ReadTimeout, settings.WriteTimeout);
            if (!string.IsNullOrEmpty(this.connectionData.UserName))
            {
                request.Credentials = new NetworkCredential(this.connectionData.UserName, this.connectionData.Password ?? string.Empty);
                request.PreAuthenticate = true;
            }

            if (!string.IsNullOrEmpty(this.connectionData.ProxyUserName) && request.Proxy != null)
            {
                request.Proxy.Credentials = new NetworkCredential(this.connectionData.ProxyUserName, this.connectionData.ProxyPassword ?? string.Empty);
            }

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            string status = response.Headers[LIVESCOPE_STATUS];
            if (!string.IsNullOrEmpty(status))
            {
                // the body is read so that the connection is freed; the response stays readable for the caller
                response.GetResponseStream().CopyTo(Stream.Null);
                throw new WebException(LIVESCOPE_STATUS + ":" + status.Trim(), null, WebExceptionStatus.ProtocolError, response);
            }

            this.httpWebResponse = response;

            this.responseStream = new BufferedStream(this.httpWebResponse.GetResponseStream());
            return true;
        }

        /// <summary>
        /// Closes the response.
        /// </summary>
        protected void Disconnect()
        {
            if (this.responseStream != null)
            {
                this.responseStream.Close();
                this.responseStream = null;
            }

            if (this.httpWebResponse != null)
            {
                this.httpWebResponse.Close();
            }
        }

        /// <summary>
        /// Reads the rest of the response as UTF-8 text.
        /// </summary>
        /// <returns>The text.</returns>
        protected string ReadAllString()
        {
            return Encoding.UTF8.GetString(this.ReadAll());
        }

        /// <summary>
        /// Reads the rest of the response.
        /// </summary>
        /// <returns>The bytes.</returns>
        protected byte[] ReadAll()
        {
            using (MemoryStream memory = new MemoryStream())
            {
                this.responseStream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Reads one line of the response (without its CR LF or LF).
        /// </summary>
        /// <returns>The line, "" at the end of the response.</returns>
        protected string ReadLine()
        {
            using (MemoryStream line = new MemoryStream())
            {
                int b;
                while ((b = this.responseStream.ReadByte()) >= 0 && b != '\n')
                {
                    line.WriteByte((byte)b);
                }

                return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
            }
        }

        /// <summary>
        /// Reads the given number of bytes of the response.
        /// </summary>
        /// <param name="length">The number of bytes.</param>
        /// <returns>The bytes, or null when the response ends before them.</returns>
        protected byte[] ReadByte(int length)
        {
            byte[] data = new byte[length];
            int offset = 0;
            int count;
            while (offset < length && (count = this.responseStream.Read(data, offset, length - offset)) > 0)
            {
                offset += count;
            }

            return offset == length ? data : null;
        }

        /// <summary>
        /// Starts the worker; it answers with Cancelled, Except or completed, on the thread that started it
        /// where that has a dispatcher.
        /// </summary>
        /// <param name="completed">Called with the worker's result.</param>
        protected void RunWorkerAsync(Action<object> completed)
        {
            this.backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Cancelled)
                {
                    this.Cancelled?.Invoke();
                }
                else if (e.Error != null)
                {
                    this.Except?.Invoke(e.Error);
                }
                else
                {
                    completed(e.Result);
                }
            };
            this.backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Cancels the worker's request; it answers with Cancelled.
        /// </summary>
        public void Cancel()
        {
            if (this.backgroundWorker != null && this.backgroundWorker.IsBusy)
            {
                this.backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Gets a header of the response.
        /// </summary>
        /// <param name="name">The header name.</param>
        /// <returns>The value, or null.</returns>
        protected string GetResponseHeader(string name)
        {
            return this.httpWebResponse.Headers[name];
        }
    }
}
