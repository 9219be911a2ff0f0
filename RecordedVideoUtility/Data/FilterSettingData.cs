/*
 * Holds the movie list's filter choices: optional start and end dates, a camera-presence flag, and
 * lists of codecs, record types and download states. The constructor and InitializeSetting both
 * leave null values and empty lists.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.RecordedVideoUtility.Data
{
    internal class FilterSettingData
    {
        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public List<BaseMovieData.CodecType> Codec { get; set; }

        public List<BaseMovieData.RecType> RecordType { get; set; }

        public bool? ExistInCamera { get; set; }
        
        public List<IndexData.DownloadedType> Download { get; set; }

        public FilterSettingData()
        {
            this.StartDate = null;
            this.EndDate = null;
            this.Codec = new List<BaseMovieData.CodecType>();
            this.RecordType = new List<BaseMovieData.RecType>();
            this.ExistInCamera = null;
            this.Download = new List<IndexData.DownloadedType>();
        }

        /// <summary>
        /// フィルターの設定を初期化する
        /// </summary>
        public void InitializeSetting()
        {
            this.StartDate = null;
            this.EndDate = null;
            // Lists are cleared in place rather than replaced, so code holding these list
            // references sees the reset.
            this.Codec.Clear();
            this.RecordType.Clear();
            this.ExistInCamera = null;
            this.Download.Clear();
        }
    }
}
