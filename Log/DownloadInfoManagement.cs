/*
 * Downloads log file lists and log file contents from a remote device, from either a RAM path or
 * an SD card path, and reports the results through events. The constructor wires one FileList and
 * one FileDataGet to private handlers; the public Download methods start a request, set the two
 * progress flags and raise DownloadingEvent. Completion, cancellation and exceptions all come back
 * through those handlers, which clear the flags and raise LogFileListDownloadCompletedEvent or
 * LogDataDownloadCompletedEvent. The flags decide how an exception is reported and which request
 * DownloadStop cancels.
 */
using System;
using System.Linq;
using System.Text;
using Selnevel.Common.NetWork.WVData;
using Selnevel.Common.NetWork;
using System.Net;

namespace Selnevel.AdminTool.Log
{
    public class DownloadInfoManagement
    {
        private const string DOWNLOAD_FILE_PATH_RAM = "/var/log";
        private const string DOWNLOAD_FILE_PATH_SD  = "/mnt/card/selnevel001/log";
        /// <summary>
        /// Cap on decoded log data: 2 * 1024 * 1024 = 2,097,152 bytes; longer downloads are cut to
        /// this size and then back to the last newline.
        /// </summary>
        private const int LOGDATA_BYTE_COUNT = 2 * 1024 * 1024;

        /// <summary>
        /// The argument is true for a log data download and false for a file list download.
        /// </summary>
        public delegate void DownloadingEventHandler(bool isLogDataLoading);
        public delegate void LogFileListDownloadCompletedHandler(FileProperty[] fileList, bool isCancelled);
        public delegate void LogDataDownloadCompletedHandler(string strLogInfo, LogMessageBox.MessageCode errCode,bool isCancelled);

        public event DownloadingEventHandler DownloadingEvent;
        public event LogFileListDownloadCompletedHandler LogFileListDownloadCompletedEvent;
        public event LogDataDownloadCompletedHandler LogDataDownloadCompletedEvent;
        public HttpProtocol.ExceptionDelegate DownloadingExcept { get; set; }

        public string DownloadedLogFileName { get; set; }

        /// <summary>
        /// Only one of these two flags is set by each Download method; together they record which
        /// request is in flight.
        /// </summary>
        private bool isLogDataDownloading = false;
        private bool isLogFileListDownloading = false;
        /// <summary>
        /// Name as the caller passed it, copied into DownloadedLogFileName when a data download
        /// completes without cancellation.
        /// </summary>
        private string downloadFileName = String.Empty;

        private FileList fileList;
        public FileDataGet LogFileDataGet;
        private ConnectionData connectionData;
        
        /// <summary>
        /// Both helpers share the given connection and send their exceptions to the same handler,
        /// which tells them apart by the progress flags.
        /// </summary>
        public DownloadInfoManagement(ConnectionData connectData)
        {
            connectionData      = connectData;
            DownloadedLogFileName = String.Empty;
            LogFileDataGet      = new FileDataGet(connectData);
            LogFileDataGet.FileDataGetCompleted += FileDataGetCompleted;
            LogFileDataGet.Cancelled            += FileDataGetCancelled;
            LogFileDataGet.Except               += DownloadInfoExcept;

            fileList         = new FileList(connectData);
            fileList.FileListCompleted += FileListCompleted;
            fileList.Cancelled         += FileListCancelled;
            fileList.Except            += DownloadInfoExcept;
        }

        /// <summary>
        /// HTTP 404 ends the current request as a normal result instead of an error; 400 during a
        /// data download becomes a connection error code; any other exception goes to
        /// DownloadingExcept.
        /// </summary>
        private void DownloadInfoExcept(Exception exception)
        {
            if (exception is System.Net.WebException &&
                ((System.Net.WebException)exception).Response is System.Net.HttpWebResponse)
            {
                if (((System.Net.HttpWebResponse)((System.Net.WebException)exception).Response).StatusCode
                    == System.Net.HttpStatusCode.NotFound)
                {
                    // During a data download a missing file is reported as Warning_LVFileNotFound
                    // with empty text, not as a cancellation.
                    if (isLogDataDownloading && LogDataDownloadCompletedEvent != null)
                    {
                        LogDataDownloadCompletedEvent(String.Empty, LogMessageBox.MessageCode.Warning_LVFileNotFound, false);
                    }

                    if (isLogFileListDownloading)
                    {
                        // During a list download a missing directory completes the list with null,
                        // which also clears the list flag.
                        FileListCompleted(null, false);
                    }
                    // A 404 returns here even when neither flag is set, so it never reaches
                    // DownloadingExcept.
                    return;
                }
                else if (((System.Net.HttpWebResponse)((System.Net.WebException)exception).Response).StatusCode
                    == System.Net.HttpStatusCode.BadRequest
                    && isLogDataDownloading)
                {
                    if (LogDataDownloadCompletedEvent != null)
                    {
                        LogDataDownloadCompletedEvent(String.Empty, LogMessageBox.MessageCode.Error_ConnectingCameraFailed, false);
                    }
                    return;
                }
            }
            DownloadingExcept(exception);
        }

