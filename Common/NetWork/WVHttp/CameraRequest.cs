using System;
using System.ComponentModel;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// One request to the camera, for the managers that run several requests at once.
    /// </summary>
    internal class CameraRequest : HttpProtocol
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraRequest"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        private CameraRequest(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Sends a request and reads its text answer.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        /// <param name="command">The path and query, relative to the camera's root.</param>
        /// <param name="settings">The request settings.</param>
        /// <returns>The answer.</returns>
        public static string GetText(ConnectionData connectionData, string command, RequestSettings settings)
        {
            CameraRequest request = new CameraRequest(connectionData);
            try
            {
                request.Connect(command, settings);
                return request.ReadAllString();
            }
            finally
            {
                request.Disconnect();
            }
        }

        /// <summary>
        /// Sends a request and reads its binary answer.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        /// <param name="command">The path and query, relative to the camera's root.</param>
        /// <param name="settings">The request settings.</param>
        /// <returns>The answer.</returns>
        public static byte[] GetBytes(ConnectionData connectionData, string command, RequestSettings settings)
        {
            CameraRequest request = new CameraRequest(connectionData);
            try
            {
                request.Connect(command, settings);
                return request.ReadAll();
            }
            finally
            {
                request.Disconnect();
            }
        }

        /// <summary>
        /// Runs work on a worker thread and reports its result on the thread that called this
        /// (the caller's dispatcher where it has one).
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="work">The work.</param>
        /// <param name="completed">Called with the result.</param>
        /// <param name="failed">Called with the error.</param>
        public static void Run<T>(Func<T> work, Action<T> completed, Action<Exception> failed)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => e.Result = work();
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    failed(e.Error);
                }
                else
                {
                    completed((T)e.Result);
                }
            };
            worker.RunWorkerAsync();
        }
    }
}
