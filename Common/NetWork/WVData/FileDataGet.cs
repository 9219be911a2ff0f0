using System;
using System.ComponentModel;
using System.IO;

namespace Selnevel.Common.NetWork.WVData
{
    /// <summary>
    /// Reads a camera file (-wvdata-/FileData), reporting the progress. The results reach the caller on the
    /// thread that started the read where it has a dispatcher.
    /// </summary>
    public class FileDataGet : HttpProtocol
    {
        /// <summary>
        /// The request.
        /// </summary>
        private const string URI_FILE_DATA = "-wvdata-/FileData?path={0}";

        /// <summary>
        /// The bytes read between two progress reports at most.
        /// </summary>
        private const int BLOCK_SIZE = 64 * 1024;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDataGet"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        public FileDataGet(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Called with the file.
        /// </summary>
        /// <param name="data">The bytes of the file.</param>
        public delegate void FileDataGetCompletedDelegate(byte[] data);

        /// <summary>
        /// Called as the file is read.
        /// </summary>
        /// <param name="percent">The percentage read since the last call (the calls add up to 100).</param>
        public delegate void FileDataGetProgressChangedDelegate(int percent);

        /// <summary>
        /// Raised with the file.
        /// </summary>
        public event FileDataGetCompletedDelegate FileDataGetCompleted;

        /// <summary>
        /// Raised as the file is read.
        /// </summary>
        public event FileDataGetProgressChangedDelegate FileDataGetProgressChanged;

        /// <summary>
        /// Starts reading a file; answers with FileDataGetCompleted, Cancelled or Except.
        /// </summary>
        /// <param name="filePath">The file, e.g. "/var/log/messages".</param>
        public void StartFileDataGet(string filePath)
        {
            this.backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            this.backgroundWorker.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = (BackgroundWorker)sender;
                try
                {
                    this.Connect(string.Format(URI_FILE_DATA, Uri.EscapeDataString(filePath)), new RequestSettings());
                    long length = this.httpWebResponse.ContentLength;
                    int reported = 0;
                    using (MemoryStream data = new MemoryStream())
                    {
                        while (data.Length < length)
                        {
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }

                            byte[] block = this.ReadByte((int)Math.Min(BLOCK_SIZE, length - data.Length));
                            if (block == null)
                            {
                                throw new IOException("The camera ended the file early.");
                            }

                            data.Write(block, 0, block.Length);
                            int percent = (int)(data.Length * 100 / length);
                            worker.ReportProgress(percent - reported);
                            reported = percent;
                        }

                        e.Result = data.ToArray();
                    }
                }
                finally
                {
                    this.Disconnect();
                }
            };
            this.backgroundWorker.ProgressChanged += (sender, e) => this.FileDataGetProgressChanged?.Invoke(e.ProgressPercentage);
            this.RunWorkerAsync(result => this.FileDataGetCompleted?.Invoke((byte[])result));
        }
    }
}
