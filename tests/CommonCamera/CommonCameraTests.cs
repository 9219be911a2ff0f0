using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVData;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork.WVHttp.VideoImage;
using Xunit;

namespace Selnevel.Tests.CommonCamera
{
    /// <summary>
    /// The admin settings, the WV-HTTP session and the camera files, against the camera stand-in.
    /// </summary>
    public class CommonCameraTests
    {
        /// <summary>
        /// How long a test waits for an answer.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// PresetFix's tour save: a value with commas is set and saved, then read back in order; a second
        /// admin session meanwhile gets Confilict.
        /// </summary>
        [Fact]
        public void AdminSetGetSetSaveRoundTripAndConflict()
        {
            using (var cam = new TestCamera())
            {
                // This manager opens its session explicitly. It holds it until Close, so the
                // second open below is refused.
                var admin = new AdminSetManager(Connect(cam, "root", "camera"));
                Assert.Equal(AdminSetManager.Code.Normal, Await<AdminSetManager.Code>(done => admin.OpenCompleted += code => done(code), admin.Open));

                var other = new AdminSetManager(Connect(cam, "root", "camera"));
                Assert.Equal(AdminSetManager.Code.Confilict, Await<AdminSetManager.Code>(done => other.OpenCompleted += code => done(code), other.Open));

                // The value with commas must stay one item and must not be split.
                var set = Await<Tuple<AdminSetManager.Code, string[]>>(done => admin.SetCompleted += (code, items, values) => done(Tuple.Create(code, values)), () => admin.Set(new[] { "ec10", "ec11" }, new[] { "2", "3:0:5,1:0:120" }));
                Assert.Equal(AdminSetManager.Code.Normal, set.Item1);
                Assert.Equal(AdminSetManager.Code.Normal, Await<AdminSetManager.Code>(done => admin.SaveCompleted += code => done(code), admin.Save));
                // The session closes here so that the reader below can open one.
                admin.Close(true);

                // the launcher's way: a get in a session of its own
                var reader = new AdminSetManager(Connect(cam, "root", "camera"), true);
                var get = Await<Tuple<AdminSetManager.Code, string[], string[]>>(done => reader.GetCompleted += (code, items, values) => done(Tuple.Create(code, items, values)), () => reader.Get(new[] { "ec11", "ra00", "ec10" }));
                // A get's success code is OK. Open, set and save answer Normal.
                Assert.Equal(AdminSetManager.Code.OK, get.Item1);
                // Items come back in the order asked, and values line up with them.
                Assert.Equal(new[] { "ec11", "ra00", "ec10" }, get.Item2);
                Assert.Equal(new[] { "3:0:5,1:0:120", "VB-H41", "2" }, get.Item3);
            }
        }

        /// <summary>
        /// The launcher's login: a wrong password and a user who is not the administrator give their codes;
        /// a save in a session of its own that can't open reports it as the open's failure, as a get does.
        /// </summary>
        [Fact]
        public void AdminSetAuthenticationCodes()
        {
            using (var cam = new TestCamera())
            {
                var wrong = new AdminSetManager(Connect(cam, "root", "wrong"), true);
                // A failed open is reported through OpenExcept, not through the get's completion.
                // The handler stays subscribed, which is why Await uses TrySetResult.
                Assert.Equal(AdminSetManager.Code.ERR_UNAUTHORIZED_2, Await<AdminSetManager.Code>(done => wrong.OpenExcept += code => done(code), () => wrong.Get(new[] { "ra00" })));
                Assert.Equal(AdminSetManager.Code.ERR_UNAUTHORIZED_2, Await<AdminSetManager.Code>(done => wrong.OpenExcept += code => done(code), wrong.Save));

                // This login is not the administrator, so it gets WrongSpec rather than an
                // authorization error.
                var guest = new AdminSetManager(Connect(cam, "guest", "guest"));
                Assert.Equal(AdminSetManager.Code.WrongSpec, Await<AdminSetManager.Code>(done => guest.OpenExcept += code => done(code), guest.Open));
            }
        }

