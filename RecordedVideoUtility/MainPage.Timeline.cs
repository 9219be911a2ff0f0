/*
 * Responds to timeline slider moves by finding the frame or file to show for the one selected
 * recording and updating the frame or file counter. The frame comes from the PC's download index
 * or from the card's index, and is shown from a local JPEG file, a local H.264 file passed to the
 * decoder manager, or data fetched from the camera. The player timer helpers start and stop timed
 * stepping, lock and unlock the operation panels and keep isPlayH264 in step with the timer.
 * OperatePlayButtonEnable works out which playback buttons are usable from the slider position,
 * the codec, the download state and the decoder's frame counts. The shared state is prevPos,
 * isFwd, isPlayH264, isH264ToEnd, h264DecoderManager and playerTimer. On success the handler ends
 * by storing prevPos, refreshing the buttons and clearing isH264ToEnd; every failure returns
 * before those steps.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using static Selnevel.RecordedVideoUtility.Logic.CameraCommunicator;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility
{
    public partial class MainPage : Page
    {
        /// <summary>
        /// Called with no event arguments, so any code that moves the slider can call it directly.
        /// The slider value means a frame index in frame mode, recording time in real-time mode, or
        /// an entry of ID_List for partial downloads.
        /// </summary>
        private void Control_Slider_Timeline_ValueChanged()
        {
            // Later steps cast SelectedItem to IndexData, so with no selection there is nothing to
            // show.
            if (Control_ListView_MovieList.SelectedItems.Count == 0)
            {
                return;
            }
            // While the slider is still being set up, value changes must not load frames.
            if (!isSliderInitialize)
            {
                return;
            }
            // Picks where the image comes from: true reads it from the download folder, false
            // fetches it from the camera. It only matters when the recording is not fully
            // downloaded, since COMPLETE always takes the local route.
            bool IsUseLocalIndex = false;
            BaseMovieData.ImageId imageId = null;
            IndexData indexData = Control_ListView_MovieList.SelectedItem as IndexData;
            BaseMovieData movData = null;
            // Fully downloaded recordings use the local index and all others use the card index.
            // The partial-download branch below may switch to the other index for each frame.
            if (indexData.PcExist == IndexData.DownloadedType.COMPLETE)
            {
                movData = indexData.LocalIndexData;
                IsUseLocalIndex = true;
            }
            else
            {
                movData = indexData.SdIndexData;
            }
            // On the H.264 COMPLETE path this stays 0, because the decoder's frame counts, not
            // list positions, track where playback is.
            int currentPos = 0;
            // While the decoder is playing and has frames left, it moves itself forward. The
            // handler then only refreshes the file number and the backward buttons, and returns
            // without loading or reaching the shared state updates at the end.
            if (indexData.Codec == BaseMovieData.CodecType.H264 && indexData.PcExist == IndexData.DownloadedType.COMPLETE)
            {
                if (this.h264DecoderManager != null
                    && this.isPlayH264
                    && this.h264DecoderManager.CurrentFrameCount < this.h264DecoderManager.EndFrameCount)
                {
                    if (null != indexData.LocalIndexData && indexData.LocalIndexData.ImageList.Count > 0)
                    {
                        this.UpdateH264FileNumber(indexData);
                    }
                    // Once past the first decoded frame, stepping back and jumping to the top
                    // become meaningful.
                    if (this.h264DecoderManager.CurrentFrameCount > 0)
                    {
                        Control_Button_FrameReverse.IsEnabled = true;
                        Control_Button_ToTop.IsEnabled = true;
                    }
                    return;
                }
            }
            else
            {
                // In real-time mode the slider value is compared with each ImageId.TimeSpan. isFwd
                // keeps the direction so stepping forward and stepping back pick images from
                // opposite sides of the value.
                if (UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked))
                {
                    // Value 0 always shows the first image and resets the direction to forward.
                    if (Control_Slider_Timeline.Value == 0)
                    {
                        imageId = movData.ImageList[0];
                        isFwd = true;
                    }
                    else
                    {
                        // Going forward picks the last image at or before the value. Going back
                        // picks the first image whose TimeSpan is above value minus one. For
                        // example, with TimeSpans 0, 10 and 20 and value 15, forward gives 10 and
                        // backward gives 20.
                        if (isFwd)
                        {
                            imageId = movData.ImageList.FindLast(x => x.TimeSpan <= Control_Slider_Timeline.Value);
                        }
                        else
                        {
                            imageId = movData.ImageList.Find(x => x.TimeSpan > Control_Slider_Timeline.Value - 1);
                        }
                        // Reaching Maximum flips the direction, so later moves while coming back
                        // pick the image at or after the value.
                        if (Control_Slider_Timeline.Value == Control_Slider_Timeline.Maximum)
                        {
                            isFwd = false;
                        }
                    }
                }
                else if (indexData.PcExist != IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    imageId = movData.ImageList[Control_Slider_Timeline.Value];
                    IsUseLocalIndex = false;
                }
                else
                {
                    // For partial downloads, ID_List maps each slider position to an id string. An
                    // id longer than seven characters is looked up in the local index and read
                    // from disk. Any other id is looked up in the card index and fetched from the
                    // camera.
                    string value = ID_List[Control_Slider_Timeline.Value];
                    if (value.Length > 7)
                    {
                        for (int i = 0; i < indexData.LocalIndexData.ImageList.Count; i++)
                        {
                            if (value.CompareTo(indexData.LocalIndexData.ImageList[i].Id) == 0)
                            {
                                imageId = indexData.LocalIndexData.ImageList[i];
                                break;
                            }
                        }
                        IsUseLocalIndex = true;
                        movData = indexData.LocalIndexData;
                    }
                    else
                    {
                        for (int i = 0; i < indexData.SdIndexData.ImageList.Count; i++)
                        {
                            if (value.CompareTo(indexData.SdIndexData.ImageList[i].Id) == 0)
                            {
                                imageId = indexData.SdIndexData.ImageList[i];
                                break;
                            }
                        }
                        IsUseLocalIndex = false;
                        movData = indexData.SdIndexData;
                    }
                }

                // If nothing matches, for example a real-time value below the first TimeSpan or an
                // id missing from its index, nothing is shown and prevPos keeps its old value.
                if (imageId == null)
                {
                    return;
                }
                // For partial downloads the two indexes number their entries differently, so the
                // slider value is used as the position instead of the list index.
                currentPos = movData.ImageList.IndexOf(imageId);
                if (indexData.PcExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                {
                    currentPos = Control_Slider_Timeline.Value;
                }
            }

            // The labels count from one. For example, with Maximum 9 and Value 3 the label shows 4
            // of 10.
            int Slider_MaxCount = Control_Slider_Timeline.Maximum + 1;
            int Slider_CurrentCount = Control_Slider_Timeline.Value + 1;
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                // For a fully downloaded JPEG recording, the current number is the position in the
                // whole local list plus one. The total counts only the images that
                // GetInRangeImageIdList keeps for this recording.
                if (indexData.PcExist == IndexData.DownloadedType.COMPLETE)
                {
                    Control_Label_FrameNumber.Content = string.Format(
                        UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"),
                            Convert.ToString(movData.ImageList.IndexOf(imageId) + 1),
                            movData.GetInRangeImageIdList(indexData).Count.ToString());
                }
                else if (indexData.PcExist == IndexData.DownloadedType.NOTDOWNLOAD)
                {
                    Control_Label_FrameNumber.Content = string.Format(
                        UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"),
                            Convert.ToString(movData.ImageList.IndexOf(imageId) + 1),
                            indexData.SdIndexData.ImageList.Count.ToString());
                }
                else
                {
                    Control_Label_FrameNumber.Content = string.Format(
                        UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"),
                            Slider_CurrentCount.ToString(),
                            Slider_MaxCount.ToString());
                }
            }
            else
            {
                // For H.264, UpdateH264FileNumber sets the label when a local list exists.
                // Otherwise the label uses the file-number title with the slider position and
                // count.
                if (indexData.PcExist == IndexData.DownloadedType.COMPLETE && null != indexData.LocalIndexData && indexData.LocalIndexData.ImageList.Count > 0)
                {
                    this.UpdateH264FileNumber(indexData);
                }
                else
                {
                    Control_Label_FrameNumber.Content = string.Format(
                        UtilFunction.GetResourceString("Control_Label_FileNumberTitle"),
                            Slider_CurrentCount.ToString(),
                            Slider_MaxCount.ToString());
                }
            }

            // Local route: the recording is fully downloaded, or this partial-download frame was
            // found in the local index.
            if (indexData.PcExist == IndexData.DownloadedType.COMPLETE || IsUseLocalIndex)
            {
                if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                {
                    // The file is reloaded only when the position changes. For example, real-time
                    // ticks that land on the same image do not read the file again.
                    if (currentPos != prevPos)
                    {
                        string directoryName = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath,
                            UtilFunction.GetMoiveFolderName(Control_ListView_MovieList.SelectedItem as IndexData));
                        string path = Path.Combine(directoryName, LocalMovieData.GetJpegFileName(imageId));
                        if (!File.Exists(path))
                        {
                            CreateImageFailed(SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                            return;
                        }
                        else
                        {
                            BitmapImage image = new BitmapImage();
                            if (UtilFunction.LoadImage(path, ref image))
                            {
                                this.UpdateImageSource(image);
                                Control_Image_Jpeg.Tag = path;
                                // ReadHeader returns a creation time and a minute offset, and
                                // their sum is shown as the recording time. For example, 10:00
                                // with an offset of 540 shows 19:00. A header that can't be read
                                // is reported as a file error even though the image is already
                                // shown.
                                short plusMinute = 0;
                                DateTime dtCreateDate = DateTime.MinValue;
                                if (Logic.Util.JpegUtil.ReadHeader(path, out dtCreateDate, out plusMinute))
                                {
                                    dtCreateDate = dtCreateDate.AddMinutes(plusMinute);
                                    Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(dtCreateDate);
                                }
                                else
                                {
                                    CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                    return;
                                }
                            }
                            else
                            {
                                CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                return;
                            }
                        }
                    }
                }
                else if (indexData.PcExist == IndexData.DownloadedType.COMPLETE)
                {
                    // For a fully downloaded H.264 recording, the slider value is a frame index
                    // across the whole recording. GetFrameInfo maps it to MovFileIndex, which
                    // picks the ImageId whose file holds that frame.
                    H264FrameInfo frameInfo = this.h264DecoderManager.GetFrameInfo(Control_Slider_Timeline.Value);
                    imageId = movData.ImageList[frameInfo.MovFileIndex];

                    string directoryName = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath,
                        UtilFunction.GetMoiveFolderName(Control_ListView_MovieList.SelectedItem as IndexData));
                    string path = Path.Combine(directoryName, LocalMovieData.GetH264FileName(imageId));

                    if (File.Exists(path))
                    {
                        FileInfo fileInfo = new System.IO.FileInfo(path);
                        using (FileStream fs = fileInfo.OpenRead())
                        {
                            using (BinaryReader binReader = new BinaryReader(fs))
                            {
                                // The whole file is read into memory and handed to the decoder
                                // together with its id before any frame is drawn.
                                if (this.h264DecoderManager.AnalyzeData(binReader.ReadBytes((int)fileInfo.Length), imageId.Id))
                                {
                                    Control_Image_Jpeg.Tag = path;
                                    // While playing, WriteFrameAdd continues from the slider
                                    // frame. When idle, WriteSliderIndexFrame jumps straight to
                                    // that frame.
                                    if (this.isPlayH264)
                                    {
                                        if (this.h264DecoderManager.WriteFrameAdd(Control_Slider_Timeline.Value) == false)
                                        {
                                            CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        if (this.h264DecoderManager.WriteSliderIndexFrame(Control_Slider_Timeline.Value) == false)
                                        {
                                            CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        CreateImageFailed(SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                        return;
                    }
                }
                else
                {
                    // This is the H.264 partial-download frame found locally. The file is analysed
                    // only when the decoder does not already hold this id, so stepping within one
                    // loaded file skips the disk read.
                    bool analyzeSucceeded = true;
                    if (!this.h264DecoderManager.IsLoaded(imageId.Id))
                    {
                        string directoryName = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath,
                            UtilFunction.GetMoiveFolderName(Control_ListView_MovieList.SelectedItem as IndexData));
                        string path = Path.Combine(directoryName, indexData.Codec == BaseMovieData.CodecType.JPEG ? LocalMovieData.GetJpegFileName(imageId) : LocalMovieData.GetH264FileName(imageId));

                        FileInfo fileInfo = new System.IO.FileInfo(path);
                        if (File.Exists(path))
                        {
                            using (FileStream fs = fileInfo.OpenRead())
                            {
                                using (BinaryReader binReader = new BinaryReader(fs))
                                {
                                    analyzeSucceeded = this.h264DecoderManager.AnalyzeData(binReader.ReadBytes((int)fileInfo.Length), imageId.Id);
                                }
                            }
                        }
                        else
                        {
                            CreateImageFailed(SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                            return;
                        }
                    }
                    if (analyzeSucceeded)
                    {
                        // The tag holds the id rather than the path on this route.
                        Control_Image_Jpeg.Tag = imageId.Id.ToString();
                        // While playing, the next frame is added. After a jump to the end,
                        // isH264ToEnd asks for the file's last frame. Otherwise the next frame is
                        // shown.
                        if (this.isPlayH264)
                        {
                            analyzeSucceeded = this.h264DecoderManager.WriteFrameAdd();
                        }
                        else
                        {
                            if (this.isH264ToEnd)
                            {
                                analyzeSucceeded = this.h264DecoderManager.WriteLastFrame();
                            }
                            else
                            {
                                analyzeSucceeded = this.h264DecoderManager.WriteNextFrame();
                            }
                        }
                    }
                    if (!analyzeSucceeded)
                    {
                        CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                        return;
                    }
                }
            }
            else
            {
                // Camera route. Any exception thrown while fetching, saving or decoding ends in
                // the catch below.
                try
                {
                    byte[] data = null;
                    if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        // Every camera request first checks the session. A lost session disables
                        // the app with a restart message rather than a per-frame error.
                        if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
                        {
                            ((App)Application.Current).ShowMessageAndDisabled(
                                SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                            return;
                        }
                        // A card problem reported by CheckSdStatus is shown as the image error,
                        // and no fetch is tried.
                        SDCardMessageBox.MessageCode res = RiUtilityGlobal.Instance.CameraCommunicator.CheckSdStatus();
                        if (res != SDCardMessageBox.MessageCode.None)
                        {
                            CreateImageFailed(res);
                            return;
                        }
                        else
                        {
                            if (RiUtilityGlobal.Instance.CameraCommunicator.GetFileData(indexData.SdIndexData.RecordType, indexData.Codec,
                                    imageId.Id.ToString(), ref data))
                            {
                                SDCardMessageBox.MessageCode messageCode = SDCardMessageBox.MessageCode.None;
                                // CheckTimeRange checks the fetched JPEG against the selected
                                // recording. On failure, messageCode carries the reason to show.
                                if (CheckTimeRange(data, indexData, out messageCode))
                                {
                                    try
                                    {
                                        // Decoding from the in-memory bytes can throw on bad data,
                                        // and that is reported as a file error.
                                        BitmapImage bitmapImage = new BitmapImage();
                                        bitmapImage.BeginInit();
                                        bitmapImage.StreamSource = new MemoryStream(data);
                                        bitmapImage.EndInit();
                                        this.UpdateImageSource(bitmapImage);
                                    }
                                    catch
                                    {
                                        CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                        return;
                                    }
                                    Control_Image_Jpeg.Tag = imageId.Id.ToString();
                                    short plusMinute = 0;
                                    DateTime dtCreateDate = DateTime.MinValue;
                                    if (Logic.Util.JpegUtil.ReadHeader(data, out dtCreateDate, out plusMinute))
                                    {
                                        dtCreateDate = dtCreateDate.AddMinutes(plusMinute);
                                        Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(dtCreateDate);
                                    }
                                    else
                                    {
                                        CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                        return;
                                    }
                                }
                                else
                                {
                                    CreateImageFailed(messageCode);
                                    return;
                                }
                            }
                            else
                            {
                                // A failed fetch with the FileTypeChange result means the file on
                                // the card now has a different format, which gets its own warning.
                                // Any other failure is reported as a connection error.
                                if (RiUtilityGlobal.Instance.CameraCommunicator.cameraCommunicationResult ==
                                    Logic.CameraCommunicator.CameraCommunicationResult.FileTypeChange)
                                {
                                    this.CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                }
                                else
                                {
                                    this.CreateImageFailed(SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                }
                                return;
                            }
                        }
                    }
                    else
                    {
                        // An H.264 file fetched from the camera is also saved under the download
                        // folder when there is one. localDirectory stays empty when the folder
                        // setting is empty or the folder can't be created, and then the data is
                        // fetched into memory only.
                        bool mustFetchFile = false;
                        string localDirectory = string.Empty;
                        if (!string.IsNullOrEmpty(RiUtilityGlobal.Instance.HostDownloadFolderPath))
                        {
                            if (Directory.Exists(RiUtilityGlobal.Instance.HostDownloadFolderPath))
                            {
                                localDirectory = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath,
                                    UtilFunction.GetMoiveFolderName(indexData));
                            }
                            else
                            {
                                // A failure to create the folder is swallowed, which leaves
                                // localDirectory empty and selects the memory-only fetch.
                                try
                                {
                                    Directory.CreateDirectory(RiUtilityGlobal.Instance.HostDownloadFolderPath);
                                    localDirectory = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath,
                                        UtilFunction.GetMoiveFolderName(indexData));
                                }
                                catch
                                { }
                            }
                        }

                        string localFileName = string.Empty;
                        string filename = string.Empty;
                        if (!string.IsNullOrEmpty(localDirectory))
                        {
                            // The file name is a dash, the image time as HHmmss, a dash and the
                            // id. For example, 14:05:09 with id 123 gives "-140509-123.mov" in the
                            // movie folder.
                            filename = "-";
                            filename += imageId.Date.ToString("HHmmss");
                            filename += "-";
                            filename += imageId.Id.ToString();
                            localFileName = Path.Combine(localDirectory, filename) + ".mov";
                        }

                        // The file is fetched when the decoder doesn't hold this id. Even when it
                        // does, it is fetched again if the saved copy is missing.
                        if (!this.h264DecoderManager.IsLoaded(imageId.Id))
                        {
                            mustFetchFile = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(localDirectory))
                            {
                                // A saved file has the video start time, formatted with
                                // Format_Snapshot, inserted after the path separator. For example,
                                // "dir\-140509-123.mov" becomes "dir\<start>-140509-123.mov".
                                int posTag = localFileName.IndexOf(@"\-");
                                DateTime dtStartDate = this.h264DecoderManager.GetVideoStartTime();
                                string downloadedFilePath = localFileName.Insert(posTag + 1, dtStartDate.ToString(UtilFunction.GetResourceString("Format_Snapshot")));
                                if (!Directory.Exists(localDirectory) || !File.Exists(downloadedFilePath))
                                {
                                    mustFetchFile = true;
                                }
                            }
                        }

                        bool getFileresult = true;
                        if (mustFetchFile)
                        {
                            // The same session and card checks as the JPEG route run before any
                            // transfer.
                            if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
                            {
                                ((App)Application.Current).ShowMessageAndDisabled(
                                    SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                                return;
                            }
                            SDCardMessageBox.MessageCode res = RiUtilityGlobal.Instance.CameraCommunicator.CheckSdStatus();
                            if (res != SDCardMessageBox.MessageCode.None)
                            {
                                CreateImageFailed(res);
                                return;
                            }

                            bool result = false;
                            if (string.IsNullOrEmpty(localDirectory))
                            {
                                result = RiUtilityGlobal.Instance.CameraCommunicator.GetFileData(indexData.SdIndexData.RecordType, indexData.Codec,
                                    imageId.Id.ToString(), ref data);
                            }
                            else
                            {
                                // The folder is created before the transfer. This overload gets
                                // localFileName so the fetched file is stored there as well as
                                // returned in data.
                                Directory.CreateDirectory(localDirectory);
                                result = RiUtilityGlobal.Instance.CameraCommunicator.GetFileData(indexData.SdIndexData.RecordType, imageId.Id.ToString(), localFileName, ref data);
                            }
                            if (!result)
                            {
                                if (RiUtilityGlobal.Instance.CameraCommunicator.cameraCommunicationResult
                                    == Logic.CameraCommunicator.CameraCommunicationResult.FileTypeChange)
                                {
                                    this.CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                }
                                else
                                {
                                    this.CreateImageFailed(SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed);
                                }
                                return;
                            }

                            // A start time of DateTime.MinValue from the decoder counts as a
                            // failed analysis.
                            getFileresult = this.h264DecoderManager.AnalyzeData(data, imageId.Id);
                            if (getFileresult)
                            {
                                DateTime TimeStart = this.h264DecoderManager.GetVideoStartTime();
                                if (TimeStart == DateTime.MinValue)
                                {
                                    getFileresult = false;
                                }
                                else
                                {
                                    // Only a start later than the index's recording start is
                                    // checked, because a negative gap never exceeds the range. If
                                    // the gap is over VIDEO_VALID_TIME_RANGE minutes, the card
                                    // file is taken to belong to another recording: the saved copy
                                    // is deleted and the warning is shown.
                                    TimeSpan deltaTime = TimeStart - indexData.RecStartDate;
                                    if (deltaTime.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                                    {
                                        if (localFileName != string.Empty)
                                        {
                                            try
                                            {
                                                // The name is built the same way as the saved-file
                                                // check above, so the file deleted is the one the
                                                // fetch wrote.
                                                int posTag = localFileName.IndexOf(@"\-");
                                                DateTime dtStartDate = this.h264DecoderManager.GetVideoStartTime();
                                                localFileName = localFileName.Insert(posTag + 1, dtStartDate.ToString(UtilFunction.GetResourceString("Format_Snapshot")));
                                                if (File.Exists(localFileName))
                                                {
                                                    File.Delete(localFileName);
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                        this.CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                                        return;
                                    }
                                }
                            }
                        }

                        // The frame is chosen the same way as on the local partial-download route.
                        if (getFileresult)
                        {
                            Control_Image_Jpeg.Tag = imageId.Id.ToString();
                            if (this.isPlayH264)
                            {
                                getFileresult = this.h264DecoderManager.WriteFrameAdd();
                            }
                            else
                            {
                                if (this.isH264ToEnd)
                                {
                                    getFileresult = this.h264DecoderManager.WriteLastFrame();
                                }
                                else
                                {
                                    getFileresult = this.h264DecoderManager.WriteNextFrame();
                                }
                            }
                        }
                        if (!getFileresult)
                        {
                            CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception shows the failure with no specific message code, and
                    // NetworkExcept then handles the exception itself.
                    CreateImageFailed(SDCardMessageBox.MessageCode.None);
                    NetworkExcept(ex);
                    return;
                }
            }

            // These lines are reached only after a successful display. A failed position is
            // therefore tried again on the next change, and isH264ToEnd survives a failure.
            prevPos = currentPos;
            OperatePlayButtonEnable();
            isH264ToEnd = false;
        }

        /// <summary>
        /// Runs the same session and card checks as the handler, but a card problem is shown in a
        /// message box. Returns true only when both checks pass.
        /// </summary>
        private bool CheckMemoryCardStatus()
        {
            if (!RiUtilityGlobal.Instance.CameraCommunicator.Exmem.CheckSession())
            {
                ((App)Application.Current).ShowMessageAndDisabled(
                    SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                return false;
            }
            SDCardMessageBox.MessageCode res = RiUtilityGlobal.Instance.CameraCommunicator.CheckSdStatus();
            if (res != SDCardMessageBox.MessageCode.None)
            {
                SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, res);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The step the player timer adds to the timeline at each tick: frames, or tenths of a second
        /// of recording time in real-time play. Quick forward and reverse in real-time play go three
        /// times as fast, as their frame steps come three times as often.
        /// </summary>
        private enum TimerType
        {
            NEXT_BYFRAME = 1,
            NEXT_BYTIMESTAMP = 3,
            PREV_BYFRAME = -1,
            PREV_BYTIMESTAMP = -3,
        }

        /// <summary>
        /// Stopping first makes the stop-time reset run and the new interval apply on restart. The
        /// interval is in 100-nanosecond ticks. A negative interval becomes Int32.MaxValue ticks,
        /// about 214.7 seconds.
        /// </summary>
        private void ControlTimer(int step, int interval)
        {
            StopPlayerTimer();
            frameStep = step;
            playerTimer.Interval = new TimeSpan((interval >= 0) ? interval : Int32.MaxValue);
            StartPlayerTimer();
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        private void StopPlayerTimer()
        {
            // When the timer is not running this does nothing, so isPlayH264 and the decoder are
            // left as they are.
            if (!playerTimer.IsEnabled)
                return;
            playerTimer.Stop();
            PlayPartsStyleReset();
            Control_StackPanel_OperButtons.IsEnabled = true;
            Control_Panel_Movie.IsEnabled = true;
            // Clearing isPlayH264 and stopping the decoder ends H.264 playback together with the
            // timer. The buttons are then recomputed for the idle state.
            this.isPlayH264 = false;
            if (this.h264DecoderManager != null)
            {
                this.h264DecoderManager.StopDecode();
            }
            OperateButtonEnable();
            OperatePlayButtonEnable();
        }

        /// <summary>
        /// Start the timer
        /// </summary>
        private void StartPlayerTimer()
        {
            // The timer starts only if it is stopped, but the locked panels and the playing style
            // are applied every time.
            if (!playerTimer.IsEnabled)
                playerTimer.Start();
            PlayPartsStyleReset();
            Control_Button_PlayAndStop.Style = (Style)this.FindResource("PlayAndStopButtonInPlay");
            Control_StackPanel_OperButtons.IsEnabled = false;
            Control_Panel_Movie.IsEnabled = false;
            OperateButtonEnable();
            // The mode radio buttons and snapshot are locked during play. OperatePlayButtonEnable
            // below turns the radio buttons back off because the timer is running.
            Control_RadioButton_RealTime.IsEnabled = false;
            Control_RadioButton_Frame.IsEnabled = false;
            Control_Button_Snapshot.IsEnabled = false;
            this.isPlayH264 = true;
            OperatePlayButtonEnable();
        }

        /// <summary>
        /// Reset display of button images when play operation
        /// </summary>
        private void PlayPartsStyleReset()
        {
            // Puts all three play buttons back to their idle styles, so at most one playing style
            // is shown after a later change.
            Control_Button_PlayAndStop.Style = (Style)this.FindResource("PlayAndStopButton");
            Control_Button_QuickReverse.Style = (Style)this.FindResource("RWButton");
            Control_Button_QuickForward.Style = (Style)this.FindResource("FFButton");
        }

        /// <summary>
        /// Update the enabled state of the playback buttons
        /// </summary>
        private void OperatePlayButtonEnable()
        {
            // Everything is enabled first, then switched off according to the slider position and
            // the recording.
            Control_Slider_Timeline.IsEnabled = true;
            Control_Button_ToTop.IsEnabled = true;
            Control_Button_FrameReverse.IsEnabled = true;
            Control_Button_QuickReverse.IsEnabled = true;
            Control_Button_PlayAndStop.IsEnabled = true;
            Control_Button_QuickForward.IsEnabled = true;
            Control_Button_FrameForword.IsEnabled = true;
            Control_Button_ToEnd.IsEnabled = true;
            Control_RadioButton_RealTime.IsEnabled = true;
            Control_RadioButton_Frame.IsEnabled = true;
            // A maximum of 0 means the slider has one position, so every control is off. A single
            // selected H.264 recording gets buttons back from the decoder's counts.
            if (Control_Slider_Timeline.Maximum == 0)
            {
                Control_Slider_Timeline.IsEnabled = false;
                Control_Button_ToTop.IsEnabled = false;
                Control_Button_FrameReverse.IsEnabled = false;
                Control_Button_QuickReverse.IsEnabled = false;
                Control_Button_PlayAndStop.IsEnabled = false;
                Control_Button_QuickForward.IsEnabled = false;
                Control_Button_FrameForword.IsEnabled = false;
                Control_Button_ToEnd.IsEnabled = false;
                Control_RadioButton_RealTime.IsEnabled = false;
                Control_RadioButton_Frame.IsEnabled = false;

                if (Control_ListView_MovieList.SelectedItems.Count == 1)
                {
                    IndexData selItemIndexData = Control_ListView_MovieList.SelectedItem as IndexData;
                    if (selItemIndexData.Codec == BaseMovieData.CodecType.H264)
                    {
                        if (this.h264DecoderManager != null)
                        {
                            // This only applies when the file holds more than one frame. For
                            // example, with 30 frames, 30 displayed allows only top and reverse, 5
                            // displayed also allows play, forward and end, and 1 displayed allows
                            // only play, forward and end.
                            int movDataLen = this.h264DecoderManager.MovDataFrameLeng;
                            if (movDataLen > 1)
                            {
                                if (this.h264DecoderManager.DisplayedFrameCount >= movDataLen)
                                {
                                    Control_Button_ToTop.IsEnabled = true;
                                    Control_Button_FrameReverse.IsEnabled = true;
                                }
                                else if (this.h264DecoderManager.DisplayedFrameCount > 1)
                                {
                                    Control_Button_PlayAndStop.IsEnabled = true;
                                    Control_Button_FrameReverse.IsEnabled = true;
                                    Control_Button_FrameForword.IsEnabled = true;
                                    Control_Button_ToEnd.IsEnabled = true;
                                    Control_Button_ToTop.IsEnabled = true;
                                }
                                else
                                {
                                    Control_Button_PlayAndStop.IsEnabled = true;
                                    Control_Button_FrameForword.IsEnabled = true;
                                    Control_Button_ToEnd.IsEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            Control_Button_PlayAndStop.IsEnabled = true;
                            Control_Button_FrameForword.IsEnabled = true;
                            Control_Button_ToEnd.IsEnabled = true;
                        }
                    }
                }
            }
            else
            {
                // At the first position, backward moves are off. For an H.264 recording not fully
                // downloaded, the decoder can still step back inside the current file once more
                // than one frame has been shown.
                if (Control_Slider_Timeline.Value == Control_Slider_Timeline.Minimum)
                {
                    Control_Button_ToTop.IsEnabled = false;
                    Control_Button_FrameReverse.IsEnabled = false;
                    Control_Button_QuickReverse.IsEnabled = false;
                    if (Control_ListView_MovieList.SelectedItems.Count == 1)
                    {
                        IndexData selItemIndexData = Control_ListView_MovieList.SelectedItem as IndexData;
                        if (selItemIndexData.Codec == BaseMovieData.CodecType.H264 && selItemIndexData.PcExist != IndexData.DownloadedType.COMPLETE
                            && this.h264DecoderManager != null)
                        {
                            if (this.h264DecoderManager.DisplayedFrameCount > 1)
                            {
                                Control_Button_ToTop.IsEnabled = true;
                                Control_Button_FrameReverse.IsEnabled = true;
                            }
                        }
                    }
                }
                else if (Control_Slider_Timeline.Value == Control_Slider_Timeline.Maximum)
                {
                    Control_Button_PlayAndStop.IsEnabled = false;
                    Control_Button_QuickForward.IsEnabled = false;
                    Control_Button_FrameForword.IsEnabled = false;
                    Control_Button_ToEnd.IsEnabled = false;
                    if (Control_ListView_MovieList.SelectedItems.Count == 1)
                    {
                        IndexData selItemIndexData = Control_ListView_MovieList.SelectedItem as IndexData;
                        if (selItemIndexData.Codec == BaseMovieData.CodecType.H264 && selItemIndexData.PcExist != IndexData.DownloadedType.COMPLETE
                            && this.h264DecoderManager != null)
                        {
                            if (this.h264DecoderManager.DisplayedFrameCount < this.h264DecoderManager.MovDataFrameLeng)
                            {
                                Control_Button_PlayAndStop.IsEnabled = true;
                                Control_Button_FrameForword.IsEnabled = true;
                                Control_Button_ToEnd.IsEnabled = true;
                            }
                        }
                    }
                }
                if (Control_ListView_MovieList.SelectedItems.Count == 1)
                {
                    IndexData selItemIndexData = Control_ListView_MovieList.SelectedItem as IndexData;
                    // A JPEG recording not fully downloaded can't switch between real-time and
                    // frame mode. H.264 recordings never get quick reverse or quick forward.
                    if (selItemIndexData.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        if (selItemIndexData.PcExist != IndexData.DownloadedType.COMPLETE)
                        {
                            Control_RadioButton_RealTime.IsEnabled = false;
                            Control_RadioButton_Frame.IsEnabled = false;
                        }
                    }
                    else
                    {
                        Control_Button_QuickReverse.IsEnabled = false;
                        Control_Button_QuickForward.IsEnabled = false;
                    }
                }

                // While the timer runs, the mode can't change, whatever was enabled above.
                if (playerTimer.IsEnabled)
                {
                    Control_RadioButton_RealTime.IsEnabled = false;
                    Control_RadioButton_Frame.IsEnabled = false;
                }
            }
            // The H.264 play checkbox is recomputed on every button refresh.
            this.OperatePlayH264CheckBoxEnable();
        }

        private void OperatePlayH264CheckBoxEnable()
        {
            // The checkbox is locked while the timer runs, while H.264 play is flagged, or while
            // the decoder reports decoding in progress.
            if (this.playerTimer.IsEnabled || this.isPlayH264)
            {
                this.Control_CheckBox_PlayH264.IsEnabled = false;
                return;
            }
            if (this.h264DecoderManager != null && this.h264DecoderManager.IsDecodeProcess)
            {
                this.Control_CheckBox_PlayH264.IsEnabled = false;
                return;
            }
            this.Control_CheckBox_PlayH264.IsEnabled = true;
        }

        private void Control_ToggleButton_Filter_Click(object sender, RoutedEventArgs e)
        {
            this.Control_Border_Filter.Visibility =
                (this.Control_ToggleButton_Filter.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
            // The list height is recomputed after the filter panel is shown or collapsed, since
            // the panel takes space from the list.
            AdjustMovieListHeight();
        }
    }
}
