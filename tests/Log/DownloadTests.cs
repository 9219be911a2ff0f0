using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Selnevel.AdminTool.Log;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVData;
using Xunit;
using MessageCode = Selnevel.AdminTool.Log.LogMessageBox.MessageCode;

namespace Selnevel.Tests.Log
{
    /// <summary>
    /// The log viewer's downloads (DownloadInfoManagement) from the camera stand-in's log files,
    /// and the time rule that the rows, the date filter and the date sort rest on.
    /// LogData, FilterInfo.IsInFilter and SearchInfo.IsSucceedSearchInLog don't load under Mono
    /// (LogData holds a DataTemplate), so the parse, filter and search themselves are not run here.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// Download button from RAM: the list holds the RAM logs, the chosen file comes whole, its
        /// name is remembered for Reload/Previous/Next.
        /// </summary>
        [Fact]
        public void RamLogIsListedAndDownloaded()
        {
            using (var cam = new TestCamera())
            {
                var run = new Run(cam, "camera");
                var list = run.List(run.Info.DownloadFileListFromRAM);
                Assert.Contains(list, file => file.FileName == "messages" && !file.IsDirectory);
                Assert.Contains(list, file => file.FileName == "messages.old" && !file.IsDirectory);

                var text = run.Get(() => run.Info.DownloadFileDataFromRAM("messages"));
                Assert.Equal(MessageCode.None, run.Code);
                Assert.Equal(File.ReadAllText(Path.Combine(cam.StateFolder, "var/log/messages")), text);
                Assert.Equal("messages", run.Info.DownloadedLogFileName);
            }
        }

        /// <summary>
        /// SD card: the list holds the MSG files; the file is asked for by its lower-cased name and
        /// remembered by the listed one.
        /// </summary>
        [Fact]
        public void SdLogIsReadByItsListedName()
        {
            using (var cam = new TestCamera())
            {
                var run = new Run(cam, "camera");
                var list = run.List(run.Info.DownloadFileListFromSDCard);
                // The card may hold other entries, so only the MSG files are compared, after
                // sorting.
                Assert.Equal(new[] { "MSG001", "MSG002" }, list.Where(file => file.FileName.StartsWith("MSG")).Select(file => file.FileName).OrderBy(name => name));

                var text = run.Get(() => run.Info.DownloadFileDataFromSDCard("MSG002"));
                Assert.Equal(File.ReadAllText(Path.Combine(cam.StateFolder, "mnt/card/selnevel001/log/MSG002")), text);
                Assert.Equal("MSG002", run.Info.DownloadedLogFileName);
            }
        }

        /// <summary>
        /// Only the first 2 MiB are shown, cut at the last line end; without a line end there the
        /// file is refused as invalid.
        /// </summary>
        [Fact]
        public void LargeLogIsCutAtTheLastLineEnd()
        {
            using (var cam = new TestCamera())
            {
                var line = "Nov 28 22:27:54 camera httpd[312]: Authentication failed for user guest (H102)\n";
                var path = Path.Combine(cam.StateFolder, "var/log/messages");
                File.WriteAllText(path, string.Concat(Enumerable.Repeat(line, (3 * 1024 * 1024 / line.Length) + 1)));
                var run = new Run(cam, "camera");
                var text = run.Get(() => run.Info.DownloadFileDataFromRAM("messages"));
                Assert.Equal(MessageCode.None, run.Code);
                // 2097152 / 79 = 26546 whole lines fit, which is 2097134 chars. The text stops
                // before the last "\n", giving 2097133.
                Assert.Equal((2 * 1024 * 1024 / line.Length * line.Length) - 1, text.Length);
                Assert.EndsWith("(H102)", text);

                // A single line longer than 2 MiB leaves no line end in the part that is read.
                File.WriteAllText(path, new string('x', (2 * 1024 * 1024) + 10) + "\n");
                text = run.Get(() => run.Info.DownloadFileDataFromRAM("messages"));
                Assert.Equal(string.Empty, text);
                Assert.Equal(MessageCode.Warning_LVFileFormatInvalid, run.Code);
            }
        }

