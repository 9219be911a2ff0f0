/*
 * Plays back recorded H.264 video by pairing a parsed movie container (H264DataExtractor) with the
 * native decoder. AnalyzeData parses one file, and UpdateFrameInfo appends that file's frames to a
 * slider timeline, adding a synthetic gap segment when the file starts noticeably after the
 * previous one ends. Each Write* method stops any running decode through InitInfo, then cuts a
 * frame window that begins at a key frame, fills frameTimeList with display timestamps, waits for
 * earlier worker threads to finish and calls StartDecode. StartDecode configures the decoder and
 * starts SetNALDataWorker, which feeds NAL payloads in chunks of at most half the queue size;
 * decoded images go to the caller's handler, or through UpdateOneImage, which repeats a single
 * image across a gap. The fields are read and written from the caller's thread, the worker threads
 * and the native callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Selnevel.RecordedVideoUtility.Logic.Util;
using H264DataExtractor = Selnevel.Common.Tools.H264DataExtractor;

namespace Selnevel.RecordedVideoUtility.Logic.Mov
{
    internal class H264DecoderManager
    {
        /// <summary>
        /// Nominal frame length in milliseconds: a gap between files of at least this much becomes
        /// synthetic frames of this length, e.g. a 1000 ms gap gives 1000 / 33 = 30 frames.
        /// </summary>
        private static int ONE_FRAME_TIME = 33; // 約30FPS分
        /// <summary>
        /// Passed to DecodeInit; the worker sends at most half of it (150 frames) per pass and
        /// waits while the native reader queue already holds 150 or more.
        /// </summary>
        private static int MAX_FRAME_QUEUE_SIZE = 300; // 最大キューサイズ

        /// <summary>
        /// Non-null from StartDecode until StopDecode; IsDecodeProcess, InitInfo, StopDecode and
        /// the worker all test it to know whether a session is live.
        /// </summary>
        private H264DecControl h264DecControl;
        private H264DataExtractor h264Ext = null;
        private BackgroundWorker backgroundWorker = null;
        /// <summary>
        /// Window of frames the worker sends, always cut so that decoding starts at a key frame;
        /// StartDecode indexes are positions inside this array, not inside the file.
        /// </summary>
        private H264DataExtractor.Frame[] frames = null; // 再生対象のフレーム
        /// <summary>
        /// Fallback returned by GetFrameDuration once CurrentFrameCount runs past the window;
        /// single-image writes leave it 0.
        /// </summary>
        private double frameDuration = 0; // フレーム表示間隔
        /// <summary>
        /// Display timestamp for each frame a Write* call is going to show: one entry for
        /// single-image writes, EndFrameCount entries for WriteFrameAdd.
        /// </summary>
        private DateTime[] frameTimeList = null;

        /// <summary>
        /// Delegate handed to the native decoder, either the caller's handler or UpdateOneImage;
        /// holding it in a field keeps it reachable so the garbage collector cannot free it while
        /// native code may still call it.
        /// </summary>
        private H264DecControl.DecodedImageAndTimeCallback decodedImageAndTimeCallback;
        private H264DecControl.DecodedImageAndTimeCallback handler = null;

        private BackgroundWorker dispOneImageBackgroundWorker = null;

        /// <summary>
        /// Timeline segments in the order UpdateFrameInfo appended them; a slider index is resolved
        /// by subtracting each segment's FrameCount in turn.
        /// </summary>
        private List<H264FrameInfo> frameInfoList = new List<H264FrameInfo>();
        /// <summary>
        /// File indexes in the order they were added to the timeline; GetVideoFileIndex reports
        /// 1-based positions in it.
        /// </summary>
        private List<int> fileNumberList = null;

        /// <summary>
        /// Reset to 0 by InitInfo and not advanced in this class; DispOneImageWorker keeps
        /// repeating its image until this exceeds EndFrameCount.
        /// </summary>
        public int CurrentFrameCount { get; set; }

        public int EndFrameCount { get; private set; }

        /// <summary>
        /// Sum of all segment frame counts, gap frames included; it only grows with each
        /// UpdateFrameInfo call and nothing here resets it.
        /// </summary>
        public uint TotalFrameCount { get; private set; }

        /// <summary>
        /// Stamped from the clock as a yyMMddHHmmssfff number on every StartDecode and set back to
        /// 0 by StopDecode.
        /// </summary>
        public long DecodeId { get; private set; }

        public int DisplayedFrameCount { get; set; }

        public bool IsDecodeProcess
        {
            get
            {
                return (null != this.h264DecControl && this.IsDecodeH264);
            }
        }

        /// <summary>
        /// Frame count of the file currently held in h264Ext, or 0 when nothing is analysed or
        /// frame extraction fails.
        /// </summary>
        public int MovDataFrameLeng
        {
            get
            {
                // フレーム解析用の情報がない
                if (null == h264Ext)
                {
                    return 0;
                }

                H264DataExtractor.Frame[] frames = null;
                if (h264Ext.GetVideoFrame(ref frames))
                {
                    return frames.Length;
                }

                return 0;
            }
        }

        /// <summary>
        /// Raised by SetNALDataWorker while it runs; every Write* method spins until it and
        /// IsPlayOneImage are both false before starting a new decode.
        /// </summary>
        private bool IsDecodeH264 { get; set; }

        private bool IsPlayOneImage { get; set; }

        /// <summary>
        /// Last '-'-separated part of the id of the analysed data; IsLoaded compares against it to
        /// skip parsing the same file twice.
        /// </summary>
        private string ImageId { get; set; }

        private bool IsDecLibLoaded { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public H264DecoderManager(H264DecControl.DecodedImageAndTimeCallback handler)
        {
            this.handler = handler;
            // Loads the library up front; StartDecode retries the load if this attempt failed.
            this.IsDecLibLoaded = UtilFunction.LoadDecLib();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~H264DecoderManager()
        {
        }

        #region  NAL解析
        /// <summary>
        /// 解析処理
        /// </summary>
        /// <param name="dataBuffer">バイト配列</param>
        /// <param name="imageId">解析結果の一時画像ファイル名を作成するためのID</param>
        public bool AnalyzeData(byte[] dataBuffer, string imageId)
        {
            try
            {
                // Keeps only the text after the last '-', e.g. "cam-0042" becomes "0042"; an id
                // without '-' is kept whole.
                imageId = imageId.Split('-').Last();

                // The same file is already parsed, so the existing extractor and
                // DisplayedFrameCount are kept unchanged.
                if (this.IsLoaded(imageId))
                {
                    return true;
                }

                // The previous extractor is replaced before parsing, so after a failed parse
                // h264Ext holds the new instance while ImageId keeps its old value.
                this.h264Ext = new H264DataExtractor();

                if (this.h264Ext.AnalyzeMoov(dataBuffer))
                {
                    this.DisplayedFrameCount = 0;

                    this.ImageId = imageId;

                    return true;
                }
            }
            catch
            {
                // Any exception, including one from a null imageId, is reported as a plain false.
                return false;
            }

            return false;
        }

        public DateTime GetVideoStartTime()
        {
            if (this.h264Ext == null)
            {
                // DateTime.MinValue stands for no analysed file here and in GetVideoEndTime and
                // GetStartTime.
                return DateTime.MinValue;
            }

            return this.h264Ext.VideoStartTime;
        }

        public DateTime GetVideoEndTime()
        {
            if (this.h264Ext == null)
            {
                return DateTime.MinValue;
            }

            return this.h264Ext.VideoEndTime;
        }
        #endregion

        #region H264デコードエンジン

        /// <summary>
        /// 解析結果に基づき変換処理開始
        /// </summary>
        private bool StartDecode(int startIndex, int frameLength)
        {
            byte[] spsBytes = null;
            byte[] ppsBytes = null;

            this.h264Ext.GetSPSPPS(ref spsBytes, ref ppsBytes);

            // spsとppsがnullなら何もしない
            if (spsBytes == null || ppsBytes == null)
            {
                return false;
            }

            // H264デコードエンジン初期化
            this.h264DecControl = new H264DecControl();

            // Retries the load that failed in the constructor; without the library nothing further
            // is set up.
            if (!this.IsDecLibLoaded)
            {
                this.IsDecLibLoaded = UtilFunction.LoadDecLib();

                // ライブラリのロードに失敗したら何もしない
                if (!this.IsDecLibLoaded)
                {
                    return false;
                }
            }

            // デコーダにコールバック登録
            H264DecControl.SetDecodedImageAndTimeCallback(this.decodedImageAndTimeCallback);

            // デコードに必要なデータをセット
            H264DecControl.DecodeInit(MAX_FRAME_QUEUE_SIZE);
            // SPS and PPS are pushed as two separate buffers and both must be in place before
            // DecodeSPSPPS and StartDecodeIndex.
            H264DecControl.PutSPSPPSData_Rec(spsBytes, spsBytes.Length);
            H264DecControl.PutSPSPPSData_Rec(ppsBytes, ppsBytes.Length);
            H264DecControl.DecodeSPSPPS();
            // Callers pass the wanted frame's position inside this.frames; single-image writes
            // pass that position plus one as the length, while WriteFrameAdd passes the whole
            // window length.
            H264DecControl.StartDecodeIndex(startIndex, frameLength);

            // デコード処理開始
            this.backgroundWorker = new BackgroundWorker();
            // Cancellation is the only way out of the worker's endless loop, so it must be enabled
            // before the worker starts.
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(this.SetNALDataWorker);
            this.backgroundWorker.RunWorkerAsync();

            // DecodeIdは日付+時刻
            this.DecodeId = long.Parse(DateTime.Now.ToString("yyMMddHHmmssfff"));

            return true;
        }

        /// <summary>
        /// デコードを止める
        /// 
        /// デコードパラメータもクリアする！
        /// </summary>
        public void StopDecode()
        {
            // Without a session marker there is no worker or native decoder to stop; DecodeId is
            // still cleared below.
            if (null != this.h264DecControl)
            {
                // Read once into a local because UpdateOneImage, running on another thread, can
                // set the field to null at any moment.
                BackgroundWorker worker = this.backgroundWorker;
                if (null != worker)
                {
                    if (worker.IsBusy)
                    {
                        // CancelAsync only raises CancellationPending; the worker sees it on its
                        // next loop and then clears IsDecodeH264, and this method does not wait
                        // for that.
                        worker.CancelAsync();
                    }

                    this.backgroundWorker = null;
                }

                if (null != this.dispOneImageBackgroundWorker)
                {
                    if (dispOneImageBackgroundWorker.IsBusy)
                    {
                        this.dispOneImageBackgroundWorker.CancelAsync();
                    }

                    this.dispOneImageBackgroundWorker = null;
                }

                H264DecControl.StopDecode();

                if (this.IsDecLibLoaded)
                {
                    // DecodeTerm pairs with the DecodeInit done in StartDecode and is only called
                    // when the library is loaded.
                    H264DecControl.DecodeTerm();
                }

                // Clearing the marker makes IsDecodeProcess false and turns a second StopDecode
                // into a no-op apart from DecodeId.
                this.h264DecControl = null;
            }


            this.DecodeId = 0;
        }
        #endregion

        public void CountClear()
        {
            this.CurrentFrameCount = 0;
            this.EndFrameCount = 0;
        }

        #region ロードするのに、その判定をするメソッド

        /// <summary>
        /// 解析済みか判定
        /// </summary>
        /// <param name="imageId">IMAGEID</param>
        /// <returns>解析済みの場合はTrue。未解析の場合はFalse。</returns>
        public bool IsLoaded(string imageId)
        {
            // Same shortening as AnalyzeData, so "cam-0042" and "0042" count as the same file.
            imageId = imageId.Split('-').Last();

            // string.CompareTo compares with the current culture's rules, and 0 means equal under
            // them.
            if (!string.IsNullOrEmpty(this.ImageId) && 0 == this.ImageId.CompareTo(imageId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must run after AnalyzeData for the file being added, with files added in time order,
        /// because the gap is measured from the last appended segment's end.
        /// </summary>
        public bool UpdateFrameInfo(int fileIndex)
        {
            if (frameInfoList.Count > 0)
            {
                // Gap between the new file's start and the previous segment's end; e.g. previous
                // end 10:00:59.900 and new start 10:01:01.000 give 1100 ms.
                TimeSpan jikan = this.h264Ext.VideoStartTime - frameInfoList[frameInfoList.Count - 1].EndTime;
                // 誤差の範囲を超える時間があったら、空きファイルと判断
                if (jikan.TotalMilliseconds >= ONE_FRAME_TIME)
                {
                    H264FrameInfo freeFrame = new H264FrameInfo();
                    // The cast applies before the division, so 1100 ms gives 1100 / 33 = 33
                    // frames; any remainder below 33 ms is dropped.
                    freeFrame.FrameCount = (int)jikan.TotalMilliseconds / ONE_FRAME_TIME;
                    for (int i = 0; i < freeFrame.FrameCount; i ++)
                    {
                        // Every gap frame gets the nominal 33 ms so GetOffsetTime works the same
                        // for gaps as for real files.
                        freeFrame.AddDuration(ONE_FRAME_TIME);
                    }
                    List<double> durationList = frameInfoList[frameInfoList.Count - 1].GetFrameDurationList();
                    double duration = durationList[durationList.Count - 1];
                    // The gap begins at the start of the previous segment's last frame (its end
                    // minus that frame's duration), so the previous segment needs at least one
                    // recorded duration.
                    freeFrame.StartTime = frameInfoList[frameInfoList.Count - 1].EndTime.AddMilliseconds(-duration);
                    freeFrame.EndTime = this.h264Ext.VideoStartTime;
                    // A gap is attributed to the file before it, not to the file being added.
                    freeFrame.MovFileIndex = frameInfoList[frameInfoList.Count - 1].MovFileIndex;
                    freeFrame.IsFreeTime = true;

                    this.TotalFrameCount += (uint)freeFrame.FrameCount;
                    this.frameInfoList.Add(freeFrame);
                }
            }

            H264FrameInfo frameInfo = new H264FrameInfo();
            // The frame count comes from the extractor's total while the durations come from the
            // extracted frame array.
            frameInfo.FrameCount = (int)this.h264Ext.TotalVideoFrameCount;
            H264DataExtractor.Frame[] frames = null;
            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                // A failed extraction returns false after any gap segment above has already been
                // appended and counted.
                return false;
            }
            foreach (H264DataExtractor.Frame frame in frames)
            {
                frameInfo.AddDuration(frame.Duration);
            }
            frameInfo.StartTime = this.h264Ext.VideoStartTime;
            frameInfo.EndTime = this.h264Ext.VideoEndTime;
            frameInfo.MovFileIndex = fileIndex;
            frameInfo.IsFreeTime = false;

            this.TotalFrameCount += (uint)frameInfo.FrameCount;
            this.frameInfoList.Add(frameInfo);

            if (this.fileNumberList == null)
            {
                this.fileNumberList = new List<int>();
            }

            this.fileNumberList.Add(fileIndex);

            return true;
        }

        public int GetVideoFileCount()
        {
            if (null != this.fileNumberList)
            {
                return this.fileNumberList.Count;
            }

            return 0;
        }

        /// <summary>
        /// Returns the 1-based position of fileNumber in the order of addition, or 0 when it was
        /// never added (FindIndex gives -1) or no file has been added.
        /// </summary>
        public int GetVideoFileIndex(int fileNumber)
        {
            if (fileNumberList == null)
            {
                return 0;
            }

            return (this.fileNumberList.FindIndex((int x) =>
                                                    {
                                                        return x == fileNumber;
                                                    }) + 1);
        }

        /// <summary>
        /// Walks the segments subtracting their lengths; e.g. segments of 100, 30 and 200 frames
        /// with sliderIndex 145 give 145 - 100 = 45, then 45 - 30 = 15 inside the third segment. An
        /// index past the end returns what is left after subtracting every segment.
        /// </summary>
        public int GetFrameOffset(int sliderIndex)
        {
            foreach (H264FrameInfo frameInfo in this.frameInfoList)
            {
                if (sliderIndex < frameInfo.FrameCount)
                {
                    break;
                }

                sliderIndex -= frameInfo.FrameCount;
            }

            return sliderIndex;
        }

        /// <summary>
        /// Same walk as GetFrameOffset but returns the segment; an index past the end yields the
        /// last segment and an empty list yields null.
        /// </summary>
        public H264FrameInfo GetFrameInfo(int sliderIndex)
        {
            H264FrameInfo ret = null;

            for (int i = 0; i < this.frameInfoList.Count; ++i)
            {
                ret = this.frameInfoList[i];
                if (sliderIndex < ret.FrameCount)
                {
                    break;
                }

                sliderIndex -= ret.FrameCount;
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// ムービの最初の画像
        /// </summary>
        public bool WriteFirstFrame()
        {
            // デコーダのクリア処理
            this.InitInfo();

            // The first frame is shown at the file's start time.
            this.frameTimeList = new DateTime[1];
            this.frameTimeList[0] = this.h264Ext.VideoStartTime;
            // 再生対象のフレームインデックス情報を取得する
            H264DataExtractor.Frame[] frames = null;

            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            // 表示したフレーム数
            this.DisplayedFrameCount = 1;
            // キューサイズの半分までしか処理しない
            if (frames.Length >= MAX_FRAME_QUEUE_SIZE)
            {
                Array.Copy(frames, 0, frames, 0, MAX_FRAME_QUEUE_SIZE / 2);
                // When the file has 300 frames or more, only the first MAX_FRAME_QUEUE_SIZE / 2 =
                // 150 are kept in the window.
                Array.Resize(ref frames, MAX_FRAME_QUEUE_SIZE / 2);
            }

            // スライダのカウント
            this.EndFrameCount = 1; // 文字の表示
            this.frameDuration = 0; // フレーム表示間隔

            // デコード情報の生成
            this.frames = frames;

            // 表示中チェック
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                // StopDecode only requested cancellation, so this waits until the old worker and
                // any single-image worker have really finished before their shared fields are
                // reused.
                Thread.Sleep(10);
            }

            this.decodedImageAndTimeCallback = this.handler;

            // 先頭から1フレームデコード
            return this.StartDecode(0, 1);
        }

        /// <summary>
        /// 次のフレームの画像
        /// </summary>
        public bool WriteNextFrame()
        {
            // デコーダのクリア処理
            this.InitInfo();

            // 再生対象のフレームインデックス情報を取得する
            H264DataExtractor.Frame[] frames = null;
            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            // Clamps the position to the last frame; e.g. with 90 frames and DisplayedFrameCount
            // 90, the frame shown is 89.
            if (this.DisplayedFrameCount >= frames.Length)
            {
                this.DisplayedFrameCount = frames.Length - 1;
            }

            // index is the frame shown by this call; DisplayedFrameCount then points at the one
            // after it.
            int index = Math.Max(this.DisplayedFrameCount, 0);

            // 表示したフレーム数
            this.DisplayedFrameCount += 1;

            // 時間を求める
            double dTime = 0;
            int i = 0;
            for (i = 0; i < index; i++)
            {
                // The timestamp is the file start plus the durations of all frames before index.
                dTime += frames[i].Duration;
            }
            this.frameTimeList = new DateTime[1];
            this.frameTimeList[0] = this.h264Ext.VideoStartTime.AddMilliseconds(dTime);

            // 最初のIフレームを探す
            int j = 0;
            // Walks back to the nearest key frame at or before index; if none is found, j ends at
            // -1 and nothing is trimmed below.
            for (j = index; j >= 0; j--)
            {
                H264DataExtractor.Frame frame = frames[j];

                if (frame.IsKeyFrame)
                {
                    break;
                }
            }

            if (j > 0)
            {
                // Drops the frames before the key frame so the window starts there; e.g. index 45
                // with a key frame at 30 leaves the target at position 15, and StartDecode gets
                // (15, 16).
                Array.Copy(frames, j, frames, 0, frames.Length - j);
                Array.Resize(ref frames, frames.Length - j);
            }

            // キューサイズの半分までしか処理しない
            if (frames.Length >= MAX_FRAME_QUEUE_SIZE)
            {
                Array.Copy(frames, 0, frames, 0, MAX_FRAME_QUEUE_SIZE / 2);
                // The cap to 150 frames keeps only the start of the window.
                Array.Resize(ref frames, MAX_FRAME_QUEUE_SIZE / 2);
            }

            // スライダのカウント
            this.EndFrameCount = 1; // 文字の表示
            this.frameDuration = 0; // フレーム表示間隔

            // デコード情報の生成
            this.frames = frames;

            // 表示中チェック
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            this.decodedImageAndTimeCallback = this.handler;

            // Iフレームから1フレームデコード
            return this.StartDecode(index - j, index - j + 1);
        }

        /// <summary>
        /// ムービの最後の画像
        /// </summary>
        public bool WriteLastFrame()
        {
            // デコーダのクリア処理
            this.InitInfo();

            // 再生対象のフレームインデックス情報を取得する
            H264DataExtractor.Frame[] frames = null;
            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            this.frameTimeList = new DateTime[1];
            // The last frame's start is the file end minus that frame's duration.
            this.frameTimeList[0] = this.h264Ext.VideoEndTime.AddMilliseconds(-frames[frames.Length - 1].Duration);

            // 最後のIフレームを探す
            int j = 0;
            // The loop stops at j = 0 without testing it, so frame 0 serves as the start when no
            // later key frame exists.
            for (j = frames.Length - 1; j > 0; j--)
            {
                H264DataExtractor.Frame frame = frames[j];

                if (frame.IsKeyFrame)
                {
                    break;
                }
            }

            // 表示したフレーム数
            this.DisplayedFrameCount = frames.Length;
            // cnt counts frames from the last key frame to the end; e.g. 90 frames with a key
            // frame at 60 give cnt 30, and StartDecode(29, 30) targets the final frame.
            int cnt = frames.Length - j;

            if (j > 0)
            {
                Array.Copy(frames, j, frames, 0, cnt);
                Array.Resize(ref frames, cnt);
            }

            // スライダのカウント
            this.EndFrameCount = 1; // 文字の表示
            this.frameDuration = 0; // フレーム表示間隔

            // デコード情報の生成
            this.frames = frames;

            // 表示中チェック
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            this.decodedImageAndTimeCallback = this.handler;

            // Iフレームから1フレームデコード
            return this.StartDecode(cnt - 1, cnt);
        }

        /// <summary>
        /// スライダーの指している画像
        /// </summary>
        public bool WriteSliderIndexFrame(int sliderIndex)
        {
            // デコーダのクリア処理
            this.InitInfo();

            int offset = this.GetFrameOffset(sliderIndex);
            H264FrameInfo frameInfo = this.GetFrameInfo(sliderIndex);
            // Elapsed time from the segment start to the wanted frame; it is 0 when the offset
            // lies past the segment's duration list.
            double dTime = frameInfo.GetOffsetTime(offset);
            this.frameTimeList = new DateTime[1];
            if (frameInfo.IsFreeTime)
            { 
                // A gap shows a frozen image, so its timestamp stays at the gap's start.
                this.frameTimeList[0] = frameInfo.StartTime;
            }
            else
            {
                this.frameTimeList[0] = frameInfo.StartTime.AddMilliseconds(dTime);
            }
            // 再生対象のフレームインデックス情報を取得する
            H264DataExtractor.Frame[] frames = null;
            // Frames come from the file currently held in h264Ext, so the file for this slider
            // segment must have been analysed first.
            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            // For a gap the last frame of the analysed file is shown.
            if (frameInfo.IsFreeTime)
            {
                // 空きファイルならオフセットは使わない
                offset = frames.Length - 1;
            }

            // 最初のIフレームを探す
            int j = 0;
            for (j = offset; j >= 0; j--)
            {
                H264DataExtractor.Frame frame = frames[j];

                if (frame.IsKeyFrame)
                {
                    break;
                }
            }

            // cnt counts frames from the key frame to the end of the file; the copy and resize
            // below always run, and with j = 0 they leave the array as it is.
            int cnt = frames.Length - j;
            Array.Copy(frames, j, frames, 0, cnt);
            Array.Resize(ref frames, cnt);

            // スライダのカウント
            this.EndFrameCount = 1; // 文字の表示
            this.frameDuration = 0; // フレーム表示間隔

            // デコード情報の生成
            this.frames = frames;

            // 表示中チェック
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            // The caller's handler receives the decoded image directly.
            this.decodedImageAndTimeCallback = this.handler;

            // Iフレームから表示位置までをデコード
            return this.StartDecode(offset - j, offset - j + 1);
        }

        /// <summary>
        /// フレーム追加
        /// </summary>
        public bool WriteFrameAdd()
        {
            this.InitInfo();

            // 再生対象のフレームインデックス情報を取得する
            H264DataExtractor.Frame[] frames = null;
            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            if (this.DisplayedFrameCount >= frames.Length)
            {
                this.DisplayedFrameCount = frames.Length - 1;
            }

            // 時間を求める
            double dTime = 0;
            // Number of frames still to show, the current one included; e.g. 90 frames with
            // DisplayedFrameCount 40 give 50 timestamps.
            int cnt = frames.Length - this.DisplayedFrameCount;
            DateTime StartTime = this.h264Ext.VideoStartTime;

            int i = 0;
            for (i = 0; i < this.DisplayedFrameCount; i++)
            {
                dTime += frames[i].Duration;
            }
            this.frameTimeList = new DateTime[cnt];
            for (int j = 0; j < cnt; j++)
            {
                this.frameTimeList[j] = StartTime.AddMilliseconds(dTime);
                // Each timestamp is the start of its frame, so the duration is added after the
                // entry is written.
                dTime += frames[j + DisplayedFrameCount].Duration;
            }

            // 最初のIフレームを探す
            int h = 0;
            // Decoding has to restart from the nearest key frame at or before the current
            // position.
            for (h = this.DisplayedFrameCount; h >= 0; h--)
            {
                H264DataExtractor.Frame frame = frames[h];

                if (frame.IsKeyFrame)
                {
                    break;
                }
            }

            if (h > 0)
            {
                Array.Copy(frames, h, frames, 0, frames.Length - h);
                Array.Resize(ref frames, frames.Length - h);
            }

            // スライダのカウント
            this.EndFrameCount = cnt;
            // Average frame length over the whole file, e.g. 60 s over 1800 frames is about 33.3
            // ms; GetFrameDuration falls back to it past the window.
            this.frameDuration = (this.h264Ext.VideoEndTime - this.h264Ext.VideoStartTime).TotalMilliseconds / this.h264Ext.TotalVideoFrameCount;

            // デコード情報の生成
            this.frames = frames;

            // 表示中チェック
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            // Unlike the single-image writes, StartDecode below is given the whole window length,
            // so decoding continues to the end of the window.
            this.decodedImageAndTimeCallback = this.handler;

            // Iフレームから表示位置までをデコード
            return this.StartDecode(this.DisplayedFrameCount - h, this.frames.Length);
        }

        /// <summary>
        /// スライダーの指している位置からフレーム追加
        /// </summary>
        public bool WriteFrameAdd(int sliderIndex)
        {
            // デコーダのクリア処理
            this.InitInfo();

            int offset = this.GetFrameOffset(sliderIndex);
            H264FrameInfo frameInfo = this.GetFrameInfo(sliderIndex);
            // Frames left in this segment from the slider position on; e.g. FrameCount 120 and
            // offset 20 give 100.
            int cnt = frameInfo.FrameCount - offset;
            double dTime = frameInfo.GetOffsetTime(offset);
            List<double> duration = frameInfo.GetFrameDurationList();
            bool isFreeTime = frameInfo.IsFreeTime;
            DateTime StartTime = frameInfo.StartTime;

            
            this.frameTimeList = new DateTime[cnt];
            for (int j = 0; j < cnt; j++)
            {
                if (isFreeTime)
                {
                    // Every timestamp of a gap is the gap's start time.
                    this.frameTimeList[j] = StartTime;
                }
                else
                {
                    this.frameTimeList[j] = StartTime.AddMilliseconds(dTime);
                }
                // The next timestamp is this frame's time plus its duration from the segment's own
                // list.
                dTime += duration[offset + j];
            }
            // 再生対象のフレームインデックス情報を取得する
            H264DataExtractor.Frame[] frames = null;
            if (!this.h264Ext.GetVideoFrame(ref frames))
            {
                return false;
            }

            int i = offset;
            // For a gap the key-frame search starts from the analysed file's last frame.
            if (isFreeTime)
            {
                // 空きファイルならオフセットは使わない
                i = frames.Length - 1;
            }
            // 最初のIフレームを探す
            for (; i >= 0; i--)
            {
                H264DataExtractor.Frame frame = frames[i];

                if (frame.IsKeyFrame)
                {
                    break;
                }
            }

            // With i at 0 or -1 the window is left as it is.
            if (i > 0)
            {
                Array.Copy(frames, i, frames, 0, frames.Length - i);
                Array.Resize(ref frames, frames.Length - i);
            }

            // スライダのカウント
            this.EndFrameCount = cnt;
            // デコード情報の生成
            this.frames = frames;

            // 表示中チェック
            while (this.IsDecodeH264 || this.IsPlayOneImage)
            {
                Thread.Sleep(10);
            }

            // A gap is filled by decoding only the window's last frame and repeating that single
            // image through UpdateOneImage at 33 ms per frame.
            if (isFreeTime)
            {
                // 空きファイルなら1枚だけ表示
                this.frameDuration = ONE_FRAME_TIME;
                this.decodedImageAndTimeCallback = this.UpdateOneImage;
                // Iフレームから1フレームデコード
                return this.StartDecode(this.frames.Length - 1, this.frames.Length);
            }
            else
            {
                // Real frames use the file's average frame length as the fallback and go straight
                // to the caller's handler.
                this.frameDuration = (this.h264Ext.VideoEndTime - this.h264Ext.VideoStartTime).TotalMilliseconds / this.h264Ext.TotalVideoFrameCount;
                this.decodedImageAndTimeCallback = this.handler;
                // Iフレームから表示位置までをデコード
                return this.StartDecode(offset - i, frames.Length);
            }
        }

        /// <summary>
        /// 解析結果の保持オブジェクトをクリアする
        /// </summary>
        private void InitInfo()
        {
            // Stops any running decode and clears the window and timestamps; EndFrameCount and
            // DisplayedFrameCount are kept.
            if (this.h264DecControl != null)
            {
                this.StopDecode();
            }

            this.frames = null;
            this.frameTimeList = null;
            this.CurrentFrameCount = 0;
        }

        #region  SetNALData用のバックグラウンド処理

        /// <summary>
        /// NALデータ設定用バックグラウンド
        /// </summary>
        /// <param name="sender">イベントの送信元</param>
        /// <param name="args">イベントデータ</param>
        private void SetNALDataWorker(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            // Unsubscribing right away means a later RunWorkerAsync on this worker would do
            // nothing.
            worker.DoWork -= this.SetNALDataWorker;

            // i is the next position in the window to send; count is the number of completed
            // passes over it.
            int i = 0;      // フレームIndex
            int count = 0;  // 繰り返し回数

            this.IsDecodeH264 = true;
            while (true)
            {
                if (worker.CancellationPending)
                {
                    break;
                }

                // データがなかったら
                H264DataExtractor.Frame[] frames = this.frames;
                // The window may be cleared by InitInfo while this thread still runs, so it is
                // read into a local and a null means wait.
                if (frames == null)
                {
                    Thread.Sleep(10);
                    continue;
                }

                // 2周目以降 かつ デコード中
                if (0 < count && 1 == H264DecControl.GetDecodeStatus())
                {
                    // 待機間隔の時間をあける
                    Thread.Sleep(10);
                    // Reached from the second pass on while the native status is 1 (decoding), so
                    // the window is only resent once the decoder stops reporting that state.
                    continue;
                }

                // キューサイズが半分以上なら待機
                if (MAX_FRAME_QUEUE_SIZE / 2 <= H264DecControl.GetReaderQueueSize())
                {
                    // 待機間隔の時間をあける
                    Thread.Sleep(10);
                    // Waits while the native reader queue already holds at least half of its 300
                    // slots.
                    continue;
                }

                // Sends at most 150 frames per pass; e.g. a 400-frame window with i = 300 ends at
                // 400, and with i = 0 it ends at 150.
                int sendEnd = frames.Length;
                if (sendEnd - i > (MAX_FRAME_QUEUE_SIZE / 2))
                {
                    sendEnd = (MAX_FRAME_QUEUE_SIZE / 2) + i;
                }

                // frames配列を最大キューサイズの半分まで送る
                for (int j = i; j < sendEnd; j++)
                {
                    H264DataExtractor.Frame frame = frames[j];
                    // The first 4 bytes of each frame are a length prefix; reversing them makes
                    // BitConverter read them big-endian on a little-endian machine, e.g. 00 00 01
                    // 2C gives 300. Once StopDecode clears h264DecControl nothing more is pushed.
                    if (h264DecControl != null && frame.Data != null && 4 <= frame.Data.Length)
                    {
                        // NALサイズの取得
                        uint NALsize = BitConverter.ToUInt32(
                            new byte[] { frame.Data[3], frame.Data[2], frame.Data[1], frame.Data[0], }, 0);
                        // The payload is pushed only when the declared length fits the buffer; it
                        // is passed from offset 4, and any bytes after that length are not sent.
                        if (4 + NALsize <= frame.Data.LongLength)
                        {
                            // 先頭のサイズ分は捨てて渡す
                            H264DecControl.PutData(frame.Data, 4, (int)NALsize);
                        }
                    }
                    // The position advances even for frames that were skipped.
                    i++;
                }

                // 最後まで送れたら、先頭にもどす
                if (i >= frames.Length)
                {
                    // The window is sent again from the start; the loop only ends on cancellation.
                    i = 0;
                    // 繰り返し回数を増やす
                    count++;
                }

                // CPUを占有しないように
                Thread.Sleep(1);
            }

            // Clearing this releases the spin-waits in the Write* methods.
            this.IsDecodeH264 = false;
        }

        /// <summary>
        /// デコードして作成されたイメージとTimeData情報を返却する
        /// </summary>
        public void UpdateOneImage(DecodedImageInfo imageInfo)
        {
            // 停止しかかっていたら、表示を更新しない
            BackgroundWorker worker = this.backgroundWorker;
            // Only the first image after a start passes this check, because the worker field is
            // cleared below; a null field also means StopDecode has already begun.
            if (null != worker)
            {
                // The image is used after this callback returns, so it is copied into unmanaged
                // memory that DispOneImageWorker later frees.
                imageInfo.imageBuffer = this.CopyMemory(imageInfo.imageBuffer, imageInfo.imageSize);

                BackgroundWorker dispWorker = new BackgroundWorker();
                this.dispOneImageBackgroundWorker = dispWorker;
                dispWorker.WorkerSupportsCancellation = true;

                dispWorker.DoWork += new DoWorkEventHandler(this.DispOneImageWorker);
                dispWorker.RunWorkerAsync(imageInfo);

                // One image is enough for a gap, so feeding NAL data stops here.
                worker.CancelAsync();
                this.backgroundWorker = null;
            }
        }

        /// <summary>
        /// 画像メモリのコピー
        /// </summary>
        /// <param name="intPtr">画像データ</param>
        /// <param name="size">画像データのバイト数</param>
        /// <returns>コピー先</returns>
        private IntPtr CopyMemory(IntPtr intPtr, int size)
        {
            byte[] copy = new byte[size];

            // Memory from AllocHGlobal has to be released with Marshal.FreeHGlobal, which
            // DispOneImageWorker does once it finishes.
            IntPtr ret = Marshal.AllocHGlobal(size);

            // The bytes pass through a managed array: they are copied from the source pointer,
            // then from the array into the new block.
            Marshal.Copy(intPtr, copy, 0, size);
            Marshal.Copy(copy, 0, ret, size);

            return ret;
        }

        private void DispOneImageWorker(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            worker.DoWork -= this.DispOneImageWorker;

            this.IsPlayOneImage = true;

            DecodedImageInfo image = (DecodedImageInfo)args.Argument;

            image.decodeTime = 0;
            // Nothing in this loop changes CurrentFrameCount or sleeps, so it ends only when
            // another thread raises CurrentFrameCount past EndFrameCount or cancels the worker.
            while (this.CurrentFrameCount <= this.EndFrameCount)
            {
                if (worker.CancellationPending)
                {
                    break;
                }

                this.handler.Invoke(image);
            }

            // Imageデータの開放
            if (image.imageBuffer != IntPtr.Zero)
            {
                // Frees the copy made in UpdateOneImage; the worker owns it from the moment it
                // starts.
                Marshal.FreeHGlobal(image.imageBuffer);
                image.imageBuffer = IntPtr.Zero;
            }

            this.IsPlayOneImage = false;
        }
        #endregion

        public DateTime GetStartTime(double dateOffset)
        {
            // 録画開始時刻を取得
            DateTime dtStart = DateTime.MinValue;
            if (this.h264Ext != null)
            {
                // dateOffset is applied in minutes.
                dtStart = this.h264Ext.VideoStartTime.AddMinutes(dateOffset);
            }

            return dtStart;
        }

        public DateTime[] GetFrameTimeList()
        {
            // Returns the live array; the next Write* call replaces it, and InitInfo sets the
            // field to null.
            return this.frameTimeList;
        }

        public double GetFrameDuration()
        {
            // Uses the frame's own duration while CurrentFrameCount is inside the window,
            // otherwise the frameDuration fallback.
            if (this.frames != null && this.frames.Length > 0 && CurrentFrameCount < this.frames.Length)
            {
                H264DataExtractor.Frame frame = frames[CurrentFrameCount];

                return frame.Duration;
            }

            return this.frameDuration;
        }
    }
}
