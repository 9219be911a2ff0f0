/*
 * Responds to a change of selection in the movie list. On the UI thread it first tears down the
 * previous selection's state: it stops the player timer, asks the local search and selection
 * workers to cancel, stops the H.264 decoder manager and resets the playback controls. It then
 * chooses one of three paths. A multi-selection only adjusts labels. An H.264 row, when H.264
 * playback is unchecked, only shows a count of matching .mov files. Otherwise a fresh
 * BackgroundWorker runs one of three DoWork handlers, picked by the row's download state. Those
 * handlers read downloaded files or fetch the first image from the camera, and show the first JPEG
 * image or H.264 frame. The downloaded and partly downloaded handlers then restart the local
 * search worker, while the not-downloaded one only enables the movie controls. The shared
 * h264DecoderManager is created on the worker thread and cleared on the UI thread, and both sides
 * do this under h264DecoderManagerLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using static Selnevel.RecordedVideoUtility.Logic.CameraCommunicator;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using static Selnevel.RecordedVideoUtility.Logic.Mov.H264DecControl;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility
{
    public partial class MainPage : Page
    {
        /// <summary>
        /// h264DecoderManagerの作成と破棄の排他用
        /// </summary>
        private readonly object h264DecoderManagerLock = new object();

#region Button event handler

        /// <summary>
        /// Runs on the UI thread for every selection change and must finish its teardown before any
        /// new worker starts. All steps from the timer stop to the label reset run whenever the
        /// early-return guards pass, so even a cleared or multiple selection leaves the view empty
        /// and the movie grid disabled. Only a single selection can reach the background worker.
        /// </summary>
        private void Control_ListView_MovieList_SelectionChanged(object sender,
                                                                SelectionChangedEventArgs e)
        {
            // マウス操作かキーボード操作、もしくは同じ動画選択の場合、処理を終了する。
            if (isMovieListChanging_Mouse || isMovieListChanging_Key)
            {
                return;
            }
            // The same-row shortcut applies only to a single selection, because
            // LastMovieListSelectIndex is set to -1 for any other count. For example, select row
            // 3, ctrl-click row 5 (count 2, index becomes -1), then click row 3 alone: 3 differs
            // from -1, so row 3 is loaded again.
            if (Control_ListView_MovieList.SelectedItems.Count == 1 &&
                LastMovieListSelectIndex == Control_ListView_MovieList.SelectedIndex)
            {
                return;
            }

            StopPlayerTimer();

            // ローカル検索実行中なら停止する
            if (bgWorker_LocalSearch.IsBusy)
            {
                // CancelAsync only raises CancellationPending, so the local search worker may
                // still be running when this handler goes on. The DoWork handlers below wait for
                // it to stop before they restart it.
                bgWorker_LocalSearch.CancelAsync();
            }

            // 変更中バックグラウンド処理実行中なら停止する。
            if (bgWorker_SelectionChanged != null && bgWorker_SelectionChanged.IsBusy)
            {
                // The old worker keeps running until it next polls CancellationPending, and
                // Dispose does not stop its thread. Each DoWork handler polls through its own
                // sender reference, not through this field, so setting the field to null does not
                // hide the cancel request from the running handler.
                bgWorker_SelectionChanged.CancelAsync();
                bgWorker_SelectionChanged.Dispose();
                bgWorker_SelectionChanged = null;
                ((App)Application.Current).MsgBoxEx.HideAll();
            }

            // H264の再生コールバックイベントを停止する
            lock (this.h264DecoderManagerLock)
            {
                // The null check and the clearing happen under the same lock the H.264 loop uses
                // to create or fetch the manager. A worker whose cancel was requested above either
                // sees CancellationPending inside the lock and returns, or finds the field null at
                // its next check and returns.
                if (h264DecoderManager != null)
                {
                    h264DecoderManager.StopDecode();
                    h264DecoderManager = null;
                    OperatePlayH264CheckBoxEnable();
                }
            }

            // コントロールの表示を初期状態に戻す。
            Control_Image_Jpeg.Source = null;
            isSliderInitialize = false;
            Control_Slider_Timeline.Value = 0;
            Control_Grid_MovieControl.IsEnabled = false;
            OperateButtonEnable();
            // Calls the size-changed handler directly, with null sender and args, after the image
            // source has been cleared.
            Page_Main_SizeChanged(null, null);
            Control_Label_RecTime.Content = UtilFunction.GetResourceString("Other_DateTimeNoData");
            Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"), "-", "-");
            Control_TextBlock_h264Count.Text = string.Format(UtilFunction.GetResourceString("Control_Label_h264Count"), "-");
            Control_RadioButton_Frame.IsChecked = true;

            // JPEG、H264の切り替えを行うか否かを決める。
            if (Control_ListView_MovieList.SelectedItems.Count != 1)
            {
                // Setting -1 here means the next single selection never matches the same-row
                // check, whichever row it is.
                LastMovieListSelectIndex = -1;
                Visibility itemVisibility = Visibility.Visible;
                if (Control_ListView_MovieList.SelectedItems.Count > 1)
                {
                    // SelectedItems holds items in the order they were picked, so this scans Items
                    // to find the topmost selected row. Only that row's codec decides whether the
                    // play-type controls are hidden for the whole multi-selection.
                    int index;
                    for (index = 0; index < Control_ListView_MovieList.Items.Count; index++)
                    {
                        if (Control_ListView_MovieList.SelectedItems.Contains(Control_ListView_MovieList.Items[index]))
                        {
                            break;
                        }
                    }
                    // The scan always breaks before running past the end, because more than one
                    // item is selected and each selected item is in Items. So index is a valid row
                    // here.
                    IndexData selectedData = Control_ListView_MovieList.Items[index] as IndexData;
                    if (selectedData.Codec == BaseMovieData.CodecType.H264)
                    {
                        Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FileNumberTitle"), "-", "-");
                        itemVisibility = Visibility.Hidden;
                    }
                }
                Control_Label_PlayType.Visibility = itemVisibility;
                Control_RadioButton_RealTime.Visibility = itemVisibility;
                Control_RadioButton_Frame.Visibility = itemVisibility;
                return;
            }

            LastMovieListSelectIndex = Control_ListView_MovieList.SelectedIndex;
            IndexData indexData = Control_ListView_MovieList.SelectedItem as IndexData;
            // Real-time and frame-by-frame play types are offered only for JPEG rows. H.264 rows
            // hide the label and both radio buttons.
            Control_Label_PlayType.Visibility = indexData.Codec == BaseMovieData.CodecType.JPEG ? Visibility.Visible : Visibility.Hidden;
            Control_RadioButton_RealTime.Visibility = indexData.Codec == BaseMovieData.CodecType.JPEG ? Visibility.Visible : Visibility.Hidden;
            Control_RadioButton_Frame.Visibility = indexData.Codec == BaseMovieData.CodecType.JPEG ? Visibility.Visible : Visibility.Hidden;

            // 選択された行にh264があった場合、h264ファイル一覧の件数を表示する。
            if (!UtilFunction.IsTrue(Control_CheckBox_PlayH264.IsChecked) &&
                indexData.Codec == BaseMovieData.CodecType.H264)
            {
                // When this returns, the count text keeps the "-" placeholder set during the reset
                // above.
                if (indexData.PcExist == IndexData.DownloadedType.NOTDOWNLOAD &&
                    !Control_ListView_MovieList.IsEnabled)
                {
                    // 新着一覧を取得中は、h264ファイル一覧の非PC表示処理を実施しない
                    return;
                }

                // The count starts at 0, so a row with nothing downloaded shows 0 rather than "-".
                Control_TextBlock_h264Count.Text = string.Format(UtilFunction.GetResourceString("Control_Label_h264Count"), 0);
                if (indexData.PcExist != IndexData.DownloadedType.NOTDOWNLOAD)
                {
                    string moveFolderPath = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(Control_ListView_MovieList.SelectedItem as IndexData));
                    if (!Directory.Exists(moveFolderPath))
                    {
                        SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                        return;
                    }
                    int cnt = 0;
                    // A name counts only if it has 14 digits, a dash, 6 digits, a dash, an
                    // optional letter from the class, 2 digits, an underscore and 3 digits. For
                    // example, 20150117132020-202759-E01_000.mov matches. The pattern has no end
                    // anchor, so text after "mov" is allowed. GetFiles returns full paths, which
                    // is why the file name is taken before matching.
                    Regex reg = new Regex("^[0-9]{14}-[0-9]{6}-[E|M|U|T]{0,1}[0-9]{2}_[0-9]{3}.mov");
                    string[] FileData = Directory.GetFiles(moveFolderPath, "*.mov");
                    foreach (string str in FileData)
                    {
                        if (reg.IsMatch(Path.GetFileName(str)))
                        {
                            cnt++;
                        }
                    }
                    Control_TextBlock_h264Count.Text = string.Format(UtilFunction.GetResourceString("Control_Label_h264Count"), cnt);
                }

                return;
            }

            // A new worker is made for every load. WorkerSupportsCancellation must be true, or the
            // CancelAsync call on the next selection change throws InvalidOperationException.
            bgWorker_SelectionChanged = new BackgroundWorker();
            bgWorker_SelectionChanged.WorkerSupportsCancellation = true;

            if (indexData.PcExist == IndexData.DownloadedType.COMPLETE)
            {
                // DLが完了した場合は、バックグラウンド処理に認証が必要な「圧縮して保存」と「削除」ボタンを無効にする。
                Control_Button_ConvertMov.IsEnabled = false;
                Control_Button_Delete.IsEnabled = false;
                // Each handler detaches itself as soon as it starts, so the worker runs the chosen
                // handler once.
                bgWorker_SelectionChanged.DoWork += new DoWorkEventHandler(bgWorker_SelectionChangedDownloaded_DoWork);
            }
            else if (indexData.PcExist == IndexData.DownloadedType.DOWNLOADPARTLY)
            {
                // This return comes after the worker was created but before it is started. The
                // field then holds an idle worker whose IsBusy is false, so the next selection
                // change simply replaces it.
                if (!Control_ListView_MovieList.IsEnabled)
                {
                    // 新着一覧を取得中は、非PCの処理を実施しない
                    return;
                }
                // DLが完了したファイルが1つでもある場合は、バックグラウンド処理に認証が必要な「ダウンロード」と「削除」ボタンを無効にする。
                Control_Button_Donwload.IsEnabled = false;
                Control_Button_Delete.IsEnabled = false;
                bgWorker_SelectionChanged.DoWork += new DoWorkEventHandler(bgWorker_SelectionChangedDownloadPartly_DoWork);
            }
            else
            {
                if (!Control_ListView_MovieList.IsEnabled)
                {
                    // 新着一覧を取得中は、非PCの処理を実施しない
                    return;
                }
                // DLが完了したファイルが無い場合は、バックグラウンド処理に認証が必要な「ダウンロード」と「削除」ボタンを無効にする。
                Control_Button_Donwload.IsEnabled = false;
                Control_Button_Delete.IsEnabled = false;
                bgWorker_SelectionChanged.DoWork += new DoWorkEventHandler(bgWorker_SelectionChangedNotDownload_DoWork);
            }
            // The row's IndexData goes to the worker as args.Argument. The handlers never touch
            // SelectedItem from the worker thread.
            bgWorker_SelectionChanged.RunWorkerAsync(indexData);
        }

        /// <summary>
        /// Updates the index data of the downloaded files of the selected entry in the background:
        /// the timeline is set up and the movie controls enabled when it is done. An H.264 entry's
        /// timeline comes from its decoder manager, so it waits until that has read the first file.
        /// </summary>
        private void UpdateIndex()
        {
            IndexData indexData = Control_ListView_MovieList.SelectedItem as IndexData;
            // RunWorkerAsync throws if the worker is already busy, so a running search is left
            // alone rather than restarted. For H.264, the timeline needs the decoder manager, so
            // the method does nothing until the loading handler has created it.
            if (indexData == null || bgWorker_LocalSearch.IsBusy
                || (indexData.Codec == BaseMovieData.CodecType.H264 && h264DecoderManager == null))
            {
                return;
            }

            // The slider, the movie grid and the real-time flag are taken here on the UI thread.
            // That is why the worker handlers only call this method through Dispatcher.Invoke.
            BackgroundBaseData data = new BackgroundBaseData();
            data.SetData(BackgroundBaseData.DataType.INDEXDATA, indexData);
            data.SetData(BackgroundBaseData.DataType.SLIDERCONTROL, Control_Slider_Timeline);
            data.SetData(BackgroundBaseData.DataType.IS_REALTIMEPLAY, UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked));
            data.SetData(BackgroundBaseData.DataType.MOVIEGRID, Control_Grid_MovieControl);
            bgWorker_LocalSearch.RunWorkerAsync(new BackgroundLoadLocalData(data));
        }

#endregion

#region background process

        /// <summary>
        /// Runs on a worker thread for a fully downloaded row. It filters the download folder to
        /// pattern-matching files and makes sure the local index agrees with them. For JPEG it
        /// shows the first in-period image, and for H.264 it feeds each in-period file to the
        /// shared decoder manager. It then restarts the local search. Every UI change goes through
        /// Dispatcher.Invoke, and CancellationPending is polled between steps so that a newer
        /// selection stops it early.
        /// </summary>
        private void bgWorker_SelectionChangedDownloaded_DoWork(object sender,
                                                            DoWorkEventArgs args)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            bgWorker.DoWork -= new DoWorkEventHandler(bgWorker_SelectionChangedDownloaded_DoWork);

            IndexData indexData = (IndexData)args.Argument;

            // 選択したファイルがあるフォルダパス
            string targetDirecotryName = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));

            // ファイルの拡張子
            string extention = indexData.Codec == BaseMovieData.CodecType.JPEG ? "jpg" : "mov";
            string saveFileExtention = "*." + extention;

            // ダウンロードディレクトリの事前チェック
            if (!Directory.Exists(targetDirecotryName))
            {
                // DLで選択したフォルダパスが存在しない場合、デジカメからの情報と異なるため、
                // DL先のファイルパスを「ターゲットが見つからない」と表示して処理終了
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                }));
                return;
            }
            // Only .jpg files are listed for JPEG rows and only .mov files for H.264 rows. The
            // paths returned are full paths.
            string[] filePathList = Directory.GetFiles(targetDirecotryName, saveFileExtention);

            // ファイル名から不要なファイルを除く
            Regex reg = new Regex("^[0-9]{14}-[0-9]{6}-[E|M|U|T]{0,1}[0-9]{2}_[0-9]{3}." + extention);
            // The filter works on a copy so that entries can be removed while the original array
            // is walked. Names that fail the pattern are dropped.
            List<string> list = new List<string>(filePathList.ToArray());
            foreach (string filePath in filePathList)
            {
                if (bgWorker.CancellationPending)
                {
                    return;
                }

                if (!reg.IsMatch(Path.GetFileName(filePath)))
                {
                    list.Remove(filePath);
                }
            }
            filePathList = list.ToArray();
            if (bgWorker.CancellationPending)
            {
                return;
            }

            // A folder with no matching file is reported the same way as a missing folder.
            if (filePathList.Length <= 0)
            {
                // Downloadファイル無しの場合、DL済み取得処理をキャンセルして「ファイルが見つからない」と表示して処理終了
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                }));
                return;
            }

            if (bgWorker.CancellationPending)
            {
                return;
            }

            // This early call lets a JPEG row start its local search before the image is shown.
            // For an H.264 row it normally returns at once, because the selection handler cleared
            // the manager and this worker creates it only further down.
            this.Dispatcher.Invoke(new Action(UpdateIndex));

            if (bgWorker.CancellationPending)
            {
                return;
            }

            // 一覧情報からDLしたファイルのindex情報を取得する。
            List<BaseMovieData.ImageId> imageIdList = indexData.LocalIndexData.ImageList;
            // The index is loaded again when it is missing or its count differs from the files
            // found. For example, 5 matching files against 4 cached entries triggers Load. The
            // JPEG branch later uses one index for both lists, so the two must line up.
            if (imageIdList == null || imageIdList.Count != filePathList.Length)
            {
                indexData.LocalIndexData.Load(bgWorker);
                imageIdList = indexData.LocalIndexData.ImageList;
            }

            if (bgWorker.CancellationPending)
            {
                return;
            }

            // Only the first image whose event time lies within the recording period is
            // considered, because the loop breaks after it. That image is shown only if its Date
            // is within VIDEO_VALID_TIME_RANGE minutes of the start, after the start is shifted by
            // DateOffset hours. For example, with a start of 10:00 and an offset of 9, an image
            // dated 19:05 is 5 minutes after the shifted start.
            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
            {
                // JPG画像を表示する
                int dispImageIndex = -1;

                for (int index = 0; index < imageIdList.Count; index++)
                {
                    // 録画期間外の撮影時刻のデータは対象外
                    DateTime eventTime = Logic.Util.UtilFunction.GetEventTime(imageIdList[index].Id, indexData.RecStartDate);
                    // Images with event times outside the recording period are skipped, and the
                    // search moves on to the next one.
                    if (eventTime < indexData.RecStartDate || eventTime > indexData.RecLastDate)
                    {
                        continue;
                    }

                    // 撮影時刻が録画開始時刻からVIDEO_VALID_TIME_RANGE分を超過していたら表示対象なし
                    TimeSpan sinceRecStart = imageIdList[index].Date - indexData.RecStartDate.AddHours(indexData.DateOffset);
                    if (sinceRecStart.TotalMinutes <= BaseMovieData.VIDEO_VALID_TIME_RANGE)
                    {
                        dispImageIndex = index;
                    }
                    break;
                }
                // -1 means either no image fell within the period or the first in-period image was
                // too late.
                if (dispImageIndex == -1)
                {
                    // 表示できる画像が無い場合、エラー表示して処理終了
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                    }));
                    return;
                }

                // 画像の表示を行う
                bool isDispResult = true;
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    // dispImageIndex comes from imageIdList but indexes filePathList, so this
                    // relies on both lists being in the same order. The list entries are already
                    // full paths, and Path.Combine returns a rooted second argument as it is.
                    isDispResult = DispJpegFirstImage(Path.Combine(targetDirecotryName, filePathList[dispImageIndex]));
                }));
                // On failure no local search is started.
                if (!isDispResult)
                {
                    return;
                }
            }
            else
            {
                // isCreateImage makes sure the timeline slider is set up once, on the first file
                // that decodes. decoderManager keeps a local reference, so decoding can run
                // outside the lock even if the field is cleared meanwhile.
                bool isCreateImage = false;
                H264DecoderManager decoderManager = null;
                int index = 0;
                while (index < imageIdList.Count)
                {
                    FileInfo fileinfo;
                    BinaryReader br;

                    // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                    if (bgWorker.CancellationPending)
                    {
                        return;
                    }
                    // 録画期間内の撮影時刻のH264データのみ読み込む
                    DateTime eventTime = Logic.Util.UtilFunction.GetEventTime(imageIdList[index].Id, indexData.RecStartDate);
                    // Both bounds are inclusive: a file whose event time equals the recording
                    // start or end is still loaded.
                    if (!(eventTime < indexData.RecStartDate) && !(eventTime > indexData.RecLastDate))
                    {
                        // The file name is rebuilt from the image id, not taken from filePathList.
                        // So an indexed file missing from disk makes OpenRead throw.
                        fileinfo = new FileInfo(Path.Combine(targetDirecotryName, LocalMovieData.GetH264FileName(imageIdList[index])));
                        using (FileStream fs = fileinfo.OpenRead())
                        {
                            using (br = new BinaryReader(fs))
                            {
                                bool result = false;

                                // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                                // 選択変更での破棄（UIスレッド）と排他にして、中断後には作成しない。
                                lock (this.h264DecoderManagerLock)
                                {
                                    // This check sits inside the lock so that a manager is never
                                    // created after the UI thread has torn down for a newer
                                    // selection.
                                    if (bgWorker.CancellationPending)
                                    {
                                        return;
                                    }

                                    // The first in-period file creates the manager with
                                    // UpdateImage as its decode callback. Later files reuse it and
                                    // add to the same manager.
                                    if (h264DecoderManager == null)
                                    {
                                        h264DecoderManager = new H264DecoderManager(new DecodedImageAndTimeCallback(UpdateImage));
                                    }
                                    decoderManager = h264DecoderManager;
                                }

                                // H264ファイルを解析し、先頭フレームのsps、フレーム情報一覧の取得を行う。
                                // これがないと、再生できない。
                                result = decoderManager.AnalyzeData(br.ReadBytes((int)fileinfo.Length), imageIdList[index].Id);

                                if (result)
                                {
                                    // ファイルの撮影時刻が、index記載の撮影時刻からVIDEO_VALID_TIME_RANGE分超過
                                    if (h264DecoderManager == null)
                                    {
                                        return;
                                    }
                                    DateTime videoEndTime = decoderManager.GetVideoEndTime();
                                    // DateTime.MinValue from GetVideoEndTime is treated as a
                                    // failed file.
                                    if (videoEndTime == DateTime.MinValue)
                                    {
                                        result = false;
                                    }
                                    else
                                    {
                                        TimeSpan timeSpan = videoEndTime - indexData.RecStartDate;
                                        // Once a file ends more than VIDEO_VALID_TIME_RANGE
                                        // minutes after RecStartDate, the while loop is left. That
                                        // file and all later ones are not given frame info, and
                                        // the after-loop check decides whether anything usable was
                                        // loaded.
                                        if (timeSpan.TotalMinutes > BaseMovieData.VIDEO_VALID_TIME_RANGE)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // The slider setup runs through Dispatcher.Invoke because it
                                // touches controls. It runs only after the first file analyzed
                                // successfully.
                                if (result && !isCreateImage)
                                {
                                    // 先頭画像の作成が初めてだったら、デコード用コントロールを作成する。
                                    this.Dispatcher.Invoke(new Action(delegate()
                                    {
                                        InitializeTimelineSlider();
                                    }));
                                    isCreateImage = true;
                                }

                                // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                                if (bgWorker.CancellationPending)
                                {
                                    return;
                                }

                                // 先頭フレームの情報を表示する。
                                if (result)
                                {
                                    if (h264DecoderManager != null)
                                    {
                                        // The loop index goes to UpdateFrameInfo. This is the
                                        // position in imageIdList, which counts skipped
                                        // out-of-period entries as well.
                                        result = decoderManager.UpdateFrameInfo(index);
                                    }
                                    else
                                    {
                                        return;
                                    }                                    
                                }

                                if (bgWorker.CancellationPending)
                                {
                                    return;
                                }

                                // A single failed file ends the whole load with a file error.
                                // Files already analyzed stay in the manager.
                                if (!result)
                                {
                                    this.Dispatcher.Invoke(new Action(delegate()
                                    {
                                        CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                    }));
                                    return;
                                }
                            }
                        }
                    }

                    // The index advances outside the period check, so out-of-period entries are
                    // stepped over rather than retried.
                    index++;
                }

                // Only out-of-period entries, or a first file already past the valid range, leave
                // the manager missing or empty. In that case the row is reported as having no
                // usable data.
                if (h264DecoderManager == null || decoderManager == null || decoderManager.GetVideoFileCount() <= 0)
                {
                    // 時刻変更してデコード成功したファイルが無かったら、UIスレッド経由でエラー表示する。
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                    }));
                    return;
                }
            }

            // ローカルファイルのシーケンスバーの見える化処理の処理を開始する
            // ローカルファイルは動画も確認するため、バックグラウンド中の処理が終了しても値を変更する
            if (bgWorker_LocalSearch.IsBusy)
            {
                // UpdateIndex returns without starting anything while the search worker is busy.
                // So this waits until the cancelled search has really stopped before the restart
                // below.
                bgWorker_LocalSearch.CancelAsync();

                while (bgWorker_LocalSearch.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
            if (bgWorker.CancellationPending)
            {
                return;
            }

            prevPos = 0;

            // The second call comes after the H.264 manager exists, so this time the timeline
            // index is loaded for both codecs.
            this.Dispatcher.Invoke(new Action(UpdateIndex));
        }

        /// <summary>
        /// Runs on a worker thread for a partly downloaded row. It compares the first SD index
        /// entry with a downloaded file. If they match, the local file is shown. If they differ,
        /// the first image is fetched from the camera and checked against the recording time range
        /// before it is shown. Either way, the local search is then started directly on the UI
        /// thread.
        /// </summary>
        private void bgWorker_SelectionChangedDownloadPartly_DoWork(object sender,
                                                                DoWorkEventArgs args)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            bgWorker.DoWork -= new DoWorkEventHandler(bgWorker_SelectionChangedDownloadPartly_DoWork);

            IndexData indexData = (IndexData)args.Argument;

            // 表示用の画像データIDを取得する
            string imageId = indexData.SdIndexData.ImageList[0].Date.ToString("HHmmss");
            imageId = imageId + "-";
            imageId = imageId + indexData.SdIndexData.ImageList[0].Id.ToString();

            // 選択したファイルがあるフォルダパス
            string targetDirecotryName = Path.Combine(RiUtilityGlobal.Instance.HostDownloadFolderPath, UtilFunction.GetMoiveFolderName(indexData));

            // ファイルの拡張子
            string extention = indexData.Codec == BaseMovieData.CodecType.JPEG ? "jpg" : "mov";
            string saveFileExtention = "*." + extention;

            // ダウンロードディレクトリの事前チェック
            if (!Directory.Exists(targetDirecotryName))
            {
                // DLで選択したフォルダパスが存在しない場合、デジカメからの情報と異なるため、
                // DL先のファイルパスを「ターゲットが見つからない」と表示して処理終了
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                }));
                return;
            }
            string[] filePathList = Directory.GetFiles(targetDirecotryName, saveFileExtention);

            if (filePathList.Length <= 0)
            {
                // Downloadファイル無しの場合、DL済み取得処理をキャンセルして「ファイルが見つからない」と表示して処理終了
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundDownloadData);
                }));
                return;
            }

            Regex reg = new Regex("^[0-9]{14}-[0-9]{6}-[E|M|U|T]{0,1}[0-9]{2}_[0-9]{3}." + extention);

            // 表示用に選択した最新時刻のファイルを取得
            filePathList = filePathList.OrderBy(x => x.ToString()).ToArray();
            string latestFile = string.Empty;
            foreach (string filePath in filePathList)
            {
                if (bgWorker.CancellationPending)
                {
                    return;
                }

                if (reg.IsMatch(Path.GetFileName(filePath)))
                {
                    // filePath is already a full path, so Path.Combine returns it unchanged.
                    latestFile = Path.Combine(targetDirecotryName, filePath);
                    break;
                }
            }

            // 表示用対象の最新ファイル（JPG・mov）ファイルを取得
            // ファイル名例：20150117132020-202759-15070000_000.JPG
            string latestFileName = Path.GetFileNameWithoutExtension(latestFile);
            // The second and last dash-separated parts make a key shaped like imageId. For
            // example, 20150117132020-202759-E01_000 gives 202759-E01_000. An empty latestFile
            // gives the key "-", which never matches, so the camera path is taken.
            string dispTime = latestFileName.Split('-').Length > 1 ? latestFileName.Split('-')[1] : string.Empty;
            string downloadTime = dispTime + "-" + latestFileName.Split('-').Last();
            if (bgWorker.CancellationPending)
            {
                return;
            }

            bool result = true;
            // A mismatch means the downloaded file is not the indexed first image, so the first
            // image is read from the camera instead. This path shows the image but, unlike the
            // not-downloaded handler, does not set up the timeline slider here.
            if (imageId.CompareTo(downloadTime) != 0)
            {
                // 表示用ファイルが、ダウンロードファイル一覧内に存在したファイルではない場合

                try
                {
                    // DLファイルは転送したのではなく、デジカメ外から追加されたファイル（更新されたUtilityが、最新時刻内で検索を行ったため、
                    // 一覧に表示されていないJPG、mov、movファイルを作成して、1つもJPG、mov、movファイルが無くなった）なため、
                    // index情報を作成する撮影時刻と異なる

                    // メモリーカードの状態をチェック
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        // The card check touches the UI, so it runs through Dispatcher.Invoke. The
                        // outer result is written from the delegate and read after Invoke returns.
                        result = CheckMemoryCardStatus();
                    }));
                    if (!result)
                    {
                        return;
                    }

                    // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                    if (bgWorker.CancellationPending)
                    {
                        return;
                    }

                    byte[] imageData = null;
                    // GetFileData fills imageData through ref and returns false on failure. The
                    // communicator's cameraCommunicationResult then tells a format change apart
                    // from a connection failure.
                    if (RiUtilityGlobal.Instance.CameraCommunicator.GetFileData(indexData.SdIndexData.RecordType, indexData.Codec, indexData.SdIndexData.ImageList[0].Id, ref imageData))
                    {
                        // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                        if (bgWorker.CancellationPending)
                        {
                            return;
                        }

                        this.Dispatcher.Invoke(new Action(delegate()
                        {
                            SDCardMessageBox.MessageCode messageCode = SDCardMessageBox.MessageCode.None;
                            // CheckTimeRange supplies the message to show when the camera image
                            // falls outside the recording range. A decode failure after a passing
                            // check is reported as a file error.
                            result = CheckTimeRange(imageData, indexData, out messageCode);
                            if (result)
                            {
                                // 画像の表示を行う
                                if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                                {
                                    result = DispJpegFirstImage(imageData, indexData.SdIndexData.ImageList[0].Id);
                                }
                                else
                                {
                                    result = DispH264FirstFrame(imageData, indexData.SdIndexData.ImageList[0].Id);
                                }
                                if (!result)
                                {
                                    CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                                }
                            }
                            else
                            {
                                CreateImageFailed(messageCode);
                            }
                        }));

                        if (result)
                        {
                            // 表示画像リソース関係のエラーがなければ、次の処理へ進む
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(delegate()
                        {
                            if (RiUtilityGlobal.Instance.CameraCommunicator.cameraCommunicationResult == CameraCommunicationResult.FileTypeChange)
                            {
                                // ファイル関係のエラーして、表示処理終了
                                CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                            }
                            else
                            {
                                // 通信関係のエラーして、表示処理終了
                                CreateImageFailed(SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed);
                            }
                        }));
                        return;
                    }
                }
                catch (Exception exp)
                {
                    // An exception that arrives after cancellation is swallowed without a message,
                    // since the user has already moved to another row.
                    if (bgWorker.CancellationPending)
                    {
                        return;
                    }

                    // 例外が発生したら、エラーを表示する。
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        NetworkExcept(exp);
                    }));
                    return;
                }
            }
            else
            {
                // 表示用ファイルが、ダウンロードファイル一覧内に存在したファイルの場合

                string filePath = string.Empty;

                // ファイル名例：20150117132020-202759-15070000_000.JPG
                filePath = latestFile;

                // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                if (bgWorker.CancellationPending)
                {
                    return;
                }

                // Reading and decoding the local file both run inside the UI-thread delegate, so
                // the display call is made on the dispatcher.
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    // index情報を作成する撮影時刻と同じ
                    if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        result = DispJpegFirstImage(filePath);
                    }
                    else
                    {
                        FileInfo fileinfo;
                        BinaryReader br;

                        fileinfo = new FileInfo(filePath);
                        using (FileStream fs = fileinfo.OpenRead())
                        {
                            using (br = new BinaryReader(fs))
                            {
                                result = DispH264FirstFrame(br.ReadBytes((int)fileinfo.Length), indexData.SdIndexData.ImageList[0].Id);
                            }
                        }
                    }

                    if (!result)
                    {
                        // ファイル関係のエラーして、表示処理終了
                        CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                    }
                }));

                if (!result)
                {
                    // ファイル関係エラーあったので、処理終了
                    return;
                }
            }

            // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
            if (bgWorker.CancellationPending)
            {
                return;
            }

            // ローカルファイルのシーケンスバーの見える化処理の処理を開始する
            // ローカルファイルは動画も確認するため、バックグラウンド中の処理が終了しても値を変更する
            if (bgWorker_LocalSearch.IsBusy)
            {
                // The started search worker must be idle before RunWorkerAsync below, or that call
                // would throw.
                bgWorker_LocalSearch.CancelAsync();

                while (bgWorker_LocalSearch.IsBusy)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
            if (bgWorker.CancellationPending)
            {
                return;
            }

            prevPos = 0;

            // Unlike UpdateIndex, this starts the search without checking for an H.264 decoder
            // manager. The settings are still read on the UI thread.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                // カレントディレクトリにないファイルを表示する場合は「SD」モードで表示する。
                BackgroundBaseData data = new BackgroundBaseData();
                data.SetData(BackgroundBaseData.DataType.INDEXDATA, indexData);
                data.SetData(BackgroundBaseData.DataType.SLIDERCONTROL, Control_Slider_Timeline);
                data.SetData(BackgroundBaseData.DataType.IS_REALTIMEPLAY, UtilFunction.IsTrue(Control_RadioButton_RealTime.IsChecked));
                data.SetData(BackgroundBaseData.DataType.MOVIEGRID, Control_Grid_MovieControl);
                bgWorker_LocalSearch.RunWorkerAsync(new BackgroundLoadLocalData(data));
            }));
        }

        /// <summary>
        /// Runs on a worker thread for a row with nothing downloaded. It checks the memory card,
        /// fetches the first image from the camera and checks its time range. It then shows it and
        /// sets up the timeline slider. It never starts the local search, and its last step only
        /// enables the movie controls.
        /// </summary>
        private void bgWorker_SelectionChangedNotDownload_DoWork(object sender,
                                                                DoWorkEventArgs args)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            bgWorker.DoWork -= new DoWorkEventHandler(bgWorker_SelectionChangedNotDownload_DoWork);

            IndexData indexData = (IndexData)args.Argument;

            try
            {
                // メモリーカードの状態をチェック
                bool result = true;
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    result = CheckMemoryCardStatus();
                }));
                if (!result)
                {
                    return;
                }

                // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                if (bgWorker.CancellationPending)
                {
                    return;
                }
                byte[] imageData = null;
                // The first SD index entry's record type, codec and Id select the file on the
                // camera. The handler assumes ImageList has at least one entry.
                if (RiUtilityGlobal.Instance.CameraCommunicator.GetFileData(indexData.SdIndexData.RecordType, indexData.Codec, indexData.SdIndexData.ImageList[0].Id, ref imageData))
                {
                    // 処理の中断リクエスト確認。リクエストがあったら、処理を中断する。
                    if (bgWorker.CancellationPending)
                    {
                        return;
                    }
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        SDCardMessageBox.MessageCode messageCode = SDCardMessageBox.MessageCode.None;
                        result = CheckTimeRange(imageData, indexData, out messageCode);
                        if (result)
                        {
                            // 画像の表示を行う
                            if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                            {
                                result = DispJpegFirstImage(imageData, indexData.SdIndexData.ImageList[0].Id);
                            }
                            else
                            {
                                result = DispH264FirstFrame(imageData, indexData.SdIndexData.ImageList[0].Id);
                            }
                            if (result)
                            {
                                // The slider is set up only after the first image or frame has
                                // been shown.
                                InitializeTimelineSlider();
                            }
                            else
                            {
                                CreateImageFailed(SDCardMessageBox.MessageCode.Error_File);
                            }
                        }
                        else
                        {
                            CreateImageFailed(messageCode); 
                        }
                    }));
                    if (result)
                    {
                        // 表示画像リソース関係のエラーがなければ、次の処理へ進む
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        if (RiUtilityGlobal.Instance.CameraCommunicator.cameraCommunicationResult == CameraCommunicationResult.FileTypeChange)
                        {
                            // ファイル関係のエラーして、表示処理終了
                            CreateImageFailed(SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage);
                        }
                        else
                        {
                            // 通信関係のエラーして、表示処理終了
                            CreateImageFailed(SDCardMessageBox.MessageCode.Error_ConnectingCameraFailed);
                        }
                    }));
                    return;
                }
            }
            catch (Exception exp)
            {
                // Exceptions after a cancel request are dropped quietly. Any other exception is
                // passed to NetworkExcept on the UI thread.
                if (bgWorker.CancellationPending)
                {
                    return;
                }

                // 例外が発生したら、エラーを表示する。
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    NetworkExcept(exp);
                }));
                return;
            }

            this.Dispatcher.Invoke(new Action(delegate()
            {
                // The controls are re-enabled only when every earlier step succeeded, because each
                // failure path returns before this point.
                Control_Grid_MovieControl.IsEnabled = true;
                OperateButtonEnable();
            }));
        }
#endregion
    }
}
