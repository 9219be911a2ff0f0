using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Xunit;

namespace Selnevel.Tests.RecordedVideoUtility
{
    /// <summary>
    /// The list of recordings filtered by the filter panel's settings. (MovieListSorter can't be tested
    /// here: its column type is nested in a WPF class, which Mono doesn't load.)
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// Four entries named a..d (local hours): a 10:00 JPEG event on SD, downloaded; b 09:00 H.264 upload not on SD,
        /// not downloaded; c 09:00 JPEG stream on SD, partly downloaded; d 11:00 JPEG upload on SD, not downloaded.
        /// </summary>
        private static readonly Dictionary<string, IndexData> Entries = new Dictionary<string, IndexData>
        {
            { "a", Entry(10, BaseMovieData.CodecType.JPEG, BaseMovieData.RecType.EVNT, true, IndexData.DownloadedType.COMPLETE) },
            { "b", Entry(9, BaseMovieData.CodecType.H264, BaseMovieData.RecType.UPLD, false, IndexData.DownloadedType.NOTDOWNLOAD) },
            { "c", Entry(9, BaseMovieData.CodecType.JPEG, BaseMovieData.RecType.STRM, true, IndexData.DownloadedType.DOWNLOADPARTLY) },
            { "d", Entry(11, BaseMovieData.CodecType.JPEG, BaseMovieData.RecType.UPLD, true, IndexData.DownloadedType.NOTDOWNLOAD) },
        };

        /// <summary>
        /// The filter keeps the entries whose local recording period overlaps the dates and that match
        /// each chosen format, type, SD and download state.
        /// </summary>
        [Fact]
        public void FiltersByPeriodFormatTypeSdAndDownloadState()
        {
            var manager = new IndexManager();
            manager.DataList.AddRange(Entries.Values);

            // Entries are stored in UTC with an offset of +1, so a is stored at 09:00 and compared
            // as 10:00 local. b and c end at 09:59:59 local, before the start date.
            Assert.Equal("ad", Filtered(manager, new FilterSettingData { StartDate = Day.AddHours(10) }));
            // a starts exactly at the end date and is dropped, so an entry must start before
            // EndDate to be kept.
            Assert.Equal("bc", Filtered(manager, new FilterSettingData { EndDate = Day.AddHours(10) }));
            // Settings left unset don't filter, so only the codec decides here.
            Assert.Equal("b", Filtered(manager, new FilterSettingData { Codec = { BaseMovieData.CodecType.H264 } }));
            // Several chosen types keep an entry matching any one of them.
            Assert.Equal("bcd", Filtered(manager, new FilterSettingData { RecordType = { BaseMovieData.RecType.UPLD, BaseMovieData.RecType.STRM } }));
            // false keeps only the entries that are not on the SD card.
            Assert.Equal("b", Filtered(manager, new FilterSettingData { ExistInCamera = false }));
            Assert.Equal("ac", Filtered(manager, new FilterSettingData { Download = { IndexData.DownloadedType.COMPLETE, IndexData.DownloadedType.DOWNLOADPARTLY } }));
        }

        /// <summary>
        /// Gets the day of the entries.
        /// </summary>
        private static DateTime Day
        {
            get { return new DateTime(2026, 12, 10); }
        }

        /// <summary>
        /// Makes an entry of an hour, recorded one hour ahead of UTC (its times are UTC).
        /// </summary>
        private static IndexData Entry(int localHour, BaseMovieData.CodecType codec, BaseMovieData.RecType type, bool sd, IndexData.DownloadedType pc)
        {
            // Example: localHour 10 gives 09:00:00 to 09:59:59 stored, which is 10:00:00 to
            // 10:59:59 local with the +1 offset.
            return new IndexData
            {
                RecStartDate = Day.AddHours(localHour - 1),
                RecLastDate = Day.AddHours(localHour - 1).AddMinutes(59).AddSeconds(59),
                DateOffset = 1,
                Codec = codec,
                RecordType = type,
                SdCardExist = sd,
                PcExist = pc,
            };
        }

        /// <summary>
        /// Gets the names of the entries the filter keeps.
        /// </summary>
        private static string Filtered(IndexManager manager, FilterSettingData setting)
        {
            // The filter fills this list through the ref.
            List<IndexData> list = null;
            manager.GetFilteredDataList(setting, ref list);
            // Entries are matched by == to the objects handed to the manager. They are sorted by
            // name so the result doesn't depend on the filter's order.
            return Names(list.OrderBy(x => Entries.First(e => e.Value == x).Key));
        }

        /// <summary>
        /// Gets the names of entries.
        /// </summary>
        private static string Names(IEnumerable<IndexData> list)
        {
            return string.Concat(list.Select(x => Entries.First(e => e.Value == x).Key));
        }
    }
}
