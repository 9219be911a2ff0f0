/*
 * Downloads the camera's recorded images for each selected index entry into per-movie folders on
 * the PC, then refreshes the shared index and the movie list. Dowork first checks the camera
 * session and the SD card. It then loads any local copies already on disk into the global index
 * manager and merges them before each entry builds its downloadable id list. Each file is fetched,
 * checked with CheckTimeRange, and the entry's local data is reloaded. Whatever the outcome, the
 * finally block merges and saves the index and redraws the list with the current filter and sort;
 * failures leave a code in ErrorMessageCode, which DownloadExcept fills for exceptions and
 * GetErrorMsgCode returns.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// Background process that downloads movie data from the camera to the PC
    /// </summary>
    internal class BackgroundDownload : IBackground
    {
        /// <summary>
        /// this argument
        /// </summary>
        private BackgroundBaseData argument;

        /// <summary>
        /// error message code
        /// </summary>
        public SDCardMessageBox.MessageCode ErrorMessageCode { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="arg">The argument given to this class</param>
        public BackgroundDownload(BackgroundBaseData arg)
        {
            argument = arg;
            // Default code reported when Dowork returns false without setting a more specific one,
            // for example on a null worker or when the downloaded file cannot be matched in its
            // folder.
            ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed;
        }

        /// <summary>
        /// this method executing the save to pc process
        /// </summary>
        /// <param name="worker">Background worker object</param>
        /// <returns>is true if the process is success. Otherwise false.</returns>
        public bool Dowork(BackgroundWorker worker)
        {
            if (worker == null)
            {
                return false;
            }

            // argument setting
            var indexDataList = argument.GetData(BackgroundBaseData.DataType.INDEXDATALIST) as System.Collections.Generic.List<IndexData>;
            var movieListControl = argument.GetData(BackgroundBaseData.DataType.MOVIELISTCONTROL) as ListView;
            var downloadFolderPath = argument.GetData(BackgroundBaseData.DataType.DOWNLOADHOSTFOLDERPATH) as string;
            var progressControl = argument.GetData(BackgroundBaseData.DataType.PROGRESSCONTROL) as ProgressControl;
            var filterSetting = argument.GetData(BackgroundBaseData.DataType.FILTERSETTING) as FilterSettingData;
            // These unboxing casts run before the try block, so a missing or mistyped sort value
            // throws straight to the caller instead of going through DownloadExcept and the
            // finally refresh.
            var sortType = (UI.MovieListViewColumn.ColumnDataType)argument.GetData(BackgroundBaseData.DataType.SORTTYPE);
            var sortDirection = (MovieListSorter.SortDirection)argument.GetData(BackgroundBaseData.DataType.SORTDIRECTION);
            bool result = false;
            try
            {
                // A return from inside the try still runs the finally block below, so even this
                // early exit merges, redraws the list and saves the index; result stays false
                // there, so the merge and save codes do not replace this one.
                if (RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession() == false)
                {
                    ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                    return false;
                }

                SDCardMessageBox.MessageCode sdResult = RiUtilityGlobal.Instance.CameraCommunicator.CheckSdStatus();
                if (sdResult != SDCardMessageBox.MessageCode.None)
                {
                    ErrorMessageCode = sdResult;
                    return false;
                }

                // Existing files in each entry's PC folder are loaded into the index manager
                // first, so the merge that follows includes the local copies already present.
                foreach (var indexData in indexDataList)
                {
                    LocalMovieData indexLocalData = new LocalMovieData();
                    indexLocalData.Codec = indexData.Codec;
                    indexLocalData.RecordType = indexData.RecordType;
                    indexLocalData.DateOffset = indexData.DateOffset;
                    indexLocalData.PcFolderPath = System.IO.Path.Combine(downloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                    indexLocalData.Load(worker);
                    RiUtilityGlobal.Instance.IndexMng.SetLocalIndexData(indexLocalData);
                }
                RiUtilityGlobal.Instance.IndexMng.Merge(true, true);

                foreach (var indexData in indexDataList)
                {
                    indexData.GetDownloadableImageIdList();
                }

                // ProgressMaximum is set through the control's dispatcher because Dowork runs on
                // the worker thread; the maximum counts index entries, not files.
                progressControl.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
                    {
                        progressControl.ProgressMaximum = indexDataList.Count;
                    }));
                worker.ReportProgress((int)ProgressReportType.INITIALIZE);

                foreach (IndexData indexData in indexDataList)
                {
                    // Cancellation ends the loop with result still set to true, so a cancelled
                    // download returns success; the inner check below stops only the current
                    // entry's files, whose local data is still reloaded before this check ends the
                    // loop.
                    if (worker.CancellationPending)
                    {
                        break;
                    }
                    App app = Application.Current as App;
                    app.StopSendingAck = false;
                    // StopSendingAck is cleared for each entry and set only while a STRM entry is
                    // processed; after the loop it keeps the last entry's value.
                    if (indexData.RecordType == BaseMovieData.RecType.STRM)
                    {
                        app.StopSendingAck = true;
                    }

                    string saveFolderPath = System.IO.Path.Combine(downloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));
                    if (Directory.Exists(saveFolderPath) == false)
                    {
                        Directory.CreateDirectory(saveFolderPath);
                    }
                    CameraCommunicator cameraCommunicator = RiUtilityGlobal.Instance.CameraCommunicator;
                    bool needAddLocalData = false;
                    var pullUpFileLists = indexData.DownloadableImageIdList;
                    // An entry without local data gets a new LocalMovieData copied from its codec,
                    // record type and date offset; needAddLocalData defers registering it with the
                    // index manager until its files are loaded.
                    if (indexData.LocalIndexData == null)
                    {
                        indexData.LocalIndexData = new LocalMovieData();
                        indexData.LocalIndexData.Codec = indexData.Codec;
                        indexData.LocalIndexData.RecordType = indexData.RecordType;
                        indexData.LocalIndexData.DateOffset = indexData.DateOffset;
                        needAddLocalData = true;
                    }
                    LocalMovieData localData = indexData.LocalIndexData;
                    string localFileFullPath = string.Empty;
                    string fileNameBase = string.Empty;
                    worker.ReportProgress((int)ProgressReportType.DOING);
                    foreach (var pullUpFileId in pullUpFileLists)
                    {
                        if (worker.CancellationPending)
                        {
                            break;
                        }

                        // The base name is "-HHmmss-Id"; for example a date of 13:05:09 with id 42
                        // gives "-130509-42", saved as "-130509-42.jpg" for JPEG and
                        // "-130509-42.mov" otherwise.
                        fileNameBase = "-";
                        fileNameBase += pullUpFileId.Date.ToString("HHmmss");
                        fileNameBase += "-";
                        fileNameBase += pullUpFileId.Id.ToString();

                        localFileFullPath = System.IO.Path.Combine(saveFolderPath, fileNameBase);

                        if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                        {
                            localFileFullPath += ".jpg";
                        }
                        else
                        {
                            localFileFullPath += ".mov";
                        }

                        // A file already on disk is not fetched again; a failed fetch ends the
                        // whole download, with the format-change warning only when the
                        // communicator reports FileTypeChange.
                        if (File.Exists(localFileFullPath) == false && cameraCommunicator.GetFileData(indexData.RecordType, pullUpFileId.Id, localFileFullPath) == false)
                        {
                            if (cameraCommunicator.cameraCommunicationResult == CameraCommunicator.CameraCommunicationResult.FileTypeChange)
                            {
                                ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2;
                            }
                            return false;
                        }
                        // The leading wildcard matches the saved file even if its name has text
                        // before the base name, e.g. "*-130509-42.mov"; exactly one match is
                        // required, and none or several ends the download with the default code.
                        string searchPattern = "*";
                        searchPattern += fileNameBase;
                        if (indexData.Codec == BaseMovieData.CodecType.H264)
                        {
                            searchPattern += ".mov";
                        }
                        else
                        {
                            searchPattern += ".jpg";
                        }
                        DirectoryInfo saveFolderDirectoryInfo = new DirectoryInfo(saveFolderPath);
                        if (!saveFolderDirectoryInfo.Exists)
                        {
                            return false;
                        }
                        FileInfo[] files = saveFolderDirectoryInfo.GetFiles(searchPattern);
                        if (files.Length > 1)
                        {
                            return false;
                        }
                        else if (files.Length == 0)
                        {
                            return false;
                        }
                        else
                        {
                            // The base name becomes everything before the first dot of the matched
                            // file, and the path switches to that file's actual name for the time
                            // check.
                            int dotIndex = files[0].Name.IndexOf('.');
                            fileNameBase = files[0].Name.Substring(0, dotIndex);
                            localFileFullPath = System.IO.Path.Combine(saveFolderPath, files[0].Name);
                        }
                        // A file whose recorded time is outside the valid range for the entry is
                        // deleted, ignoring any failure to delete, and the download stops with the
                        // format-change warning.
                        if (File.Exists(localFileFullPath) && CheckTimeRange(indexData, localFileFullPath) == false)
                        {
                            try
                            {
                                File.Delete(localFileFullPath);
                            }
                            catch
                            {
                            }
                            ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2;
                            return false;
                        }
                    }
                    // Clearing ImageList before Load rebuilds the entry's image list from the
                    // folder's current contents, including the files just fetched.
                    localData.PcFolderPath = saveFolderPath;
                    localData.ImageList.Clear();
                    localData.Load(worker);
                    if (needAddLocalData == true)
                    {
                        RiUtilityGlobal.Instance.IndexMng.SetLocalIndexData(localData);
                    }
                }

                // Reached only when every entry was processed or the loop was cancelled.
                result = true;
            }
            catch (Exception ex)
            {
                DownloadExcept(ex);
            }
            finally
            {
                // Merge and save failures set their code only when nothing failed earlier, so the
                // first error stays the one reported.
                if (RiUtilityGlobal.Instance.IndexMng.Merge(true, true) == false)
                {
                    if (result == true)
                    {
                        ErrorMessageCode = RiUtilityGlobal.Instance.IndexMng.ErrorMessageCode;
                        result = false;
                    }
                }
                // Copying keeps the sort below from reordering the index manager's own DataList;
                // when any filter field is set, the list is instead obtained through the ref
                // parameter of GetFilteredDataList, starting from null.
                var viewIndexDataList = new System.Collections.Generic.List<IndexData>(RiUtilityGlobal.Instance.IndexMng.DataList);
                if (filterSetting.StartDate != null ||
                    filterSetting.EndDate != null ||
                    filterSetting.Codec.Count > 0 ||
                    filterSetting.RecordType.Count > 0 ||
                    filterSetting.ExistInCamera != null ||
                    filterSetting.Download.Count > 0)
                {
                    viewIndexDataList = null;
                    RiUtilityGlobal.Instance.IndexMng.GetFilteredDataList(filterSetting, ref viewIndexDataList);
                }
                viewIndexDataList.Sort(new MovieListSorter(sortType, sortDirection));
                UtilFunction.RenewalListView(movieListControl, viewIndexDataList);
                if (RiUtilityGlobal.Instance.IndexMng.SaveIndex(RiUtilityGlobal.Instance.HostDownloadFolderPath) == false)
                {
                    if (result == true)
                    {
                        ErrorMessageCode = RiUtilityGlobal.Instance.IndexMng.ErrorMessageCode;
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get Error message code
        /// </summary>
        /// <returns>error message code</returns>
        public SDCardMessageBox.MessageCode GetErrorMsgCode()
        {
            return ErrorMessageCode;
        }

        /// <summary>
        /// Checks whether the time of the file lies within the valid range of the index data
        /// </summary>
        /// <param name="indexData">index data</param>
        /// <param name="filePath">file path</param>
        /// <returns>true if within the valid range. Otherwise false.</returns>
        private bool CheckTimeRange(IndexData indexData, string filePath)
        {
            // JPEG files compare the header time plus its minute count with the entry's start time
            // shifted by DateOffset hours; e.g. start 10:00 with offset 9 gives 19:00, and a
            // header of 19:03 plus 2 minutes gives a 5-minute span, which passes if it is within
            // VIDEO_VALID_TIME_RANGE. A header time before the start gives a negative span, which
            // also passes.
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                DateTime mDate = DateTime.MinValue;
                short mMinute = 0;
                // A header that cannot be read falls through to false.
                if (JpegUtil.ReadHeader(filePath, out mDate, out mMinute))
                {
                    TimeSpan range = mDate.AddMinutes(mMinute) - indexData.RecStartDate.AddHours(indexData.DateOffset);
                    if (range.TotalMinutes <= BaseMovieData.VIDEO_VALID_TIME_RANGE)
                    {
                        return true;
                    }
                }
            }
            else
            {
                try
                {
                    // Other codecs are read whole into memory for the extractor, and the video end
                    // time is compared with the start time without the date offset; any exception
                    // while opening or parsing yields false.
                    FileInfo fileInfo = new FileInfo(filePath);
                    using (FileStream stream = fileInfo.OpenRead())
                    using (BinaryReader reader = new BinaryReader(stream))
                    using (Selnevel.Common.Tools.H264DataExtractor h264DataExtractor = new Selnevel.Common.Tools.H264DataExtractor())
                    {
                        if (stream != null && reader != null)
                        {
                            h264DataExtractor.AnalyzeMoov(reader.ReadBytes((int)fileInfo.Length));
                            TimeSpan range = h264DataExtractor.VideoEndTime - indexData.RecStartDate;
                            if (range.TotalMinutes <= BaseMovieData.VIDEO_VALID_TIME_RANGE)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Exception handling of the download
        /// </summary>
        /// <param name="exp">exception</param>
        private void DownloadExcept(Exception exp)
        {

            // Error_Connection is the fallback, and each later check may overwrite the code: for a
            // WebException the message text wins over the timeout status, which wins over the HTTP
            // status code.
            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_Connection;
            if (exp is WebException)
            {
                if (((WebException)exp).Response is HttpWebResponse)
                {
                    switch (((HttpWebResponse)((WebException)exp).Response).StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_NotFoundSdData;
                            break;
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_PasswordChanged;
                            break;
                        case HttpStatusCode.OK:
                            // For a 200 response whose message starts with "Livescope-Status:",
                            // the three characters right after that 17-character prefix form the
                            // code; only "501" and "508" change it, and any other keeps
                            // Error_Connection.
                            if (((WebException)exp).Message.StartsWith("Livescope-Status:"))
                            {
                                string strCode = ((WebException)exp).Message.Substring(17, 3);
                                switch (strCode)
                                {
                                    case "501":
                                    case "508":
                                        this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        default:
                            // Any HTTP status not listed maps to the camera-connection failure.
                            this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed;
                            break;
                    }
                }
                switch (((WebException)exp).Status)
                {
                    case WebExceptionStatus.Timeout:
                        this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                        break;
                    default:
                        break;
                }
                if (exp.Message == "Exmem : File Not Found")
                {
                    this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_NotFoundSdData;
                }
                else if (exp.Message == "Exmem : Error Other")
                {
                    this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed;
                }
            }
            else if (exp is UnauthorizedAccessException || exp is IOException)
            {
                this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_SaveFileFailed;
            }
            else
            {
                this.ErrorMessageCode = SDCardMessageBox.MessageCode.Error_Other;
            }
            return;
        }
    }
}