        /// <summary>
        /// 404: a missing file is "file not found" and a missing folder an empty list, both without
        /// the error handler that closes the tool; 401 goes to that handler (the login).
        /// </summary>
        [Fact]
        public void NotFoundIsAMessageAndUnauthorizedAnError()
        {
            using (var cam = new TestCamera())
            {
                var run = new Run(cam, "camera");
                // A missing file is only a message. Except stays null, so the tool is not closed.
                run.Get(() => run.Info.DownloadFileDataFromRAM("messages.1"));
                Assert.Null(run.Except);
                Assert.False(run.Cancelled);
                Assert.Equal(MessageCode.Warning_LVFileNotFound, run.Code);

                Directory.Delete(Path.Combine(cam.StateFolder, "mnt/card/selnevel001/log"), true);
                // With the SD log folder gone, the list comes back null, and no error is raised.
                Assert.Null(run.List(run.Info.DownloadFileListFromSDCard));
                Assert.Null(run.Except);
                Assert.False(run.Cancelled);

                run = new Run(cam, "wrong");
                run.List(run.Info.DownloadFileListFromRAM);
                // A wrong password ends in DownloadingExcept, not in a completion.
                var response = Assert.IsType<WebException>(run.Except).Response as HttpWebResponse;
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            }
        }

        /// <summary>
        /// Cancel during a download (DownloadProcess's Cancel button, pressed as the progress shows):
        /// answered as cancelled, and the shown file stays the one downloaded before.
        /// </summary>
        [Fact]
        public void CancelledDownloadKeepsTheShownFile()
        {
            using (var cam = new TestCamera())
            {
                using (var file = File.OpenWrite(Path.Combine(cam.StateFolder, "var/log/messages.old")))
                {
                    // The large file makes the download last long enough for a progress report,
                    // and the cancel, to come before it ends.
                    file.SetLength(32 * 1024 * 1024);
                }

                var run = new Run(cam, "camera");
                // This download sets the shown file, which the cancelled download below must leave
                // alone.
                run.Get(() => run.Info.DownloadFileDataFromRAM("messages"));
                // The cancel comes at the first progress report.
                run.Info.LogFileDataGet.FileDataGetProgressChanged += percent => run.Info.DownloadStop();
                run.Get(() => run.Info.DownloadFileDataFromRAM("messages.old"));
                Assert.True(run.Cancelled);
                Assert.Equal("messages", run.Info.DownloadedLogFileName);
            }
        }

        /// <summary>
        /// The time rule: "Mmm dd HH:MM:SS" becomes "MM/dd HH:mm:ss"; other times are refused (rows
        /// show "---", filters by date leave them out).
        /// </summary>
        [Fact]
        public void TimeFormatRules()
        {
            // A single-digit day is padded with a space, and the month becomes its number.
            var time = "Dec  1 08:00:00";
            Assert.True(LogUtility.IsCorrectTimeFormat(ref time));
            Assert.Equal("12/01 08:00:00", time);
            // The rejected inputs are the placeholder, a day the month lacks, hour 24 and a
            // missing seconds field.
            foreach (var wrong in new[] { "--- -- --:--:--", "Feb 30 08:00:00", "Dec  1 24:00:00", "Dec  1 08:00" })
            {
                var value = wrong;
                Assert.False(LogUtility.IsCorrectTimeFormat(ref value), wrong);
            }
        }

