using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Xunit;

namespace Selnevel.Tests.Mov
{
    /// <summary>
    /// The H.264 decoder: downloaded from the camera, and the users registered to it.
    /// </summary>
    public class DecoderTests
    {
        /// <summary>
        /// The decoder downloads from the camera beside the program for the administrator, and not for a wrong password.
        /// </summary>
        [Fact]
        public void DecoderDownloadsFromCamera()
        {
            using (var camera = new TestCamera())
            {
                var downloader = new H264DecDownloader();
                // Removed first so a decoder left from an earlier run cannot make
                // IsDownloadedH264Decoder true before any download.
                downloader.DeleteH264Decoder();
                try
                {
                    // The wrong password runs first, while no decoder exists, so the check after
                    // it shows a failed download writes nothing.
                    Assert.Equal(H264DecDownloader.DownloadResult.Failure, Download(downloader, camera, "wrong"));
                    Assert.False(downloader.IsDownloadedH264Decoder());

                    Assert.Equal(H264DecDownloader.DownloadResult.Success, Download(downloader, camera, "camera"));
                    Assert.True(downloader.IsDownloadedH264Decoder());
                    // The downloaded file must equal the camera's byte for byte.
                    Assert.Equal(
                        File.ReadAllBytes(Path.Combine(camera.StateFolder, "admin", "tools", "H264DecodeController.dll")),
                        File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "H264DecodeController.dll")));
                }
                finally
                {
                    downloader.DeleteH264Decoder();
                }
            }
        }

        /// <summary>
        /// The decoder beside the program, where the download puts it, plays the camera's H.264 recording (10 frames
        /// of 200 ms, key frames 1 and 6) frame by frame, across the second key frame, then on to the end; the last
        /// frame, and a frame forward from it, show the last: each picture of the recording's size with its time.
        /// (Mono loads the decoder stand-in built for this machine.)
        /// </summary>
        [Fact]
        public void DecoderPlaysRecording()
        {
            var downloader = new H264DecDownloader();
            // File.Copy without overwrite throws if the target exists, so the decoder beside the
            // program is removed first.
            downloader.DeleteH264Decoder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "linux", "H264DecodeController.dll"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "H264DecodeController.dll"));
            try
            {
                var pictures = new List<string>();
                var pictureCame = new AutoResetEvent(false);
                // Assigned null first so the callback can refer to manager.
                H264DecoderManager manager = null;
                manager = new H264DecoderManager(image =>
                {
                    lock (pictures)
                    {
                        DateTime[] times = manager.GetFrameTimeList();
                        // The time is looked up by the manager's frame count, which the callback
                        // advances; a count past the list shows as "no time" and fails the
                        // comparison instead of throwing.
                        int index = manager.CurrentFrameCount++;
                        pictures.Add(string.Format("{0}x{1} {2}", image.width, image.height, index < times.Length ? (times[index] - manager.GetVideoStartTime()).TotalMilliseconds.ToString() : "no time"));
                    }

                    pictureCame.Set();
                });
                Assert.True(manager.AnalyzeData(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaults", "sdcard", "M00_001.mov")), "M00_001"));

                Func<bool, int, string[]> play = (started, count) =>
                {
                    Assert.True(started);
                    // Waits until count pictures have arrived, or 5 s pass without one.
                    while (pictures.Count < count && pictureCame.WaitOne(5000))
                    {
                    }

                    // A short pause lets an extra picture arrive before the stop, so the
                    // comparison sees it.
                    Thread.Sleep(100);
                    manager.StopDecode();
                    lock (pictures)
                    {
                        string[] played = pictures.ToArray();
                        pictures.Clear();
                        return played;
                    }
                };
                Assert.Equal(new[] { "160x90 0" }, play(manager.WriteFirstFrame(), 1));
                for (int frame = 1; frame < 7; ++frame)
                {
                    // Frames 1 to 6 at 200 ms each, 200 to 1200 ms, crossing the second key frame
                    // at 1000 ms.
                    Assert.Equal(new[] { "160x90 " + (frame * 200) }, play(manager.WriteNextFrame(), 1));
                }

                // The rest of the 10 frames: 1400, 1600, 1800.
                Assert.Equal(new[] { "160x90 1400", "160x90 1600", "160x90 1800" }, play(manager.WriteFrameAdd(), 3));
                Assert.Equal(new[] { "160x90 1800" }, play(manager.WriteLastFrame(), 1));
                // A frame forward from the last stays on it.
                Assert.Equal(new[] { "160x90 1800" }, play(manager.WriteNextFrame(), 1));
            }
            finally
            {
                downloader.DeleteH264Decoder();
            }
        }

        /// <summary>
        /// A user registers while the licence's five users are not reached, and unregisters.
        /// </summary>
        [Fact]
        public void UsersRegisterUpToTheLicence()
        {
            var downloader = new H264DecDownloader();
            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "H264DecodeController.lst");
            try
            {
                File.WriteAllLines(list, Enumerable.Range(1, 5).Select(i => "PC\\user" + i));
                Assert.False(downloader.IsRegisteredUser());
                Assert.False(downloader.AddRegisteredUser());

                File.WriteAllLines(list, Enumerable.Range(1, 4).Select(i => "PC\\user" + i));
                Assert.True(downloader.AddRegisteredUser());
                Assert.True(downloader.IsRegisteredUser());
                // 4 is the number of users written before the add.
                Assert.Equal(4, downloader.RemoveRegisteredUser());
                Assert.False(downloader.IsRegisteredUser());
            }
            finally
            {
                downloader.DeleteRegisterList();
            }
        }

        /// <summary>
        /// Downloads the decoder as the administrator with a password, and waits for the result.
        /// </summary>
        private static H264DecDownloader.DownloadResult Download(H264DecDownloader downloader, TestCamera camera, string password)
        {
            var result = H264DecDownloader.DownloadResult.Failure;
            using (var done = new ManualResetEvent(false))
            {
                // Assigned, not added, so each download reports only to this call's handler.
                downloader.DownloadCompleted = downloadResult =>
                {
                    result = downloadResult;
                    done.Set();
                };
                downloader.StartDownloadH264Decoder(new ConnectionData { HostName = camera.HostName, UserName = "root", Password = password });
                Assert.True(done.WaitOne(30000));
            }

            return result;
        }
    }
}
