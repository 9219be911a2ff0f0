/*
 * Handles the player controls for a recorded movie: stepping back one frame, quick forward and
 * reverse, play and stop, and switching the timeline slider between real-time and frame mode. It
 * also runs the BackgroundWorker callbacks, enables or disables the page buttons for the current
 * selection, and controls when a change of list selection is acted on. JPEG movies step through
 * the image lists of LocalIndexData or SdIndexData, while H264 movies step through
 * h264DecoderManager. The handlers share state: isFwd holds the direction of the last move,
 * isSliderInitialize keeps InitializeTimelineSlider from running twice, and the two
 * isMovieListChanging flags hold back selection work until a mouse button or arrow key is
 * released. Most play handlers call InitializeTimelineSlider before they read or change the
 * slider, so its Maximum matches the selected movie.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;

using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// MainPageを提供するクラスです。
    /// </summary>
	public partial class MainPage : Page
    {
        #region Event処理
        #region Control Event

        #region Control_Button_FrameReverse_Click
		/// <summary>
		/// Control_Button_FrameReverse_Click
        /// FrameReverseボタンクリック時に呼ばれるメソッド
		/// </summary>
        /// <param name="sender">このメソッドを実行させるオブジェクト</param>
        /// <param name="e">メソッドに渡すパラメータ</param>
		private void Control_Button_FrameReverse_Click(object sender, RoutedEventArgs e)
        {
            // 再生の初期化
            StopPlayerTimer();
            // Timelineの初期化
            InitializeTimelineSlider();

            // The step back takes one of three paths. JPEG movies move through the image list.
            // Fully downloaded H264 movies ask h264DecoderManager about the frames around the
            // slider value. Any other H264 movie moves through DisplayedFrameCount.
            IndexData data = (IndexData)this.Control_ListView_MovieList.SelectedItem;

            if (data.Codec == BaseMovieData.CodecType.JPEG)
            {
                // In real-time mode the slider value is a time offset compared with
                // ImageId.TimeSpan, not an image index, so the current image must first be found
                // by time.
                if (UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
                {
                    // After a forward move, the current image is the last one at or before the
                    // slider time. After a backward move, it is the first one whose TimeSpan is
                    // greater than the slider time minus one.
                    BaseMovieData.ImageId imageId = null;
                    if (isFwd)
                    {
                        imageId = data.LocalIndexData.ImageList.FindLast(x => x.TimeSpan <= Control_Slider_Timeline.Value);
                    }
                    else
                    {
                        imageId = data.LocalIndexData.ImageList.Find(x => x.TimeSpan > (Control_Slider_Timeline.Value - 1));
                    }

                    // If no image matches, the lookup starts from index 0.
                    int currentIndex = 0;
                    if (null != imageId)
                    {
                        currentIndex = data.LocalIndexData.ImageList.IndexOf(imageId);
                    }

                    // Records that the last move was backward. This changes how the next lookup
                    // here and in Control_RadioButton_Frame_Checked picks an image.
                    isFwd = false;
                    // From index 1 the previous image is index 0, so the slider goes straight to 0
                    // instead of reading that image's TimeSpan.
                    if (1 == currentIndex)
                    {
                        Control_Slider_Timeline.Value = 0;
                        return;
                    }
                    // At index 0 there is no previous image. Index 1 is used so that the line
                    // below reads ImageList[0]. For example, currentIndex 0 becomes 1, and the
                    // slider gets ImageList[0].TimeSpan.
                    if (0 > currentIndex - 1)
                    {
                        currentIndex = 1;
                    }

                    // Moves the slider to the time offset of the previous image, truncated to int.
                    // For example, if currentIndex is 4 and ImageList[3].TimeSpan is 1350, the
                    // slider becomes 1350.
                    Control_Slider_Timeline.Value = (int)data.LocalIndexData.ImageList[currentIndex - 1].TimeSpan;

                    return;
                }
                // In frame mode the slider value is the image index, so one step back is simply
                // minus one.
                Control_Slider_Timeline.Value = Control_Slider_Timeline.Value - 1;
            }
            else if(data.PcExist == IndexData.DownloadedType.COMPLETE)
            {
                // The value is read once, because both frame lookups below must use the position
                // from before the move.
                int sliderValue = Control_Slider_Timeline.Value;
                H264FrameInfo nowFrameInfo = h264DecoderManager.GetFrameInfo(sliderValue);

                // When the current frame is flagged IsFreeTime, the step skips the offset that
                // GetFrameOffset returns plus one. For example, value 50 with offset 3 gives 46.
                if (null != nowFrameInfo && nowFrameInfo.IsFreeTime)
                {
                    Control_Slider_Timeline.Value = (Control_Slider_Timeline.Value - h264DecoderManager.GetFrameOffset(sliderValue) - 1);
                    return;
                }
                // When only the frame before is flagged IsFreeTime, the step skips that frame's
                // FrameCount plus one. For example, value 50 with FrameCount 10 gives 39.
                H264FrameInfo prevFrameInfo = h264DecoderManager.GetFrameInfo(sliderValue - 1);
                if (null != prevFrameInfo && prevFrameInfo.IsFreeTime)
                {
                    Control_Slider_Timeline.Value = (Control_Slider_Timeline.Value - prevFrameInfo.FrameCount - 1);
                    return;
                }
                // Neither frame is flagged, so the step is a single frame.
                Control_Slider_Timeline.Value = (Control_Slider_Timeline.Value - 1);
            }
            else
            {
                //総フレーム数から取りだす
                if (1 < h264DecoderManager.DisplayedFrameCount)
                {
                    // DisplayedFrameCount drops by 2, for example from 5 to 3. The slider value
                    // does not change here, so the value-changed handler is called directly to
                    // redraw.
                    h264DecoderManager.DisplayedFrameCount = h264DecoderManager.DisplayedFrameCount - 2;
                    Control_Slider_Timeline_ValueChanged();
                }
                else
                {
                    //最大値を超えないようになっていることをここでしか持っていない為ここで判定し、超えていない場合のみ値を更新する
                    if (Control_Slider_Timeline.Value > Control_Slider_Timeline.Minimum)
                    {
                        // isH264ToEnd is set before Value changes, so any handling that the change
                        // triggers can already read it.
                        isH264ToEnd = true;
                        Control_Slider_Timeline.Value = Control_Slider_Timeline.Value - 1;
                    }
                    else
                    {
                        // At the slider Minimum there is nowhere further back to go. The count is
                        // reset to 0 and the current position is redrawn.
                        h264DecoderManager.DisplayedFrameCount = 0;
                        Control_Slider_Timeline_ValueChanged();
                    }

                }
            }
            
        }
		#endregion

        #region Control_Button_QuickForward_Click

        /// <summary>
        /// Control_Button_QuickForward_Click
        /// QuickForwoardボタンのクリック時に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">このメソッドを実行させるオブジェクト</param>
        /// <param name="e">メソッドに渡すパラメータ</param>
        private void Control_Button_QuickForward_Click(object sender, RoutedEventArgs e)
        {
            // QuickForwordボタンが押されてるかチェックする
            if (this.Control_Button_QuickForward.Style == FindResource("FFButtonPressed") as Style)
            {
                // A second click while the button already has the pressed style is ignored. This
                // keeps the timer from being registered again and basetick from being reset.
                return;
            }

            // Timelineの初期化
            InitializeTimelineSlider();
            // Quick forward sets the direction that the lookups in the frame step and mode-switch
            // handlers read.
            this.isFwd = true;
            // Runs at three times normal speed by dividing the interval. For example, if
            // getInterval returns 300, the timer interval is 100.
            int interval = getInterval() / 3;

            // タイマーのへ登録
            if (UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
            {
                // Real-time mode moves by timestamp and frame mode moves by image index, so the
                // timer type must match the slider's unit.
                ControlTimer((int)TimerType.NEXT_BYTIMESTAMP, interval);
            }
            else
            {
                ControlTimer((int)TimerType.NEXT_BYFRAME, interval);
            }
            // All play styles are reset before this button and the play button are marked. This
            // way only one mode appears pressed.
            PlayPartsStyleReset();
            this.Control_Button_QuickForward.Style = FindResource("FFButtonPressed") as Style;
            this.Control_Button_PlayAndStop.Style = FindResource("PlayAndStopButtonInPlay") as Style;
            // Stores the start tick as the timing reference for the timer that has just started.
            basetick = Environment.TickCount;
        }
        #endregion

        #region Control_Button_QuickReverse_Click
        /// <summary>
        /// Control_Button_QuickReverse_Click
        /// QuickReverseボタンのクリック時に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">このメソッドを実行させるオブジェクト</param>
        /// <param name="e">メソッドに渡すパラメータ</param>
        private void Control_Button_QuickReverse_Click(object sender, RoutedEventArgs e)
        {
            // QuickReverseボタンが押されてるかチェックする
            if (this.Control_Button_QuickReverse.Style == FindResource("RWButtonPressed") as Style)
            {
                // A repeated click while reverse is already pressed is ignored, for the same
                // reason as in quick forward.
                return;
            }

            // Timelineの初期化
            InitializeTimelineSlider();
            // Marks the direction as backward for the later image lookups.
            this.isFwd = false;
            // Same three-times speed as quick forward.
            int interval = getInterval() / 3;

            // タイマーのへ登録
            if (UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
            {
                // The reverse timer type matches the slider unit of the selected mode, as in quick
                // forward.
                ControlTimer((int)TimerType.PREV_BYTIMESTAMP, interval);
            }
            else
            {
                ControlTimer((int)TimerType.PREV_BYFRAME, interval);
            }
            // Only the reverse button and the play button end up with the pressed styles.
            PlayPartsStyleReset();
            this.Control_Button_QuickReverse.Style = FindResource("RWButtonPressed") as Style;
            this.Control_Button_PlayAndStop.Style = FindResource("PlayAndStopButtonInPlay") as Style;
            // Restarts the timing reference for the reverse timer.
            basetick = Environment.TickCount;
        }

        #endregion

        #region Control_Button_PalyAndStop_Click
        /// <summary>
        /// Control_Button_PalyAndStop_Click
        /// Playボタンのクリック時に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">このメソッドを実行させるオブジェクト</param>
        /// <param name="e">メソッドに渡すパラメータ</param>
        private void Control_Button_PlayAndStop_Click(object sender, RoutedEventArgs e)
        {
            // The same button toggles. While the timer runs, a click only stops playback and
            // changes nothing else.
            if(playerTimer.IsEnabled)
            {
                StopPlayerTimer();
                return;
            }
            
            // Normal play always runs forward.
            this.isFwd = true;

            // Timelineの初期化
            InitializeTimelineSlider();
            IndexData data = (IndexData)this.Control_ListView_MovieList.SelectedItem;

            // JPEG playback uses the normal interval. H264 passes -1 instead of getInterval.
            if(data.Codec == BaseMovieData.CodecType.JPEG)
            {
                ControlTimer((int)TimerType.NEXT_BYFRAME, getInterval());
            }
            else
            {
                ControlTimer((int)TimerType.NEXT_BYFRAME, -1);
                // For H264, h264DecoderManager may be null, so CountClear is called only when it
                // exists, before the current position is redrawn.
                if(null != this.h264DecoderManager)
                {
                    this.h264DecoderManager.CountClear();
                }
                // Redraws the current slider position at once, without waiting for a slider
                // change.
                Control_Slider_Timeline_ValueChanged();

            }
            // Sets the timing reference for the playback that has just started.
            basetick = Environment.TickCount;
            
        }
#endregion

        #region InitializeTimelineSlider
        /// <summary>
        /// Timelineスライダーの初期化処理
        /// </summary>
        private void InitializeTimelineSlider()
        {
            // 一度初期化完了した場合は、以下の初期化処理を行わない
            if (this.isSliderInitialize)
            {
                // Runs at most once while isSliderInitialize is true, so playback and stepping
                // handlers can call it on every click.
                return;
            }

            // Uses `as`, so an empty selection returns without setting the flag, and a later call
            // can still initialize.
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data == null)
            {
                return;
            }

            // Frame選択状態に変更
            this.Control_RadioButton_Frame.IsChecked = true;

            // PC保存済みかつ、未初期化の状態で
            // 状態を初期化
            if (data.PcExist == IndexData.DownloadedType.COMPLETE && !isSliderInitialize && null != data.LocalIndexData && data.LocalIndexData.ImageList.Count > 0)
            {
                // For a downloaded JPEG, the slider range covers only the images that
                // GetInRangeImageIdList returns for this IndexData.
                if (data.Codec == BaseMovieData.CodecType.JPEG)
                {
                    List<BaseMovieData.ImageId> fileShowInMovieList = data.LocalIndexData.GetInRangeImageIdList(data);

                    if (fileShowInMovieList != null && fileShowInMovieList.Count > 0)
                    {
                        if (UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
                        {
                            // Real-time mode uses the total time of those images as Maximum.
                            this.Control_Slider_Timeline.Maximum = (int)data.LocalIndexData.GetLocalDataTotalTime(fileShowInMovieList);
                        }
                        else
                        {
                            // Frame mode uses image indices. For example, 10 in-range images give
                            // a Maximum of 9.
                            this.Control_Slider_Timeline.Maximum = fileShowInMovieList.Count - 1;
                        }

                        // The label starts at frame 1 of the in-range count.
                        Control_Label_FrameNumber.Content = string.Format(
                            UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"),
                            "1",
                            fileShowInMovieList.Count.ToString());
                    }
                }
                else if(null != h264DecoderManager)
                {
                    //TotalFLameCountから取る
                    this.Control_Slider_Timeline.Maximum = (int)this.h264DecoderManager.TotalFrameCount - 1;

                    //ファイル数更新
                    UpdateH264FileNumber(data);
                }
            }
            // *SDDataのみ存在する場合の状態を初期化
            else if (data.PcExist != IndexData.DownloadedType.COMPLETE && !isSliderInitialize)
            {
                // This branch covers movies not fully on the PC, so the range comes from the SD
                // card index.
                if (data.SdIndexData != null && data.SdIndexData.ImageList.Count > 0)
                {
                    // フレーム表示の場合のみ
                    if (!UtilFunction.IsTrue(this.Control_RadioButton_RealTime.IsChecked))
                    {
                        // H264 movies use the file-number label text instead of the frame-number
                        // text.
                        string tag = "Control_Label_FrameNumberTitle";
                        if (data.Codec == BaseMovieData.CodecType.H264)
                        {
                            tag = "Control_Label_FileNumberTitle";
                        }
                        // 部分保存中の場合
                        if (data.PcExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                        {
                            //部分ダウンロードの場合、ダウンロード済みなものをビューに表示しないためにIDを取っておく
                            ID_List.Clear();

                            // For a partly downloaded movie, ID_List is rebuilt in SD list order
                            // with each SD image Id.
                            for (int i = 0; i < data.SdIndexData.ImageList.Count; i++)
                            {
                                ID_List.Insert(i, data.SdIndexData.ImageList[i].Id);
                            }
                        }


                        // The SD range is set only in frame mode. In real-time mode, this branch
                        // leaves Maximum unchanged.
                        this.Control_Slider_Timeline.Maximum = data.SdIndexData.ImageList.Count - 1;
                        Control_Label_FrameNumber.Content = string.Format(
                            UtilFunction.GetResourceString(tag),
                            "1",
                            data.SdIndexData.ImageList.Count.ToString());
                    }
                }
            }

            // Refreshes the play button state for the range that has just been set.
            OperatePlayButtonEnable();

            // The flag is set once a movie is selected, even if no branch above changed the
            // slider.
            this.isSliderInitialize = true;
        }
        #endregion

        #region Control_RadioButton_RealTime_Checked
        /// <summary>
        /// Control_RadioButton_RealTime_Checked
        /// リアルタイムラジオボタンが押された時に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">このメソッドを実行させるオブジェクト</param>
        /// <param name="e">メソッドに渡すパラメータ</param>
        private void Control_RadioButton_RealTime_Checked(object sender, RoutedEventArgs e)
        {
            // A null selection does nothing.
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data == null)
            {
                return;
            }

            // H264 movies have no real-time mode here, so the switch is ignored.
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                return;
            }

            // index keeps the image index from frame mode. It feeds the label and the
            // recording-time lookup below.
            int index = 0;
            List<BaseMovieData.ImageId> fileShowInMovieList;

            // 保存済みの場合
            if (data.PcExist == IndexData.DownloadedType.COMPLETE && data.LocalIndexData != null && data.LocalIndexData.ImageList.Count > 0)
            {
                // The slider switches from image indices to time offsets, over the in-range images
                // only.
                fileShowInMovieList = data.LocalIndexData.GetInRangeImageIdList(data);

                this.Control_Slider_Timeline.Maximum = (int)data.LocalIndexData.GetLocalDataTotalTime(fileShowInMovieList);

                // With a single image there is no timeline to move along, so both Maximum and
                // Value are forced to 0.
                if(fileShowInMovieList.Count == 1) 
                {
                    this.Control_Slider_Timeline.Maximum = 0;
                    this.Control_Slider_Timeline.Value = 0;
                    
                }
                else
                {
                    // In frame mode the slider value is an image index, so it is read as one and
                    // turned into that image's time below.
                    index = this.Control_Slider_Timeline.Value;
                    if (0 == index)
                    {
                        // Index 0 maps to time 0.
                        this.Control_Slider_Timeline.Value = 0;
                    }
                    else
                    {
                        // The index is looked up in the full ImageList. A forward direction adds 1
                        // to the time. For example, index 3 with TimeSpan 1200 gives 1201 going
                        // forward and 1200 going backward.
                        if (isFwd)
                            this.Control_Slider_Timeline.Value = (int)data.LocalIndexData.ImageList[index].TimeSpan + 1;
                        else 
                            this.Control_Slider_Timeline.Value = (int)data.LocalIndexData.ImageList[index].TimeSpan;
                    }
                }
				// The label shows the index plus one against the in-range count.
				Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"), (index + 1).ToString(), fileShowInMovieList.Count.ToString());
                // The local recording time is shown as stored, without DateOffset.
                Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(data.LocalIndexData.ImageList[index].Date);
            }
            // SDのみ存在する場合
            else if (data.PcExist != IndexData.DownloadedType.COMPLETE && data.SdIndexData != null && data.SdIndexData.ImageList.Count > 0)
            {
                // With only SD data, the range comes from the SD index total time.
                this.Control_Slider_Timeline.Maximum = (int)data.SdIndexData.TotalTime;
                // As in the local case, a single image pins Maximum and Value to 0.
                if (data.SdIndexData.ImageList.Count == 1)
                {
                    this.Control_Slider_Timeline.Maximum = 0;
                    this.Control_Slider_Timeline.Value = 0;
                    
                }
                else
                {
                    // Reads the frame-mode image index before the slider switches to time offsets.
                    index = this.Control_Slider_Timeline.Value;
                    if (0 == index)
                    {
                        this.Control_Slider_Timeline.Value = 0;
                    }
                    else
                    {
                        // The SD path always adds 1 to the time, whatever the direction.
                        this.Control_Slider_Timeline.Value = (int)data.SdIndexData.ImageList[index].TimeSpan + 1;
                    }
                }
                // Shows the frame number against the full SD image count.
                Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"), (index + 1).ToString(), data.SdIndexData.ImageList.Count.ToString());
                // SD dates are shifted by DateOffset hours before display, unlike the local
                // branch.
                DateTime time = data.SdIndexData.ImageList[index].Date.AddHours(data.DateOffset);
                Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(time);
            }
        }
        #endregion

        #region Control_RadioButton_Frame_Checked
        /// <summary>
        /// Control_RadioButton_Frame_Checked
        /// フレーム送りラジオボタンが押された時に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">このメソッドを実行させるオブジェクト</param>
        /// <param name="e">メソッドに渡すパラメータ</param>
        private void Control_RadioButton_Frame_Checked(object sender, RoutedEventArgs e)
        {
            // A null selection does nothing.
            IndexData data = this.Control_ListView_MovieList.SelectedItem as IndexData;
            if (data == null)
            {
                return;
            }

            // H264 has no real-time mode, so it has nothing to convert back from.
            if (data.Codec == BaseMovieData.CodecType.H264)
            {
                return;
            }

            // The time offset is read before Maximum and Value are rewritten, so the lookup uses
            // the real-time position.
            int prevValue = this.Control_Slider_Timeline.Value;
            BaseMovieData.ImageId imageId = null;

            // 保存済みの場合
            if (data.PcExist == IndexData.DownloadedType.COMPLETE && data.LocalIndexData != null && data.LocalIndexData.ImageList.Count > 0)
            {
                // The range is set only if at least one image is in range.
                List<BaseMovieData.ImageId> fileShowInMovieList = data.LocalIndexData.GetInRangeImageIdList(data);

                if (fileShowInMovieList != null && fileShowInMovieList.Count > 0)
                {
                    // Frame mode uses image indices over the in-range count.
                    this.Control_Slider_Timeline.Maximum = fileShowInMovieList.Count - 1;

                    // The direction decides which image the time maps to. With TimeSpans 0, 400
                    // and 800 and a time of 500, forward gives the image at 400 (index 1).
                    // Backward takes the first image at 499 or later, which is 800 (index 2).
                    if (isFwd)
                    {
                        imageId = data.LocalIndexData.ImageList.FindLast(x => x.TimeSpan <= prevValue);
                    }
                    else
                    {
                        imageId = data.LocalIndexData.ImageList.Find(x => x.TimeSpan >= (prevValue - 1));
                    }
                    // The slider becomes the found image's index in the full ImageList.
                    this.Control_Slider_Timeline.Value = data.LocalIndexData.ImageList.IndexOf(imageId);
                    // The label uses the new index plus one against the in-range count.
                    Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"), (this.Control_Slider_Timeline.Value + 1).ToString(), fileShowInMovieList.Count.ToString());
                    // The recording time comes from the image at the new slider index, without
                    // DateOffset.
                    Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(data.LocalIndexData.ImageList[Control_Slider_Timeline.Value].Date);
                }
            }
            // SDのみ存在する場合
            else if (data.PcExist != IndexData.DownloadedType.COMPLETE && data.SdIndexData != null && data.SdIndexData.ImageList.Count > 0)
            {
                // For SD-only data, Maximum is set from the full SD list count.
                this.Control_Slider_Timeline.Maximum = data.SdIndexData.ImageList.Count - 1;
                // The SD path always uses the forward lookup, whatever isFwd holds.
                imageId = data.SdIndexData.ImageList.FindLast(x => x.TimeSpan <= prevValue);
                // The slider becomes the index of the last SD image at or before the old time.
                this.Control_Slider_Timeline.Value = data.SdIndexData.ImageList.IndexOf(imageId);
                // Shows the frame number against the full SD image count.
                Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FrameNumberTitle"), (this.Control_Slider_Timeline.Value + 1).ToString(), data.SdIndexData.ImageList.Count.ToString());
                // SD dates are shifted by DateOffset hours, as in the real-time switch.
                DateTime time = data.SdIndexData.ImageList[Control_Slider_Timeline.Value].Date.AddHours(data.DateOffset);
                Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(time);
            }
        }
        #endregion

        #endregion

        #region bgWorker_DoWork
		/// <summary>
		/// Background ProcessのDoWork時のEvent処理です。
        /// (別スレッドで実行される処理を記述して下さい)
		/// </summary>
        /// <param name="sender">Eventを送信したインスタンス</param>
		/// <param name="e">DoWork Event Args</param>
		private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // With a null argument no Result is set.
            if (e.Argument != null)
            {
                // retValue stays false unless Dowork returns true.
                bool retValue = false;

                // Any exception from Dowork is caught. retValue then stays false, so the
                // completion handler treats the task as failed.
                try
                {
                    // このスレッドの処理を実行
                    retValue = ((IBackground)e.Argument).Dowork((BackgroundWorker)sender);
                }
                catch (Exception)
                {
                    // 通常はキャンセルを実行した場合に出ます
                }
                // The Result array holds success at [0], the IBackground task at [1] and
                // CancellationPending at [2]. bgWorker_RunWorkerCompleted reads [0] and [1].
                e.Result = new[] { retValue, e.Argument, ((BackgroundWorker)sender).CancellationPending };
            }
        }
		#endregion

		#region bgWorker_RunWorkerCompleted
		/// <summary>
		/// Background ProcessのRunWorkerCompleted時のEvent処理です。
        /// (UIスレッドで実行される処理を記述して下さい)
		/// </summary>
        /// <param name="sender">Eventを送信したインスタンス</param>
		/// <param name="e">RunWorkerCompleted Event Args</param>
		private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //キャンセル指示だったら何もしない
            if (e.Cancelled)
            {
                // A cancelled run skips all UI updates, including button re-enabling.
                return;
            }

            // SDからの停止中メッセージを停止する
            ((App)App.Current).StopSendingAck = false;

            // Buttons are re-enabled for the current selection before the result is examined.
            OperateButtonEnable();

            //このスレッドの成果物を取り出す
            object[] retResult = (object[])e.Result;

            //成功フラグ
            bool returnBool = (bool)retResult[0];
            //成功したら

            if ((retResult[1] is BackgroundLoadLocalData) && returnBool != false)
            {
                // 読み込み対象が現在の選択と同じ場合はTimelineを再初期化する
                if (this.Control_ListView_MovieList.SelectedItems.Count == 1)
                {
                    // Runs only with a single selection, since the loaded data is checked against
                    // that one item.
                    IndexData currentIndexData = this.Control_ListView_MovieList.SelectedItem as IndexData;
                    BackgroundLoadLocalData bgLocalData = retResult[1] as BackgroundLoadLocalData;
                    // The loaded IndexData is taken from the task's argument, so it can be
                    // compared with the item that is selected now.
                    IndexData backIndexData = bgLocalData.GetArgument().GetData(BackgroundBaseData.DataType.INDEXDATA) as IndexData;
                    // 現在の選択が変わっていないかをチェック
                    if (backIndexData.RecStartDate == currentIndexData.RecStartDate
                        && backIndexData.DateOffset == currentIndexData.DateOffset
                        && backIndexData.Codec == currentIndexData.Codec
                        && backIndexData.RecordType == currentIndexData.RecordType)
                    {
                        // The timeline is rebuilt only when RecStartDate, DateOffset, Codec and
                        // RecordType all match, meaning the selection still points at the loaded
                        // recording. InitializeTimelineSlider still does nothing while
                        // isSliderInitialize is true.
                        InitializeTimelineSlider();
                    }
                }
            }// filterのthreadがちゃんと正常に完了してたら
            else if ((retResult[1] is BackgroundFiltering) && returnBool != false)
            {
                // A successful filtering run re-enables the page grid.
                Control_Grid_Page.IsEnabled = true;
            }
            else //そうじゃないのでこれはダウンロードのthreadの終わり方
            {
                // Reached for download tasks and also for failed load or filtering runs. It hides
                // the progress control and the disable overlay.
                Control_ProgressControl_Progress.Visibility = Visibility.Hidden;
                Control_Grid_PageDisable.Visibility = Visibility.Hidden;

                // Refreshes the downloaded count after this kind of task ends.
                UpdateH264DownloadedCount();
            }

            // Any failed task, whatever its type, ends with a message chosen by its error code.
            if (!returnBool)
            {
                // 失敗したらメッセージボックスでごめんねと表示
                IBackground returnInstance = (IBackground)retResult[1];

                // These four codes go to App.ShowMessageAndDisabled instead of a plain message
                // box.
                if (returnInstance.GetErrorMsgCode() == SDCardMessageBox.MessageCode.Warning_UrgedRestart ||
                    returnInstance.GetErrorMsgCode() == SDCardMessageBox.MessageCode.Error_Connection ||
                    returnInstance.GetErrorMsgCode() == SDCardMessageBox.MessageCode.Error_Other ||
                    returnInstance.GetErrorMsgCode() == SDCardMessageBox.MessageCode.Warning_PasswordChanged)
                {
                    // 停止中を出す・止める
                    ((App)App.Current).ShowMessageAndDisabled(returnInstance.GetErrorMsgCode());
                }
                else 
                {
                    SDCardMessageBox.MessageCode messageCode = returnInstance.GetErrorMsgCode();
                    // For this warning, isShowOverWritingMessage is true only during the
                    // ShowMessage call. A re-entrant completion that reaches this point during
                    // that call skips showing a second box.
                    if (messageCode == SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage2)
                    {
                        // メッセージの多重表示を防止する
                        if (!isShowOverWritingMessage)
                        {
                            isShowOverWritingMessage = true;
                            SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, messageCode);
                            isShowOverWritingMessage = false;
                        }
                        
                    }
                    else
                    {
                        // All other error codes show their message box directly.
                        SDCardMessageBox.ShowMessage(((App)App.Current).MsgBoxEx, messageCode);
                    }

                }
            }
            
        }
        #endregion

        #region bgWorker_ProgressChanged
        /// <summary>
        /// Background ProcessのProgressChanged時のEvent処理です。
        /// (UIスレッドで実行される処理を記述して下さい)
        /// </summary>
        /// <param name="sender">Eventを送信したインスタンス</param>
        /// <param name="e">ProgressChanged Event Args</param>
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage is added to the current value, so the worker reports increments,
            // not a total. For example, value 2 plus a report of 1 gives 3, and the text shows 3
            // of ProgressMaximum.
            Control_ProgressControl_Progress.ProgressValue += e.ProgressPercentage;
            Control_ProgressControl_Progress.SetProgressText(
                string.Format(UtilFunction.GetResourceString("Format_Progress"), Control_ProgressControl_Progress.ProgressValue.ToString(), Convert.ToString((int)Control_ProgressControl_Progress.ProgressMaximum)));
        }
        #endregion

        #region Control_Grid_PageDisable_IsVisibleChanged
        /// <summary>
        /// Page無効グリッドの表示設定が変更された場合に呼ばれます。
        /// </summary>
        /// <param name="sender">イベントを送信したインスタンス</param>
        /// <param name="e">別の依存関係プロパティの値が変更されたときに報告される dependency property 値の変更情報。</param>
        private void Control_Grid_PageDisable_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Mainpageが無効状態の場合(Disable=hidden, Enable=visible)
            this.Control_Grid_Page.IsEnabled = (this.Control_Grid_PageDisable.Visibility == Visibility.Hidden);
        }
        #endregion

        #endregion

        #region 内部メソッド
        #region OperateButtonEnable
        /// <summary>
        /// Player操作用ボタンの有効/無効を設定します。
        /// </summary>
        private void OperateButtonEnable()
        {
            // 何か処理中の場合は、決定ボタンを無効化する(処理中の場合にボタンを押せる状態の為、処理中は無効)
            if (this.bgWorker.IsBusy)
            {
                // While a background task runs, the current enabled states are left as they are.
                return;
            }
            //リロード
            this.Control_Button_Reload.IsEnabled = true;
            //SD情報更新
            this.Control_Button_UpdateDownloadState.IsEnabled = false;
            //すべて選択
            this.Control_Button_SelectAll.IsEnabled = true;
            //プレイヤー起動
            this.Control_Button_ExecPlayer.IsEnabled = false;
            //Mov変換
            this.Control_Button_ConvertMov.IsEnabled = false;
            //ダウンロード
            this.Control_Button_Donwload.IsEnabled = false;
            //削除
            this.Control_Button_Delete.IsEnabled = false;
            //H264フォルダを開く
            this.Control_Button_OpenH264Folder.IsEnabled = false;
            // リアルタイムラジオ
            this.Control_RadioButton_RealTime.IsEnabled = false;
            // フレームラジオ
            this.Control_RadioButton_Frame.IsEnabled = false;
            //スナップ
            this.Control_Button_Snapshot.IsEnabled = false;
            // jpeg再生の各種操作ボタン
            this.Control_Grid_PlayJpeg.Visibility = Visibility.Visible;
            // H264再生の各種操作ボタン
            this.Control_Grid_PlayH264.Visibility = Visibility.Collapsed;
            // 再生系操作ボタン
            this.Control_Grid_PlayJpeg.IsEnabled = false;

            // 1つ選択されている場合
            if (this.Control_ListView_MovieList.SelectedItems.Count == 1)
            {
                // For one selected item, the buttons depend on its codec, SD presence and download
                // state.
                IndexData indexData = (IndexData)this.Control_ListView_MovieList.SelectedItem;

                // H264
                if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked) == false && indexData.Codec == BaseMovieData.CodecType.H264)
                {
                    // jpeg再生の各種操作ボタン
                    this.Control_Grid_PlayJpeg.Visibility = Visibility.Collapsed;
                    // H264再生の各種操作ボタン
                    this.Control_Grid_PlayH264.Visibility = Visibility.Visible;
                    // 再生系操作ボタン
                    this.Control_Grid_PlayH264.IsEnabled = false;

                    // 削除
                    if (indexData.SdCardExist)
                    {
                        // Delete needs the item to be on the SD card.
                        this.Control_Button_Delete.IsEnabled = true;
                    }

                    // PC保存中
                    if (indexData.PcExist == IndexData.DownloadedType.COMPLETE)
                    {
                        //Mov変換
                        this.Control_Button_ConvertMov.IsEnabled = true;
                        // 再生系操作ボタン
                        this.Control_Grid_PlayH264.IsEnabled = true;
                        //プレイヤー起動・H264フォルダを開く
                        this.Control_Button_ExecPlayer.IsEnabled = true;
                        // A fully downloaded H264 movie can be played, converted and opened in its
                        // folder.
                        this.Control_Button_OpenH264Folder.IsEnabled = true;
                    }
                    // 部分保存中
                    else if (indexData.PcExist == IndexData.DownloadedType.DOWNLOADPARTLY)
                    {
                        // 再生系操作ボタン
                        this.Control_Grid_PlayH264.IsEnabled = true;
                        //プレイヤー起動・H264フォルダを開く
                        this.Control_Button_ExecPlayer.IsEnabled = true;
                        // A partly downloaded H264 movie can be played and opened, and its
                        // download can be resumed.
                        this.Control_Button_OpenH264Folder.IsEnabled = true;
                        // ダウンロード
                        this.Control_Button_Donwload.IsEnabled = true;
                    }
                    else
                    {
                        // ダウンロード
                        this.Control_Button_Donwload.IsEnabled = true;
                    }
                }
                // JPEG再生の場合
                else
                {
                    // 再生系操作ボタン
                    this.Control_Grid_PlayJpeg.IsEnabled = true;

                    // 削除
                    if (indexData.SdCardExist)
                    {
                        // A JPEG movie that is on the SD card but not fully on the PC can be
                        // downloaded.
                        if (indexData.PcExist != IndexData.DownloadedType.COMPLETE)
                        {
                            // ダウンロード
                            this.Control_Button_Donwload.IsEnabled = true;
                        }

                        this.Control_Button_Delete.IsEnabled = true;
                    }

                    // PC保存中の場合
                    if (indexData.PcExist == IndexData.DownloadedType.COMPLETE)
                    {
                        //Mov変換
                        this.Control_Button_ConvertMov.IsEnabled = true;

                        // 複数フレームがある場合
                        if (this.Control_Slider_Timeline.Maximum > 0)
                        {
                            // リアルタイムラジオ
                            this.Control_RadioButton_RealTime.IsEnabled = true;

                            // フレームラジオ
                            this.Control_RadioButton_Frame.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // リアルタイムラジオ
                        this.Control_RadioButton_RealTime.IsEnabled = false;

                        // フレームラジオ
                        this.Control_RadioButton_Frame.IsEnabled = false;
                    }

                    //スナップ
                    this.Control_Button_Snapshot.IsEnabled = true;
                }
            }
            // 複数選択されてる場合
            else if (this.Control_ListView_MovieList.SelectedItems.Count > 1)
            {
                // SelectedItems is not guaranteed to be in list order, so Items is scanned to find
                // the first selected item in list order.
                int firstindex = 0;

                for (firstindex = 0; firstindex < this.Control_ListView_MovieList.Items.Count; firstindex++)
                {
                    if (this.Control_ListView_MovieList.SelectedItems.Contains(Control_ListView_MovieList.Items[firstindex]))
                    {
                        break;
                    }
                }

                // The first selected item in list order decides whether the H264 control grid is
                // shown.
                IndexData indexDatafirst = (IndexData)this.Control_ListView_MovieList.Items[firstindex];

                // H264
                if (UtilFunction.IsTrue(this.Control_CheckBox_PlayH264.IsChecked) == false && indexDatafirst.Codec == BaseMovieData.CodecType.H264)
                {
                    // jpeg再生の各種操作ボタン
                    this.Control_Grid_PlayJpeg.Visibility = Visibility.Collapsed;
                    // H264再生の各種操作ボタン
                    this.Control_Grid_PlayH264.Visibility = Visibility.Visible;
                    // 再生系操作ボタン
                    this.Control_Grid_PlayH264.IsEnabled = false;
                }

                // Copies the selection into a typed list so Find and FindAll can be used.
                List<IndexData> selectedItems = new List<IndexData>();
                foreach (IndexData item in Control_ListView_MovieList.SelectedItems)
                {
                    selectedItems.Add(item);
                }

                // 削除
                if (selectedItems.Find(x => x.SdCardExist) != null)
                {
                    // Delete is enabled if at least one selected item is on the SD card.
                    this.Control_Button_Delete.IsEnabled = true;
                }

                // ダウンロード
                if (selectedItems.Find(x => x.SdCardExist && x.PcExist != IndexData.DownloadedType.COMPLETE) != null)
                {
                    // Download is enabled if at least one selected item is on the SD card and not
                    // fully downloaded.
                    this.Control_Button_Donwload.IsEnabled = true;
                }

                // Mov変換
                List<IndexData> downloadedItems = selectedItems.FindAll(x => x.PcExist == IndexData.DownloadedType.COMPLETE);
                // Mov conversion needs every selected item to be fully downloaded.
                if (downloadedItems != null && downloadedItems.Count == selectedItems.Count)
                {
                    this.Control_Button_ConvertMov.IsEnabled = true;
                }
            }

            //SD情報更新
            if (!string.IsNullOrEmpty(RiUtilityGlobal.Instance.DownloadRootFolderPath))
            {
                // Updating the SD state needs a download folder. Without one, Download is disabled
                // again, overriding the choices made above.
                this.Control_Button_UpdateDownloadState.IsEnabled = true;
            }
            else
            {
                //保存先フォルダの設定が必須に
                this.Control_Button_Donwload.IsEnabled = false;
            }
        }
        #endregion

        #region UpdateH264FileNumber
        /// <summary>
        /// 状態に応じてファイル数の更新
        /// </summary>
        /// <param name="indexData">対象とするIndexData</param>
        private void UpdateH264FileNumber(IndexData indexData)
        {
            // fileNumber stays 0 if the decoder has no frame info at the slider position.
            int fileNumber = 0;
            // The file shown is the one that holds the frame at the current slider value.
            H264FrameInfo frameInfo = h264DecoderManager.GetFrameInfo(Control_Slider_Timeline.Value);
            if (null != frameInfo)
            {
                fileNumber = frameInfo.MovFileIndex;
                int fileCount = h264DecoderManager.GetVideoFileCount();
                if (0 < fileCount)
                {
                    // GetVideoFileIndex maps MovFileIndex to the position used on the label.
                    int fileIndex = h264DecoderManager.GetVideoFileIndex(fileNumber);
                    // Only a positive index with a positive file count is shown as index of count.
                    if (0 < fileIndex)
                    {
                        // 不正データ防止
                        Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FileNumberTitle"), fileIndex.ToString(), fileCount.ToString());
                        return;
                    }
                }
            }

            // Fallback case: MovFileIndex, or 0, is shown plus one against the local image count.
            // For example, MovFileIndex 2 gives "3".
            fileNumber++;
            Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString("Control_Label_FileNumberTitle"), fileNumber.ToString(), indexData.LocalIndexData.ImageList.Count.ToString());
        }
        #endregion
        #endregion

        #region ListView再生切替用イベント
        #region マウスイベント
        /// <summary>
        /// Pressing a mouse button on the list only sets a flag. Selection work runs once, on
        /// release, when the selection handler is called directly.
        /// </summary>
        private void Control_ListView_MovieList_MouseButtonClick(object sender, MouseButtonEventArgs e)
        {
            #region 押下時
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                isMovieListChanging_Mouse = true;
            }
            #endregion
            #region 解放時
            else
            {
                isMovieListChanging_Mouse = false;
                Control_ListView_MovieList_SelectionChanged(null, null);
            }
            #endregion
        }
        #endregion

        #region キーイベント
        /// <summary>
        /// Filters keys on the list so that selection changes from the keyboard are acted on only
        /// once, at key release.
        /// </summary>
        private void Control_ListView_MovieList_PreviewKeyClick(object sender, KeyEventArgs e)
        {
            #region Tab
            // Tab is blocked only while a mouse change is in progress, so focus cannot leave in
            // the middle of it.
            if (e.Key == Key.Tab)
            {
                if (isMovieListChanging_Mouse)
                {
                    e.Handled = true;
                }
                return;
            }
            #endregion
            #region Ctrl + A
            // Ctrl+A is blocked while either a mouse or key change is in progress.
            if (e.Key == Key.A)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (isMovieListChanging_Mouse || isMovieListChanging_Key)
                    {
                        e.Handled = true;
                    }
                    return;
                }
            }
            #endregion
            #region ↑ or ↓
            // Every key other than Up and Down is swallowed, including a plain A.
            if (e.Key != Key.Up && e.Key != Key.Down)
            {
                e.Handled = true;
                return;
            }
            // An arrow key pressed during a mouse change is swallowed. Otherwise the key flag
            // marks a change in progress.
            if (e.IsDown)
            {
                if (isMovieListChanging_Mouse)
                {
                    e.Handled = true;
                    return;
                }
                isMovieListChanging_Key = true;
            }
            else
            {
                // On key release the flag clears and the selection handler runs once. For example,
                // holding Down through several items triggers it only when the key is let go.
                isMovieListChanging_Key = false;
                Control_ListView_MovieList_SelectionChanged(null, null);
            }
            #endregion
        }
        #endregion

        #region フォーカスイベント
        /// <summary>
        /// If focus leaves the list in the middle of a change, the release event may never reach
        /// it. The flags are cleared and the selection handler runs, so the change is not lost.
        /// </summary>
        private void Control_ListView_MovieList_FocusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            #region フォーカス消失
            if (!Control_ListView_MovieList.IsKeyboardFocusWithin)
            {
                // When no change is in progress, losing focus does nothing.
                if (isMovieListChanging_Mouse || isMovieListChanging_Key)
                {
                    // フラグの初期化
                    isMovieListChanging_Mouse = false;
                    isMovieListChanging_Key = false;

                    // Acts on the selection that the lost release would have handled.
                    Control_ListView_MovieList_SelectionChanged(null, null);
                }
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