        /**
        * @~chinese
        * @brief RAM上のファイルリスト※取得ボタン押下。
        * 
        * @~english
        * @brief Open file list from RAM
        */
        public void DownloadFileListFromRAM()
        {
            fileList.StartFileList(DOWNLOAD_FILE_PATH_RAM);
            isLogFileListDownloading = true;
            isLogDataDownloading = false;
            if (DownloadingEvent != null)
            {
                DownloadingEvent(isLogDataDownloading);
            }

        }
        /**
       * @~chinese
       * @brief SDカード上のファイルリスト取得ボタン押下。
       * 
       * @~english
       * @brief Open file list from StorageCard
       */
        public void DownloadFileListFromSDCard()
        {
            // The request is started before the flags are set and DownloadingEvent is raised.
            fileList.StartFileList(DOWNLOAD_FILE_PATH_SD);
            isLogFileListDownloading = true;
            isLogDataDownloading = false;

            if (DownloadingEvent != null)
            {
                DownloadingEvent(isLogDataDownloading);
            }
        }

        private void FileListCancelled()
        {
            // Cancellation is reported as a completion with a null list and isCancelled true.
            FileListCompleted(null,true);
        }

        private void FileListCompleted(FileProperty[] fileList)
        {
            FileListCompleted(fileList, false);
        }

        private void FileListCompleted(FileProperty[] fileList, bool isCancelled)
        {
            // Clearing the flag stops DownloadStop from cancelling a list that has already
            // finished.
            isLogFileListDownloading = false;

            if (LogFileListDownloadCompletedEvent != null)
            {
                LogFileListDownloadCompletedEvent(fileList, isCancelled);
            }
        }

        public void DownloadFileDataFromRAM(string logFileName)
        {
            // The name is appended to the RAM directory as given, unlike the SD card path, which
            // is lowercased.
            LogFileDataGet.StartFileDataGet(DOWNLOAD_FILE_PATH_RAM + "/" + logFileName);
            downloadFileName         = logFileName;
            isLogFileListDownloading = false;
            isLogDataDownloading     = true;

            if (DownloadingEvent != null)
            {
                DownloadingEvent(isLogDataDownloading);
            }
        }

        public void DownloadFileDataFromSDCard(string logFileName)
        {
            // Only the request path is lowercased; downloadFileName keeps the caller's spelling,
            // so DownloadedLogFileName shows the original case.
            string downloadLogFileName = logFileName.ToLower();
            downloadFileName         = logFileName;
            LogFileDataGet.StartFileDataGet(DOWNLOAD_FILE_PATH_SD + "/" + downloadLogFileName);

            isLogFileListDownloading = false;
            isLogDataDownloading     = true;

            if (DownloadingEvent != null)
            {
                DownloadingEvent(isLogDataDownloading);
            }
        }

        private void FileDataGetCancelled()
        {
            // A cancelled download reports empty text with MessageCode.None.
            FileDataGetCompleted(null,true);
        }

        private void FileDataGetCompleted(byte[] fileData)
        {
            FileDataGetCompleted(fileData, false);
        }

        private void FileDataGetCompleted(byte[] fileData, bool isCancelled)
        {
            LogMessageBox.MessageCode err = LogMessageBox.MessageCode.None;
            string logStr = String.Empty;

            // On cancellation the flag and DownloadedLogFileName are left unchanged.
            if (!isCancelled)
            {
                byte[] arr;
                isLogDataDownloading = false;
                DownloadedLogFileName = downloadFileName;

                if (fileData != null &&
                    fileData.Length != 0)
                {
                    // Example: 3,000,000 bytes arrive; the first 2,097,152 are decoded and the
                    // text is cut before its last '\n', dropping the partial final line along with
                    // any character split at the byte cut.
                    if (fileData.Length > LOGDATA_BYTE_COUNT)
                    {
                        arr = new byte[LOGDATA_BYTE_COUNT];

                        Array.Copy(fileData, 0, arr, 0, LOGDATA_BYTE_COUNT);
                        logStr = System.Text.Encoding.UTF8.GetString(arr);

                        int lastLineIndex = logStr.LastIndexOf('\n');
                        // If the first 2 MiB holds no newline, no complete line exists, so the
                        // text is dropped and a format warning is reported.
                        if (lastLineIndex == -1)
                        {
                            logStr = String.Empty;
                            err = LogMessageBox.MessageCode.Warning_LVFileFormatInvalid;
                        }
                        else
                        {
                            logStr = logStr.Substring(0, lastLineIndex);
                        }
                    }
                    else
                    {
                        // Data within the cap is decoded whole, with no trimming of a trailing
                        // partial line.
                        logStr = System.Text.Encoding.UTF8.GetString(fileData);
                    }
                }
                else
                {
                    // Null or empty data counts as a successful download of an empty log, with no
                    // error code.
                    logStr = String.Empty;
                }
            }

            if (LogDataDownloadCompletedEvent != null)
            {
                LogDataDownloadCompletedEvent(logStr, err, isCancelled);
            }
        }
        public void DownloadStop()
        {
            // Only the request the flags mark as running is cancelled; its Cancelled event then
            // comes back through FileDataGetCancelled or FileListCancelled.
            if (isLogDataDownloading)
            {
                LogFileDataGet.Cancel();
            }

            if (isLogFileListDownloading)
            {
                fileList.Cancel();
            }

        }

    }
}