        /// <summary>
        /// The camera information is read once (the launcher's PTZ check), and a pan/tilt move shows in the stream.
        /// </summary>
        [Fact]
        public void CameraInformationAndMove()
        {
            // The information stream stays open beside the control requests to the same host. A
            // higher per-host limit keeps them from waiting on each other.
            ServicePointManager.DefaultConnectionLimit = 16;
            using (var cam = new TestCamera())
            {
                var once = new WVHttpManager(Connect(cam, "root", "camera"), true);
                // With the second argument true, the information is read once.
                var info = Await<CameraInformation>(done => once.GetCameraInformationCompleted += value => done(value), () => once.StartGetCameraInformation(null, CameraInformation.CameraInformationType.CameraInformations, -1));
                CameraInformation.CameraOperator[] operators;
                // The type array runs parallel to the names and sets how each value is converted.
                Assert.Equal(new object[] { 17000, 1000 }, info.GetLastCameraInformationArray(new[] { "c.1.pan.limit.max", "c.1.tilt.limit.max" }, new[] { typeof(int), typeof(int) }, out operators));

                var manager = new WVHttpManager(Connect(cam, "root", "camera"));
                Await<bool>(done => manager.OpenCameraServerCompleted += () => done(true), () => manager.OpenCameraServer(new ControlSessionParameter() { VidType = new VideoType() { Width = 1920, Height = 1080 } }));
                Assert.Contains("enabled", Await<string>(done => manager.ClaimCameraControlRightCompleted += value => done(value), () => manager.ClaimCameraControlRightForFixCamera()));
                var moved = new TaskCompletionSource<object[]>();
                // The stream answers repeatedly. Only the answer that shows the new pan completes
                // the wait, and TrySetResult ignores the later ones.
                manager.GetCameraInformationStreamCompleted += stream =>
                {
                    var values = manager.GetLastCameraInformationArray(stream, new[] { "c.1.pan", "c.1.tilt", "s.control", "w.1.pan.min" }, new[] { typeof(int), typeof(int), typeof(string), typeof(double) }, out operators);
                    if ((int)values[0] == 2000)
                    {
                        moved.TrySetResult(values);
                    }
                };
                manager.StartGetCameraInformation(null, CameraInformation.CameraInformationType.AdminControl, 5);
                // The tilt asked for is far past the limit, and the stream then shows -9000.
                Assert.True(manager.ControlCamera(false, new ControlCameraParameter() { Pan = "2000", Tilt = "-50000", Zoom = string.Empty }));
                Assert.True(moved.Task.Wait(Wait));
                Assert.Equal(new object[] { 2000, -9000, "enabled", -3000.0 }, moved.Task.Result);
                // The stream stops before the session closes.
                manager.StopGetCameraInformationStream();
                manager.CloseCameraServer();
            }
        }

