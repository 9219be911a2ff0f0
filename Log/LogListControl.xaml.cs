/*
 * Shows log entries in a list view and lets the user filter, search, sort, copy and save them. The
 * entries come from a downloaded log or a local log file. TurnLogDataStringToList parses text into
 * logDataListFromFileOrCamera. RefreshLogDataListView then copies each entry that passes
 * filterInfo into logDataListWithCondition and adds a display row, with placeholders for a missing
 * code or time. Row i of the list view and index i of logDataListWithCondition refer to the same
 * entry, and Search, copy and save rely on that. Column header clicks sort or reverse both lists
 * together and then redraw the rows.
 */
namespace Selnevel.AdminTool.Log {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Selnevel.Common.Tools;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for LogListControl.xaml
    /// </summary>
    public partial class LogListControl : UserControl {
        /// <summary>
        /// Raised at the end of every RefreshLogDataListView, after the rows have been rebuilt;
        /// handlers get no arguments.
        /// </summary>
        public event SearchUpAndDownDisabledHandler SearchUpAndDownDisabledEvent;
        public delegate void SearchUpAndDownDisabledHandler();

        /// <summary>
        /// Upper limit in characters for the text Copy_Click puts on the clipboard; 2097152 is 2 *
        /// 1024 * 1024. A larger selection shows a warning and copies nothing.
        /// </summary>
        private const int COPY_STR_LEN_MAX = 2097152; // 2M

        /// <summary>
        /// Shown in place of an empty log code, and only while the show-all check box is checked.
        /// </summary>
        private const string ERR_CODE_STR = "----";
        /// <summary>
        /// Shown in place of an empty date, or of one that LogUtility.IsCorrectTimeFormat rejects.
        /// </summary>
        private const string ERR_DATETIME_STR = "---------------";

        /// <summary>
        /// Label text that SetDataFrom shows when the source is a local file, so it must be set
        /// before calling SetDataFrom.
        /// </summary>
        public string ShowingLogFileName = string.Empty;
        /// <summary>
        /// Chooses the parser in TurnLogDataStringToList. FromLocal uses the local-file parser; any
        /// other value uses the downloaded-line parser and reverses the list.
        /// </summary>
        public LogDataFromEnum LogDataFrom;
        /// <summary>
        /// Entries that passed the filter, in display order. RefreshLogDataListView rebuilds it and
        /// sorting reorders it.
        /// </summary>
        private List<LogData> logDataListWithCondition;
        /// <summary>
        /// Every entry parsed from the last text passed to TurnLogDataStringToList, before
        /// filtering.
        /// </summary>
        private List<LogData> logDataListFromFileOrCamera;
        private FilterInfo filterInfo;
        /// <summary>
        /// Backing field of CodeColumnHeaderStatus; assigning this public field directly skips the
        /// header style update. null means unsorted, true the first sort, false reversed.
        /// </summary>
        public Nullable<bool> codeColumnHeaderStatus = null;
        private Nullable<bool> dateAndTimeColumnHeaderStatus = null;
        public Nullable<bool> messageColumnHeaderStatus = null;

        private string getFrom = string.Empty;

        #region private method before
        /// <summary>
        /// Starts with empty lists and a default FilterInfo, so a refresh before any data is loaded
        /// shows no rows.
        /// </summary>
        public LogListControl() {
            InitializeComponent();
            logDataListWithCondition = new List<LogData>();
            logDataListFromFileOrCamera = new List<LogData>();
            filterInfo = new FilterInfo();
        }
        #endregion

        #region Events
        /// <summary>
        /// Unsubscribes itself first, so the registry read runs only on the first Loaded event. A
        /// stored 0 checks the show-all box and any other value clears it. When the key holds
        /// nothing, the box keeps its XAML state. Copy starts disabled because nothing is selected
        /// yet.
        /// </summary>
        private void LogListControl_Loaded(object sender, RoutedEventArgs e) {
            this.Loaded -= new RoutedEventHandler(LogListControl_Loaded);

            string registryKey = string.Empty;
            registryKey = this.FindResource("Other_RegistryKey").ToString();
            object showInternalLogSettingInRegistry = RegistryControlForVBAdminTools.ReadRegistryValue(registryKey);
            if (showInternalLogSettingInRegistry != null) {
                if ((int)showInternalLogSettingInRegistry == 0) {
                    Control_CheckBox_ShowAllLogs.IsChecked = true;
                } else {
                    Control_CheckBox_ShowAllLogs.IsChecked = false;
                }
            }

            Control_Label_DataGetFrom.Content = this.FindResource("Other_DownLoadTitleRAM").ToString();

            Control_Button_Copy.IsEnabled = false;
        }

