using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Selnevel.Common.NetWork.WVData
{
    /// <summary>
    /// Lists a camera directory (-wvdata-/FileList). The results reach the caller on the thread that
    /// started the listing where it has a dispatcher.
    /// </summary>
    public class FileList : HttpProtocol
    {
        /// <summary>
        /// The request.
        /// </summary>
        private const string URI_FILE_LIST = "-wvdata-/FileList?path={0}";

        /// <summary>
        /// Initializes a new instance of the <see cref="FileList"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        public FileList(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// Called with the entries of the directory.
        /// </summary>
        /// <param name="list">The entries, in the camera's order.</param>
        public delegate void FileListCompletedDelegate(FileProperty[] list);

        /// <summary>
        /// Raised with the entries of the directory.
        /// </summary>
        public event FileListCompletedDelegate FileListCompleted;

        /// <summary>
        /// Starts listing a directory; answers with FileListCompleted, Cancelled or Except.
        /// </summary>
        /// <param name="dirPath">The directory, e.g. "/var/log".</param>
        public void StartFileList(string dirPath)
        {
            this.backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            this.backgroundWorker.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = (BackgroundWorker)sender;
                List<FileProperty> list = new List<FileProperty>();
                try
                {
                    this.Connect(string.Format(URI_FILE_LIST, Uri.EscapeDataString(dirPath)), new RequestSettings());
                    string line;
                    while ((line = this.ReadLine()) != string.Empty)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // "<D|F> <yyyyMMddHHmmss> <size> <name>"
                        string[] fields = line.Split(new[] { ' ' }, 4);
                        list.Add(new FileProperty()
                        {
                            IsDirectory = fields[0] == "D",
                            TimeStamp = DateTime.ParseExact(fields[1], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                            Size = long.Parse(fields[2], CultureInfo.InvariantCulture),
                            FileName = fields[3],
                        });
                    }
                }
                finally
                {
                    this.Disconnect();
                }

                e.Cancel = worker.CancellationPending;
                e.Result = list.ToArray();
            };
            this.RunWorkerAsync(result => this.FileListCompleted?.Invoke((FileProperty[])result));
        }
    }
}
