using System;
using System.IO;
using System.Linq;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Xunit;

namespace Selnevel.Tests.RecordedVideoUtility
{
    /// <summary>
    /// The list saved on the PC: rvListIndex in the host's download folder.
    /// </summary>
    public class IndexTests
    {
        /// <summary>
        /// SaveIndex writes one line a recording (start, last, offset, codec, type, on SD, download state,
        /// images); LoadIndex reads them back in place of the manager's own list and local data, a state 0
        /// as not downloaded.
        /// </summary>
        [Fact]
        public void SavesAndLoadsTheListIndex()
        {
            // The folder isn't created here, so SaveIndex has to make it before writing
            // rvListIndex.
            var folder = Path.Combine(Path.GetTempPath(), "rvu-" + Guid.NewGuid().ToString("N"));
            try
            {
                var saving = new IndexManager();
                saving.DataList.Add(new IndexData("20261210090000,20261210095959,9,1,3,True,2,12"));
                saving.DataList.Add(new IndexData("20261210100000,20261210105959,9,2,2,False,0,0"));
                Assert.True(saving.SaveIndex(folder));
                // The second entry's download state 0 comes back as 2: a 0 is taken as not
                // downloaded and written in that form.
                Assert.Equal(
                    new[] { "20261210090000,20261210095959,9,1,3,True,2,12", "20261210100000,20261210105959,9,2,2,False,2,0" },
                    File.ReadAllLines(Path.Combine(folder, "rvListIndex")));

                // This manager starts with an entry and local images of its own, so the test shows
                // that loading replaces them rather than adding to them.
                var loading = new IndexManager();
                loading.DataList.Add(new IndexData("20261201000000,20261201005959,0,1,1,True,2,1"));
                var local = new LocalMovieData { PcFolderPath = Path.Combine(folder, "20261201", "000000_005959_+0_EVNT_JPEG") };
                local.ImageList.Add(new BaseMovieData.ImageId("20261201000000-000000-E00_001", new DateTime(2026, 12, 1), 0));
                loading.SetLocalIndexData(local);
                Assert.True(loading.LoadIndex(folder));
                // LoadIndex clears the local data's images as well as the list.
                Assert.Empty(local.ImageList);
                // The loaded entries are new objects, so they are compared by their saved text.
                Assert.Equal(saving.DataList.Select(x => x.ToString()), loading.DataList.Select(x => x.ToString()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Loading a recording's folder again after its images were replaced by as many others reads the new images.
        /// </summary>
        [Fact]
        public void LoadReadsImagesReplacedByAsManyOthers()
        {
            var folder = Path.Combine(Path.GetTempPath(), "rvu-" + Guid.NewGuid().ToString("N"));
            // The sample images are copied from the defaults folder beside the test binaries.
            var card = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaults", "sdcard");
            try
            {
                Directory.CreateDirectory(folder);
                // The file name without its extension becomes the image's Id.
                File.Copy(Path.Combine(card, "00_001.jpg"), Path.Combine(folder, "20260101090000-090000-00_001.jpg"));
                var local = new LocalMovieData { Codec = BaseMovieData.CodecType.JPEG, PcFolderPath = folder };
                Assert.True(local.Load(null));

                // The one image is swapped for another, so the count stays at one and a count
                // check alone would not show the change.
                File.Delete(Path.Combine(folder, "20260101090000-090000-00_001.jpg"));
                File.Copy(Path.Combine(card, "00_002.jpg"), Path.Combine(folder, "20260101090001-090001-00_002.jpg"));
                Assert.True(local.Load(null));
                // Single also proves the old image was dropped.
                Assert.Equal("20260101090001-090001-00_002", local.ImageList.Single().Id);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Two cameras at compressed IPv6 addresses (no port) get their own download folders.
        /// </summary>
        [Fact]
        public void CompressedIPv6HostsGetTheirOwnFolders()
        {
            // The instance is shared by every test, which the assembly attribute runs one at a
            // time.
            var global = RiUtilityGlobal.Instance;
            global.DownloadRootFolderPath = Path.GetTempPath();
            // The two hosts differ only after their last colon, where a port would stand in a
            // "host:port" name.
            global.ConnectionData = new ConnectionData { HostName = "fe80::1" };
            string first = global.HostDownloadFolderPath;
            global.ConnectionData = new ConnectionData { HostName = "fe80::2" };
            Assert.NotEqual(first, global.HostDownloadFolderPath);
        }

        /// <summary>
        /// A half-hour zone's entry (+5.5 h) written and read back under a culture with a decimal comma
        /// keeps its offset and the fields after it.
        /// </summary>
        [Fact]
        public void HalfHourOffsetReadsBackUnderADecimalComma()
        {
            // Kept so the thread's culture can be restored after the test.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                // Under de-DE, 5.5 formats as "5,5", and that comma would split the offset into
                // two fields of the comma-separated line.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var entry = new IndexData
                {
                    RecStartDate = new DateTime(2026, 12, 10, 9, 0, 0),
                    RecLastDate = new DateTime(2026, 12, 10, 9, 59, 59),
                    DateOffset = 5.5,
                    Codec = BaseMovieData.CodecType.H264,
                    RecordType = BaseMovieData.RecType.EVNT,
                    SdCardExist = true,
                    PcExist = IndexData.DownloadedType.DOWNLOADPARTLY,
                    SdcardImageNumber = 4,
                };
                var read = new IndexData(entry.ToString());
                Assert.Equal(5.5, read.DateOffset);
                // Every field after the offset has to survive the round trip, not just the offset.
                Assert.Equal(entry.ToString(), read.ToString());
            }
            finally
            {
                // Restored so later tests on this thread format numbers as before.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
