/*
 * Groups image records under one zone string and a summer-time offset, keeping them in insertion
 * order in a private list. Records are only ever appended and are read back by position. The zone
 * and offset together form the key that CompareTo matches against.
 */
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Logic.Util
{
    /// <summary>
    /// 時間単位ゾーンごとの画像情報クラス
    /// </summary>
    public class TimeUnitObject
    {
        private string timeUnitZoneLocal;
        private int summerTimeOffset;
        private List<JpegImageInfo> imageInfoList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="timeUnitZone">時間単位ゾーン</param>
        /// <param name="summerTimeOffset">サマータイムオフセット</param>
        public TimeUnitObject(string timeUnitZone, int summerTimeOffset)
        {
            timeUnitZoneLocal = timeUnitZone;
            this.summerTimeOffset = summerTimeOffset;
            imageInfoList = new List<JpegImageInfo>();
        }

        /// <summary>
        /// 時間単位ゾーンを取得する
        /// </summary>
        public string GetTimeUnitZone()
        {
            return timeUnitZoneLocal;
        }

        /// <summary>
        /// サマータイムオフセットを取得する
        /// </summary>
        public int GetSummerTimeOffset()
        {
            return summerTimeOffset;
        }

        /// <summary>
        /// フレーム数を取得する
        /// </summary>
        public int GetFrameCount()
        {
            return imageInfoList.Count;
        }

        /// <summary>
        /// 時間単位ゾーンとサマータイムオフセットを連結した文字列と比較する
        /// </summary>
        /// <param name="timeUnitZoneStr">比較対象</param>
        public int CompareTo(string timeUnitZoneStr)
        {
            // The key is the zone text followed directly by the offset digits, so zone "A" with
            // offset 1 gives "A1". Callers must build the comparison string the same way.
            string zoneKey = timeUnitZoneLocal + summerTimeOffset.ToString();
            return zoneKey.CompareTo(timeUnitZoneStr);
        }

        /// <summary>
        /// 画像情報を末尾に追加する
        /// </summary>
        /// <param name="imageInfo">画像情報</param>
        public void AddImageInfo(JpegImageInfo imageInfo)
        {
            int lastPosition = imageInfoList.Count;
            // Inserting at the current count appends, so frame index 0 is always the first image
            // added.
            imageInfoList.Insert(lastPosition, imageInfo);
        }

        /// <summary>
        /// 画像情報を取得する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>画像情報（範囲外の場合はnull）</returns>
        public JpegImageInfo GetJpegImageInfo(int index)
        {
            // Only indexes at or past the end return null. A negative index reaches the list
            // indexer, which throws ArgumentOutOfRangeException.
            if (imageInfoList.Count <= index)
            {
                return null;
            }
            return imageInfoList[index];
        }
    }
}
