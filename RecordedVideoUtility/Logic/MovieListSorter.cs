/*
 * Orders IndexData rows of the movie list for a chosen column and direction. Compare dispatches on
 * the column type, flips the sign for descending order, then breaks ties by recording date, record
 * type and codec in that order, skipping whichever of these is the sorted column. The tie-breaks
 * run after the flip, so they always sort ascending. Enum-valued and boolean fields are compared
 * through a table of ranks, so the order comes from those ranks and not from the enums' own
 * values.
 */
using System.Collections.Generic;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.UI;

namespace Selnevel.RecordedVideoUtility.Logic
{
    /// <summary>
    /// ムービーリストビューアイテムソート
    /// </summary>
    class MovieListSorter : IComparer<IndexData>
    {
        // comparison

        /// <summary>
        /// ムービーリスト列データタイプ
        /// </summary>
        private MovieListViewColumn.ColumnDataType type;

        /// <summary>
        /// ソートの方向
        /// </summary>
        private SortDirection direction = SortDirection.Descend;

        /// <summary>
        /// 変換テーブル
        /// 値が小さい方がソートで上になるように値を付与しておく
        /// </summary>
        private Dictionary<object, int> compareValueDic = new Dictionary<object, int>()
        {
            // H264かJPEGか
            { true, 1},
            { false, 2},
            { BaseMovieData.CodecType.JPEG, 1},
            { BaseMovieData.CodecType.H264, 2},
            // 録画種別
            { BaseMovieData.RecType.UPLD, 1},
            { BaseMovieData.RecType.STRM, 2},
            { BaseMovieData.RecType.MANL, 3},
            { BaseMovieData.RecType.TIMR, 4},
            { BaseMovieData.RecType.EVNT, 5},
            { BaseMovieData.RecType.OTHR, 0},
            // SDカード有無
            { IndexData.DownloadedType.NOTDOWNLOAD, 1},
            { IndexData.DownloadedType.DOWNLOADPARTLY, 2},
            { IndexData.DownloadedType.COMPLETE, 3},
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="in_type">ソート列データタイプ</param>
        /// <param name="in_direction">ソートする向き</param>
        public MovieListSorter(MovieListViewColumn.ColumnDataType in_type, SortDirection in_direction)
        {
            this.type = in_type;
            this.direction = in_direction;
        }

        /// <summary>
        /// 比較関数本体
        /// </summary>
        /// <param name="x">比較データ</param>
        /// <param name="y">比較データ</param>
        /// <returns>比較結果。同値の場合は日付＞種別＞コーデックでさらに評価する</returns>
        public int Compare(IndexData x, IndexData y)
        {
            // データがnullの場合は、何もしない
            int bigger = 0;
            // A null on either side counts as equal, so nulls stay where the sort leaves them.
            if (x == null || y == null)
            {
                return bigger;
            }

            // 指定列に応じて比較する
            switch (this.type)
            {
                // 撮影日時
                case MovieListViewColumn.ColumnDataType.RecDate:
                    // Column types without a case leave the result at 0, so only the tie-breaks
                    // below decide.
                    bigger = this.CompareRecDate(x, y);
                    break;

                // Codec
                case MovieListViewColumn.ColumnDataType.Codec:
                    bigger = this.CompareCodec(x, y);
                    break;

                // 種別
                case MovieListViewColumn.ColumnDataType.Type:
                    bigger = this.CompareRecordType(x, y);
                    break;

                // SDカード
                case MovieListViewColumn.ColumnDataType.SdCard:
                    bigger = this.CompareSdExist(x, y);
                    break;

                // PC
                case MovieListViewColumn.ColumnDataType.Pc:
                    bigger = this.ComparePcExist(x, y);
                    break;
            }

            // 降順の場合は、比較結果を反転させる
            if (this.direction == SortDirection.Descend)
            {
                // e.g. a JPEG row against an H264 row gives 1 - 2 = -1, which becomes 1 in
                // descending order.
                bigger *= -1;
            }

            // ソート列が撮影日時以外で同値の場合は、撮影日時で比較を行う
            if (this.type != MovieListViewColumn.ColumnDataType.RecDate && bigger == 0)
            {
                // The tie-break results are not flipped, so they stay ascending even in a
                // descending sort.
                bigger = this.CompareRecDate(x, y);
            }

            // ソート列が種別以外で同値の場合は、種別で比較を行う
            if (this.type != MovieListViewColumn.ColumnDataType.Type && bigger == 0)
            {
                bigger = this.CompareRecordType(x, y);
            }

            // ソート列がCodec以外で同値の場合は、Codecで比較を行う
            if (this.type != MovieListViewColumn.ColumnDataType.Codec && bigger == 0)
            {
                bigger = this.CompareCodec(x, y);
            }

            return bigger;
        }

        /// <summary>
        /// 録画日時比較
        /// </summary>
        /// <param name="x">比較データ</param>
        /// <param name="y">比較データ</param>
        /// <returns>比較結果</returns>
        private int CompareRecDate(IndexData x, IndexData y)
        {
            // 録画日時を分と秒で切り捨てして比較する
            System.DateTime xd = x.RecStartDate.AddMinutes(x.RecStartDate.Minute * -1);
            // Removing the minutes and seconds leaves hour precision, e.g. 10:47:12.500 becomes
            // 10:00:00.500; milliseconds are not removed.
            System.DateTime yd = y.RecStartDate.AddMinutes(y.RecStartDate.Minute * -1);
            xd = xd.AddSeconds(x.RecStartDate.Second * -1);
            yd = yd.AddSeconds(y.RecStartDate.Second * -1);

            int bigger = System.DateTime.Compare(xd, yd);

            // 日時が同じだった場合はタイムソースからの差異で比較する
            if (bigger == 0)
            {
                // Within the same hour the DateOffset difference decides, not the exact recording
                // time.
                if (x.DateOffset - y.DateOffset < 0)
                {
                    bigger = -1;
                }
                else if (x.DateOffset - y.DateOffset > 0)
                {
                    bigger = 1;
                }
                else
                {
                    bigger = 0;
                }
            }

            return bigger;
        }

        /// <summary>
        /// Codec比較
        /// </summary>
        /// <param name="x">比較データ</param>
        /// <param name="y">比較データ</param>
        /// <returns>比較結果</returns>
        private int CompareCodec(IndexData x, IndexData y)
        {
            // Keys are boxed values, and a boxed enum only equals a value of the same enum type,
            // so enums that share a number never collide in the table; a value missing from the
            // table throws KeyNotFoundException.
            int xValue = this.compareValueDic[x.Codec];
            int yValue = this.compareValueDic[y.Codec];

            // Ranks are small positive numbers, so their difference cannot overflow.
            return xValue - yValue;
        }

        /// <summary>
        /// 録画方法比較
        /// </summary>
        /// <param name="x">比較データ</param>
        /// <param name="y">比較データ</param>
        /// <returns>比較結果</returns>
        private int CompareRecordType(IndexData x, IndexData y)
        {
            // OTHR has rank 0, so it sorts ahead of UPLD in ascending order.
            int xValue = this.compareValueDic[x.RecordType];
            int yValue = this.compareValueDic[y.RecordType];

            return xValue - yValue;
        }

        /// <summary>
        /// SDカード有無比較
        /// </summary>
        /// <param name="x">比較データ</param>
        /// <param name="y">比較データ</param>
        /// <returns>比較結果</returns>
        private int CompareSdExist(IndexData x, IndexData y)
        {
            // NOTDOWNLOAD (1), DOWNLOADPARTLY (2) and COMPLETE (3) sort in that order when
            // ascending.
            int xValue = this.compareValueDic[x.SdCardExist];
            int yValue = this.compareValueDic[y.SdCardExist];

            return xValue - yValue;
        }

        /// <summary>
        /// PCに存在するか比較
        /// </summary>
        /// <param name="x">比較データ</param>
        /// <param name="y">比較データ</param>
        /// <returns>比較結果</returns>
        private int ComparePcExist(IndexData x, IndexData y)
        {
            // The table's only boolean keys rank true as 1 and false as 2, so true comes first in
            // ascending order.
            int xValue = this.compareValueDic[x.PcExist];
            int yValue = this.compareValueDic[y.PcExist];

            return xValue - yValue;
        }

        // enum

        /// <summary>
        /// ソート方向
        /// 昇順 / 降順
        /// </summary>
        public enum SortDirection { Ascend, Descend }
    }
}
