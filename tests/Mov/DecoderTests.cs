using System;
using System.IO;
using System.Linq;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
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
                downloader.DeleteH264Decoder();
                try
                {
                    Assert.Equal(H264DecDownloader.DownloadResult.Failure, Download(downloader, camera, "wrong"));
                    Assert.False(downloader.IsDownloadedH264Decoder());

                    Assert.Equal(H264DecDownloader.DownloadResult.Success, Download(downloader, camera, "camera"));
                    Assert.True(downloader.IsDownloadedH264Decoder());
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