        /// <summary>
        /// The length check runs on the fully built string, so an oversized selection is still
        /// assembled before it is rejected.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e) {
            string copyStr = string.Empty;
            TurnSelectedItemsToStrForCopy(ref copyStr);
            if (copyStr.Length > COPY_STR_LEN_MAX) {
                LogMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, LogMessageBox.MessageCode.Warning_LVTooLargerData);
                return;
            }
            Clipboard.SetText(copyStr);
        }

        /// <summary>
        /// Builds one line per selected row: code, level, date and message separated by tabs.
        /// Values come from logDataListWithCondition, not from the display rows. An empty code or
        /// bad date is therefore copied as stored, not as the dash placeholder.
        /// </summary>
        private void TurnSelectedItemsToStrForCopy(ref string strSelectItems) {
            List<int> selectedIndexList = new List<int>();
            StringBuilder selectedLogStr = new StringBuilder();
            GetSelectedItemsIndexForCopy(ref selectedIndexList);
            for (int i = 0; i < selectedIndexList.Count; i++) {
                selectedLogStr.Append(logDataListWithCondition[selectedIndexList[i]].LogCode);
                selectedLogStr.Append("\t");
                selectedLogStr.Append(logDataListWithCondition[selectedIndexList[i]].LogLevel);
                selectedLogStr.Append("\t");
                selectedLogStr.Append(logDataListWithCondition[selectedIndexList[i]].LogDateAndTime);
                selectedLogStr.Append("\t");
                selectedLogStr.Append(logDataListWithCondition[selectedIndexList[i]].LogMessage);
                selectedLogStr.Append(Environment.NewLine);
            }
            strSelectItems = selectedLogStr.ToString();
        }

        /// <summary>
        /// Walks the rows in display order and tests each against SelectedItems. Copied lines
        /// therefore follow list order, not click order: selecting row 4 and then row 1 yields
        /// indexes 1, 4.
        /// </summary>
        private void GetSelectedItemsIndexForCopy(ref List<int> indexList) {
            for (int i = 0; i < Control_ListView_LogListView.Items.Count; i++) {
                if (Control_ListView_LogListView.SelectedItems.Contains(Control_ListView_LogListView.Items[i])) {
                    indexList.Add(i);
                }
            }
        }

        private void Select_All_Click(object sender, RoutedEventArgs e) {
            Control_ListView_LogListView.SelectAll();
        }

        private void ShowAllLogs_Click(object sender, RoutedEventArgs e) {
            // Check whether Show All Logs check box is checked and set registry info.
            int isShowAllLogsOfRegistryValue = Control_CheckBox_ShowAllLogs.IsChecked.Value ? 0 : 1;
            // The stored value is the inverse of the check box: checked writes 0 and unchecked
            // writes 1, matching the read in LogListControl_Loaded. The list is then rebuilt, so
            // entries with an empty code appear or disappear at once.
            RegistryControlForVBAdminTools.WriteRegistryValue(
                this.FindResource("Other_RegistryKey").ToString(),
                isShowAllLogsOfRegistryValue,
                RegistryValueKind.DWord);

            // Rebuilding the rows drops the selection, so copy is disabled again.
            RefreshLogDataListView();
            Control_Button_Copy.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds logDataListWithCondition and the rows from logDataListFromFileOrCamera using
        /// filterInfo. An entry with an empty code is skipped in both unless show-all is checked,
        /// which keeps them aligned index for index. The stored entry keeps its raw values. The row
        /// gets a new LogData with placeholders and the icon template looked up from
        /// IconResourceName.
        /// </summary>
        public void RefreshLogDataListView() {
            if (Control_ListView_LogListView.Items.Count != 0) {
                Control_ListView_LogListView.Items.Clear();
            }

            if (logDataListWithCondition.Count != 0) {
                logDataListWithCondition.Clear();
            }

            string code, dateTime;
            bool isInFilter = false;
            for (int i = 0; i < logDataListFromFileOrCamera.Count; i++) {
                isInFilter = filterInfo.IsInFilter(logDataListFromFileOrCamera[i]);
                if (isInFilter) {
                    if (logDataListFromFileOrCamera[i].LogCode.Length == 0) {
                        if (!Control_CheckBox_ShowAllLogs.IsChecked.Value) {
                            continue;
                        }
                        code = ERR_CODE_STR;
                    } else {
                        code = logDataListFromFileOrCamera[i].LogCode;
                    }

                    if (logDataListFromFileOrCamera[i].LogDateAndTime.Length == 0) {
                        dateTime = ERR_DATETIME_STR;
                    } else {
                        string tmpDate = logDataListFromFileOrCamera[i].LogDateAndTime;
                        // IsCorrectTimeFormat may rewrite tmpDate through ref; the rewritten text
                        // is shown only when the check passes.
                        bool isDateTime = LogUtility.IsCorrectTimeFormat(ref tmpDate);
                        if (isDateTime) {
                            dateTime = tmpDate;
                        } else {
                            dateTime = ERR_DATETIME_STR;
                        }
                    }

                    LogData addData = new LogData();
                    addData.LogCode = code;
                    if (!string.IsNullOrEmpty(logDataListFromFileOrCamera[i].IconResourceName)) {
                        // FindResource throws when no resource has this key.
                        addData.IconResource = (DataTemplate)this.FindResource(logDataListFromFileOrCamera[i].IconResourceName);
                    }
                    addData.LogLevel = logDataListFromFileOrCamera[i].LogLevel;
                    addData.LogDateAndTime = dateTime;
                    addData.LogMessage = logDataListFromFileOrCamera[i].LogMessage;
                    // The source entry is stored, not addData, so copy, save and search work on
                    // raw values while the row shows the placeholders.
                    logDataListWithCondition.Add(logDataListFromFileOrCamera[i]);

                    Control_ListView_LogListView.Items.Add(addData);
                }
            }

            // Scroll to the top of all Log info.
            if (Control_ListView_LogListView.Items.Count != 0) {
                Control_ListView_LogListView.ScrollIntoView(Control_ListView_LogListView.Items[0]);
            }

            if (SearchUpAndDownDisabledEvent != null) {
                SearchUpAndDownDisabledEvent();
            }
        }

        /// <summary>
        /// Replaces logDataListFromFileOrCamera with one entry per non-empty line of logInfo and
        /// clears the rows. It does not rebuild them, so the result appears only once
        /// RefreshLogDataListView runs. Null or empty input leaves the source list empty. For a
        /// local file, the first line that fails to parse empties the list, shows the parser's
        /// message and stops reading, so no partial file is kept.
        /// </summary>
        public void TurnLogDataStringToList(string logInfo) {
            string tmpStr = string.Empty;
            LogMessageBox.MessageCode errMsgCode = LogMessageBox.MessageCode.None;
            if (logDataListFromFileOrCamera.Count != 0) {
                logDataListFromFileOrCamera.Clear();
            }
            if (Control_ListView_LogListView.Items.Count != 0) {
                Control_ListView_LogListView.Items.Clear();
            }
            if (logInfo != null && logInfo.Length != 0) {
                using (StringReader sr = new StringReader(logInfo)) {
                    try {
                        while ((tmpStr = sr.ReadLine()) != null) {
                            // ReadLine result must not be empty.
                            if (tmpStr.Length != 0) {
                                LogData logData = new LogData();
                                if (LogDataFrom != LogDataFromEnum.FromLocal) {
                                    // If from camera.
                                    logData.ProcessDownloadedLogDataLine(tmpStr);
                                } else {
                                    // If from local file.
                                    bool isSucceed = logData.ProcessLocalFileLogDataLine(tmpStr, ref errMsgCode);
                                    if (!isSucceed) {
                                        if (logDataListFromFileOrCamera.Count != 0) {
                                            logDataListFromFileOrCamera.Clear();
                                        }
                                        LogMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, errMsgCode);
                                        break;
                                    }
                                }
                                logDataListFromFileOrCamera.Add(logData);
                            }
                        }

                        // Newer Log shows first.
                        if (LogDataFrom != LogDataFromEnum.FromLocal) {
                            // The reversal applies only to downloaded data; entries from a local
                            // file keep their file order.
                            logDataListFromFileOrCamera.Reverse();
                        }
                    } catch (Exception ex) {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the source kind and sets the label: fixed resource titles for RAM and SD,
        /// otherwise ShowingLogFileName. The text is then measured in the label's font. When it is
        /// at least as wide as the label, right-to-left flow aligns it to the right edge, so the
        /// end of a long name stays visible.
        /// </summary>
        public void SetDataFrom(LogDataFromEnum eGetFrom) {
            LogDataFrom = eGetFrom;

            if (eGetFrom == LogDataFromEnum.FromCameraRAM) {
                Control_Label_DataGetFrom.Content = this.FindResource("Other_DownLoadTitleRAM").ToString();
            } else if (eGetFrom == LogDataFromEnum.FromCameraSD) {
                Control_Label_DataGetFrom.Content = this.FindResource("Other_DownLoadTitleSD").ToString();
            } else {
                Control_Label_DataGetFrom.Content = ShowingLogFileName;
            }

            FormattedText ft = new FormattedText(
                Control_Label_DataGetFrom.Content.ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection.RightToLeft,
                new Typeface(Control_Label_DataGetFrom.FontFamily.ToString()),
                Control_Label_DataGetFrom.FontSize,
                null);
            if (ft.Width >= Control_Label_DataGetFrom.Width) {
                Control_Label_DataGetFrom.FlowDirection = FlowDirection.RightToLeft;
            } else {
                Control_Label_DataGetFrom.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// With no parsed entries this only warns and keeps the old filter. Otherwise the new
        /// filter is kept for later refreshes, such as the show-all toggle.
        /// </summary>
        public void Filter(FilterInfo filterInfo) {
            if (logDataListFromFileOrCamera.Count == 0) {
                LogMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                return;
            }

            this.filterInfo = filterInfo;
            RefreshLogDataListView();

            Control_Button_Copy.IsEnabled = false;
        }

        /// <summary>
        /// Search
        /// </summary>
        /// <returns>true:search succeed</returns>
        public bool Search(bool isUpToDown, SearchInfo search) {
            // Searches from the row after the selection toward the end, or from the row before it
            // toward the start when isUpToDown is false, and then wraps around. Example with 5
            // rows and row 2 selected: downward checks 3, 4, 0, 1, 2, and upward checks 1, 0, 4,
            // 3, 2. The first match becomes the selection.
            bool result = false;
            if (Control_ListView_LogListView.Items.Count == 0) {
                LogMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                return false;
            }

            // This is -1 when nothing is selected. A downward search then scans 0 to the end, and
            // its wrap loop is empty.
            int startIndex = Control_ListView_LogListView.SelectedIndex;
            if (isUpToDown) {
                for (int i = (startIndex + 1); i < logDataListWithCondition.Count; i++) {
                    result = search.IsSucceedSearchInLog(logDataListWithCondition[i]);
                    if (result) {
                        Control_ListView_LogListView.SelectedIndex = i;
                        return true;
                    }
                }
                // Turn back to the beginning from end and search until the selected data.
                for (int i = 0; i < (startIndex + 1); i++) {
                    result = search.IsSucceedSearchInLog(logDataListWithCondition[i]);
                    if (result) {
                        Control_ListView_LogListView.SelectedIndex = i;
                        return true;
                    }
                }
            } else {
                // Treating no selection as one past the end makes the upward scan start at the
                // last entry. The wrap loop then runs from Count - 1 while above Count - 1, so it
                // does nothing.
                if (startIndex == -1) {
                    startIndex = logDataListWithCondition.Count;
                }
                for (int i = (startIndex - 1); i >= 0; i--) {
                    result = search.IsSucceedSearchInLog(logDataListWithCondition[i]);
                    if (result) {
                        Control_ListView_LogListView.SelectedIndex = i;
                        return true;
                    }
                }
                // Turn back to the end from beginning and search until the selected data.
                for (int i = logDataListWithCondition.Count - 1; i > (startIndex - 1); i--) {
                    result = search.IsSucceedSearchInLog(logDataListWithCondition[i]);
                    if (result) {
                        Control_ListView_LogListView.SelectedIndex = i;
                        return true;
                    }
                }
            }

            // Reached only when neither pass matched; the selection is left unchanged.
            LogMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, LogMessageBox.MessageCode.Warning_LVSearchResultIsNotExist);
            return false;
        }

        /// <summary>
        /// Copy is enabled exactly when a row is selected.
        /// </summary>
        public void ChangeCopyStatus() {
            if (Control_ListView_LogListView.SelectedItem != null) {
                Control_Button_Copy.IsEnabled = true;
            } else {
                Control_Button_Copy.IsEnabled = false;
            }
        }

        /// <summary>
        /// The lists are reordered first, then the rows are rebuilt from logDataListWithCondition.
        /// </summary>
        private void GridViewColumnHeader_Clicked(object sender, RoutedEventArgs e) {
            SortLogListFromFile(e);
            AddSortedLogData();
        }

        /// <summary>
        /// Redraws rows from the already filtered list without checking the filter again. It uses
        /// the same placeholders and empty-code rule as RefreshLogDataListView. Unlike that method,
        /// it does not raise SearchUpAndDownDisabledEvent.
        /// </summary>
        private void AddSortedLogData() {
            if (Control_ListView_LogListView.Items.Count != 0) {
                Control_ListView_LogListView.Items.Clear();
            }

            string code = string.Empty, dateTime = string.Empty;
            for (int i = 0; i < logDataListWithCondition.Count; i++) {
                if (logDataListWithCondition[i].LogCode.Length == 0) {
                    if (!Control_CheckBox_ShowAllLogs.IsChecked.Value) {
                        continue;
                    }
                    code = ERR_CODE_STR;
                } else {
                    code = logDataListWithCondition[i].LogCode;
                }

                if (logDataListWithCondition[i].LogDateAndTime.Length == 0) {
                    dateTime = ERR_DATETIME_STR;
                } else {
                    string tmpDate = logDataListWithCondition[i].LogDateAndTime;
                    bool isDateTime = LogUtility.IsCorrectTimeFormat(ref tmpDate);
                    if (isDateTime) {
                        dateTime = tmpDate;
                    } else {
                        dateTime = ERR_DATETIME_STR;
                    }
                }

                LogData addData = new LogData();
                addData.LogCode = code;
                if (!string.IsNullOrEmpty(logDataListWithCondition[i].IconResourceName)) {
                    addData.IconResource = (DataTemplate)this.FindResource(logDataListWithCondition[i].IconResourceName);
                }
                addData.LogLevel = logDataListWithCondition[i].LogLevel;
                addData.LogDateAndTime = dateTime;
                addData.LogMessage = logDataListWithCondition[i].LogMessage;

                Control_ListView_LogListView.Items.Add(addData);
            }

            // Scroll to the top of all Log info.
            if (Control_ListView_LogListView.Items.Count != 0) {
                Control_ListView_LogListView.ScrollIntoView(Control_ListView_LogListView.Items[0]);
            }
            Control_Button_Copy.IsEnabled = false;
        }

        /// <summary>
        /// Picks the column from the header's Uid. A first click on a column sorts both lists with
        /// that column's comparer, marks it true and clears the other two statuses. Later clicks on
        /// the same column reverse both lists and flip the status between true and false.
        /// Reordering the source list too keeps the chosen order after a later refresh. A click on
        /// any other header changes nothing.
        /// </summary>
        private void SortLogListFromFile(RoutedEventArgs e) {
            GridViewColumnHeader columnHeader = (GridViewColumnHeader)e.OriginalSource;
            if (columnHeader.Uid.Equals("Control_GridViewColumnHeader_LogCode")) {
                if (CodeColumnHeaderStatus != null) {
                    logDataListWithCondition.Reverse();
                    logDataListFromFileOrCamera.Reverse();
                    CodeColumnHeaderStatus = (CodeColumnHeaderStatus == null) ? (Nullable<bool>)null : !(bool)CodeColumnHeaderStatus;
                } else {
                    logDataListWithCondition.Sort(new CodeComparer());
                    logDataListFromFileOrCamera.Sort(new CodeComparer());
                    CodeColumnHeaderStatus = true;
                    DateAndTimeColumnHeaderStatus = null;
                    MessageColumnHeaderStatus = null;
                }
            } else if (columnHeader.Uid.Equals("Control_GridViewColumnHeader_LogDateAndTime")) {
                if (DateAndTimeColumnHeaderStatus != null) {
                    logDataListWithCondition.Reverse();
                    logDataListFromFileOrCamera.Reverse();
                    DateAndTimeColumnHeaderStatus = (DateAndTimeColumnHeaderStatus == null) ? (Nullable<bool>)null : !(bool)DateAndTimeColumnHeaderStatus;
                } else {
                    logDataListWithCondition.Sort(new DateAndTimeComparer());
                    logDataListFromFileOrCamera.Sort(new DateAndTimeComparer());
                    DateAndTimeColumnHeaderStatus = true;
                    CodeColumnHeaderStatus = null;
                    MessageColumnHeaderStatus = null;
                }
            } else if (columnHeader.Uid.Equals("Control_GridViewColumnHeader_LogMessage")) {
                if (MessageColumnHeaderStatus != null) {
                    logDataListWithCondition.Reverse();
                    logDataListFromFileOrCamera.Reverse();
                    MessageColumnHeaderStatus = (MessageColumnHeaderStatus == null) ? (Nullable<bool>)null : !(bool)MessageColumnHeaderStatus;
                } else {
                    logDataListWithCondition.Sort(new MessageComparer());
                    logDataListFromFileOrCamera.Sort(new MessageComparer());
                    MessageColumnHeaderStatus = true;
                    CodeColumnHeaderStatus = null;
                    DateAndTimeColumnHeaderStatus = null;
                }
            }
        }

        /// <summary>
        /// false maps to GridViewColumnHeaderDown and true to GridViewColumnHeaderUp; null falls
        /// back to the plain GridViewColumnHeader style.
        /// </summary>
        private Style GetColumnHeaderStyle(Nullable<bool> columnHeaderStatus) {
            if (columnHeaderStatus != null) {
                if ((bool)columnHeaderStatus == false) {
                    return (Style)this.FindResource("GridViewColumnHeaderDown");
                } else if ((bool)columnHeaderStatus == true) {
                    return (Style)this.FindResource("GridViewColumnHeaderUp");
                }
            }
            return (Style)this.FindResource("GridViewColumnHeader");
        }

        /// <summary>
        /// The setter stores the value and restyles the header in one expression. Assign through
        /// this property rather than the field so the header style stays in step.
        /// </summary>
        public Nullable<bool> CodeColumnHeaderStatus {
            get {
                return codeColumnHeaderStatus;
            }
            set {
                Control_GridViewColumnHeader_LogCode.Style = GetColumnHeaderStyle(codeColumnHeaderStatus = value);
            }
        }

        public Nullable<bool> DateAndTimeColumnHeaderStatus {
            get {
                return dateAndTimeColumnHeaderStatus;
            }
            set {
                Control_GridViewColumnHeader_LogDateAndTime.Style = GetColumnHeaderStyle(dateAndTimeColumnHeaderStatus = value);
            }
        }

        public Nullable<bool> MessageColumnHeaderStatus {
            get {
                return messageColumnHeaderStatus;
            }
            set {
                Control_GridViewColumnHeader_LogMessage.Style = GetColumnHeaderStyle(messageColumnHeaderStatus = value);
            }
        }

        /// <summary>
        /// Keeps the newly selected row in view and updates the copy button.
        /// </summary>
        private void LV_logMessView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Control_ListView_LogListView.ScrollIntoView(Control_ListView_LogListView.SelectedItem);
            ChangeCopyStatus();
        }

        /// <summary>
        /// Clears only the selection; the rows and both lists are unchanged.
        /// </summary>
        public void CancelSelect() {
            Control_ListView_LogListView.SelectedItem = null;
        }
        #endregion

        #region public method
        /// <summary>
        /// Writes every filtered entry, not just the selection, in the same tab-separated format as
        /// copy, using raw stored values. Returns false with a warning and leaves strFromList
        /// untouched when nothing is loaded.
        /// </summary>
        public bool TurnListToStrForSave(ref string strFromList) {
            if (logDataListWithCondition == null || logDataListWithCondition.Count == 0) {
                LogMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, LogMessageBox.MessageCode.Warning_LVNotExistLogs);
                return false;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < logDataListWithCondition.Count; i++) {
                sb.Append(logDataListWithCondition[i].LogCode);
                sb.Append("\t");
                sb.Append(logDataListWithCondition[i].LogLevel);
                sb.Append("\t");
                sb.Append(logDataListWithCondition[i].LogDateAndTime);
                sb.Append("\t");
                sb.Append(logDataListWithCondition[i].LogMessage);
                sb.Append(Environment.NewLine);
            }
            strFromList = sb.ToString();
            return true;
        }
        #endregion
    }
}