        /// <summary>
        /// Open: a saved log (tab-separated, CRLF) is read up to its last line end; a file without
        /// CRLF is refused as invalid.
        /// </summary>
        [Fact]
        public void LocalLogIsReadUpToTheLastLineEnd()
        {
            var path = Path.GetTempFileName();
            try
            {
                var data = "H102\tWar\tNov 28 22:27:54\tAuthentication failed \r\nS001\tInf\tNov 28 22:20:05\tSystem started \r\n";
                File.WriteAllBytes(path, Encoding.UTF8.GetBytes(data));
                var text = string.Empty;
                var code = MessageCode.None;
                Assert.True(new FileInfoManagement().ReadLogFile(path, ref text, ref code));
                // Only the final CRLF is dropped. The tabs and the trailing spaces in the messages
                // are kept.
                Assert.Equal(data.Substring(0, data.Length - 2), text);

                // With LF only, there is no CRLF to stop at, so the file is refused.
                File.WriteAllText(path, data.Replace("\r\n", "\n"));
                Assert.False(new FileInfoManagement().ReadLogFile(path, ref text, ref code));
                Assert.Equal(MessageCode.Warning_LVFileFormatInvalid, code);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// One DownloadInfoManagement against the stand-in, waiting for its answers as MainPage does:
        /// they come through this context, as through the UI thread's, after the start has returned.
        /// </summary>
        private class Run : SynchronizationContext
        {
            /// <summary>
            /// The stored connection, read once (Mono's registry loses values written by another
            /// test while it is read).
            /// </summary>
            private static readonly ConnectionData Stored = new ConnectionData();

            /// <summary>
            /// The callbacks posted to the "UI thread".
            /// </summary>
            private readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

            /// <summary>
            /// Whether the last start has been answered.
            /// </summary>
            private bool answered;

            /// <summary>
            /// The last listed files.
            /// </summary>
            private FileProperty[] files;

            /// <summary>
            /// The last downloaded text.
            /// </summary>
            private string text;

            /// <summary>
            /// Initializes a new instance of the <see cref="Run"/> class.
            /// </summary>
            /// <param name="cam">The camera.</param>
            /// <param name="password">root's password.</param>
            public Run(TestCamera cam, string password)
            {
                // The copy keeps the stored connection's other settings, and only the camera and
                // login are replaced.
                this.Info = new DownloadInfoManagement(new ConnectionData(Stored) { HostName = cam.HostName, ConnectType = ConnectionData.ConnectionType.HTTP, UserName = "root", Password = password });
                this.Info.LogFileListDownloadCompletedEvent += (list, cancelled) => { this.files = list; this.Cancelled = cancelled; this.answered = true; };
                this.Info.LogDataDownloadCompletedEvent += (data, code, cancelled) => { this.text = data; this.Code = code; this.Cancelled = cancelled; this.answered = true; };
                // The handler is assigned, not added, so it replaces any handler set before.
                this.Info.DownloadingExcept = exception => { this.Except = exception; this.answered = true; };
            }

            /// <summary>
            /// Gets the downloads.
            /// </summary>
            public DownloadInfoManagement Info { get; private set; }

            /// <summary>
            /// Gets the message code of the last download.
            /// </summary>
            public MessageCode Code { get; private set; }

            /// <summary>
            /// Gets whether the last answer was a cancel.
            /// </summary>
            public bool Cancelled { get; private set; }

            /// <summary>
            /// Gets the error handed to the tool's handler, or null.
            /// </summary>
            public Exception Except { get; private set; }

            /// <summary>
            /// Lists a folder.
            /// </summary>
            /// <param name="start">The start of the list.</param>
            /// <returns>The files.</returns>
            public FileProperty[] List(Action start)
            {
                this.Answer(start);
                return this.files;
            }

            /// <summary>
            /// Downloads a file.
            /// </summary>
            /// <param name="start">The start of the download.</param>
            /// <returns>The text.</returns>
            public string Get(Action start)
            {
                this.Answer(start);
                return this.text;
            }

            /// <summary>
            /// Queues a callback for the "UI thread".
            /// </summary>
            /// <param name="d">The callback.</param>
            /// <param name="state">Its argument.</param>
            public override void Post(SendOrPostCallback d, object state)
            {
                // Callbacks are queued and not run inline, so they run on the test thread in
                // Answer, after the start has returned.
                this.posted.Add(() => d(state));
            }

            /// <summary>
            /// Starts an operation with this context as the current one, then runs the posted
            /// callbacks until it is answered.
            /// </summary>
            /// <param name="start">The start.</param>
            private void Answer(Action start)
            {
                var previous = SynchronizationContext.Current;
                // The context is current only while the start runs, and the finally restores the
                // previous one even if the start throws.
                SynchronizationContext.SetSynchronizationContext(this);
                // This resets before the start, so an answer to an earlier start can't end this
                // wait.
                this.answered = false;
                try
                {
                    start();
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                }

                Action callback;
                while (!this.answered)
                {
                    // Each callback must arrive within 10 s; otherwise the test fails instead of
                    // hanging.
                    Assert.True(this.posted.TryTake(out callback, 10000));
                    callback();
                }
            }
        }
    }
}
