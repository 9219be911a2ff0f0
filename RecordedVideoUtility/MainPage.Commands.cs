/*
 * Handles the commands on the recorded-video page. It converts selected recordings to MOV, opens
 * or plays downloaded H.264 files, saves the displayed frame as a JPEG, applies the list filter,
 * steps the timeline, and turns H.264 playback on or off. Long jobs (MOV conversion, filtering)
 * are packed into a BackgroundBaseData container and handed to the shared bgWorker, whose IsBusy
 * flag keeps them from overlapping. Timeline handlers share playerTimer, h264DecoderManager, isFwd
 * and isH264ToEnd with the slider's value-changed handling. Enabling H.264 runs in order: the
 * checkbox click, the EULA dialog, an optional asynchronous decoder download with
 * DownloadCompleted, then H264EnableEulaClosed, which loads the decoder library and refreshes the
 * selected movie.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;
using System.Diagnostics;
using System.Management;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Linq;
using System.Text;

namespace Selnevel.RecordedVideoUtility
{
    public partial class MainPage : Page
    {
        #region MovieList

        #region Button Event

        /// <summary>
        /// Asks for an export folder, checks it, covers the page with the progress control, and
        /// queues every selected movie for conversion on the background worker.
        /// </summary>
        private void Control_Button_ConvertMov_Click(object sender, RoutedEventArgs e)
        {
            // A BackgroundWorker cannot run two jobs at once, and RunWorkerAsync throws while
            // busy, so a click during conversion or filtering is ignored.
            if (bgWorker.IsBusy)
                return;

            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The last used export folder is preselected only if it still exists; otherwise the
            // dialog opens at its default location.
            if (!string.IsNullOrEmpty(this.exportFolderPath) && System.IO.Directory.Exists(this.exportFolderPath))
            {
                folderDialog.SelectedPath = this.exportFolderPath;
            }
            folderDialog.Description = UtilFunction.GetResourceString("Warning_ExportFolder");

            string selectedFolder = string.Empty;
            // If the dialog throws, selectedFolder stays empty and the length/empty check below
            // turns that into the conversion-failed message.
            try
            {
                //MOV変換Dialog画面表示
                if (folderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                selectedFolder = folderDialog.SelectedPath;
            }
            catch (Exception)
            {
                //DONOTHING
            }

            //保存先で長さエラー(248は仮。OSによって違いがあるため。ドライブ名などから割り出すのであれば短くしてよし。)と禁止フォルダへの保存を禁止する
            if (string.IsNullOrEmpty(selectedFolder) || selectedFolder.Length >= 248 || ! IsValidFolder(Path.Combine(selectedFolder, "00000000000000.mov")))
            {
                // IsValidFolder is given a sample file inside the folder because it matches
                // forbidden folders by prefix with a trailing backslash. Selecting the forbidden
                // folder itself is only caught through a child path such as folder +
                // "\00000000000000.mov".
                RecordedVideoUtility.UI.SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Error_ConvertMovFailed);
                return;
            }
            #region 処理
            // The folder is remembered only after it passed validation, so a rejected folder is
            // never offered as the default next time.
            this.exportFolderPath = selectedFolder;
            Control_ProgressControl_Progress.ProgressType = ProgressControl.Type.ConvertToMov;
            Control_ProgressControl_Progress.Visibility = Visibility.Visible;
            Control_Grid_PageDisable.Visibility = Visibility.Visible;

            BackgroundBaseData contents = new BackgroundBaseData();

            List<IndexData> indexList = new List<IndexData>();
            // With exactly one selection SelectedItem is used directly. Otherwise Items is walked,
            // so the list keeps display order rather than the order the user clicked. With nothing
            // selected the loop adds nothing and an empty list is sent.
            if (this.Control_ListView_MovieList.SelectedItems.Count == 1)
            {
                // 複数選択では無い場合
                indexList.Add(this.Control_ListView_MovieList.SelectedItem as IndexData);
            }
            else
            {
                for (int i = 0; i < this.Control_ListView_MovieList.Items.Count; i++)
                {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[i]))
                    {
                        // 複数選択された場合
                        IndexData data = this.Control_ListView_MovieList.Items[i] as IndexData;
                        indexList.Add(data);
                    }
                }
            }

            // The worker job reads its inputs from this container by DataType key: the movies to
            // convert, the destination and the progress control to update.
            contents.SetData(BackgroundBaseData.DataType.INDEXDATALIST, indexList);
            contents.SetData(BackgroundBaseData.DataType.DESTINATIONFOLDERPATH, selectedFolder);
            contents.SetData(BackgroundBaseData.DataType.PROGRESSCONTROL, this.Control_ProgressControl_Progress);
            bgWorker.RunWorkerAsync(new BackgroundConvertMov(contents));
            #endregion 処理

        }

        private void Control_Button_SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            SelectDownloadFolder();
        }


        /// <summary>
        /// Plays a downloaded H.264 recording by opening the first suitable .mov file in the
        /// selected movie's download folder with its associated shell program.
        /// </summary>
        private void Control_Button_PlayH264_Click(object sender, RoutedEventArgs e)
        {
            string filepath = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(this.Control_ListView_MovieList.SelectedItem as IndexData));
            // A missing folder and a folder without any .mov file both end with the same not-found
            // warning.
            if (!Directory.Exists(filepath))
            {
                SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                return;
            }
            DirectoryInfo di = new DirectoryInfo(filepath);
            FileInfo[] fiArray = di.GetFiles("*.mov");
            if (fiArray.Length == 0)
            {
                SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                return;
            }
            // Files are tried in name order, and the names begin with a 14-digit number, so the
            // lowest-numbered matching file is played.
            IOrderedEnumerable<FileInfo> fileOrder = fiArray.OrderBy(x => x.Name);
            // Accepts names shaped like 12345678901234-123456-M01_001.mov: 14 digits, 6 digits, a
            // letter from the class plus two digits, then an underscore and three digits. The
            // pattern has no end anchor, so longer names with this prefix also match.
            Regex rgx = new Regex(@"^[0-9]{14}-[0-9]{6}-[E|M|U|T][0-9]{2}_[0-9]{3}.mov");
            string playPath = string.Empty;
            foreach (FileInfo item in fileOrder)
            {
                if (rgx.IsMatch(item.Name))
                {
                    playPath = item.FullName;
                    break;
                }
            }
            // If no file matched, playPath is still empty and Process.Start throws. That case
            // shows the same player-failed warning as a launch failure.
            try
            {
                Process.Start(playPath);
            }
            catch (Exception)
            {
                SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_ExecPlayerFailed);
            }
        }

        /// <summary>
        /// Opens the selected movie's download folder in a new Explorer window ("/n," forces a
        /// separate window). Launch failures are ignored without a message.
        /// </summary>
        private void Control_Button_OpenH264Folder_Click(object sender, RoutedEventArgs e)
        {
            string filepath = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(this.Control_ListView_MovieList.SelectedItem as IndexData));
            if (!Directory.Exists(filepath))
            {
                SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Warning_NotFoundFolder);
                return;
            }
            ProcessStartInfo pi = new ProcessStartInfo
            {
                FileName = "explorer.exe",  //タスク名。
                Arguments = string.Format("/n,{0}", filepath),  //引数。
                UseShellExecute = false
            };
            try
            {
                Process.Start(pi);
            }
            catch (Exception)
            {
                // Do Nothing
            }
        }

        /// <summary>
        /// Saves the image now shown in Control_Image_Jpeg as a JPEG. The default file name is
        /// built from the frame's capture time. For JPEG recordings the original bytes are written;
        /// for H.264 the displayed bitmap is re-encoded.
        /// </summary>
        private void Control_Button_Snapshot_Click(object sender, RoutedEventArgs e)
        {
            if (this.Control_Image_Jpeg.Source == null || !(this.Control_Image_Jpeg.Source is System.Windows.Media.Imaging.BitmapSource))
            {
                return;
            }
            // The image's Tag carries the path of the shown image. For JPEG recordings this is
            // either a local file or a path to fetch from the camera.
            string imagePath = this.Control_Image_Jpeg.Tag as string;
            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;

            #region StartCaptureTime Getter
            // Stays DateTime.MinValue when no time can be found, and that value then forms the
            // suggested file name.
            DateTime captureTime = DateTime.MinValue;
            short capturedTimeInMinute = 0;
            byte[] jpegData = null;
            // For JPEG, the time comes from the file header as a base time plus a minute offset.
            // For example, a base of 10:00 with offset 5 gives 10:05. If the header cannot be
            // read, the movie's RecStartDate is used instead.
            if (data.Codec == BaseMovieData.CodecType.JPEG)
            {
                if (File.Exists(imagePath))
                {
                    if (!JpegUtil.ReadHeader(imagePath, out captureTime, out capturedTimeInMinute))
                    {
                        IndexData indexData = this.Control_ListView_MovieList.SelectedItem as IndexData;
                        captureTime = indexData.RecStartDate;
                    }
                    else
                    {
                        captureTime = captureTime.AddMinutes(capturedTimeInMinute);
                    }
                }
                else
                {
                    // The image is not on disk, so its bytes are fetched from the camera. They are
                    // kept in jpegData and written later, so the camera is asked only once.
                    try
                    {
                        // The camera session is checked first; a lost session disables the app and
                        // asks for a restart instead of attempting the transfer.
                        if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
                        {
                            ((App)App.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                            return;
                        }
                        if (!RiUtilityGlobal.Instance.CameraCommunicator.GetFileData(data.SdIndexData.RecordType, data.Codec, imagePath, ref jpegData))
                        {
                            // A FileTypeChange result gets its own message, separate from a
                            // general connection failure.
                            if (RiUtilityGlobal.Instance.CameraCommunicator.cameraCommunicationResult == CameraCommunicator.CameraCommunicationResult.FileTypeChange)
                                CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2);
                            else
                                CreateImageFailed(SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed);
                            return;
                        }
                    }
                    catch (Exception except)
                    {
                        // Any communication exception is passed to NetworkExcept, and the snapshot
                        // is abandoned.
                        NetworkExcept(except);
                        return;
                    }
                    if (!JpegUtil.ReadHeader(jpegData, out captureTime, out capturedTimeInMinute))
                    {
                        IndexData indexData = this.Control_ListView_MovieList.SelectedItem as IndexData;
                        captureTime = indexData.RecStartDate;
                    }
                    else
                    {
                        captureTime = captureTime.AddMinutes(capturedTimeInMinute);
                    }
                }
            }
            else
            {
                // For H.264, CurrentFrameCount is treated as one-based when more than one frame
                // time exists. For example, a count of 5 reads timeList[4], and a lone entry reads
                // index 0. DateOffset is multiplied by 60 into minutes, so 1.5 adds 90 minutes. A
                // null or too short list leaves the time unset.
                DateTime[] timeList = h264DecoderManager.GetFrameTimeList();
                if (timeList != null)
                {
                    int frameCount = 0;
                    if (timeList.Length > 1)
                        frameCount = Math.Max(h264DecoderManager.CurrentFrameCount - 1, 0);
                    if (timeList.Length > frameCount)
                        captureTime = timeList[frameCount].AddMinutes(data.DateOffset * 60d);
                }
            }
            #endregion

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = "jpg";
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dialog.Filter = UtilFunction.GetResourceString("Other_FileSaveDialog_Filter") + "|*.jpg";
            // Format_Snapshot is a resource format string. H.264 names get the milliseconds
            // appended (e.g. "123"), because several decoded frames can fall within one second.
            dialog.FileName = captureTime.ToString(UtilFunction.GetResourceString("Format_Snapshot"));
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                dialog.FileName += captureTime.ToString("fff");
            }

            // The FileOk handler rejects paths of MAX_PATH characters or more while the dialog is
            // still open.
            dialog.FileOk += new CancelEventHandler(FileDialog_FileOk);

            FileStream fs = null;
            string saveFileName = string.Empty;
            try
            {
                if (!(bool)dialog.ShowDialog())
                {
                    return;
                }
                saveFileName = dialog.FileName;

                ////保存先で禁止フォルダへの保存を禁止する
                if (!IsValidFolder(saveFileName))
                {
                    // The chosen path is checked against the protected system folders; a match is
                    // reported as a save failure and nothing is written.
                    RecordedVideoUtility.UI.SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Error_SaveFileFailed);
                    return;
                }
                if (data.Codec == BaseMovieData.CodecType.JPEG)
                {
                    if (File.Exists(imagePath))
                    {
                        // A local JPEG is copied byte for byte, overwriting an existing file the
                        // user picked in the dialog.
                        File.Copy(imagePath, saveFileName, true);
                    }
                    else
                    {
                        // An existing target is truncated and a new one is created, so the camera
                        // bytes fully replace any earlier content.
                        fs = new FileStream(saveFileName, File.Exists(saveFileName) ? FileMode.Truncate : FileMode.CreateNew, FileAccess.Write);
                        fs.Write(jpegData, 0, jpegData.Length);
                        fs.Close();
                    }
                }
                else
                {
                    #region H264の場合の取得
                    MemoryStream ms = null;
                    // The displayed H.264 frame is re-encoded as JPEG into memory, because only
                    // the decoded bitmap is available, not a JPEG file.
                    BitmapSource bmp = this.Control_Image_Jpeg.Source as BitmapSource;
                    if (bmp != null)
                    {
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        ms = new MemoryStream();
                        encoder.Frames.Add(BitmapFrame.Create(bmp));
                        encoder.Save(ms);
                    }

                    byte[] saveData = null;
                    if (ms != null)
                    {
                        saveData = ms.ToArray();
                    }
                    else
                    {
                        saveData = ((MemoryStream)((System.Windows.Media.Imaging.BitmapImage)this.Control_Image_Jpeg.Source).StreamSource).ToArray();
                    }

                    // OpenFile creates or replaces the file the user chose in the save dialog.
                    fs = (FileStream)dialog.OpenFile();
                    fs.Write(saveData, 0, saveData.Length);
                    fs.Flush();
                    fs.Close();
                    #endregion
                }
            }
            catch (Exception)
            {
                // On any failure, the first visible window whose parent is the app's root window
                // is closed before the app's own error message is shown.
                EnumWindows(new EnumerateWindowsCallback(this.EnumerateWindowsForFileDialogError), 0);
                //書いている途中で終了
                if (fs != null)
                {
                    // A partly written file is closed, and if closing fails it is truncated to
                    // zero length first. The file is then deleted so no half-written snapshot
                    // remains. This happens only when a stream was opened, so a failed File.Copy
                    // deletes nothing.
                    try
                    {
                        fs.Close();
                        fs = null;
                    }
                    catch
                    {
                        if (fs.CanWrite)
                        {
                            fs.SetLength(0);
                            fs.Close();
                        }
                        fs = null;
                    }

                    if (File.Exists(saveFileName))
                        File.Delete(saveFileName);
                }

                RecordedVideoUtility.UI.SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Error_SaveFileFailed);
            }
        }

        /// <summary>
        /// Setting Cancel keeps the save dialog open after the message, so the user can pick a
        /// shorter path instead of the save failing later.
        /// </summary>
        private void FileDialog_FileOk(object sender, CancelEventArgs e)
        {
            FileDialog dialog = sender as FileDialog;
            if (dialog != null)
            {
                if (dialog.FileName.Length >= MAX_PATH)
                {
                    RecordedVideoUtility.UI.SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Error_SaveFileFailed);
                    e.Cancel = true;
                }
            }
        }

        #region EnumWindowsCallback
        /// <summary>
        /// Callback for EnumWindows: returning 0 stops the enumeration after the first matching
        /// window, and returning 1 moves on to the next window. GA_ROOT (2) gives the top-level
        /// window that owns the main window, and only visible windows parented to it are closed.
        /// </summary>
        private int EnumerateWindowsForFileDialogError(IntPtr hwnd, int lParam)
        {
            if (IsWindowVisible(hwnd) != 0)
            {
                if (GetParent(hwnd).Equals(GetAncestor(new WindowInteropHelper(((App)App.Current).MainWindow).Handle, 2 /*GA_ROOT */)))
                {
                    //保存時の例外で上がってくるMessageBoxを閉じる
                    MainPage.PostMessage(hwnd, 0x0010/*WM_CLOSE*/, IntPtr.Zero, IntPtr.Zero);
                    return 0;
                }
            }

            return 1;
        }

        #endregion EnumWindowsCallback

        /// <summary>
        /// Returns false when the path lies inside Program Files, Windows or the common application
        /// data folder, and true otherwise. The csidl list ends with a 0 sentinel, and a folder
        /// that SHGetFolderPath cannot resolve is skipped.
        /// </summary>
        private bool IsValidFolder(string saveFileName)
        {
            //禁止フォルダ参照
            int[] csidl = new int[] { CSIDL_PROGRAM_FILES, CSIDL_WINDOWS, CSIDL_COMMON_APPDATA, 0 };
            StringBuilder pathStr = new StringBuilder(MAX_PATH);
            int index = 0;

            while (csidl[index] != 0)
            {
                if (SHGetFolderPath(IntPtr.Zero, csidl[index], IntPtr.Zero, 0, pathStr) != S_OK)
                {
                    ++index;
                    continue;
                }

                // Compares only the first folder-length + 1 characters, case-insensitively,
                // against the folder plus "\". So "C:\Windows\a.jpg" is rejected, but a sibling
                // such as "C:\WindowsData\a.jpg" is not, because its next character is not a
                // backslash.
                if (string.Compare(saveFileName, 0, pathStr.ToString() + @"\", 0, pathStr.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
                //64bitOSの場合のProgram File
                if (csidl[index] == CSIDL_PROGRAM_FILES && pathStr.Length >= STR_X86.Length && string.Compare(pathStr.ToString().Substring(pathStr.Length - STR_X86.Length, STR_X86.Length), STR_X86) == 0)
                {
                    // When the Program Files path ends with STR_X86, the part before that suffix
                    // is rejected as well, so both Program Files variants are covered.
                    string checkStr = pathStr.ToString().Substring(0, pathStr.Length - STR_X86.Length);
                    if (string.Compare(saveFileName, 0, checkStr + @"\", 0, checkStr.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return false;
                    }
                }
                //Win7の場合の
                if (csidl[index] == CSIDL_COMMON_APPDATA)
                {
                    // When the common data path ends with STR_PROGRAM_DATA, the drive root (first
                    // DRIVE_LEN characters) plus STR_APP_DATA is also rejected.
                    string checkStr = pathStr.ToString();
                    if (string.Compare(pathStr.ToString().Substring(pathStr.Length - PROGRAM_DATA_LEN, PROGRAM_DATA_LEN), STR_PROGRAM_DATA) == 0)
                    {
                        string root = checkStr.Substring(0, DRIVE_LEN);
                        checkStr = root + STR_APP_DATA;
                        if (string.Compare(saveFileName, 0, checkStr + @"\", 0, checkStr.Length + 1, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return false;
                        }
                    }
                }
                ++index;
            }
            return true;
        }

        /// <summary>
        /// Reads the filter from the controls into filterSetting, then refilters and re-sorts the
        /// movie list on the background worker with the current sort type and direction.
        /// </summary>
        private void Control_Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            #region Validation
            // Validation runs before the busy check, so an invalid date range is reported even
            // while another background job is running.
            if (!GetFilterSetting(ref filterSetting))
            {
                SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Warning_TooEarlierDate);
                return;
            }
            #endregion Validation

            #region 処理
            if (bgWorker.IsBusy)
            {
                return;
            }

            // The page stays disabled while filtering runs, and the selection is cleared before
            // the worker receives the list control.
            this.Control_Grid_Page.IsEnabled = false;

            this.Control_ListView_MovieList.SelectedItems.Clear();

            #region フィルタ
            BackgroundBaseData contents = new BackgroundBaseData();
            contents.SetData(BackgroundBaseData.DataType.FILTERSETTING, filterSetting);
            contents.SetData(BackgroundBaseData.DataType.MOVIELISTCONTROL, this.Control_ListView_MovieList);
            contents.SetData(BackgroundBaseData.DataType.SORTTYPE, sortType);
            contents.SetData(BackgroundBaseData.DataType.SORTDIRECTION, sortDirection);

            this.bgWorker.RunWorkerAsync(new BackgroundFiltering(contents));
            #endregion フィルタ

            #endregion 処理
        }
        #endregion Button Event
        #endregion MovieList

        #region Timeline Control
        /// <summary>
        /// Stops playback and moves to the start. For H.264 that is not fully downloaded,
        /// DisplayedFrameCount is reset to 0 before the slider moves, so decoding starts again from
        /// the first frame.
        /// </summary>
        private void Control_Button_ToTop_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            this.InitializeTimelineSlider();

            this.isFwd = false;
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                if (data.PcExist != IndexData.DownloadedType.COMPLETE)
                {
                    if (this.h264DecoderManager != null)
                        h264DecoderManager.DisplayedFrameCount = 0;
                }
            }
            this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Minimum;
        }

        /// <summary>
        /// Stops playback and moves to the end. For H.264 that is not fully downloaded, isH264ToEnd
        /// is set before the slider value changes, so the value-changed handling can see it.
        /// </summary>
        private void Control_Button_ToEnd_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            this.InitializeTimelineSlider();

            this.isFwd = true;
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                if (data.PcExist != IndexData.DownloadedType.COMPLETE)
                {
                    this.isH264ToEnd = true;
                }
            }
            this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Maximum;
        }

        /// <summary>
        /// Steps one frame forward, where a frame is measured differently for each codec and mode.
        /// </summary>
        private void Control_Button_FrameForword_Click(object sender, RoutedEventArgs e)
        {
            StopPlayerTimer();
            this.InitializeTimelineSlider();
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;

            if (data.Codec == BaseMovieData.CodecType.JPEG)
            {
                if (UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
                {
                    BaseMovieData.ImageId currentImage = null;
                    // In real-time mode the slider holds a time, not an index. Going forward, the
                    // current image is the last one whose TimeSpan is at or before the slider.
                    // Otherwise it is the first one after slider - 1.
                    if (isFwd)
                        currentImage = data.LocalIndexData.ImageList.FindLast(x => x.TimeSpan <= this.Control_Slider_Timeline.Value);
                    else
                        currentImage = data.LocalIndexData.ImageList.Find(x => x.TimeSpan > this.Control_Slider_Timeline.Value - 1);
                    int index = 0;
                    if (currentImage != null)
                        index = data.LocalIndexData.ImageList.IndexOf(currentImage);
                    // The index is capped at Count - 2 so that index + 1 is at most the last
                    // image. With TimeSpans [0, 3, 7] and slider 4 (forward), index 1 moves to 7;
                    // at 7 the index is capped to 1, so the slider stays at 7.
                    if (index > data.LocalIndexData.ImageList.Count - 2)
                        index = data.LocalIndexData.ImageList.Count - 2;

                    this.isFwd = true;
                    this.Control_Slider_Timeline.Value = (int)data.LocalIndexData.ImageList[index + 1].TimeSpan;
                }
                else
                {
                    this.Control_Slider_Timeline.Value = this.Control_Slider_Timeline.Value + 1;
                }
            }
            else
            {
                // For fully downloaded H.264, free-time frames are skipped as a block. For
                // example, inside a 10-frame free-time block at offset 3, the slider jumps by 10 -
                // 3 = 7. If the next frame starts such a block, the jump is its FrameCount + 1;
                // otherwise it moves by 1.
                if (data.PcExist == IndexData.DownloadedType.COMPLETE)
                {
                    int thisFrame = this.Control_Slider_Timeline.Value;
                    H264FrameInfo curFrame = this.h264DecoderManager.GetFrameInfo(thisFrame);
                    if (curFrame != null && curFrame.IsFreeTime)
                    {
                        this.Control_Slider_Timeline.Value += curFrame.FrameCount - this.h264DecoderManager.GetFrameOffset(thisFrame);
                    }
                    else
                    {
                        H264FrameInfo nextFrame = this.h264DecoderManager.GetFrameInfo(thisFrame + 1);
                        if (nextFrame != null && nextFrame.IsFreeTime)
                        {
                            this.Control_Slider_Timeline.Value += nextFrame.FrameCount + 1;
                        }
                        else
                        {
                            this.Control_Slider_Timeline.Value += 1;
                        }
                    }
                }
                else
                {
                    // While the streamed decoder has shown fewer frames than the MOV data holds,
                    // the value-changed handling is re-run at the same slider value instead of
                    // moving the slider.
                    if (this.h264DecoderManager.DisplayedFrameCount < this.h264DecoderManager.MovDataFrameLeng)
                        this.Control_Slider_Timeline_ValueChanged();
                    else
                        this.Control_Slider_Timeline.Value += 1;
                }
            }
        }


        /// <summary>
        /// Ends a slider drag: decoding stops and its counters are cleared. Streamed H.264 that is
        /// not playing steps DisplayedFrameCount back by one, never below 0. The timer is restarted
        /// only if the play button still has the in-play style.
        /// </summary>
        private void Control_Slider_Timeline_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                if (this.h264DecoderManager != null)
                {
                    this.h264DecoderManager.StopDecode();
                    this.h264DecoderManager.CountClear();
                    if (data.PcExist != IndexData.DownloadedType.COMPLETE && !isPlayH264)
                    {
                        if (this.h264DecoderManager.DisplayedFrameCount > 0)
                            this.h264DecoderManager.DisplayedFrameCount--;
                    }
                }
            }
            if (!this.playerTimer.IsEnabled)
            {
                if (this.Control_Button_PlayAndStop.Style == FindResource("PlayAndStopButtonInPlay"))
                {
                    this.playerTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stopping the timer and the decoder when the drag starts keeps playback from moving the
        /// slider under the user's drag.
        /// </summary>
        private void Control_Slider_Timeline_ThumbMouseDown(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.playerTimer.Stop();

            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                if (this.h264DecoderManager != null)
                {
                    this.h264DecoderManager.StopDecode();
                }
            }
        }

        #endregion Timeline Control

        #region H264

        /// <summary>
        /// WPF has already flipped IsChecked when this runs. A click within 600 ms of the last
        /// accepted one is undone and ignored, and only accepted clicks move lastClickDateTime. The
        /// checkbox stays disabled until OperatePlayH264CheckBoxEnable runs at the end of
        /// H264EnableEulaClosed.
        /// </summary>
        private void Control_CheckBox_PlayH264_Click(object sender, RoutedEventArgs e)
        {
            //押した結果通常連打したと認識しにくい600ms間、同じ値で通知が行われたら抑止とする。
            TimeSpan ts = (TimeSpan)(DateTime.Now - lastClickDateTime);
            if (ts.TotalMilliseconds < 600)
            {
                this.Control_CheckBox_PlayH264.IsChecked = ! this.Control_CheckBox_PlayH264.IsChecked;
                return;
            }

            lastClickDateTime = DateTime.Now;
            Control_CheckBox_PlayH264.IsEnabled = false;

            // Checking the box shows the EULA: No gives Cancel, and Yes with the decoder DLL
            // present gives Success. If the DLL is missing, a download starts and this method
            // returns, with the result arriving through DownloadCompleted. Unchecking drops the
            // decoder, frees the library and releases its occupancy slot, then finishes with
            // Success.
            EulaConfResult resultValue = EulaConfResult.Success;
            if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked))
            {
                this.Control_Grid_PageDisable.Visibility = System.Windows.Visibility.Visible;
                MessageBoxResult dlgRet = RecordedVideoUtility.UI.SDCardMessageBox.ShowH264EULA(((App)App.Current).MsgBoxEx);
                if (dlgRet == MessageBoxResult.No)
                {
                    resultValue = EulaConfResult.Cancel;
                }
                else
                {
                    if (!UtilFunction.IsDecLibDllExists())
                    {
                        // The camera session is checked before downloading; a lost session
                        // disables the app and finishes as Cancel.
                        if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
                        {
                            ((App)App.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                            H264EnableEulaClosed(EulaConfResult.Cancel);
                            return;
                        }

                        H264DecDownloader downloader = new H264DecDownloader();
                        downloader.DownloadCompleted = new H264DecDownloader.DownloadCompletedDeleagete(this.DownloadCompleted);
                        downloader.StartDownloadH264Decoder(RiUtilityGlobal.Instance.ConnectionData);
                        return;
                    }
                }
            }
            else
            {
                if (this.h264DecoderManager != null)
                {
                    h264DecoderManager.StopDecode();
                    this.h264DecoderManager = null;
                }
                UtilFunction.FreeDecLib();
                UtilFunction.RemoveDecLibDLLOccupancy();
            }
            H264EnableEulaClosed(resultValue);
        }

        /// <summary>
        /// Any download result other than Success finishes as Error, which unchecks the box and
        /// shows the H.264 error.
        /// </summary>
        public void DownloadCompleted(H264DecDownloader.DownloadResult downloadResult)
        {
            if (downloadResult == H264DecDownloader.DownloadResult.Success)
            {
                H264EnableEulaClosed(EulaConfResult.Success);
                return;
            }
            H264EnableEulaClosed(EulaConfResult.Error);
        }

        /// <summary>
        /// Common end of every H.264 enable or disable path. Cancel and Error uncheck the box
        /// first, so loading is attempted only when the box is still checked.
        /// </summary>
        public void H264EnableEulaClosed(EulaConfResult eulaConfResult)
        {
            if (eulaConfResult == EulaConfResult.Cancel)
            {
                this.Control_CheckBox_PlayH264.IsChecked = false;
            }
            else if (eulaConfResult == EulaConfResult.Error)
            {
                this.Control_CheckBox_PlayH264.IsChecked = false;
                RecordedVideoUtility.UI.SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Error_PlayH264);
            }


            if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked))
            {
                //ユーザが未登録の場合は実行時同時起動数を超えていないか超えているならロードを行わない
                bool canLoad = true;
                // Unregistered users must first get a DLL occupancy slot; without one the library
                // is not loaded and the box is unchecked with an error.
                if (! UtilFunction.IsRegisteredUser())
                {
                    if (! UtilFunction.AddDecLibDLLOccupancy())
                    {
                        canLoad = false;
                    }
                }
                if (canLoad)
                {
                    canLoad = UtilFunction.LoadDecLib();
                }
                if (!canLoad)
                {
                    RecordedVideoUtility.UI.SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, RecordedVideoUtility.UI.SDCardMessageBox.MessageCode.Error_PlayH264);
                    this.Control_CheckBox_PlayH264.IsChecked = false;
                }

            }

            this.Control_Grid_PageDisable.Visibility = System.Windows.Visibility.Hidden;
            // The first selected movie in display order is found. Since Count > 0, the loop always
            // stops on an existing item.
            if (this.Control_ListView_MovieList.SelectedItems.Count > 0)
            {
                int index = 0;
                for (; index < this.Control_ListView_MovieList.Items.Count; index++)
                {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(this.Control_ListView_MovieList.Items[index])) break;
                }
                IndexData data = this.Control_ListView_MovieList.Items[index] as IndexData;
                // If that movie is H.264, the selection-tracking state is reset and the selection
                // handler is run again, so the movie reloads with the new playback setting.
                if (data.Codec == BaseMovieData.CodecType.H264)
                {
                    this.LastMovieListSelectIndex = -1;
                    this.isMovieListChanging_Mouse = false;
                    this.isMovieListChanging_Key = false;
                    Control_ListView_MovieList_SelectionChanged(null, null);
                }
            }
            OperatePlayH264CheckBoxEnable();
        }
        #endregion H264

    }
}
