/*
 * Code-behind for a WPF page that downloads camera log files from RAM or an SD card, opens and
 * saves local log files, and shows the result in a log list view. A button click first sets
 * DownloadOper on the file-list control and asks the shared App.Current.DownloadInfo for a file
 * list. LogFileListDownloadComp filters that list, and ProcessByOper uses DownloadOper to pick the
 * file to fetch. LogDataDownloadComp then fills the log view, and DownloadingControlHidden
 * restores the page. Network errors go to NetworkExcept, which can open a login control.
 * LoginWindowClosed builds a new DownloadInfo and rewires the same handlers that AddEvent wires at
 * start-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Selnevel.Common.NetWork.WVData;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;

namespace Selnevel.AdminTool.Log
{
    public partial class MainPage : Page
    {
        #region const
        /// <summary>
        /// Buffer size for SHGetFolderPath and the path-length limit that FileDialog_FileOk checks:
        /// a chosen name of 260 or more characters is rejected.
        /// </summary>
        private const int MAX_PATH = 260;
        /// <summary>
        /// Shell folder IDs passed to SHGetFolderPath by IsValidFolder to find the folders that
        /// saving is refused under.
        /// </summary>
        private const int CSIDL_COMMON_APPDATA = 35;
        private const int CSIDL_PROGRAM_FILES = 38;
        private const int CSIDL_WINDOWS = 36;
        /// <summary>
        /// Suffix that the Program Files path can end with. X86_LEN is its character count, and
        /// IsValidFolder strips it so the folder without the suffix is also refused.
        /// </summary>
        private const string STR_X86 = " (x86)";
        private const int X86_LEN = 6;
        /// <summary>
        /// When the common application data folder ends with this name, IsValidFolder also refuses
        /// its alias under STR_APP_DATA on the same drive. PROGRAM_DATA_LEN is the name's length
        /// and DRIVE_LEN covers a root such as "C:\".
        /// </summary>
        private const string STR_PROGRAM_DATA = "ProgramData";
        private const int PROGRAM_DATA_LEN = 11;
        private const string STR_APP_DATA = @"Documents and Settings\All Users\Application Data";
        private const int DRIVE_LEN = 3;
        /// <summary>
        /// Success value that SHGetFolderPath returns; any other result makes IsValidFolder skip
        /// that folder ID.
        /// </summary>
        private const int S_OK = 0;
        #endregion

        #region private member variables:
        /// <summary>
        /// Reads local log files for ReadFileDataFromLocalFile.
        /// </summary>
        private FileInfoManagement fileInfoMgm;

        /// <summary>
        /// Full path of the last local file chosen in Open_Click; Reload_Click rereads this path
        /// when the view shows local data.
        /// </summary>
        string logFileName = string.Empty;
        /// <summary>
        /// Set only when a login succeeds in LoginWindowClosed. DownloadingControlHidden passes it
        /// to SetConnectionData at the end of the next download and then clears it, so the call
        /// happens once per login.
        /// </summary>
        ConnectionData connectionDataForReconnect;
        /// <summary>
        /// Zero-interval timer that ShowErrorMessage starts; its tick repaints the page once the
        /// dispatcher next runs queued work.
        /// </summary>
        DispatcherTimer ShowErrorMessageTimer = new DispatcherTimer();
        #endregion

        #region constructor

        /// <summary>
        /// Builds the page, creates the local file reader, sets up the repaint timer, and
        /// subscribes to the download manager and child-control events.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            TextFormattingModeSetup.SetTextFormattingMode(this);

            this.fileInfoMgm = new FileInfoManagement();

            // With a zero interval the tick is raised on the next dispatcher pass after Start, not
            // after a delay.
            this.ShowErrorMessageTimer.Interval = TimeSpan.FromMilliseconds(0);
            this.ShowErrorMessageTimer.Tick += new EventHandler(this.ShowErrorMessageTimerEvent);

            AddEvent();
        }

        #endregion

        #region event methods

        /// <summary>
        /// Runs when the page finishes initializing; the version check keeps the DLL load to
        /// runtimes older than 4.
        /// </summary>
        private void Page_Main_Initialized(object sender, EventArgs e)
        {
            // process for ScrollViewer's bugs of .NET Framework 3.0 Additional Components
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the rest run only on the first Loaded event, even if the
            // page is loaded again.
            this.Loaded -= new RoutedEventHandler(this.MainPage_Loaded);

            // When the file-list control starts in the Download mode, the RAM file list is
            // requested at once; the reply arrives in LogFileListDownloadComp.
            if (Control_LogFileListControl_LogFileList.DownloadOper == LogFileListControl.DownloadOperEnum.DownloadBtn)
            {
                App.Current.DownloadInfo.DownloadFileListFromRAM();
            }
        }

        /// <summary>
        /// Connects the shared download manager to this page and links the child controls to each
        /// other. LoginWindowClosed repeats the download-manager part of this list for a new
        /// manager, so both lists must change together.
        /// </summary>
        private void AddEvent()
        {
            // Progress reports from the file reader go straight to the progress control.
            App.Current.DownloadInfo.LogFileDataGet.FileDataGetProgressChanged += new FileDataGet.FileDataGetProgressChangedDelegate(this.Control_DownloadProcess_Progress.ProgressChanged);

            // DownloadingGUIStatus locks the page when a download begins. The two completion
            // events deliver the file list and the log data, and DownloadingExcept reports network
            // failures.
            App.Current.DownloadInfo.DownloadingEvent += new DownloadInfoManagement.DownloadingEventHandler(this.DownloadingGUIStatus);
            App.Current.DownloadInfo.LogFileListDownloadCompletedEvent += new DownloadInfoManagement.LogFileListDownloadCompletedHandler(this.LogFileListDownloadComp);
            App.Current.DownloadInfo.LogDataDownloadCompletedEvent += new DownloadInfoManagement.LogDataDownloadCompletedHandler(this.LogDataDownloadComp);

            App.Current.DownloadInfo.DownloadingExcept += new Selnevel.Common.NetWork.HttpProtocol.ExceptionDelegate(this.NetworkExcept);
            // The Cancel button of the progress control stops the current download in the manager.
            this.Control_DownloadProcess_Progress.DownloadCancelledEvent += new DownloadProcess.DownloadCancelledEventHandler(App.Current.DownloadInfo.DownloadStop);

            this.Control_LogFileListControl_LogFileList.DownloadingControlHiddenEvent += new LogFileListControl.DownloadingControlHidden(this.DownloadingControlHidden);

            // Search and filter requests are run by the log list view. The list view in turn can
            // tell the search control to disable its up and down buttons, and the search control
            // can ask the list view to drop its selection.
            Control_SearchControl_Search.SearchRunEvent += new SearchControl.SearchRunEventHandler(Control_LogListControl_LogListView.Search);
            Control_FilterControl_Filter.FilterRunEvent += new FilterControl.FilterRunEventHandler(Control_LogListControl_LogListView.Filter);

            Control_SearchControl_Search.NoSelectedItemsInListViewEvent += new SearchControl.NoSelectedItemsInListViewHandler(Control_LogListControl_LogListView.CancelSelect);
            Control_LogListControl_LogListView.SearchUpAndDownDisabledEvent += new LogListControl.SearchUpAndDownDisabledHandler(Control_SearchControl_Search.UpAndDownDisabled);
        }
        /// <summary>
        /// Called by the download manager when a download starts. It shows the progress panel and
        /// an overlay and disables every page command until DownloadingControlHidden runs. The flag
        /// picks the message, and the progress bar is shown only for log data, not for a file-list
        /// request.
        /// </summary>
        private void DownloadingGUIStatus(bool isLogDataDownloading)
        {
            this.Control_DownloadProcess_Progress.Visibility = Visibility.Visible;
            this.Control_Grid_PageDisable.Visibility = Visibility.Visible;

            this.Control_Button_Download.IsEnabled = false;
            this.Control_Button_Reload.IsEnabled = false;
            this.Control_Button_PreFile.IsEnabled = false;
            this.Control_Button_NextFile.IsEnabled = false;
            this.Control_Button_Open.IsEnabled = false;
            this.Control_Button_Save.IsEnabled = false;

            this.Control_LogListControl_LogListView.IsEnabled = false;
            this.Control_SearchControl_Search.IsEnabled = false;
            this.Control_FilterControl_Filter.IsEnabled = false;

            if (isLogDataDownloading)
            {
                this.Control_DownloadProcess_Progress.Control_ProgressBar_DownloadProgress.Visibility = Visibility.Visible;
                this.Control_DownloadProcess_Progress.Control_Label_Message.Content = this.FindResource("Other_LogDataDownloading").ToString();
            }
            else
            {
                this.Control_DownloadProcess_Progress.Control_ProgressBar_DownloadProgress.Visibility = Visibility.Hidden;
                this.Control_DownloadProcess_Progress.Control_Label_Message.Content = this.FindResource("Other_LogFileDownloading").ToString();
            }

            // Focus goes to Cancel so the user can stop the download from the keyboard.
            this.Control_DownloadProcess_Progress.Control_Button_Cancel.Focus();
        }


        /// <summary>
        /// Handles the file list returned by the manager. After a cancel it only unlocks the page.
        /// An empty or null list clears the file-list view and warns that no logs exist. Otherwise
        /// it keeps the non-directory entries whose names match the selected source and passes them
        /// to ProcessByOper.
        /// </summary>
        private void LogFileListDownloadComp(FileProperty[] fileList, bool isCancelled)
        {
            // Built before the checks so that an empty list can be passed to
            // RefreshLogFileListView in the null case.
            List<FileProperty> validFileList = new List<FileProperty>();

            if (isCancelled)
            {
                this.DownloadingControlHidden();
                return;
            }

            // If fileList is null or its length is zero.
            if (fileList == null || fileList.Length == 0)
            {
                // Clears the list view before the warning.
                this.Control_LogFileListControl_LogFileList.RefreshLogFileListView(validFileList);

                // When it's attempting to get the list of files for operating downloading or for RAM and SD card selecting,
                if (LogFileListControl.DownloadOperEnum.DownloadBtn == this.Control_LogFileListControl_LogFileList.DownloadOper ||
                    LogFileListControl.DownloadOperEnum.RAMToggleBtn == this.Control_LogFileListControl_LogFileList.DownloadOper ||
                    LogFileListControl.DownloadOperEnum.SDToggleBtn == this.Control_LogFileListControl_LogFileList.DownloadOper)
                {
                    // For these three operations the list stays visible and the page stays locked,
                    // so the user can still choose from it. Other operations hide the list and
                    // unlock the page.
                    this.Control_LogFileListControl_LogFileList.Visibility = Visibility.Visible;
                    this.ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                }

                // When it's attempting to get the list of files for the other operations.
                else
                {
                    this.Control_LogFileListControl_LogFileList.Visibility = Visibility.Hidden;
                    this.ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                    this.DownloadingControlHidden();
                }

                return;
            }

            // Records whether any non-directory file was skipped for its name, so a missing target
            // can be reported as a bad format instead of not found.
            bool isInvalidFileExist = false;

            // From RAM.
            if (this.Control_LogFileListControl_LogFileList.IsRAMSelected)
            {
                // RAM logs are the files whose names begin with "messages", for example "messages"
                // and "messages.old". Directories are skipped without setting the flag.
                for (int n = 0; n < fileList.Length; n++)
                {
                    if (fileList[n].IsDirectory != true)
                    {
                        if (fileList[n].FileName.StartsWith("messages"))
                        {
                            validFileList.Add(fileList[n]);
                        }
                        else
                        {
                            isInvalidFileExist = true;
                        }
                    }
                }
            }

            // From SD card.
            else
            {
                // SD-card logs are the files whose names begin with "MSG"; the other non-directory
                // files only set the flag.
                for (int n = 0; n < fileList.Length; n++)
                {
                    if (fileList[n].IsDirectory != true)
                    {
                        if (fileList[n].FileName.StartsWith("MSG"))
                        {
                            validFileList.Add(fileList[n]);
                        }
                        else
                        {
                            isInvalidFileExist = true;
                        }
                    }
                }
            }

            // The filtered list keeps the server's order, which the Previous/Next steps use as
            // file order.
            ProcessByOper(isInvalidFileExist, validFileList);
        }
        /// <summary>
        /// Acts on the filtered list according to DownloadOper. Download and Reload fetch the
        /// current file if it is listed. Previous and Next move one step through the list (SD) or
        /// swap between the two RAM files. The RAM and SD toggles show the list. Every branch that
        /// stops without fetching shows a warning and unlocks the page.
        /// </summary>
        private void ProcessByOper(bool isInvalidFileExist, List<FileProperty> validFileList)
        {
            // With no file shown yet, the RAM file "messages" becomes the default target for the
            // matching below.
            if (App.Current.DownloadInfo.DownloadedLogFileName.Length == 0)
            {
                App.Current.DownloadInfo.DownloadedLogFileName = "messages";
            }

            #region when attempting to operate downloading
            if (this.Control_LogFileListControl_LogFileList.DownloadOper == LogFileListControl.DownloadOperEnum.DownloadBtn)
            {
                #region Downloading designated log file

                // Looks for the current file name by exact CompareTo equality. The first match
                // starts a data download from the source that the list control selects, and the
                // list is hidden.
                for (int n = 0; n < validFileList.Count; n++)
                {
                    if (validFileList[n].FileName.CompareTo(App.Current.DownloadInfo.DownloadedLogFileName) == 0)
                    {
                        if (this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromCameraSD)
                        {
                            App.Current.DownloadInfo.DownloadFileDataFromSDCard(App.Current.DownloadInfo.DownloadedLogFileName);
                        }
                        else
                        {
                            App.Current.DownloadInfo.DownloadFileDataFromRAM(App.Current.DownloadInfo.DownloadedLogFileName);
                        }

                        this.Control_LogFileListControl_LogFileList.Visibility = Visibility.Hidden;
                        return;
                    }
                }

                // Reached only when no entry matched. The warning is "format invalid" if files
                // were filtered out, otherwise "not found".
                ShowErrorMessage(isInvalidFileExist ? LogMessageBox.MessageCode.Warning_LVFileFormatInvalid : LogMessageBox.MessageCode.Warning_LVFileNotFound);
                this.DownloadingControlHidden();

                #endregion

                return;
            }
            #endregion

            #region when attempting to operate Previous/Next buttons

            else if (this.Control_LogFileListControl_LogFileList.DownloadOper == LogFileListControl.DownloadOperEnum.PreviousFileBtn ||
                     this.Control_LogFileListControl_LogFileList.DownloadOper == LogFileListControl.DownloadOperEnum.NextFileBtn)
            {
                // An index of -1 means the current file is not in the list.
                string newDownloadedFileName = string.Empty;
                int currentDownloadedFileNumber = -1;

                this.Control_LogFileListControl_LogFileList.Visibility = Visibility.Hidden;

                for (int n = 0; n < validFileList.Count; n++)
                {
                    if (validFileList[n].FileName.CompareTo(App.Current.DownloadInfo.DownloadedLogFileName) == 0)
                    {
                        currentDownloadedFileNumber = n;
                        break;
                    }
                }

                // Without the current file there is no position to step from.
                if (currentDownloadedFileNumber == -1)
                {
                    ShowErrorMessage(isInvalidFileExist ? LogMessageBox.MessageCode.Warning_LVFileFormatInvalid : LogMessageBox.MessageCode.Warning_LVFileNotFound);
                    this.DownloadingControlHidden();
                    return;
                }

                #region from SD card
                if (this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromCameraSD)
                {
                    // The step would leave the list. For example, with three SD files at index 0,
                    // Previous stops here, while at index 0 Next loads the entry at index 1.
                    if (LogFileListControl.DownloadOperEnum.PreviousFileBtn == this.Control_LogFileListControl_LogFileList.DownloadOper &&
                        currentDownloadedFileNumber == 0
                        ||
                        LogFileListControl.DownloadOperEnum.NextFileBtn == this.Control_LogFileListControl_LogFileList.DownloadOper &&
                        currentDownloadedFileNumber == (validFileList.Count - 1)
                        )
                    {
                        ShowErrorMessage(isInvalidFileExist ? LogMessageBox.MessageCode.Warning_LVFileFormatInvalid : LogMessageBox.MessageCode.Warning_LVFileNotFound);
                        this.DownloadingControlHidden();
                        return;
                    }

                    if (LogFileListControl.DownloadOperEnum.PreviousFileBtn == this.Control_LogFileListControl_LogFileList.DownloadOper)
                    {
                        newDownloadedFileName = validFileList[currentDownloadedFileNumber - 1].FileName;
                    }
                    else if (LogFileListControl.DownloadOperEnum.NextFileBtn == this.Control_LogFileListControl_LogFileList.DownloadOper)
                    {
                        newDownloadedFileName = validFileList[currentDownloadedFileNumber + 1].FileName;
                    }

                    App.Current.DownloadInfo.DownloadFileDataFromSDCard(newDownloadedFileName);

                    return;
                }
                #endregion

                #region from RAM
                else if (LogDataFromEnum.FromCameraRAM == this.Control_LogFileListControl_LogFileList.LogFileFrom)
                {
                    // RAM holds just two logs, so Previous is valid only from "messages" (loading
                    // "messages.old") and Next only from "messages.old" (loading "messages"). Any
                    // other name is reported as not found.
                    if (LogFileListControl.DownloadOperEnum.PreviousFileBtn == this.Control_LogFileListControl_LogFileList.DownloadOper)
                    {
                        if (0 == App.Current.DownloadInfo.DownloadedLogFileName.CompareTo("messages"))
                        {
                            newDownloadedFileName = "messages.old";
                        }
                        else
                        {
                            ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVFileNotFound);
                            this.DownloadingControlHidden();
                            return;
                        }
                    }

                    else if (LogFileListControl.DownloadOperEnum.NextFileBtn == this.Control_LogFileListControl_LogFileList.DownloadOper)
                    {
                        if (0 == App.Current.DownloadInfo.DownloadedLogFileName.CompareTo("messages.old"))
                        {
                            newDownloadedFileName = "messages";
                        }
                        else
                        {
                            ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVFileNotFound);
                            this.DownloadingControlHidden();
                            return;
                        }
                    }

                    App.Current.DownloadInfo.DownloadFileDataFromRAM(newDownloadedFileName);

                    return;
                }
                #endregion
            }
            #endregion

            #region when attempting to operate Reload button
            else if (this.Control_LogFileListControl_LogFileList.DownloadOper == LogFileListControl.DownloadOperEnum.ReloadFileBtn)
            {

                // Reload fetches the current file again from its source if it is still listed;
                // otherwise it reports the same warnings as Download.
                for (int n = 0; n < validFileList.Count; n++)
                {
                    if (validFileList[n].FileName.CompareTo(App.Current.DownloadInfo.DownloadedLogFileName) == 0)
                    {
                        if (this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromCameraRAM)
                        {
                            App.Current.DownloadInfo.DownloadFileDataFromRAM(App.Current.DownloadInfo.DownloadedLogFileName);
                        }
                        else if (this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromCameraSD)
                        {
                            App.Current.DownloadInfo.DownloadFileDataFromSDCard(App.Current.DownloadInfo.DownloadedLogFileName);
                        }

                        return;
                    }
                }

                ShowErrorMessage(isInvalidFileExist ? LogMessageBox.MessageCode.Warning_LVFileFormatInvalid : LogMessageBox.MessageCode.Warning_LVFileNotFound);
                this.DownloadingControlHidden();

                return;
            }
            #endregion

            #region when attempting to operate SDCard-RAM-Selection button
            else
            {
                #region when attempting to operate RAM-Selection or SDCard-Selection, Listing file name of messages
                // Used for the RAM and SD toggles and any other mode: the filtered list is shown
                // for the user to choose from, with a warning if nothing passed the filter.
                this.Control_LogFileListControl_LogFileList.Visibility = Visibility.Visible;

                this.Control_LogFileListControl_LogFileList.RefreshLogFileListView(validFileList);

                if (validFileList.Count == 0)
                {
                    this.ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Handles downloaded log text. A cancel clears the view and unlocks the page. A connection
        /// failure resets the source selection to the source of the data still shown. Otherwise the
        /// text is parsed into the view, the column sort markers are reset, and an empty result
        /// gets a warning.
        /// </summary>
        private void LogDataDownloadComp(string strLogInfo, LogMessageBox.MessageCode errCode, bool isCancelled)
        {
            if (isCancelled)
            {
                if (this.Control_LogListControl_LogListView.Control_ListView_LogListView.Items.Count != 0)
                {
                    this.Control_LogListControl_LogListView.Control_ListView_LogListView.Items.Clear();
                }
                this.DownloadingControlHidden();
                return;
            }

            if (errCode == LogMessageBox.MessageCode.Error_ConnectingCameraFailed)
            {
                ShowErrorMessage(errCode);
                this.DownloadingControlHidden();

                // Resets the file-list control to the source that the log view still shows. Local
                // data counts as a RAM selection.
                this.Control_LogFileListControl_LogFileList.LogFileFrom = this.Control_LogListControl_LogListView.LogDataFrom;

                if (LogDataFromEnum.FromCameraRAM == this.Control_LogListControl_LogListView.LogDataFrom ||
                    LogDataFromEnum.FromLocal == this.Control_LogListControl_LogListView.LogDataFrom)
                {
                    this.Control_LogFileListControl_LogFileList.IsRAMSelected = true;
                }
                else
                {
                    this.Control_LogFileListControl_LogFileList.IsRAMSelected = false;
                }

                return;
            }

            // The view takes its source before the not-found check, so it reflects the attempted
            // source even when no data arrives.
            this.Control_LogListControl_LogListView.SetDataFrom(this.Control_LogFileListControl_LogFileList.LogFileFrom);

            if (errCode == LogMessageBox.MessageCode.Warning_LVFileNotFound)
            {
                ShowErrorMessage(errCode);
                this.DownloadingControlHidden();
                return;
            }

            this.Control_LogListControl_LogListView.TurnLogDataStringToList(strLogInfo);
            this.Control_LogListControl_LogListView.RefreshLogDataListView();
            // Clearing all three header states drops any sort marking left over from the previous
            // data.
            this.Control_LogListControl_LogListView.CodeColumnHeaderStatus
                = this.Control_LogListControl_LogListView.DateAndTimeColumnHeaderStatus
                = this.Control_LogListControl_LogListView.MessageColumnHeaderStatus = null;
            // Empty text gets a specific warning: the download's format warning if one was given,
            // otherwise the no-logs warning.
            if (strLogInfo.Length == 0)
            {
                if (errCode == LogMessageBox.MessageCode.Warning_LVFileFormatInvalid)
                {
                    ShowErrorMessage(errCode);
                }
                else
                {
                    ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                }
            }

            this.DownloadingControlHidden();
        }

        /// <summary>
        /// Loads a local log file into the view. A read failure stops here, except for a format
        /// warning: in that case whatever data was read is still shown and the warning follows.
        /// Previous/Next are turned off because they work only on camera sources.
        /// </summary>
        private void ReadFileDataFromLocalFile(string fileName)
        {
            LogMessageBox.MessageCode MessageCode = LogMessageBox.MessageCode.None;
            string fileData = string.Empty;

            bool ret = this.fileInfoMgm.ReadLogFile(fileName, ref fileData, ref MessageCode);

            if (ret == false && MessageCode != LogMessageBox.MessageCode.Warning_LVFileFormatInvalid)
            {
                ShowErrorMessage(MessageCode);
                return;
            }

            this.Control_Button_PreFile.IsEnabled = false;
            this.Control_Button_NextFile.IsEnabled = false;

            this.Control_LogListControl_LogListView.ShowingLogFileName = fileName;
            this.Control_LogListControl_LogListView.SetDataFrom(LogDataFromEnum.FromLocal);
            this.Control_LogListControl_LogListView.TurnLogDataStringToList(fileData);
            this.Control_LogListControl_LogListView.RefreshLogDataListView();
            this.Control_LogListControl_LogListView.CodeColumnHeaderStatus
                = this.Control_LogListControl_LogListView.DateAndTimeColumnHeaderStatus
                = this.Control_LogListControl_LogListView.MessageColumnHeaderStatus = null;

            if (MessageCode == LogMessageBox.MessageCode.Warning_LVFileFormatInvalid)
            {
                ShowErrorMessage(MessageCode);
            }
        }

        /// <summary>
        /// Queues a repaint through the timer, then shows the message box through the app's shared
        /// message box.
        /// </summary>
        private void ShowErrorMessage(LogMessageBox.MessageCode msgCode)
        {
            this.ShowErrorMessageTimer.Tag = msgCode;
            this.ShowErrorMessageTimer.Start();

            LogMessageBox.ShowMessage(App.Current.MsgBoxEx, msgCode);
        }
        /// <summary>
        /// Stops the timer so it ticks once per ShowErrorMessage call, then invalidates the page
        /// and its main child controls so they are redrawn after the message box.
        /// </summary>
        private void ShowErrorMessageTimerEvent(object sender, EventArgs e)
        {
            this.ShowErrorMessageTimer.Stop();
            this.InvalidateVisual();
            this.Control_DownloadProcess_Progress.InvalidateVisual();
            this.Control_Grid_PageDisable.InvalidateVisual();

            this.Control_LogFileListControl_LogFileList.InvalidateVisual();
            this.Control_LogListControl_LogListView.InvalidateVisual();
            this.Control_FilterControl_Filter.InvalidateVisual();
            this.Control_SearchControl_Search.InvalidateVisual();
        }

        /// <summary>
        /// Maps a network exception to a message code and shuts the app down with it. The one
        /// exception is an authentication failure during Download: then it opens the login control
        /// instead and returns.
        /// </summary>
        private void NetworkExcept(Exception exception)
        {
            #region default
            // Used when the exception is not a WebException or matches no case below.
            LogMessageBox.MessageCode errorCode = LogMessageBox.MessageCode.Error_Connection;
            #endregion

            #region when exception is HTTP status code
            if (exception is System.Net.WebException)
            {
                #region when network is connected
                if (((System.Net.WebException)exception).Response is System.Net.HttpWebResponse)
                {
                    #region when HTTP status code is 401 "Unauthorized" or 407 "ProxyAuthenticationRequired"
                    switch (((System.Net.HttpWebResponse)((System.Net.WebException)exception).Response).StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
                            // Only the Download operation gives the user a chance to log in again.
                            // The page grid stays disabled until LoginWindowClosed accepts a
                            // login. For other operations an authentication failure is reported as
                            // a changed password.
                            if (this.Control_LogFileListControl_LogFileList.DownloadOper == LogFileListControl.DownloadOperEnum.DownloadBtn)
                            {
                                ShowErrorMessage(LogMessageBox.MessageCode.Warning_CameraAuthentication);

                                this.Control_Grid_Page.IsEnabled = false;

                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.Control_UserControl_LoginControl.Open(true);
                                }));

                                return;
                            }
                            else
                            {
                                errorCode = LogMessageBox.MessageCode.Warning_PasswordChanged;
                            }

                            break;

                        case System.Net.HttpStatusCode.Forbidden:

                            errorCode = LogMessageBox.MessageCode.Warning_InsifficientPrivilege;

                            break;
                    }
                    #endregion
                }
                #endregion

                #region when timeout occur
                // Checked after the status switch, so a timeout overrides any code set there.
                if (((System.Net.WebException)exception).Status == System.Net.WebExceptionStatus.Timeout)
                {
                    errorCode = LogMessageBox.MessageCode.Warning_UrgedRestart;
                }
                #endregion
            }
            #endregion

            App.Current.ShowMessageAndShutdown(errorCode);
        }

        /// <summary>
        /// Ends the locked state set by DownloadingGUIStatus and re-enables the page commands.
        /// Previous/Next are enabled by the data source of the view: always for SD; for RAM only
        /// when the file is one of the two RAM logs or no name is set; never for local data.
        /// </summary>
        private void DownloadingControlHidden()
        {
            // The first download completed after a login passes the new connection data to
            // SetConnectionData and drops it.
            if (this.connectionDataForReconnect != null)
            {
                this.connectionDataForReconnect.SetConnectionData();
                this.connectionDataForReconnect = null;
            }

            this.Control_DownloadProcess_Progress.Visibility = Visibility.Hidden;
            this.Control_Grid_PageDisable.Visibility = Visibility.Hidden;

            this.Control_Button_Download.IsEnabled = true;
            this.Control_Button_Reload.IsEnabled = true;
            this.Control_Button_Open.IsEnabled = true;
            this.Control_Button_Save.IsEnabled = true;

            this.Control_LogListControl_LogListView.IsEnabled = true;
            this.Control_SearchControl_Search.IsEnabled = true;
            this.Control_FilterControl_Filter.IsEnabled = true;

            if (LogDataFromEnum.FromCameraSD == this.Control_LogListControl_LogListView.LogDataFrom)
            {
                this.Control_Button_PreFile.IsEnabled = true;
                this.Control_Button_NextFile.IsEnabled = true;
            }
            else if (LogDataFromEnum.FromCameraRAM == this.Control_LogListControl_LogListView.LogDataFrom)
            {
                string ramLogFileName = App.Current.DownloadInfo.DownloadedLogFileName;

                if (ramLogFileName.Length != 0)
                {
                    if (0 == ramLogFileName.CompareTo("messages.old") || 0 == ramLogFileName.CompareTo("messages"))
                    {
                        this.Control_Button_PreFile.IsEnabled = true;
                        this.Control_Button_NextFile.IsEnabled = true;
                    }
                    else
                    {
                        this.Control_Button_PreFile.IsEnabled = false;
                        this.Control_Button_NextFile.IsEnabled = false;
                    }
                }
                else
                {
                    this.Control_Button_PreFile.IsEnabled = true;
                    this.Control_Button_NextFile.IsEnabled = true;
                }
            }
            else
            {
                this.Control_Button_PreFile.IsEnabled = false;
                this.Control_Button_NextFile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Requests a file list; ProcessByOper then downloads the current file or "messages" if no
        /// file is set. Local data uses the RAM list, so Download after opening a file returns to
        /// the camera.
        /// </summary>
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            this.Control_LogFileListControl_LogFileList.DownloadOper = LogFileListControl.DownloadOperEnum.DownloadBtn;

            if (LogDataFromEnum.FromCameraRAM == this.Control_LogFileListControl_LogFileList.LogFileFrom
                ||
                this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromLocal)
            {
                App.Current.DownloadInfo.DownloadFileListFromRAM();
            }
            else if (this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromCameraSD)
            {
                App.Current.DownloadInfo.DownloadFileListFromSDCard();
            }
        }

        /// <summary>
        /// For local data the saved path is reread directly. For camera data the file list is
        /// fetched again so ProcessByOper can check that the file still exists before fetching it.
        /// </summary>
        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            if (this.Control_LogListControl_LogListView.LogDataFrom == LogDataFromEnum.FromLocal)
            {
                ReadFileDataFromLocalFile(this.logFileName);
                return;
            }

            this.Control_LogFileListControl_LogFileList.DownloadOper = LogFileListControl.DownloadOperEnum.ReloadFileBtn;

            if (LogDataFromEnum.FromCameraRAM == this.Control_LogFileListControl_LogFileList.LogFileFrom)
            {
                App.Current.DownloadInfo.DownloadFileListFromRAM();
            }
            else if (this.Control_LogFileListControl_LogFileList.LogFileFrom == LogDataFromEnum.FromCameraSD)
            {
                App.Current.DownloadInfo.DownloadFileListFromSDCard();
            }
        }

        /// <summary>
        /// Lets the user pick a local log file and loads it. FileDialog_FileOk rejects names that
        /// are too long. On any exception, visible windows owned by the main window are closed
        /// before the error is shown.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog FileDialog = new OpenFileDialog();
                FileDialog.Filter = this.FindResource("String_FileOpenAndSaveDialog_Filter").ToString();
                FileDialog.FileOk += new CancelEventHandler(FileDialog_FileOk);

                if (FileDialog.ShowDialog().Value)
                {
                    this.logFileName = FileDialog.FileName;
                    ReadFileDataFromLocalFile(this.logFileName);
                }
            }
            catch
            {
                // EnumerateWindowsForFileDialogError posts WM_CLOSE to the first visible window
                // whose parent is the main window's ancestor.
                EnumWindows(new EnumerateWindowsCallback(this.EnumerateWindowsForFileDialogError), 0);

                ShowErrorMessage(LogMessageBox.MessageCode.Error_LVFileOpenFailed);
            }
        }

        /// <summary>
        /// Only the file list is requested here; the file that comes before or after the current
        /// one is chosen in ProcessByOper once the list arrives.
        /// </summary>
        private void PreviousFile_Click(object sender, RoutedEventArgs e)
        {
            this.Control_LogFileListControl_LogFileList.DownloadOper = LogFileListControl.DownloadOperEnum.PreviousFileBtn;

            if (LogDataFromEnum.FromCameraRAM == this.Control_LogFileListControl_LogFileList.LogFileFrom)
            {
                App.Current.DownloadInfo.DownloadFileListFromRAM();
            }
            else if (LogDataFromEnum.FromCameraSD == this.Control_LogFileListControl_LogFileList.LogFileFrom)
            {
                App.Current.DownloadInfo.DownloadFileListFromSDCard();
            }
        }

        private void NextFile_Click(object sender, RoutedEventArgs e)
        {
            this.Control_LogFileListControl_LogFileList.DownloadOper = LogFileListControl.DownloadOperEnum.NextFileBtn;

            if (LogDataFromEnum.FromCameraRAM == this.Control_LogFileListControl_LogFileList.LogFileFrom)
            {
                App.Current.DownloadInfo.DownloadFileListFromRAM();
            }
            else if (LogDataFromEnum.FromCameraSD == this.Control_LogFileListControl_LogFileList.LogFileFrom)
            {
                App.Current.DownloadInfo.DownloadFileListFromSDCard();
            }
        }

        /// <summary>
        /// Writes the current view as UTF-8 text to a file the user picks. An empty view gets a
        /// warning. If TurnListToStrForSave fails, the method returns without a message.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (0 == this.Control_LogListControl_LogListView.Control_ListView_LogListView.Items.Count)
            {
                ShowErrorMessage(LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                return;
            }

            string logInfo = string.Empty;
            bool ret = this.Control_LogListControl_LogListView.TurnListToStrForSave(ref logInfo);

            if (ret == false)
            {
                return;
            }

            string saveFileName = string.Empty;
            SaveFileDialog FileDialog = null;
            FileStream fs = null;
            byte[] myByteArray;

            try
            {
                FileDialog = new SaveFileDialog();
                FileDialog.Filter = this.FindResource("String_FileOpenAndSaveDialog_Filter").ToString();
                FileDialog.FileOk += new CancelEventHandler(FileDialog_FileOk);

                if (!FileDialog.ShowDialog().Value)
                {
                    return;
                }

                saveFileName = FileDialog.FileName;

                // IsValidFolder refuses targets under the system folders it checks.
                if (!this.IsValidFolder(saveFileName))
                {
                    ShowErrorMessage(LogMessageBox.MessageCode.Error_LVSaveFileFailed);
                    return;
                }

                // Encoding.GetBytes writes no byte-order mark, so the file holds the plain UTF-8
                // bytes.
                myByteArray = UTF8Encoding.UTF8.GetBytes(logInfo);

                // FileMode.Create replaces any existing file with the same name.
                fs = new FileStream(saveFileName, FileMode.Create, FileAccess.Write);
                fs.Write(myByteArray, 0, myByteArray.Length);
                fs.Close();
            }
            catch
            {
                EnumWindows(new EnumerateWindowsCallback(this.EnumerateWindowsForFileDialogError), 0);

                // A stream that was opened is closed, and the partly written file is deleted so a
                // failed save leaves no file behind.
                if (fs != null)
                {
                    try
                    {
                        fs.Close();
                        fs = null;
                    }
                    catch
                    {
                        fs.SetLength(0);
                        fs.Close();
                        fs = null;
                    }

                    if (File.Exists(saveFileName))
                    {
                        File.Delete(saveFileName);
                    }
                }

                ShowErrorMessage(LogMessageBox.MessageCode.Error_LVSaveFileFailed);
            }
        }


        /// <summary>
        /// Shared FileOk check for both dialogs. A chosen name of MAX_PATH or more characters shows
        /// the matching open or save error, and e.Cancel keeps the dialog open.
        /// </summary>
        private void FileDialog_FileOk(object sender, CancelEventArgs e)
        {
            // Check pathname length.
            FileDialog dialog = sender as FileDialog;

            if (dialog != null && dialog.FileName.Length >= MAX_PATH)
            {
                if (sender is OpenFileDialog)
                {
                    this.ShowErrorMessage(LogMessageBox.MessageCode.Error_LVFileOpenFailed);
                }
                else if (sender is SaveFileDialog)
                {
                    this.ShowErrorMessage(LogMessageBox.MessageCode.Error_LVSaveFileFailed);
                }

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Win32 imports used to find and close dialogs owned by the main window after a
        /// file-dialog failure.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern int EnumWindows(EnumerateWindowsCallback lpEnumFunc, int lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern int IsWindowVisible(IntPtr hWnd);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetAncestor(IntPtr hwnd, int flags);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetParent(IntPtr hwnd);

        /// <summary>
        /// EnumWindows callback. It compares each visible top-level window's parent with the main
        /// window's ancestor (flag 2) and posts WM_CLOSE to the first match. Returning 0 ends the
        /// enumeration there; returning 1 continues it.
        /// </summary>
        private int EnumerateWindowsForFileDialogError(IntPtr hwnd, int lParam)
        {
            if (IsWindowVisible(hwnd) != 0)
            {
                IntPtr ancestorWindow = GetAncestor(new WindowInteropHelper(App.Current.MainWindow).Handle, 2);

                if (GetParent(hwnd) == ancestorWindow)
                {
                    PostMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    return 0;
                }
            }

            return 1;
        }

        private delegate int EnumerateWindowsCallback(IntPtr hWnd, int lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Win32 message that asks a window to close.
        /// </summary>
        const int WM_CLOSE = 16;

        // [Define Logic]
        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        /// <summary>
        /// Is valid folder
        /// </summary>
        /// <param name="saveFileName">Save file name</param>
        private bool IsValidFolder(string saveFileName)
        {
            // The trailing 0 ends the while loop, so the list must keep it as the last item.
            int[] Csidl = new int[] { CSIDL_PROGRAM_FILES, CSIDL_WINDOWS, CSIDL_COMMON_APPDATA, 0 };
            StringBuilder Buffer = new StringBuilder(MAX_PATH);
            int i = 0;

            while (Csidl[i] != 0)
            {
                // A folder ID that cannot be resolved is skipped and does not block saving.
                if (SHGetFolderPath(IntPtr.Zero, Csidl[i], IntPtr.Zero, 0, Buffer) != S_OK)
                {
                    i++;
                    continue;
                }
                // Compares the start of the path, ignoring case, against the folder plus a
                // backslash. For "C:\Windows" the path "c:\windows\a.txt" matches its first 11
                // characters and is refused, while "C:\WindowsLogs\a.txt" is not.
                if (string.Compare(saveFileName, 0, Buffer.ToString() + @"\", 0, Buffer.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
                // A Program Files path such as "C:\Program Files (x86)" also refuses "C:\Program
                // Files\" by cutting the 6-character suffix.
                if (Csidl[i] == CSIDL_PROGRAM_FILES &&
                    Buffer.Length >= X86_LEN &&
                    string.Compare(Buffer.ToString().Substring(Buffer.Length - X86_LEN, X86_LEN), STR_X86) == 0)
                {
                    string WithoutX86 = Buffer.ToString().Substring(0, Buffer.Length - X86_LEN);
                    if (string.Compare(saveFileName, 0, WithoutX86 + @"\", 0, WithoutX86.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return false;
                    }
                }
                // A common data path such as "C:\ProgramData" also refuses "C:\Documents and
                // Settings\All Users\Application Data\", built from the first 3 characters as the
                // drive.
                if (Csidl[i] == CSIDL_COMMON_APPDATA)
                {
                    string AliasNameCommonAppData = Buffer.ToString();

                    if (string.Compare(Buffer.ToString().Substring(Buffer.Length - PROGRAM_DATA_LEN, PROGRAM_DATA_LEN), STR_PROGRAM_DATA) == 0)
                    {
                        string Drive = AliasNameCommonAppData.Substring(0, DRIVE_LEN);
                        AliasNameCommonAppData = Drive + STR_APP_DATA;

                        if (string.Compare(saveFileName, 0, AliasNameCommonAppData + @"\", 0, AliasNameCommonAppData.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return false;
                        }
                    }
                }

                i++;
            }

            return true;
        }

        #endregion
        #region processing methods

        /// <summary>
        /// Called when the login control closes. On OK it checks the proxy port, builds new
        /// connection data, replaces the shared download manager, rewires the page to it and
        /// requests the RAM file list. On cancel it passes the host and user names with empty
        /// passwords to SetConnectionData, then shuts down with a restart message.
        /// </summary>
        private void LoginWindowClosed(bool isOK)
        {
            if (isOK)
            {
                if (this.Control_UserControl_LoginControl.IsProxyAuthVersion)
                {
                    int portNumber = 0;
                    // The proxy port must parse as an integer from 1 to 65535 (0xFFFF); for
                    // example "0", "70000" or "abc" shows a warning and opens the login again.
                    if (false == int.TryParse(this.Control_UserControl_LoginControl.PortNumber, out portNumber)
                        ||
                        0 >= portNumber || 0xFFFF < portNumber)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LogMessageBox.ShowMessage(App.Current.MsgBoxEx,
                                LogMessageBox.MessageCode.Warning_CouldNotConnect);
                        }));

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Control_UserControl_LoginControl.Open();
                        }));

                        return;
                    }
                }

                // connect network
                this.connectionDataForReconnect = new ConnectionData
                {
                    HostName = this.Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                    ConnectType = this.Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.HTTPS : ConnectionData.ConnectionType.HTTP,
                    UserName = this.Control_UserControl_LoginControl.UserName,
                    Password = this.Control_UserControl_LoginControl.Password,
                    ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = this.Control_UserControl_LoginControl.ProxyPassword
                };

                // The window title gets the host name. HostName joins host and port, so "cam" with
                // port "8080" becomes "cam:8080", and an empty port leaves just "cam".
                App.Current.MainWindow.Title = App.Current.MsgBoxEx.Caption + " - " + this.connectionDataForReconnect.HostNameForWindowTitle;
                // The cancel handler is removed while App.Current.DownloadInfo still refers to the
                // old manager, since the delegate must target that instance to be removed.
                this.Control_DownloadProcess_Progress.DownloadCancelledEvent -= new DownloadProcess.DownloadCancelledEventHandler(App.Current.DownloadInfo.DownloadStop);
                App.Current.DownloadInfo = new DownloadInfoManagement(this.connectionDataForReconnect);

                // Same event wiring as AddEvent, now on the new manager.
                App.Current.DownloadInfo.LogFileDataGet.FileDataGetProgressChanged += new FileDataGet.FileDataGetProgressChangedDelegate(this.Control_DownloadProcess_Progress.ProgressChanged);

                App.Current.DownloadInfo.DownloadingEvent += new DownloadInfoManagement.DownloadingEventHandler(this.DownloadingGUIStatus);
                App.Current.DownloadInfo.LogFileListDownloadCompletedEvent += new DownloadInfoManagement.LogFileListDownloadCompletedHandler(this.LogFileListDownloadComp);
                App.Current.DownloadInfo.LogDataDownloadCompletedEvent += new DownloadInfoManagement.LogDataDownloadCompletedHandler(this.LogDataDownloadComp);

                App.Current.DownloadInfo.DownloadingExcept += new Selnevel.Common.NetWork.HttpProtocol.ExceptionDelegate(this.NetworkExcept);
                this.Control_DownloadProcess_Progress.DownloadCancelledEvent += new DownloadProcess.DownloadCancelledEventHandler(App.Current.DownloadInfo.DownloadStop);

                // enable setting enable/disable Control of self-window
                this.Control_Grid_Page.IsEnabled = true;

                // Downloading log file list..
                App.Current.DownloadInfo.DownloadFileListFromRAM();
            }
            else
            {
                // The cancel path stores the entered host, user and proxy names with both
                // passwords cleared.
                ConnectionData connectionData = new ConnectionData
                {
                    HostName = this.Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                    ConnectType = this.Control_UserControl_LoginControl.IsUseSSL ? ConnectionData.ConnectionType.HTTPS : ConnectionData.ConnectionType.HTTP,
                    UserName = string.IsNullOrEmpty(this.Control_UserControl_LoginControl.UserName) ? string.Empty : this.Control_UserControl_LoginControl.UserName,
                    Password = string.Empty,
                    ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = string.Empty,
                    CamType = ConnectionData.CameraType.IP4000j
                };

                connectionData.SetConnectionData();

                // link to end page
                App.Current.ShowMessageAndShutdown(LogMessageBox.MessageCode.Warning_UrgedRestart);
            }
        }
        #endregion

    }
}
