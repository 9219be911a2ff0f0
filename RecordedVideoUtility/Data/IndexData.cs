/*
 * Represents one recording period in the movie list and links the card-side and local movie data
 * for it. A period round-trips through a single comma-separated line: the string constructor
 * parses eight fields, and ToString writes them back in the same order. Display strings come from
 * the card data when present, otherwise from the local data. SetProperties copies dates, codec,
 * type and offset from that same source, and GetDownloadableImageIdList fills
 * DownloadableImageIdList with card entries that have no matching local file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.RecordedVideoUtility.Data
{
    /// <summary>動画時間帯情報データクラス</summary>
    internal class IndexData
    {
        #region Property

        /// <summary>動画開始日時</summary>
        public DateTime RecStartDate { get; set; }

        /// <summary>動画終了日時</summary>
        public DateTime RecLastDate { get; set; }

        /// <summary>Date offset (hour)</summary>
        public double DateOffset { get; set; }

        /// <summary>ファイル形式(Jpeg、H264)</summary>
        public BaseMovieData.CodecType Codec { get; set; }

        /// <summary>撮影タイプ</summary>
        public BaseMovieData.RecType RecordType { get; set; }

        /// <summary>カメラ中にある(Yes/No)</summary>
        public bool SdCardExist { get; set; }

        /// <summary>ダウンロード状態(完了/未/一部)</summary>
        public DownloadedType PcExist { get; set; }

        /// <summary>カードの画像総数</summary>
        public int SdcardImageNumber { get; set; }

        /// <summary>カード動画データ</summary>
        public SdMoiveData SdIndexData { get; set; }

        /// <summary>ローカル動画データ</summary>
        public LocalMovieData LocalIndexData { get; set; }

        /// <summary>ローカル動画データとカメラ動画データを比較し、ダウンロード可能な画像リストを保持している</summary>
        private List<BaseMovieData.ImageId> downloadableImageIdList = new List<BaseMovieData.ImageId>();
        /// <summary>ローカル動画データとカメラ動画データを比較し、ダウンロード可能な画像リスト</summary>
        public List<BaseMovieData.ImageId> DownloadableImageIdList
        {
            // The setter replaces the list object, while GetDownloadableImageIdList clears and
            // refills whichever list is current in place.
            get { return this.downloadableImageIdList; }
            set { downloadableImageIdList = value; }
        }

        /// <summary>
        /// Empty when neither SdIndexData nor LocalIndexData is set.
        /// </summary>
        public string RecDateString
        {
            get
            {
                string retValue = string.Empty;
                BaseMovieData movie = getBaseData();
                if (movie != null)
                { retValue = movie.GetDateString(); }
                return retValue;
            }
        }

        public string CodecString
        {
            get
            {
                string retValue = string.Empty;
                BaseMovieData movie = getBaseData();
                if (movie != null)
                { retValue = movie.GetCodecString(); }
                return retValue;
            }
        }

        public string RecordTypeString
        {
            get
            {
                string retValue = string.Empty;
                BaseMovieData movie = getBaseData();
                if (movie != null)
                { retValue = movie.GetRecordTypeString(); }
                return retValue;
            }
        }

        public string SdExistString
        {
            get
            {
                string retValue = string.Empty;

                if (SdCardExist)
                {
                    retValue = Logic.Util.UtilFunction.GetResourceString("Other_DataExist");
                }
                else
                {
                    retValue = Logic.Util.UtilFunction.GetResourceString("Other_DataNotExist");
                }
                return retValue;
            }
        }

        public string PcExistString
        {
            get
            {
                string retValue = string.Empty;
                // A PcExist value outside the three named cases yields an empty string.
                switch (this.PcExist)
                {
                    case DownloadedType.COMPLETE:
                        retValue = Logic.Util.UtilFunction.GetResourceString("Other_DownloadComplete");
                        break;

                    case DownloadedType.DOWNLOADPARTLY:
                        retValue = Logic.Util.UtilFunction.GetResourceString("Other_DownloadPartly");
                        break;

                    case DownloadedType.NOTDOWNLOAD:
                        retValue = Logic.Util.UtilFunction.GetResourceString("Other_NonDownload");
                        break;
                }
                return retValue;
            }
        }

        #endregion

        #region Public Enum

        public enum DownloadedType
        {
            /// <summary>DL済み</summary>
            COMPLETE = 1,

            /// <summary>DL未</summary>
            NOTDOWNLOAD = 2,

            /// <summary>DL一部済み</summary>
            DOWNLOADPARTLY = 3,
        }

        #endregion

        #region Public Method

        public IndexData() { }

        public IndexData(string data)
            : this()
        {
            // 動画時間帯リスト用データ作成
            string[] splitted = data.Split(new char[] { ',' });
            // With fewer than eight fields nothing is set and every property keeps its default.
            // Extra fields are ignored.
            if (splitted != null && splitted.Length >= 8) // 8は固定
            {
                // An unparseable start falls back to DateTime.MinValue and an unparseable end to
                // DateTime.MaxValue, so the period is left open on that side instead of failing.
                DateTime tempDate = DateTime.MinValue;
                this.RecStartDate = tempDate;
                if (DateTime.TryParseExact(splitted[0], "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out tempDate))
                {
                    this.RecStartDate = tempDate;
                }

                DateTime tempLastDate = DateTime.MaxValue;
                this.RecLastDate = tempLastDate;
                if (DateTime.TryParseExact(splitted[1], "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out tempLastDate))
                {
                    this.RecLastDate = tempLastDate;
                }

                // Unlike the dates, the numeric fields go through Convert, which throws on
                // non-numeric text, so a malformed line aborts construction. The invariant culture
                // matches how ToString writes DateOffset.
                this.DateOffset = Convert.ToDouble(splitted[2], System.Globalization.CultureInfo.InvariantCulture);
                // These casts don't check range, so an unknown number becomes an unnamed enum
                // value whose display string is empty. The seventh field maps 0 to NOTDOWNLOAD (2)
                // and keeps any other number as is.
                this.Codec = (BaseMovieData.CodecType)Convert.ToInt32(splitted[3]);
                this.RecordType = (BaseMovieData.RecType)Convert.ToInt32(splitted[4]);
                bool sdExist = false;
                this.SdCardExist = sdExist;
                // bool.TryParse accepts the True/False text written by ToString. Anything else
                // leaves SdCardExist false.
                if (bool.TryParse(splitted[5], out sdExist))
                {
                    this.SdCardExist = sdExist;
                }

                // FileListに、ダウンロードフラグ(Local_ExistFlag)をPcExist(DownloadedType)としてIndexdataのダウンロードステータスとして保存していた
                // その古いデータと現状のWinScopeのデータが混在しないように、値が一致しない場合には、NotDownloadを入れてやる
                this.PcExist = (DownloadedType)(Convert.ToInt32(splitted[6]) == 0 ? (int)DownloadedType.NOTDOWNLOAD : Convert.ToInt32(splitted[6]));
                this.SdcardImageNumber = Convert.ToInt32(splitted[7]);
            }
        }

        /// <summary>
        /// Card data takes priority over local data. The result is null when neither is attached.
        /// </summary>
        private BaseMovieData getBaseData()
        {
            BaseMovieData retValue = null;

            if (SdIndexData != null)
            {
                retValue = SdIndexData;
            }
            else if (LocalIndexData != null)
            {
                retValue = LocalIndexData;
            }

            return retValue;
        }

        /// <summary>ファイルに保存する際のテキスト情報に変換する</summary>
        /// <returns></returns>
        public override string ToString()
        {
            //文字への変換規則はindex_---.datを参照
            string text = string.Format("{0},{1},{2}", RecStartDate.ToString("yyyyMMddHHmmss"), RecLastDate.ToString("yyyyMMddHHmmss"), DateOffset.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Writes the same eight fields in the order the string constructor reads them, so a
            // line produced here parses back to the same values, minus any sub-second part of the
            // dates.
            text = string.Format("{0},{1},{2}", text, Convert.ToString((int)Codec), Convert.ToString((int)RecordType));
            text = string.Format("{0},{1},{2}", text, SdCardExist.ToString(), Convert.ToString((int)PcExist));
            text = string.Format("{0},{1}", text, SdcardImageNumber.ToString());

            return text;
        }

        /// <summary>保持する動画時間帯情報からプロパティを設定する</summary>
        public void SetProperties()
        {
            //各プロパティを設定
            BaseMovieData md = getBaseData();

            // Does nothing when no movie data is attached. Otherwise it overwrites any values
            // parsed from a saved line.
            if (md != null)
            {
                this.RecStartDate = md.StartDate;
                this.RecLastDate = md.LastDate;
                this.Codec = md.Codec;
                this.RecordType = md.RecordType;
                this.DateOffset = md.DateOffset;
            }
        }

        /// <summary>ダウンロード可能リストを更新する</summary>
        public void GetDownloadableImageIdList()
        {
            // The list is rebuilt from scratch on every call. With no card data it stays empty.
            this.DownloadableImageIdList.Clear();

            //カードの画像リストを前提として開始する
            if (this.SdIndexData == null)
            {
                return;
            }
            // Starts from every card entry, sharing the same ImageId objects, then removes the
            // ones already present locally.
            this.DownloadableImageIdList.AddRange(this.SdIndexData.ImageList);

            //カードの画像よりローカル画像が多ければカードに存在しなかったのでそのまま処理を抜ける
            if (this.LocalIndexData != null)
            {
                foreach (BaseMovieData.ImageId localData in this.LocalIndexData.ImageList)
                {
                    // Stops early once every card entry has been matched.
                    if (this.DownloadableImageIdList.Count == 0)
                    { break; }

                    //ダウンロード済みIdからカードの画像リストから同一のものを間引く
                    String id_id = localData.Id.Split(new char[] { '-' }).Last();
                    // Local Ids are split on '-'. The last segment is compared with card Ids, and
                    // the second segment, if any, is taken as the time of day. An Id without
                    // dashes uses its own Date's time. For an Id X-103015-Y, the card entry must
                    // have Id Y and a Date equal to RecStartDate's day at 10:30:15.
                    String id_time = localData.Id.Split(new char[] { '-' }).Length > 1 ? localData.Id.Split(new char[] { '-' })[1] : localData.Date.ToString("HHmmss");   // JPEG,MOVで対応。Jpegでは日付形式のIdが来る
                    DateTime compareDate;
                    // On a parse failure, compareDate is DateTime.MinValue.
                    DateTime.TryParseExact(this.RecStartDate.ToString("yyyyMMdd") + id_time, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out compareDate);
                    // Find returns only the first match, so each local file removes at most one
                    // card entry.
                    var alreadyExists = this.DownloadableImageIdList.Find(x => x.Id.CompareTo(id_id) == 0 && x.Date.CompareTo(compareDate) == 0);
                    if (alreadyExists != null)
                    {
                        this.DownloadableImageIdList.Remove(alreadyExists);
                    }
                }
            }
        }

        #endregion
    }
}
