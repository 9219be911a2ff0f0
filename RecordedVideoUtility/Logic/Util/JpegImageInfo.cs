/*
 * Holds an image identifier and its save-time string exactly as given. It derives a DateTime, an
 * ordering and a time distance from that string through DateTimeUtility.Parse.
 */
using System;

namespace Selnevel.RecordedVideoUtility.Logic.Util
{
    /// <summary>
    /// JPEG画像の情報クラス
    /// </summary>
    public class JpegImageInfo
    {
        private string imageId;
        private string saveTime;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="imageId">画像ID</param>
        /// <param name="saveTime">保存時刻</param>
        public JpegImageInfo(string imageId, string saveTime)
        {
            this.imageId = imageId;
            this.saveTime = saveTime;
        }

        /// <summary>
        /// 画像IDを取得する
        /// </summary>
        public string GetImageId()
        {
            return imageId;
        }

        /// <summary>
        /// 保存時刻の文字列を取得する
        /// </summary>
        public string GetSavedTime()
        {
            return saveTime;
        }

        /// <summary>
        /// 保存時刻を取得する
        /// </summary>
        /// <returns>保存時刻（変換できない場合は0）</returns>
        public DateTime GetSavedDateTime()
        {
            try
            {
                return DateTimeUtility.Parse(saveTime);
            }
            catch
            {
                // Any parse failure, including a null or wrongly sized string, yields tick 0
                // (0001-01-01) instead of an exception, so that date marks an unparseable save
                // time.
                return new DateTime(0L);
            }
        }

        /// <summary>
        /// 保存時刻を比較する
        /// </summary>
        /// <param name="imageInfo">比較対象</param>
        public int CompareTo(JpegImageInfo imageInfo)
        {
            // Orders by the raw string, not the parsed time. A 10-character hour stamp therefore
            // sorts before any 14-character stamp that shares its first 10 characters.
            return saveTime.CompareTo(imageInfo.saveTime);
        }

        /// <summary>
        /// 保存時刻との差分を取得する
        /// </summary>
        /// <param name="dt">比較日時</param>
        public DateTime Sabun(DateTime dt)
        {
            // The absolute tick difference is wrapped as a DateTime, so a 90-second gap reads as
            // 0001-01-01 00:01:30. If the save time fails to parse, the result is simply dt's own
            // ticks.
            return new DateTime(Math.Abs(GetSavedDateTime().Ticks - dt.Ticks));
        }
    }
}
