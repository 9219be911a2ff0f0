/*
 * Turns downloaded recording frames into .mov files on a background worker, producing one or more
 * files for each selected index entry. Dowork first confirms that every entry's local index loads
 * and lists images. It then sets the progress maximum on the UI thread and hands each entry to the
 * JPEG or H.264 builder, chosen by codec. Each builder writes frames into a MovConvertor backed by
 * a temporary file and starts a new output file when the per-file size limit is reached. It copies
 * each finished temporary file into the destination folder. Cancellation returns true, and
 * ErrorMessageCode holds the reason for a false result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace Selnevel.RecordedVideoUtility.Logic
{
    internal class BackgroundConvertMov : IBackground
    {
        /// <summary>
        /// Set once by the constructor. Dowork reads the index list, destination folder and
        /// progress control from it by DataType key, casting with as, so a missing or mistyped
        /// entry arrives as null.
        /// </summary>
        private BackgroundBaseData argument;

        // エラー時のメッセージコード
        public SDCardMessageBox.MessageCode ErrorMessageCode { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="arg">引数セット済みのインスタンス。</param>
        public BackgroundConvertMov(BackgroundBaseData arg)
        {
            this.argument = arg;
            // Default reason returned by GetErrorMsgCode when a step fails without choosing a more
            // specific code; the pre-check's missing-data warning is the only other code this
            // class assigns.
            ErrorMessageCode = SDCardMessageBox.MessageCode.Error_ConvertMovFailed;
        }

        #region public
        /// <summary>
        /// 別スレッドで実行する動画を変換するメソッド。
        /// </summary>
        /// <param name="worker">この処理の実行中に保持するワーカスレッド。</param>
        /// <returns>処理の成否 成功:true 失敗:false</returns>
        public bool Dowork(BackgroundWorker worker)
        {
            // Without a worker there is no way to report progress or see cancellation, so the run
            // fails at once with the default code.
            if (null == worker)
            {
                return false;
            }

            List<IndexData> indexDataList = this.argument.GetData(BackgroundBaseData.DataType.INDEXDATALIST) as List<IndexData>;
            String destinationPath = this.argument.GetData(BackgroundBaseData.DataType.DESTINATIONFOLDERPATH) as String;
            ProgressControl progress = this.argument.GetData(BackgroundBaseData.DataType.PROGRESSCONTROL) as ProgressControl;
            ////// 事前チェック

            // サムネールファイルの存在チェック。無かったら再度インデックスを取得しにいく。
            try
            {
                // Every entry is loaded before any conversion starts, so a single entry with no
                // readable local index or no images stops the whole run before any .mov is
                // written.
                foreach (IndexData indexData in indexDataList)
                {
                    if (false == indexData.LocalIndexData.Load(worker) || 0 == indexData.LocalIndexData.ImageList.Count)
                    {
                        // A failed Load while cancellation is pending is treated as the user
                        // stopping the run rather than as missing data, so true is returned and no
                        // warning code is set.
                        if (worker.CancellationPending)
                        {
                            return true;
                        }
                        this.ErrorMessageCode = SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData;
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while loading ends the run with the default conversion-failure
                // code.
                return false;
            }
            ////// 動画変換

            // キャンセルチェック
            if (worker.CancellationPending)
            {
                return true;
            }

            // プログレス初期化
            progress.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
                {
                    progress.ProgressMaximum = indexDataList.Count;
                }));
            // The report type's integer value is passed as the percentage argument of
            // ReportProgress.
            worker.ReportProgress((int)ProgressReportType.INITIALIZE);

            for (int i = 0; i < indexDataList.Count; ++i)
            {
                // Only JPEG is tested; every other codec value goes to the H.264 builder.
                if (BaseMovieData.CodecType.JPEG == indexDataList[i].Codec)
                {
                    // JPEG動画作成
                    if (this.CreateJpegVideo(worker, indexDataList[i], destinationPath) == false)
                    {
                        // A failure on one entry stops the loop; .mov files finished for earlier
                        // entries stay in the destination folder.
                        return false;
                    }
                }
                else
                {
                    // H264動画作成
                    if (this.CreateH264Video(worker, indexDataList[i], destinationPath) == false)
                    {
                        return false;
                    }
                }

                // キャンセルチェック
                if (worker.CancellationPending)
                {
                    return true;
                }
            }
            return true;
        }
        #endregion

        #region IBackground メンバー

        public SDCardMessageBox.MessageCode GetErrorMsgCode()
        {
            return this.ErrorMessageCode;
        }

        #endregion


        #region private
        /// <summary>
        /// Jpeg動画を作成する。
        /// </summary>
        private Boolean CreateJpegVideo(BackgroundWorker worker, IndexData indexData, String destination)
        {
            // Both paths start empty, and the cancel branch and the finally block test for "" to
            // tell whether a temporary output was ever opened.
            String createFileTempPath = "";
            String createFilePath = "";
            MovConvertor movConvertor = null;
            try
            {
                worker.ReportProgress((int)ProgressReportType.DOING);

                // The loop adds frames in list order, and each frame's display time is taken from
                // the next item's Date, so this order decides the frame timing.
                List<BaseMovieData.ImageId> imageIdList = indexData.LocalIndexData.GetInRangeImageIdList(indexData);

                // キャンセルチェック
                if (worker.CancellationPending)
                {
                    // Cancelling before the first frame returns true with no file created.
                    return true;
                }

                // An entry with no frames in range fails the run with the default code, not the
                // missing-data warning.
                if (null == imageIdList || 0 >= imageIdList.Count)
                {
                    return false;
                }

                // 画像追加ループ
                for (int j = 0; j < imageIdList.Count; ++j)
                {
                    BaseMovieData.ImageId imageId = imageIdList[j];

                    // Each frame's JPEG is looked up in the entry's local folder by a name built
                    // from its ImageId; if the file is missing, reading Length below throws, and
                    // the outer catch turns that into false.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.IO.Path.Combine(indexData.LocalIndexData.PcFolderPath, LocalMovieData.GetJpegFileName(imageId)));
                    // 作業中にキャンセルイベントの発生チェック
                    if (worker.CancellationPending)
                    {
                        // movファイルの一時ファイル保存パスが不整合になるのでmovファイルを出力して終了。
                        if (movConvertor != null && "" != createFileTempPath && "" != createFilePath)
                        {
                            // Closing before copying finishes the partial movie, so a cancel still
                            // delivers the frames added so far at createFilePath instead of
                            // leaving them only in the temporary file.
                            movConvertor.Close();
                            movConvertor = null;
                            File.Copy(createFileTempPath, createFilePath, true);
                            File.Delete(createFileTempPath);
                        }
                        return true;
                    }

                    // The open movie's size is subtracted from the destination's free space
                    // because that file is also copied there. For example, 5 GB free with a 1 GB
                    // movie open leaves 4 GB, and this frame must fit within the smaller of that
                    // and the temp drive's free space.
                    if (fileInfo.Length > this.GetFreeSpace(movConvertor == null ? 0 : movConvertor.FileSize, destination))
                    {
                        return false;
                    }

                    // When this frame exceeds the open movie's add limit, the current movie is
                    // finished and copied out, and the null check below starts a new file named
                    // from this frame's date.
                    if (null != movConvertor && fileInfo.Length > movConvertor.GetAddMaxSize())
                    {
                        movConvertor.Close();
                        movConvertor = null;
                        File.Copy(createFileTempPath, createFilePath, true);
                        File.Delete(createFileTempPath);
                    }

                    if (null == movConvertor)
                    {
                        movConvertor = new MovConvertor();

                        // Each segment is named from the date of its first frame; the copy is made
                        // with overwrite set to true, so an existing file of the same name is
                        // replaced.
                        createFilePath = System.IO.Path.Combine(destination, String.Format("{0}.mov", imageId.Date.ToString(UtilFunction.GetResourceString("Format_Snapshot"))));
                        if (260 <= createFilePath.Length) // Pathは259文字で終了(APIでは260文字扱い)
                        {
                            return false;
                        }

                        try
                        {
                            // A system temporary file is tried first; if it cannot be created, a
                            // random name in the destination folder is used instead, so the
                            // temporary and final files then share the destination drive.
                            createFileTempPath = System.IO.Path.GetTempFileName();
                        }
                        catch
                        {
                            createFileTempPath = System.IO.Path.Combine(destination, System.IO.Path.GetRandomFileName());
                        }

                        try
                        {
                            if (false == movConvertor.CreateVideoFile(createFileTempPath, MovConvertor.VideoType.JPEG))
                            {
                                return false;
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    try
                    {
                        using (FileStream fileStream = fileInfo.OpenRead())
                        {
                            using (BinaryReader binaryRead = new BinaryReader(fileStream))
                            {
                                if (null != fileStream && null != binaryRead)
                                {
                                    // The whole JPEG is read into memory, and the same byte array
                                    // is handed to AddImage.
                                    byte[] data = binaryRead.ReadBytes((int)fileInfo.Length);

                                    // Jpeg画像から
                                    BitmapImage bitmapImage = new BitmapImage();
                                    bitmapImage.BeginInit();
                                    bitmapImage.StreamSource = new System.IO.MemoryStream(data);
                                    bitmapImage.EndInit();

                                    // 表示時間(ms)は1msに設定
                                    TimeSpan displayTime = new TimeSpan(0,0,0,0,1);

                                    // Each frame is shown until the next frame's timestamp: frames
                                    // at 10:00:00.000 and 10:00:00.500 give 500 ms, while the last
                                    // frame keeps the 1 ms default.
                                    if (j + 1 < imageIdList.Count)
                                    {
                                        DateTime nextFramDate = imageIdList[j+1].Date;
                                        displayTime = nextFramDate.Subtract(imageIdList[j].Date);
                                    }

                                    // MOVファイルに追加
                                    // DateOffsetは時間単位。タイムスタンプはAPIの仕様により分単位。Min単位に変換する。

                                    if (movConvertor.AddImage(
                                        data,
                                        null,
                                        imageId.Date.AddHours(-indexData.DateOffset),
                                        indexData.DateOffset * Selnevel.Common.Constants.MinutesPerHour,
                                        displayTime.TotalMilliseconds,
                                        false,
                                        RiUtilityGlobal.Instance.ConnectionData.HostName) == false)
                                    {
                                        // The timestamp is shifted back by DateOffset hours, while
                                        // the offset itself is passed in minutes; for example,
                                        // DateOffset 9 with a 10:00 frame gives 01:00 and 540. A
                                        // false result leaves cleanup to the finally block, which
                                        // discards the unfinished segment.
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A read error or an exception from AddImage ends this entry with false;
                        // the finally block then closes the convertor and deletes the temporary
                        // file, so the unfinished segment is lost.
                        return false;
                    }
                }

                // Finishes the last segment. Execution reaches this point only after at least one
                // frame was added, because an empty list returned earlier, so movConvertor is not
                // null here.
                movConvertor.Close();
                movConvertor = null;
                File.Copy(createFileTempPath, createFilePath, true);
                File.Delete(createFileTempPath);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // On the success path movConvertor is already null and the temporary file already
                // deleted, so this cleanup acts only after an early return or an exception.
                if (null != movConvertor)
                {
                    movConvertor.Close();
                }

                if (("" != createFileTempPath) && File.Exists(createFileTempPath))
                {
                    File.Delete(createFileTempPath);
                }
            }

            // Also reached after a cancel inside the loop, so the value cannot tell a finished
            // entry from a cancelled one; Dowork checks CancellationPending itself after each
            // entry.
            return true;
        }

        /// <summary>
        /// H264動画を作成する。
        /// </summary>
        private bool CreateH264Video(BackgroundWorker worker, IndexData indexData, String destination)
        {
            String createFileTempPath = "";
            String createFilePath = "";
            MovConvertor movConvertor = null;
            try
            {
                worker.ReportProgress((int)ProgressReportType.DOING);

                // INDEXファイルに記述されているコマ情報ファイルの読み込み
                List<BaseMovieData.ImageId> imageIdList = indexData.LocalIndexData.GetInRangeImageIdList(indexData);

                // キャンセルチェック
                if (worker.CancellationPending)
                {
                    return true;
                }

                if (null == imageIdList || 0 >= imageIdList.Count)
                {
                    return false;
                }

                // i-index.dat分のループ
                for (int j = 0; j < imageIdList.Count; ++j)
                {
                    BaseMovieData.ImageId imageId = imageIdList[j];

                    // Same flow as the JPEG builder, except that each ImageId names one H.264
                    // movie file whose frames are extracted and appended one by one.
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.IO.Path.Combine(indexData.LocalIndexData.PcFolderPath, LocalMovieData.GetH264FileName(imageId)));
                    // 作業中にキャンセルイベントの発生チェック
                    if (worker.CancellationPending)
                    {
                        // movファイルの一時ファイル保存パスが不整合になるのでmovファイルを出力して終了。
                        if (movConvertor != null && "" != createFileTempPath && "" != createFilePath)
                        {
                            movConvertor.Close();
                            movConvertor = null;
                            File.Copy(createFileTempPath, createFilePath, true);
                            File.Delete(createFileTempPath);
                        }
                        return true;
                    }

                    if (fileInfo.Length > this.GetFreeSpace(movConvertor == null ? 0 : movConvertor.FileSize, destination))
                    {
                        return false;
                    }

                    // ファイルサイズが追加可能な上限を超える場合は、ファイルを分割して出力する。
                    if (null != movConvertor && fileInfo.Length > movConvertor.GetAddMaxSize())
                    {
                        movConvertor.Close();
                        movConvertor = null;
                        File.Copy(createFileTempPath, createFilePath, true);
                        File.Delete(createFileTempPath);
                    }

                    if (null == movConvertor)
                    {
                        movConvertor = new MovConvertor();

                        // 時間指定を正しく行うために、timeOffsetを加算しておく。
                        DateTime outputDate = imageId.Date.AddMinutes(indexData.DateOffset * Selnevel.Common.Constants.MinutesPerHour);

                        // Unlike the JPEG builder, the file name uses the frame date plus
                        // DateOffset hours, while AddImage receives the unshifted date; for
                        // example, DateOffset 9 with a 01:00 frame date names the file from 10:00.
                        createFilePath = System.IO.Path.Combine(destination, String.Format("{0}.mov", outputDate.ToString(UtilFunction.GetResourceString("Format_Snapshot"))));
                        if ((260) <= createFilePath.Length) // Pathは259文字で終了(APIでは260文字扱い)
                        {
                            return false;
                        }

                        try
                        {
                            createFileTempPath = System.IO.Path.GetTempFileName();
                        }
                        catch
                        {
                            createFileTempPath = System.IO.Path.Combine(destination, System.IO.Path.GetRandomFileName());
                        }

                        try
                        {
                            if (false == movConvertor.CreateVideoFile(createFileTempPath, MovConvertor.VideoType.H264))
                            {
                                return false;
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    try
                    {
                        using (FileStream fileStream = fileInfo.OpenRead())
                        {
                            using (BinaryReader binaryRead = new BinaryReader(fileStream))
                            {
                                using (H264DataExtractor extractor = new H264DataExtractor())
                                {
                                    if (null != fileStream && null != binaryRead)
                                    {
                                        // AnalyzeMoov parses the whole file held in memory, then
                                        // GetVideoFrame yields its frames; a false result fails
                                        // the entry.
                                        extractor.AnalyzeMoov(binaryRead.ReadBytes((int)fileInfo.Length));

                                        H264DataExtractor.Frame[] frames = null;
                                        if (false == extractor.GetVideoFrame(ref frames))
                                        {
                                            return false;
                                        }

                                        for (int k = 0; k < frames.Length; ++k)
                                        {
                                            var frame = frames[k];
                                            // Each extracted frame keeps its own duration; only
                                            // the last frame of a file that has a successor in the
                                            // list can be lengthened.
                                            double durationMs = frame.Duration;
                                            if (k == frames.Length-1
                                                && j < imageIdList.Count-1)
                                            {
                                                // I-indexの動画情報では、コマの取得可能な部分を最終コマに設定する
                                                // （走査モード対応で、0.03 sec以下のコマを許可）
                                                // server の getmovie では次のI-Indexの日付から差分を取るが、
                                                // RUV ではコマの目標日時を合わせる方法を提供するため、
                                                // 最終コマの表示時間を次のコマと合わせる。

                                                var nextId = imageIdList[j+1];

                                                // 最終コマ->次のコマの目標までの時間を計算する。
                                                var delayToNext = nextId.Date - extractor.VideoEndTime;

                                                // 一コマを超える差分の時は、最終コマの表示を遅らせて補正する。
                                                // 1/2 TPS(0.05 sec) の2コマごと次の動画になる場合でも、
                                                // 移動検知動画(1 TSP)の動画はスキップしない。
                                                if(delayToNext.TotalMilliseconds >= ( 1000 / (2 * H264DataExtractor.MaxScanningFramerate)))
                                                {
                                                    // Example: a VideoEndTime of 10:00:05.000 and a next
                                                    // file dated 10:00:06.000 add 1000 ms to the last
                                                    // frame's duration. Gaps below the half-frame
                                                    // threshold at the maximum scanning rate are
                                                    // ignored, so consecutive files play back to back.
                                                    durationMs += delayToNext.TotalMilliseconds;
                                                }
                                            }

                                            if (false == movConvertor.AddImage(
                                                frame.Data,
                                                frame.CodecInformation,
                                                imageId.Date,
                                                indexData.DateOffset * Selnevel.Common.Constants.MinutesPerHour,
                                                durationMs,
                                                frame.IsKeyFrame,
                                                RiUtilityGlobal.Instance.ConnectionData.HostName))
                                            {
                                                // Each frame is disposed once it has been handed to
                                                // AddImage, on the failure path as well as the
                                                // success path.
                                                frame.Dispose();
                                                return false;
                                            }
                                            frame.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                movConvertor.Close();
                movConvertor = null;
                File.Copy(createFileTempPath, createFilePath, true);
                File.Delete(createFileTempPath);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (null != movConvertor)
                {
                    movConvertor.Close();
                }

                if (("" != createFileTempPath) && File.Exists(createFileTempPath))
                {
                    File.Delete(createFileTempPath);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the smaller of the temp drive's free space and the destination's free space
        /// minus the movie being built, since the growing temporary file and its later copy need
        /// room on both drives.
        /// </summary>
        private long GetFreeSpace(long movFileSize, String destination)
        {
            try
            {
                long tempRemain = new DriveInfo(System.IO.Path.GetTempPath()).AvailableFreeSpace;
                long destRemain = new DriveInfo(destination).AvailableFreeSpace - movFileSize;

                return Math.Min(tempRemain, destRemain);
            }
            catch
            {
                // 空き容量を取得できない保存先（ネットワーク共有など）では容量不足としない
            }
            // long.MaxValue makes the caller's size comparison always pass, so conversion
            // continues without a space limit.
            return long.MaxValue;
        }


        #endregion

    }
}