        /// <summary>
        /// PresetFix tells the whole image from the crop stream by the JPEG header bytes 36-39.
        /// </summary>
        [Fact]
        public void WholeAndCropFrames()
        {
            using (var cam = new TestCamera())
            {
                var manager = new WVHttpManager(Connect(cam, "root", "camera"));
                Await<bool>(done => manager.OpenCameraServerCompleted += () => done(true), () => manager.OpenCameraServer(new ControlSessionParameter() { OpnType = ControlSessionParameter.OpenType.AdminWhole, VidType = new VideoType() { Width = 1920, Height = 1080 } }));
                // These header bytes mark the whole image. The crop frame below has different
                // ones, and that difference is what tells the two apart.
                Assert.Equal(new byte[] { 0x07, 0x80, 0x04, 0x38 }, GetFrame(manager).Skip(36).Take(4));

                Await<SessionInformation>(done => manager.ChangeSessionCompleted += value => done(value), () => manager.ChangeSession(new ControlSessionParameter() { IsCropMode = true, CropParam = new CropImageParameter() { StreamNumber = 1, CropMode = CropImageParameter.OnOff.Off } }));
                var crop = GetFrame(manager);
                // The crop frame must be a complete JPEG: it starts with the SOI marker and its
                // last two bytes are EOI.
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }, crop.Take(4));
                Assert.Equal(new byte[] { 0x03, 0xC0, 0x02, 0x1C }, crop.Skip(36).Take(4));
                Assert.Equal(new byte[] { 0xFF, 0xD9 }, crop.Skip(crop.Length - 2));
                manager.CloseCameraServer();
            }
        }

        /// <summary>
        /// The log viewer lists a log directory and reads a file with progress.
        /// </summary>
        [Fact]
        public void LogFilesListedAndRead()
        {
            using (var cam = new TestCamera())
            {
                var log = Path.Combine(cam.StateFolder, "var", "log");
                // An empty subfolder must still be listed, with IsDirectory true.
                Directory.CreateDirectory(Path.Combine(log, "old"));
                File.WriteAllText(Path.Combine(log, "messages"), "Nov 28 22:27:54 cam kernel: Something happened (W123)\n");
                // An empty file is still listed.
                File.WriteAllText(Path.Combine(log, "messages.old"), string.Empty);

                var list = new FileList(Connect(cam, "root", "camera"));
                var files = Await<FileProperty[]>(done => list.FileListCompleted += value => done(value), () => list.StartFileList("/var/log"));
                // The list is expected in name order, not in the order the entries were made (the
                // folder came first).
                Assert.Equal(new[] { "messages", "messages.old", "old" }, files.Select(file => file.FileName));
                Assert.Equal(new[] { false, false, true }, files.Select(file => file.IsDirectory));
                // 54 is the byte length of the one line written to messages, including its "\n".
                Assert.Equal(54, files[0].Size);

                var get = new FileDataGet(Connect(cam, "root", "camera"));
                var percent = 0;
                // Progress comes as deltas, possibly from another thread, so they are summed with
                // Interlocked.
                get.FileDataGetProgressChanged += delta => System.Threading.Interlocked.Add(ref percent, delta);
                var data = Await<byte[]>(done => get.FileDataGetCompleted += value => done(value), () => get.StartFileDataGet("/var/log/messages"));
                Assert.Equal(File.ReadAllBytes(Path.Combine(log, "messages")), data);
                // Progress may still arrive after the completion, so the test waits for the total
                // to reach 100.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => System.Threading.Volatile.Read(ref percent) == 100, 5000));
            }
        }

        /// <summary>
        /// Gets a connection to the stand-in.
        /// </summary>
        private static ConnectionData Connect(TestCamera cam, string user, string password)
        {
            return new ConnectionData() { HostName = cam.HostName, ConnectType = ConnectionData.ConnectionType.HTTP, UserName = user, Password = password };
        }

        /// <summary>
        /// Gets one video image of a session as bytes.
        /// </summary>
        private static byte[] GetFrame(WVHttpManager manager)
        {
            // The handler is kept in a variable so it can be removed after the frame arrives.
            // Otherwise the next GetFrame would also run this handler.
            WVHttpManager.GetVideoImageCompletedPassedByPointerDelegate handler = null;
            var frame = Await<byte[]>(
                done => manager.GetVideoImageCompletedPassedByPointer += handler = (serial, data, size) =>
                {
                    var jpeg = new byte[size];
                    // The frame arrives as unmanaged memory. The handler copies it and frees it,
                    // so nothing else may read the pointer afterwards.
                    System.Runtime.InteropServices.Marshal.Copy(data, jpeg, 0, size);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(data);
                    done(jpeg);
                },
                () => manager.GetVideoImage(new VideoImageParameter()));
            manager.GetVideoImageCompletedPassedByPointer -= handler;
            return frame;
        }

        /// <summary>
        /// Subscribes to an answer, starts a request and waits for the answer.
        /// </summary>
        private static T Await<T>(Action<Action<T>> subscribe, Action start)
        {
            var answer = new TaskCompletionSource<T>();
            // Handlers stay subscribed after the wait, so later answers on the same event must not
            // throw on a task that is already completed.
            subscribe(value => answer.TrySetResult(value));
            // The subscription comes before the start so that a fast answer isn't missed.
            start();
            // A missing answer fails the test after Wait instead of hanging it.
            Assert.True(answer.Task.Wait(Wait), "no answer");
            return answer.Task.Result;
        }
    }
}
