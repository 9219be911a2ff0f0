/*
 * Part of the main page that shows a recording's first JPEG image or H.264 frame, checks a
 * recording's time span against a limit, sorts the movie list by a clicked column, and turns the
 * filter panel into a FilterSettingData. It also keeps the Apply button and the filter sub-panels
 * enabled in step with the checkboxes, starts background reloads, lets the user choose a download
 * folder, and moves the playback slider on a timer. Sort state lives in the sortType and
 * sortDirection fields: the header click sets them and ReloadFunction resets them. bgWorker runs
 * one reload at a time, and choosing a new download folder ends by starting such a reload.
 * h264DecoderManager is created on first use and then reused.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;
using Selnevel.Common.Tools;
using System.Diagnostics.CodeAnalysis;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// Process of MainPage Control.
    /// </summary>
    public partial class MainPage : Page
    {
        #region H.264 Decode

        /// <summary>
        /// Check whether valid for time/date shooting specification.
        /// </summary>
        /// <param name="imageData">Image Data</param>
        /// <param name="indexData">Index Data</param>
        /// <param name="messageCode">Message Code</param>
        /// <returns>Validity</returns>
        private bool CheckTimeRange(byte[] imageData, IndexData indexData, out SDCardMessageBox.MessageCode messageCode)
        {
            // Starts as None so the caller always gets a code; each failing branch overwrites it
            // before returning false.
            messageCode = SDCardMessageBox.MessageCode.None;
            TimeSpan recSpan = TimeSpan.Zero;

            // The two codecs measure the span differently. JPEG takes its capture time from the
            // image header and shifts the index start time by DateOffset hours. H.264 takes
            // VideoEndTime from the moov data and compares it with RecStartDate without any shift.
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                // For JPEG：
                DateTime jpegDateOnly = DateTime.MinValue;
                short jpegMins = 0;

                // A header that cannot be read is reported as Error_File, and the range test is
                // skipped.
                if (!JpegUtil.ReadHeader(imageData, out jpegDateOnly, out jpegMins))
                {
                    messageCode = SDCardMessageBox.MessageCode.Error_File;
                    return false;
                }
                // The header gives a date and a separate minute count, and their sum is the
                // capture time. Example: a header time of 10:00 with 30 minutes gives 10:30;
                // RecStartDate 01:00 with DateOffset 9 gives 10:00, so recSpan is 30 minutes.
                jpegDateOnly = jpegDateOnly.AddMinutes(jpegMins);
                recSpan = jpegDateOnly - indexData.RecStartDate.AddHours(indexData.DateOffset);
            }
            else
            {
                // For H264：
                using (H264DataExtractor h264Ext = new H264DataExtractor())
                {
                    // VideoEndTime is read only after AnalyzeMoov has been given the data, and the
                    // using block disposes the extractor once the span is taken.
                    h264Ext.AnalyzeMoov(imageData);

                    recSpan = h264Ext.VideoEndTime - indexData.RecStartDate;
                }
            }

            // Only an upper bound in minutes is applied. A span equal to VIDEO_VALID_TIME_RANGE
            // passes and anything longer fails. A negative span, where capture precedes the start
            // time, also passes.
            if (recSpan.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
            {
                messageCode = SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Display JPEG to Player.
        /// </summary>
        /// <param name="imageData">Image Data</param>
        /// <param name="imageId">Image Id</param>
        /// <returns>Result</returns>
        private bool DispJpegFirstImage(byte[] imageData, string imageId)
        {
            BitmapImage srcBmp;

            // Load Image Data in BitmapImage.
            try
            {
                srcBmp = new BitmapImage();

                srcBmp.BeginInit();
                // The stream wraps the caller's byte array. Any exception while the image loads
                // ends in the catch below, which returns false before the Tag or the time label is
                // touched.
                srcBmp.StreamSource = new MemoryStream(imageData);
                srcBmp.EndInit();

                UpdateImageSource(srcBmp);
            }
            catch
            {
                return false;
            }

            // Save Image Id as ImageTag.
            Control_Image_Jpeg.Tag = imageId;

            // Get RecTime.
            DateTime recTime = DateTime.MinValue;
            short recTimeMin = 0;

            // The header is read after the picture is already on screen and tagged. A false result
            // here therefore leaves the new image displayed while the recording-time label keeps
            // its previous text.
            if (!JpegUtil.ReadHeader(imageData, out recTime, out recTimeMin))
            {
                return false;
            }

            // Add min to TextBox.
            recTime = recTime.AddMinutes(recTimeMin);
            // DateTime.MinValue means no usable time, and in that case the label is left as it was
            // rather than showing the minimum date.
            if (recTime != DateTime.MinValue)
            {
                this.Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(recTime);
            }

            return true;
        }

        /// <summary>
        /// Display JPEG to Player.
        /// </summary>
        /// <param name="filePath">FilePath of JPEG</param>
        /// <returns>Result</returns>
        private bool DispJpegFirstImage(string filePath)
        {
            // Works like the byte-array overload, but the image is loaded from disk through
            // UtilFunction.LoadImage and the Tag holds the file path instead of an image id.
            BitmapImage frameSrc = new BitmapImage();
            if (!UtilFunction.LoadImage(filePath, ref frameSrc))
            {
                return false;
            }
            UpdateImageSource(frameSrc);

            Control_Image_Jpeg.Tag = filePath;

            DateTime recTime = DateTime.MinValue;
            short recTimeMin = 0;
            // The header is read from the file separately from the image load. If that read fails,
            // the method returns false even though the image has already been displayed.
            if (!JpegUtil.ReadHeader(filePath, out recTime, out recTimeMin))
            {
                return false;
            }
            recTime = recTime.AddMinutes(recTimeMin);
            if (recTime != DateTime.MinValue)
            {
                this.Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(recTime);
            }

            return true;
        }

        /// <summary>
        /// Display H264 to Player.
        /// </summary>
        /// <param name="imageData">Image Data</param>
        /// <param name="imageId">Image Id</param>
        /// <returns>Result</returns>
        private bool DispH264FirstFrame(byte[] imageData, string imageId)
        {
            // The manager is built once with UpdateImage as its decoded-image callback and kept in
            // the field, so every later call reuses the same instance and callback.
            if (h264DecoderManager == null)
            {
                h264DecoderManager = new H264DecoderManager(
                    new H264DecControl.DecodedImageAndTimeCallback(this.UpdateImage));
            }

            // If analysis fails, the Tag and the current display stay as they were.
            if (!h264DecoderManager.AnalyzeData(imageData, imageId))
            {
                return false;
            }

            Control_Image_Jpeg.Tag = imageId;

            // The result is whatever WriteFirstFrame returns. The Tag is set first, so it already
            // names the new image even when this step fails.
            return h264DecoderManager.WriteFirstFrame();
        }
        #endregion H.264 decode

        #region event

        /// <summary>
        /// Fires when the user clicks a column header.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", Justification = "In WPF Project")]
        private void MovieListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader selectedColumnHeader = sender as GridViewColumnHeader;

                // The column whose Header object is the clicked header is looked up. First throws
                // if none matches, and the catch below absorbs that.
                UI.MovieListViewColumn selectedColumn =
                    (UI.MovieListViewColumn)((GridView)Control_ListView_MovieList.View)
                    .Columns.First(x => x.Header == selectedColumnHeader);

                // The column's data type becomes the page-wide sort key. ReloadFunction later
                // resets this key to RecDate.
                this.sortType = selectedColumn.DataType;

                // An ascending column flips to descending, and a descending or never-sorted (null)
                // column becomes ascending. Example: three clicks on a fresh column give Ascend,
                // Descend, Ascend.
                switch (selectedColumn.SortDirection)
                {
                    case Logic.MovieListSorter.SortDirection.Ascend:
                        this.sortDirection = Logic.MovieListSorter.SortDirection.Descend;
                        break;

                    case null:
                    case Logic.MovieListSorter.SortDirection.Descend:
                        this.sortDirection = Logic.MovieListSorter.SortDirection.Ascend;
                        break;
                }

                // Disabling the list here and re-enabling it after the refill fires
                // IsEnabledChanged both times, which refreshes the movie count label.
                Control_ListView_MovieList.IsEnabled = false;

                // The items are copied into a plain List so MovieListSorter can order them. The
                // ListView is then cleared and refilled in the sorted order.
                List<IndexData> movieCollection = new List<IndexData>();
                foreach (IndexData indexData in Control_ListView_MovieList.Items)
                {
                    movieCollection.Add(indexData);
                }

                movieCollection.Sort(new Logic.MovieListSorter(this.sortType, this.sortDirection));

                Control_ListView_MovieList.Items.Clear();
                foreach (IndexData indexData in movieCollection)
                {
                    Control_ListView_MovieList.Items.Add(indexData);
                }

                // Only the clicked column keeps a direction. Every other column is set to null, so
                // it shows no arrow and sorts ascending when it is next clicked.
                foreach (UI.MovieListViewColumn ctrMovieListViewColumn in
                ((GridView)Control_ListView_MovieList.View).Columns)
                {
                    if (ctrMovieListViewColumn == selectedColumn)
                    {
                        ctrMovieListViewColumn.SortDirection = this.sortDirection;
                    }
                    else
                    {
                        ctrMovieListViewColumn.SortDirection = null;
                    }
                }

                // Scrolls back to the first row after reordering, and is skipped on an empty list
                // because Items[0] would not exist.
                if (Control_ListView_MovieList.Items.Count > 0)
                {
                    Control_ListView_MovieList.ScrollIntoView(Control_ListView_MovieList.Items[0]);
                }

                Control_ListView_MovieList.IsEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        private void Control_ListView_MovieList_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every enable or disable of the list, including the pair in the column-header
            // click, so the count label follows the refilled list.
            this.UpdateListCount();
        }

        /// <summary>
        /// Process when press cancel to ProgressControl.
        /// </summary>
        private void progress_Cancel()
        {
            //Work with BackgroundWorker.
            bgWorker.CancelAsync();
        }

        /// <summary>
        /// Get FilterSetting.
        /// </summary>
        /// <param name="setting">FilterSetting</param>
        /// <returns>true:Ok false:Failed</returns>
        private bool GetFilterSetting(ref FilterSettingData setting)
        {
            // Called first; each field below is assigned only when its control is ticked, so
            // anything left unticked keeps the value InitializeSetting gives it.
            setting.InitializeSetting();

            if (UtilFunction.IsTrue(this.Control_CheckBox_StartDate.IsChecked))
            {
                setting.StartDate = this.Control_YearDateTimeEditSpinControl_StartDate.DateTime;
            }

            if (UtilFunction.IsTrue(this.Control_CheckBox_EndDate.IsChecked))
            {
                setting.EndDate = this.Control_YearDateTimeEditSpinControl_EndDate.DateTime;
            }

            //Check whether StartDate and EndDate are inverted.
            if (UtilFunction.IsTrue(this.Control_CheckBox_StartDate.IsChecked) && UtilFunction.IsTrue(this.Control_CheckBox_EndDate.IsChecked))
            {
                // The bounds are compared only when both date boxes are ticked. A start later than
                // the end clears both dates and returns false, while equal dates pass because
                // Compare returns 0.
                if (DateTime.Compare(setting.StartDate.Value, setting.EndDate.Value) > 0)
                {
                    setting.StartDate = null;
                    setting.EndDate = null;

                    return false;
                }
            }

            // Codec, record-type and download lists are filled only when their radio option is
            // selected, and each ticked box adds one entry. Example: with RecFormat selected and
            // both boxes ticked, Codec gets JPEG and H264.
            if (UtilFunction.IsTrue(this.Control_RadioButton_RecFormat.IsChecked))
            {
                if (UtilFunction.IsTrue(this.Control_CheckBox_Jpeg.IsChecked))
                {
                    setting.Codec.Add(BaseMovieData.CodecType.JPEG);
                }
                if (UtilFunction.IsTrue(this.Control_CheckBox_H264.IsChecked))
                {
                    setting.Codec.Add(BaseMovieData.CodecType.H264);
                }
            }

            if (UtilFunction.IsTrue(this.Control_RadioButton_RecType.IsChecked))
            {
                if (UtilFunction.IsTrue(this.Control_CheckBox_Upload.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.UPLD);
                }
                if (UtilFunction.IsTrue(this.Control_CheckBox_Stream.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.STRM);
                }
                if (UtilFunction.IsTrue(this.Control_CheckBox_Manual.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.MANL);
                }
                if (UtilFunction.IsTrue(this.Control_CheckBox_Timer.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.TIMR);
                }
                if (UtilFunction.IsTrue(this.Control_CheckBox_Event.IsChecked))
                {
                    setting.RecordType.Add(BaseMovieData.RecType.EVNT);
                }
            }

            // Exist gives true and NotExist gives false. If neither radio is checked,
            // ExistInCamera keeps its initialized value.
            if (UtilFunction.IsTrue(this.Control_RadioButton_Exist.IsChecked))
            {
                setting.ExistInCamera = true;
            }

            if (UtilFunction.IsTrue(this.Control_RadioButton_NotExist.IsChecked))
            {
                setting.ExistInCamera = false;
            }

            if (UtilFunction.IsTrue(this.Control_RadioButton_State.IsChecked))
            {
                    // Any mix of the three download states may be added; the Apply button logic
                    // below keeps at least one of them ticked while State is selected.
                    if (UtilFunction.IsTrue(this.Control_CheckBox_DownloadComplete.IsChecked))
                    {
                        setting.Download.Add(IndexData.DownloadedType.COMPLETE);

                    }

                    if (UtilFunction.IsTrue(this.Control_CheckBox_NonDownload.IsChecked))
                    {
                        setting.Download.Add(IndexData.DownloadedType.NOTDOWNLOAD);
                    }

                    if (UtilFunction.IsTrue(this.Control_CheckBox_PartlyDownloadPartly.IsChecked))
                    {
                        setting.Download.Add(IndexData.DownloadedType.DOWNLOADPARTLY);
                    }
            }

            return true;
        }

        /// <summary>
        /// Get PlayInterval.
        /// </summary>
        /// <returns>PlayInterval</returns>
        private int getInterval()
        {
            // The base play interval is 10000000, and realtime mode halves it to 5000000.
            int interval = 10000000;

            // If realtime is checked, use the shorter interval.
            if (UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
            {
                interval = 5000000;
            }
            return interval;
        }

        /// <summary>
        /// Update CountList by DownloadBackgroundTask.
        /// </summary>
        private void UpdateListCount()
        {
            // The resource string is a format pattern whose placeholder receives the current item
            // count of the list.
            Control_Label_MovieCount.Content = string.Format(
                UtilFunction.GetResourceString("Control_Label_MovieCount"),
                Control_ListView_MovieList.Items.Count.ToString());
        }

        /// <summary>
        /// Update CountH264 by DownloadBackgroundTask.
        /// </summary>
        private void UpdateH264DownloadedCount()
        {
            // Starts at "-" so every early return leaves a placeholder rather than a stale count
            // from an earlier selection.
            Control_TextBlock_h264Count.Text = string.Format(UtilFunction.GetResourceString("Control_Label_h264Count"), "-");

            // A count is shown only for exactly one selected movie; with none or several, the
            // label stays "-".
            if (Control_ListView_MovieList.SelectedItems.Count != 1)
            {
                return;
            }

            IndexData selMovie = Control_ListView_MovieList.SelectedItem as IndexData;

            // Counting applies only to an H.264 recording while PlayH264 is unticked. Once inside,
            // the label reads 0 until files are counted, which includes the not-downloaded and
            // missing-folder cases.
            if (!UtilFunction.IsTrue(Control_CheckBox_PlayH264.IsChecked) && selMovie.Codec == BaseMovieData.CodecType.H264)
            {
                Control_TextBlock_h264Count.Text = string.Format(UtilFunction.GetResourceString("Control_Label_h264Count"), 0);

                if (selMovie.PcExist != IndexData.DownloadedType.NOTDOWNLOAD)
                {
                    // The folder is the host download folder combined with the per-movie folder
                    // name built from the selected item.
                    string downloadFolderPath = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(Control_ListView_MovieList.SelectedItem as IndexData));
                    if (!Directory.Exists(downloadFolderPath))
                    {
                        return;
                    }

                    // GetFiles first narrows the list to .mov files. The pattern then counts only
                    // names that begin with 14 digits, a hyphen, 6 digits, a hyphen, one character
                    // from the bracket class, 2 digits, an underscore and 3 digits before the
                    // extension.
                    Regex Pattern = new Regex("^[0-9]{14}-[0-9]{6}-[E|M|U|T][0-9]{2}_[0-9]{3}.mov");
                    int movcount = 0;
                    string[] files = Directory.GetFiles(downloadFolderPath, "*.mov");
                    foreach (string file in files)
                    {
                        if (Pattern.IsMatch(Path.GetFileName(file)))
                            movcount++;
                    }

                    Control_TextBlock_h264Count.Text = string.Format(UtilFunction.GetResourceString("Control_Label_h264Count"), movcount);
                }
            }
        }

        private void Control_Button_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Selects every row; selection-change handlers react as they would to a manual
            // selection.
            Control_ListView_MovieList.SelectAll();
        }
        #endregion event

        #region method

        /// <summary>
        /// Get MovieList and Play.
        /// </summary>
        /// <param name="isSd">SD Card ?</param>
        /// <param name="isLocal">Local ?</param>
        /// <param name="needCancellation">Cancel Button</param>
        /// <param name="type">ProgressType</param>
        /// <param name="errCode">MessageCode</param>
        private void ReloadFunction(ProgressControl.Type type, bool isSd, bool isLocal, bool needCancellation, SDCardMessageBox.MessageCode? errCode)
        {
            // Only one background job runs at a time. A request made while bgWorker is busy is
            // dropped without any message.
            if (bgWorker.IsBusy)
            {
                return;
            }

            // Initiate selective, sort
            Control_ListView_MovieList.SelectedItems.Clear();
            // A reload restores the default order of RecDate ascending, and every column's arrow
            // is cleared to match.
            this.sortType = UI.MovieListViewColumn.ColumnDataType.RecDate;
            this.sortDirection = Logic.MovieListSorter.SortDirection.Ascend;

            ((GridView)Control_ListView_MovieList.View).Columns.ToList().ForEach(
                x => UI.MovieListViewColumn.ResetSortDirectionArrow(
                         x as UI.MovieListViewColumn));

            //Make BackgroundTask.
            BackgroundBaseData bgData = null;
            BackgroundReload bgAccess = null;
            try
            {
                // All inputs for the job are stored as keyed entries of BackgroundBaseData and
                // handed to BackgroundReload. These include the ListView itself, the host download
                // path and the current filterSetting.
                bgData = new BackgroundBaseData();
                bgData.SetData(BackgroundBaseData.DataType.IS_SD, isSd);
                bgData.SetData(BackgroundBaseData.DataType.IS_LOCAL, isLocal);
                bgData.SetData(BackgroundBaseData.DataType.MOVIELISTCONTROL, Control_ListView_MovieList);
                bgData.SetData(BackgroundBaseData.DataType.DOWNLOADHOSTFOLDERPATH, RiUtilityGlobal.Instance.HostDownloadFolderPath);
                bgData.SetData(BackgroundBaseData.DataType.FILTERSETTING, this.filterSetting);
                bgAccess = new BackgroundReload(bgData);

                //Error message setting
                if (errCode != null)
                {
                    // When the caller supplies a code, it replaces the job's default error message
                    // code.
                    bgAccess.ErrorMessageCode = errCode.Value;
                }
            }
            catch (Exception)
            {
                // If building the job throws, the user sees Error_UpdateFailed, and neither the
                // progress overlay nor the worker is started.
                SDCardMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Error_UpdateFailed);
                return;
            }

            if (bgData != null && bgAccess != null)
            {
                // The progress control is shown and Control_Grid_PageDisable covers the page
                // before the worker starts, so the user cannot interact while the reload runs.
                Control_ProgressControl_Progress.ProgressType = type;
                Control_ProgressControl_Progress.Visibility = Visibility.Visible;
                // Hide cancel button
                if (needCancellation != true)
                {
                    // The cancel button is hidden only for jobs that must not be cancelled.
                    // Otherwise pressing it calls bgWorker.CancelAsync, which only requests
                    // cancellation for the running job to notice.
                    Control_ProgressControl_Progress.SetCancelButtonVisibility(Visibility.Hidden);
                }
                Control_Grid_PageDisable.Visibility = Visibility.Visible;

                // The progress range is fixed at 100 for every progress type.
                Control_ProgressControl_Progress.ProgressMaximum = 100;

                // The BackgroundReload object becomes the worker's argument, which the DoWork
                // handler receives through its event args.
                bgWorker.RunWorkerAsync(bgAccess);
            }
        }
        
        /// <summary>
        /// Select a download destination.
        /// </summary>
        /// <returns>Result</returns>
        private bool SelectDownloadFolder()
        {
            System.Windows.Forms.FolderBrowserDialog dlg =
                new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens on the current download root if that folder exists, and otherwise
            // on My Computer.
            dlg.SelectedPath = Directory.Exists(RiUtilityGlobal.Instance.DownloadRootFolderPath)
                ? RiUtilityGlobal.Instance.DownloadRootFolderPath
                : System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyComputer);
            dlg.Description = UtilFunction.GetResourceString("Warning_DownloadFolder");
            dlg.RootFolder = System.Environment.SpecialFolder.MyComputer;

            // The old root is kept so it can be restored if the new choice cannot be used.
            string CurrentDownloadFolderPath = RiUtilityGlobal.Instance.DownloadRootFolderPath;

            System.Windows.Forms.DialogResult dialogResult = dlg.ShowDialog();
            dlg.Dispose(); // SelectedPath stays readable after Dispose
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // The comparison ignores case. Choosing the same folder again returns true without
                // creating folders or starting a reload.
                if (string.Compare(RiUtilityGlobal.Instance.DownloadRootFolderPath, dlg.SelectedPath, true) == 0)
                {
                    return true;
                }

                // Make download folder.

                bool isCreateHostDir = true;

                // The root is changed before validation because HostDownloadFolderPath is read
                // from the global after it; a failed check below puts the old root back.
                RiUtilityGlobal.Instance.DownloadRootFolderPath = dlg.SelectedPath;

                // Example: a 40-character root and a 12-character host folder name pass only if 40
                // + 12 + BELOW_HOSTDIR_MAX_PATH is less than MAX_PATH. An empty root or a host
                // folder rejected by IsValidFolder fails as well.
                int addPathLen = Path.GetFileName(RiUtilityGlobal.Instance.HostDownloadFolderPath).Length + BELOW_HOSTDIR_MAX_PATH;
                if (!string.IsNullOrEmpty(RiUtilityGlobal.Instance.DownloadRootFolderPath) &&
                    RiUtilityGlobal.Instance.DownloadRootFolderPath.Length + addPathLen < MAX_PATH &&
                    this.IsValidFolder( RiUtilityGlobal.Instance.HostDownloadFolderPath ) )
                {
                    try
                    {
                        // Errors while creating the folder are swallowed here. The
                        // Directory.Exists check that follows turns them into the same failure as
                        // a rejected path.
                        if (!Directory.Exists(RiUtilityGlobal.Instance.HostDownloadFolderPath))
                        {
                            Directory.CreateDirectory(RiUtilityGlobal.Instance.HostDownloadFolderPath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    isCreateHostDir = false;
                }

                // If a destination folder or the host folder is missing, an error.
                if (!isCreateHostDir || !Directory.Exists(RiUtilityGlobal.Instance.HostDownloadFolderPath))
                {
                    // The previous root is restored, so a failed choice leaves the earlier setting
                    // in effect before the error is shown.
                    RiUtilityGlobal.Instance.DownloadRootFolderPath = CurrentDownloadFolderPath;
                    SDCardMessageBox.ShowMessage(((App)System.Windows.Application.Current).MsgBoxEx , SDCardMessageBox.MessageCode.Error_DownloadFolderCreateFailed);
                    return false;
                }

                // Only after the host folder exists is the new root shown, written to the registry
                // and followed by a cancellable local reload of download status.
                this.Control_TextBox_DownloadFolder.Text = RiUtilityGlobal.Instance.DownloadRootFolderPath;

                // Register registry.
                UtilFunction.SetDownloadFolderPathToRegistry(dlg.SelectedPath);

                // Update file
                ReloadFunction(ProgressControl.Type.UpdateDownloadStatus, false, true, true, null);

                // Returns true while the reload started above is still running in the background.
                return true;
            }
            // A cancelled dialog returns false and changes nothing.
            return false;
        }

        #endregion method

        #region Control Event

        /// <summary>
        /// Operates CheckBox for filtering of StartDate.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Control_CheckBox_StartDate_Click(object sender, RoutedEventArgs e)
        {
            CheckBox ctrl = sender as CheckBox;
            // IsChecked is null in the indeterminate state, which leaves the spin control as it
            // was; the Apply button is re-evaluated either way.
            if (ctrl.IsChecked != null)
            {
                this.Control_YearDateTimeEditSpinControl_StartDate.IsEnabled = ctrl.IsChecked.Value;
            }
            this.OperateApplyButtonEnabled();
        }

        /// <summary>
        /// Operates CheckBox for filtering of EndDate.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Control_CheckBox_EndDate_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the start-date handler for the end-date spin control.
            CheckBox ctrl = sender as CheckBox;
            if (ctrl.IsChecked != null)
            {
                this.Control_YearDateTimeEditSpinControl_EndDate.IsEnabled = ctrl.IsChecked.Value;
            }
            this.OperateApplyButtonEnabled();
        }

        /// <summary>
        /// Control RadioButton Format which filter shells out and is selectivity.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Control_RadioButton_Format_Checked(object sender, RoutedEventArgs e)
        {
            // One handler serves the whole radio group. Checked fires for whichever button becomes
            // checked, and the format grid is enabled only when that button is RecFormat.
            bool isEnabled = false;
            if (sender == this.Control_RadioButton_RecFormat)
            {
                isEnabled = true;
            }
            // The null check lets this run even when the grid has not yet been assigned.
            if (this.Control_Grid_Format != null)
            {
                this.Control_Grid_Format.IsEnabled = isEnabled;
            }

            this.OperateApplyButtonEnabled();
        }

        /// <summary>
        /// Control RadioButton Type which filter shells out and is selectivity.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Control_RadioButton_Type_Checked(object sender, RoutedEventArgs e)
        {
            // Same scheme as the format group: the type grid is enabled only when RecType is the
            // checked radio.
            bool isEnabled = false;
            if (sender == this.Control_RadioButton_RecType)
            {
                isEnabled = true;
            }
            if (this.Control_Grid_Type != null)
            {
                this.Control_Grid_Type.IsEnabled = isEnabled;
            }

            this.OperateApplyButtonEnabled();
        }

        /// <summary>
        /// Control RadioButton State which filter shells out and is selectivity.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Control_RadioButton_State_Checked(object sender, RoutedEventArgs e)
        {
            // Same scheme again: the state grid is enabled only when State is the checked radio.
            bool isEnabled = false;
            if (sender == this.Control_RadioButton_State)
            {
                isEnabled = true;
            }
            if (this.Control_Grid_State != null)
            {
                this.Control_Grid_State.IsEnabled = isEnabled;
            }

            this.OperateApplyButtonEnabled();
        }

        /// <summary>
        /// Process the CheckBox of the filter.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void Control_FilterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // All filter checkboxes share this handler, so Apply is re-validated on every toggle.
            this.OperateApplyButtonEnabled();
        }

        /// <summary>
        /// Operates the Apply button.
        /// </summary>
        private void OperateApplyButtonEnabled()
        {
            // Apply is disabled when a selected category has none of its boxes ticked. Example:
            // RecType selected with all five type boxes unticked disables it. Date boxes are not
            // checked here; a start after the end is caught by GetFilterSetting.
            bool isValid = true;
            // codec
            if (this.Control_RadioButton_RecFormat != null && 
                UtilFunction.IsTrue(this.Control_RadioButton_RecFormat.IsChecked) && 
                !UtilFunction.IsTrue(this.Control_CheckBox_H264.IsChecked) &&
                !UtilFunction.IsTrue(this.Control_CheckBox_Jpeg.IsChecked))
            {
                isValid = false;
            }

            // recording type.
            if (this.Control_RadioButton_RecType != null && 
                UtilFunction.IsTrue(this.Control_RadioButton_RecType.IsChecked) && 
                !UtilFunction.IsTrue(this.Control_CheckBox_Manual.IsChecked) &&
                !UtilFunction.IsTrue(this.Control_CheckBox_Event.IsChecked) && 
                !UtilFunction.IsTrue(this.Control_CheckBox_Stream.IsChecked) && 
                !UtilFunction.IsTrue(this.Control_CheckBox_Timer.IsChecked) && 
                !UtilFunction.IsTrue(this.Control_CheckBox_Upload.IsChecked))
            {
                isValid = false;
            }

            // downloading status.
            if (this.Control_RadioButton_State != null && 
                UtilFunction.IsTrue(this.Control_RadioButton_State.IsChecked) && 
                    (
                        !UtilFunction.IsTrue(this.Control_CheckBox_NonDownload.IsChecked) &&
                        !UtilFunction.IsTrue(this.Control_CheckBox_DownloadComplete.IsChecked) &&
                        !UtilFunction.IsTrue(this.Control_CheckBox_PartlyDownloadPartly.IsChecked)
                    )
                )
            {
                isValid = false;
            }

            // Guarded like the controls above so this can run before the button is assigned.
            if (this.Control_Button_Apply != null)
            {
                this.Control_Button_Apply.IsEnabled = isValid;
            }
        }

        /// <summary>
        /// Process of playerTimer at Work RealTime.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void playerTimer_Tick(object sender, EventArgs e)
        {
            // In realtime mode the slider moves by elapsed time; otherwise it moves by exactly one
            // frameStep per tick.
            if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
            {
                long nowTick = Environment.TickCount;
                // Environment.TickCount is in milliseconds, and elapsed time is counted in whole
                // 100 ms units. Example: 250 ms elapsed with frameStep 3 gives 2 * 3 = 6. basetick
                // then becomes now, so the next tick measures from here.
                Control_Slider_Timeline.Value += (int)((nowTick - basetick) / 100) * frameStep;
                basetick = nowTick;
            }
            else
            {
                Control_Slider_Timeline.Value += frameStep;
            }

            // A Slider keeps Value within Minimum and Maximum, so equality with an end shows
            // playback has reached it. The sign of frameStep picks which end stops the timer, and
            // a frameStep of 0 never stops it here.
            if (frameStep > 0 && Control_Slider_Timeline.Value == Control_Slider_Timeline.Maximum)
            {
                StopPlayerTimer();
            }
            else if (frameStep < 0 && Control_Slider_Timeline.Value == Control_Slider_Timeline.Minimum)
            {
                StopPlayerTimer();
            }
        }
        #endregion Control Event
    }
}
