using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.RecordedVideoUtility;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Network;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;
using Xunit;

namespace Selnevel.Tests.RecordedVideoUtility
{
    /// <summary>
    /// The SD-card jobs against the camera stand-in, whose card holds (UTC, zone +9 h): the stream JPEGs
    /// 00_001 (00:00:00) and 00_002 (00:00:01), the event JPEG E00_001 (00:10) and the manual .mov M00_001 (00:20).
    /// The jobs' background classes hold WPF controls and the App, which Mono doesn't load: the tests go
    /// through the classes they call.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// Start: the card is locked for this tool (another gets the conflict), the lock is kept alive,
        /// the zone is read from bc00; on exit the lock and session are freed.
        /// </summary>
        [Fact]
        public void LocksTheCardReadsTheZoneAndUnlocks()
        {
            using (var camera = new TestCamera())
            {
                var communicator = Start(camera);
                Assert.Equal((int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_OK, communicator.Lock());
                Assert.True(communicator.Exmem.Ack());
                Assert.Equal(9, communicator.GetGMTOffset());

                var other = new CameraCommunicator(Connection(camera, "root", "camera"));
                Assert.Equal((int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_CONFLICT, other.Lock());

                communicator.Unlock();
                Assert.False(communicator.Exmem.CheckSession());
                Assert.Equal((int)EXMEM2.EXMEMSC_RESULT.EXMEMSC_RESULT_OK, other.Lock());
            }
        }

        /// <summary>
        /// Start refused: a wrong password throws the 401 (the login opens again); a user who is not
        /// the administrator gets Livescope-Status 508, returned as 501.
        /// </summary>
        [Fact]
        public void StartFailsForAWrongPasswordOrAnotherUser()
        {
            using (var camera = new TestCamera())
            {
                File.AppendAllText(Path.Combine(camera.StateFolder, "users.txt"), "guest=guest\n");
                var exception = Assert.Throws<WebException>(() => new CameraCommunicator(Connection(camera, "root", "wrong")).Lock());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)exception.Response).StatusCode);
                Assert.Equal(501, new CameraCommunicator(Connection(camera, "guest", "guest")).Lock());
            }
        }

        /// <summary>
        /// Start: a zone that the camera doesn't answer (here it has gone) fails the start instead of
        /// reading as 0 h.
        /// </summary>
        [Fact]
        public void ZoneReadFailsWhenTheCameraIsGone()
        {
            CameraCommunicator communicator;
            using (var camera = new TestCamera())
            {
                communicator = Start(camera);
            }

            Assert.Throws<WebException>(() => communicator.GetGMTOffset());
        }

        /// <summary>
        /// The SD card's state: mounted and normal, else the message of the first fault; the status
        /// window's capacity in KB and the writable types.
        /// </summary>
        [Fact]
        public void MapsTheCardState()
        {
            using (var camera = new TestCamera())
            {
                var communicator = Start(camera);
                Assert.Equal(SDCardMessageBox.MessageCode.None, communicator.CheckSdStatus());
                var card = RiUtilityGlobal.Instance.CardStatus;
                Assert.Equal(8000000000UL / 1024, card.SdCapacity);
                Assert.True(card.UsedSdCapacity > 0);

                Card(camera, "sdst=2\nsdac=1\nsdmi=00000\nsdcc=1024\nsddr=01001\n");
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_CameraAction, communicator.CheckSdStatus());
                Assert.Equal(new[] { true, false, true, true, false }, new[] { card.IsRecStreamWritable, card.IsUploadWritable, card.IsEventWritable, card.IsTimerWritable, card.IsManualWritable });
                Card(camera, "sdst=2\nsdac=0\nsdmi=00100\nsdcc=1024\nsddr=00000\n");
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_SdManagedInfoUnusual, communicator.CheckSdStatus());
                Card(camera, "sdst=1\nsdac=0\nsdmi=00000\nsdcc=1024\nsddr=00000\n");
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_NoSd, communicator.CheckSdStatus());
                Assert.Equal(HttpCardCtrl.SdMountStatus.NotMount, card.MountStatus);
            }
        }

        /// <summary>
        /// Reload: the card's event and manual recordings are grouped by hour and codec, each an entry
        /// of that local hour (UTC + 9 h); a line of another form is skipped.
        /// </summary>
        [Fact]
        public void ReloadGroupsTheRecordingsByLocalHour()
        {
            using (var camera = new TestCamera())
            {
                var communicator = Start(camera);
                RiUtilityGlobal.Instance.IndexMng.GMTOffset = communicator.GetGMTOffset();
                var list = new WvDataExFileList(RiUtilityGlobal.Instance.ConnectionData);
                var lines = list.GetList(ExFileType.E).Concat(list.GetList(ExFileType.M)).ToList();
                Assert.Equal(new[] { "E00_001 JPEG 20260101001000 0", "M00_001 H264 20260101002000 0" }, lines);

                lines.Add("total 1");
                var groups = (Dictionary<BaseMovieData.CodecType, List<TimeUnitObject>>)typeof(BackgroundReload)
                    .GetMethod("GetTimeUnitObjectList", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new BackgroundReload(new BackgroundBaseData()), new object[] { lines, new BackgroundWorker() });
                var movie = new SdMoiveData { Codec = BaseMovieData.CodecType.H264, RecordType = BaseMovieData.RecType.MANL };
                var hour = groups[BaseMovieData.CodecType.H264].Single();
                movie.ImageList.Add(new BaseMovieData.ImageId(hour.GetJpegImageInfo(0).GetImageId(), hour.GetJpegImageInfo(0).GetSavedDateTime(), 0));
                RiUtilityGlobal.Instance.IndexMng.SetSdIndexData(movie);

                Assert.Equal("E00_001", groups[BaseMovieData.CodecType.JPEG].Single().GetJpegImageInfo(0).GetImageId());
                Assert.Equal(new DateTime(2026, 1, 1, 0, 0, 0), movie.StartDate);
                Assert.Equal(new DateTime(2026, 1, 1, 0, 59, 59), movie.LastDate);
                Assert.Equal(9, movie.DateOffset);
            }
        }

        /// <summary>
        /// A recording's times: an hour without images yet spans no time; an image's difference to a time is
        /// the same before and after it, and an image without a readable time doesn't fail.
        /// </summary>
        [Fact]
        public void RecordingTimesOfFewOrUnreadableImages()
        {
            Assert.Equal(0, new SdMoiveData().TotalTime);
            var image = new JpegImageInfo("00_001", "20260101000000");
            Assert.Equal(new DateTime(TimeSpan.TicksPerSecond), image.Sabun(new DateTime(2026, 1, 1, 0, 0, 1)));
            Assert.Equal(new DateTime(TimeSpan.TicksPerSecond), image.Sabun(new DateTime(2025, 12, 31, 23, 59, 59)));
            Assert.Equal(new DateTime(2026, 1, 1), new JpegImageInfo("00_001", "unreadable").Sabun(new DateTime(2026, 1, 1)));
        }

        /// <summary>
        /// Download: a stream JPEG (exmem data, to a file and to a buffer), an event JPEG and a movie (ExFileData,
        /// the .mov sent as application/octet-stream) are written as the card holds them; a recording asked for in
        /// another format is refused as overwritten.
        /// </summary>
        [Fact]
        public void DownloadWritesTheRecordings()
        {
            using (var camera = new TestCamera())
            {
                var communicator = Start(camera);
                Assert.Equal(0, communicator.Lock());
                var folder = Path.Combine(camera.StateFolder, "download");
                Directory.CreateDirectory(folder);

                Assert.True(communicator.GetFileData(BaseMovieData.RecType.STRM, "00_002", Path.Combine(folder, "-000001-00_002.jpg")));
                Assert.True(communicator.GetFileData(BaseMovieData.RecType.EVNT, "E00_001", Path.Combine(folder, "-001000-E00_001.jpg")));
                Assert.Equal(CardFile(camera, "00_002.jpg"), File.ReadAllBytes(Path.Combine(folder, "-000001-00_002.jpg")));
                Assert.Equal(CardFile(camera, "E00_001.jpg"), File.ReadAllBytes(Path.Combine(folder, "-001000-E00_001.jpg")));
                byte[] data = null;
                Assert.True(communicator.GetFileData(BaseMovieData.RecType.STRM, "00_002", Path.Combine(folder, "-000001-00_002.jpg"), ref data));
                Assert.Equal(CardFile(camera, "00_002.jpg"), data);

                Assert.False(communicator.GetFileData(BaseMovieData.RecType.MANL, "M00_001", Path.Combine(folder, "-002000-M00_001.jpg")));
                Assert.Equal(CameraCommunicator.CameraCommunicationResult.FileTypeChange, communicator.cameraCommunicationResult);
                Assert.True(communicator.GetFileData(BaseMovieData.RecType.MANL, "M00_001", Path.Combine(folder, "-002000-M00_001.mov")));
                Assert.Equal(CardFile(camera, "M00_001.mov"), File.ReadAllBytes(Path.Combine(folder, "-002000-M00_001.mov")));
            }
        }

        /// <summary>
        /// The background fetch of a recording delivers it and completes once a start, also when started again.
        /// </summary>
        [Fact]
        public void BackgroundFetchDeliversOnceAStart()
        {
            using (var camera = new TestCamera())
            {
                var fetch = new WvDataExFileData(Connection(camera, "root", "camera"));
                var events = new List<string>();
                var completed = new AutoResetEvent(false);
                fetch.ExFileDataGetProgressChanged = (id, data) => { lock (events) { events.Add(id + " " + data.Length); } };
                fetch.ExFileDataGetCompleted = () => { lock (events) { events.Add("completed"); } completed.Set(); };
                var expected = new[] { "E00_001 " + CardFile(camera, "E00_001.jpg").Length, "completed" };
                for (int start = 0; start < 2; ++start)
                {
                    fetch.StartGetData(new List<string> { "E00_001" });
                    Assert.True(completed.WaitOne(5000));
                    Thread.Sleep(200);
                    lock (events)
                    {
                        Assert.Equal(expected, events);
                        events.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Download errors as the job shows them: a recording gone from the card (ExFileData 404,
        /// exmem result=410), a changed password, a lost session.
        /// </summary>
        [Fact]
        public void DownloadErrorsGiveTheirMessages()
        {
            using (var camera = new TestCamera())
            {
                var communicator = Start(camera);
                Assert.Equal(0, communicator.Lock());
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_NotFoundSdData, DownloadError(() => communicator.GetFileData(BaseMovieData.RecType.EVNT, "E09_009", Path.Combine(camera.StateFolder, "x.jpg"))));
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_NotFoundSdData, DownloadError(() => communicator.GetFileData(BaseMovieData.RecType.STRM, "09_009", Path.Combine(camera.StateFolder, "x.jpg"))));
                var other = new CameraCommunicator(Connection(camera, "root", "changed"));
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_PasswordChanged, DownloadError(() => other.GetFileData(BaseMovieData.RecType.EVNT, "E00_001", Path.Combine(camera.StateFolder, "x.jpg"))));
                communicator.Unlock();
                Assert.Equal(SDCardMessageBox.MessageCode.Warning_UrgedRestart, DownloadError(() => communicator.GetFileData(BaseMovieData.RecType.STRM, "00_001", Path.Combine(camera.StateFolder, "x.jpg"))));
            }
        }

        /// <summary>
        /// Delete: the stream images of the entry's time range go with exmem rpdel, the other types' with
        /// ExFileDelete; the rest of the card stays.
        /// </summary>
        [Fact]
        public void DeleteRemovesTheRecordingsFromTheCard()
        {
            using (var camera = new TestCamera())
            {
                var communicator = Start(camera);
                Assert.Equal(0, communicator.Lock());
                var start = new DateTime(2026, 1, 1);

                Assert.True(communicator.DeleteMovie(BaseMovieData.RecType.STRM, start, start));
                Assert.True(communicator.DeleteMovie(BaseMovieData.RecType.EVNT, start, start.AddMinutes(59)));
                Assert.Equal(new[] { "00_002.jpg", "M00_001.mov" }, Directory.GetFiles(Path.Combine(camera.StateFolder, "sdcard")).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
            }
        }

        /// <summary>
        /// Joins the tool to the camera as its login does.
        /// </summary>
        private static CameraCommunicator Start(TestCamera camera)
        {
            var global = RiUtilityGlobal.Instance;
            global.ConnectionData = Connection(camera, "root", "camera");
            global.CardStatus = new HttpCardCtrl(global.ConnectionData);
            global.CameraCommunicator = new CameraCommunicator(global.ConnectionData);
            global.IndexMng = new IndexManager();
            return global.CameraCommunicator;
        }

        /// <summary>
        /// Makes the connection to the stand-in.
        /// </summary>
        private static ConnectionData Connection(TestCamera camera, string user, string password)
        {
            return new ConnectionData { HostName = camera.HostName, ConnectType = ConnectionData.ConnectionType.HTTP, UserName = user, Password = password, ProxyUserName = string.Empty };
        }

        /// <summary>
        /// Sets the card's state.
        /// </summary>
        private static void Card(TestCamera camera, string state)
        {
            File.WriteAllText(Path.Combine(camera.StateFolder, "card.txt"), state);
        }

        /// <summary>
        /// Reads a file of the card.
        /// </summary>
        private static byte[] CardFile(TestCamera camera, string name)
        {
            return File.ReadAllBytes(Path.Combine(camera.StateFolder, "sdcard", name));
        }

        /// <summary>
        /// Gets the message the download job gives for the error of a request.
        /// </summary>
        private static SDCardMessageBox.MessageCode DownloadError(Action request)
        {
            var download = new BackgroundDownload(new BackgroundBaseData());
            var exception = Assert.ThrowsAny<Exception>(request);
            typeof(BackgroundDownload).GetMethod("DownloadExcept", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(download, new object[] { exception });
            return download.ErrorMessageCode;
        }
    }
}
