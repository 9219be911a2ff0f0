/*
 * Describes one recorded movie as a list of timestamped image or clip entries, with a codec, a
 * record type and an hour offset for display. CalculateSpan sorts the entries by date and stamps
 * each with its distance from the first, while TotalTime and GetLocalDataTotalTime measure the
 * span of a list. The string getters turn dates, codec and record type into display text through
 * resource strings. GetInRangeImageIdList filters entries against an IndexData period and caches
 * the result in a private list for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Logic.Util;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>動画データのBaseクラス</summary>
    internal class BaseMovieData
    {
        #region const

        /// <summary>
        /// Limit in minutes used by GetInRangeImageIdList. It is public and static, so changing it
        /// affects every instance.
        /// </summary>
        public static int VIDEO_VALID_TIME_RANGE = 120;

        #endregion

        #region  Property

        /// <summary>
        /// One entry of a movie. Id is the file name without extension when loaded from disk, Date
        /// is the entry's timestamp, and TimeSpan is overwritten by CalculateSpan with tenths of a
        /// second since the earliest entry.
        /// </summary>
        public class ImageId
        {
            public ImageId(string id, DateTime date, long timeSpan)
            {
                this.Id = id;
                this.Date = date;
                this.TimeSpan = timeSpan;
            }

            public string Id { get; set; }
            public DateTime Date { get; set; }
            public long TimeSpan { get; set; }
        }

        #endregion

        #region Property

        public CodecType Codec { get; set; }

        public RecType RecordType { get; set; }

        public int summerTimeOffset { get; set; }

        /// <summary>
        /// Hours added to StartDate and LastDate by GetDateString. The value may be fractional.
        /// </summary>
        public double DateOffset { get; set; }

        /// <summary>
        /// Span between the earliest and latest entry dates, found with Min and Max so list order
        /// doesn't matter. Ticks are 100 ns, so dividing by 1,000,000 gives tenths of a second:
        /// entries 10 s apart give 100,000,000 / 1,000,000 = 100. An empty list gives 0.
        /// </summary>
        public long TotalTime
        {
            get
            {
                if (ImageList.Count == 0)
                {
                    return 0;
                }

                long start = ImageList.Min(x => x.Date.Ticks);
                long end = ImageList.Max(x => x.Date.Ticks);

                return (end - start) / 1000000L;
            }
        }

        public DateTime StartDate { get; set; }

        public DateTime LastDate { get; set; }

        public List<ImageId> ImageList { get; set; }

        /// <summary>カメラとロケールPC比較後の有効な画像リスト</summary>
        private List<ImageId> EffectiveRangeImageIdList { get; set; }

        #endregion

        #region Public Enum

        public enum CodecType
        {
            JPEG = 1,
            H264
        }

        public enum RecType
        {
            UPLD = 1,
            STRM,
            EVNT,
            MANL,
            TIMR,
            OTHR,
        }

        #endregion

        #region constructor

        public BaseMovieData()
        {
            this.ImageList = new List<ImageId>();
        }

        #endregion

        #region Public Method

        public void CalculateSpan()
        {
            if (ImageList.Count == 0)
            {
                return;
            }

            // Sorting first leaves ImageList in date order, which GetInRangeImageIdList relies on
            // when it stops at the first entry past the time limit.
            this.ImageList.Sort((x, y) => x.Date.CompareTo(y.Date));

            long start = ImageList.Min(x => x.Date.Ticks);

            foreach (var data in ImageList)
            {
                // Integer division truncates, so an entry 2.37 s after the first gets 23.
                data.TimeSpan = (data.Date.Ticks - start) / 1000000L;
            }
        }


        /// <summary>
        /// GridViewに表示する文字列を取得
        /// DateOffsetを追加したものを返す
        /// </summary>
        /// <returns></returns>
        public string GetDateString()
        {
            // StartDate and LastDate are stored unshifted and the offset is applied only for
            // display. The start uses UtilFunction's date-time text, and the end uses the day-time
            // format.
            DateTime start = this.StartDate.AddHours(DateOffset);
            DateTime end = this.LastDate.AddHours(DateOffset);

            var result = string.Format(UtilFunction.GetResourceString("Format_DateTimeSplit"),
                UtilFunction.GetDateTimeString(start),
                end.ToString(UtilFunction.GetResourceString("Format_DayTime")));

            return result;
        }

        public string GetCodecString()
        {
            var result = string.Empty;

            // Values outside the enum leave the empty string.
            switch (this.Codec)
            {
                case CodecType.JPEG:
                    result = UtilFunction.GetResourceString("Other_FormatJpeg");
                    break;

                case CodecType.H264:
                    result = UtilFunction.GetResourceString("Other_FormatH264");
                    break;
            }

            return result;
        }

        public string GetRecordTypeString()
        {
            var result = string.Empty;
            // OTHR and any unlisted value both produce an empty string.
            switch (this.RecordType)
            {
                case RecType.MANL:
                    result = UtilFunction.GetResourceString("Other_TypeManual");
                    break;

                case RecType.EVNT:
                    result = UtilFunction.GetResourceString("Other_TypeEvent");
                    break;

                case RecType.STRM:
                    result = UtilFunction.GetResourceString("Other_TypeStream");
                    break;

                case RecType.UPLD:
                    result = UtilFunction.GetResourceString("Other_TypeUpload");
                    break;

                case RecType.TIMR:
                    result = UtilFunction.GetResourceString("Other_TypeTimer");
                    break;

                case RecType.OTHR:
                    result = "";
                    break;
            }

            return result;
        }

        /// <summary>
        /// カメラとロケールPC比較後の使用可能な画像リストを取得する
        /// </summary>
        /// <param name="indexData"></param>
        /// <returns></returns>
        public List<ImageId> GetInRangeImageIdList(IndexData indexData)
        {
            // A non-empty cached result is returned without looking at indexData, so later calls
            // with another IndexData get the first result. An empty result is recomputed on every
            // call.
            if (EffectiveRangeImageIdList != null && EffectiveRangeImageIdList.Count > 0)
            {
                return EffectiveRangeImageIdList;
            }
            EffectiveRangeImageIdList = new List<ImageId>();

            for (int i = 0; i < ImageList.Count; i++)
            {
                var image = ImageList[i];
                var eventTime = UtilFunction.GetEventTime(image.Id, indexData.RecStartDate);
                // Entries whose event time, derived from the Id and the period start, falls
                // outside RecStartDate..RecLastDate inclusive are skipped without ending the loop.
                if (eventTime >= indexData.RecStartDate && eventTime <= indexData.RecLastDate)
                {
                    if (indexData.Codec == BaseMovieData.CodecType.JPEG)
                    {
                        // For JPEG, the entry's own date is compared to the period start shifted
                        // by DateOffset hours. Once the gap passes VIDEO_VALID_TIME_RANGE minutes,
                        // the loop stops and drops this and every later entry, which assumes date
                        // order.
                        TimeSpan time = image.Date - indexData.RecStartDate.AddHours(indexData.DateOffset);
                        //表示可能な最大暑さ範囲を超えている場合はループを終了させる
                        if (time.TotalMinutes > VIDEO_VALID_TIME_RANGE)
                        {
                            break;
                        }
                        EffectiveRangeImageIdList.Add(image);
                    }
                    else
                    {
                        try
                        {
                            // For H264, the clip is read whole from the local folder and its moov
                            // data parsed, and its end time is compared to the unshifted period
                            // start. If LocalIndexData is null or the file can't be read or
                            // parsed, the exception is swallowed and the entry is skipped.
                            FileInfo fileInfo = new FileInfo(Path.Combine(indexData.LocalIndexData.PcFolderPath, LocalMovieData.GetH264FileName(image)));
                            using (Stream dataStr = fileInfo.OpenRead())
                            using (BinaryReader br = new BinaryReader(dataStr))
                            using (H264DataExtractor extractor = new H264DataExtractor())
                            {
                                if ((dataStr != null) && br != null)
                                {
                                    extractor.AnalyzeMoov(br.ReadBytes((int)fileInfo.Length));
                                    var time = extractor.VideoEndTime - indexData.RecStartDate;
                                    //表示可能な最大暑さ範囲を超えている場合はループを終了させる
                                    if (time.TotalMinutes > VIDEO_VALID_TIME_RANGE)
                                    {
                                        break;
                                    }
                                    EffectiveRangeImageIdList.Add(image);
                                }
                            }
                        }
                        catch
                        {
                            //本来はキャストエラーをハンドリングしたいが、EOSの場合は拡張子でH264でもMOLV形式が存在するのでここで返却する
                        }
                    }
                }
            }
            return EffectiveRangeImageIdList;
        }

        /// <summary>
        /// カメラとロケールPC比較後の使用可能な画像リストを元に、比較対象のカメラの日時をベースに総時間を算出する
        /// ダウンロード状態のハイライトのために使用する
        /// </summary>
        /// <param name="imageIdList"></param>
        /// <returns></returns>
        public long GetLocalDataTotalTime(List<ImageId> imageIdList)
        {
            // Gives the same tenths-of-a-second span as TotalTime, but for any given list, such as
            // the result of GetInRangeImageIdList. A null or empty list gives 0.
            if(imageIdList == null || imageIdList.Count <= 0)
            {
                return 0;
            }
            long start = imageIdList.Min(x => x.Date.Ticks);
            long end = imageIdList.Max(x => x.Date.Ticks);
            return (end - start) / 1000000L;
        }

        #endregion
    }
}
