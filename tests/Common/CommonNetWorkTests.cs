using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Selnevel.Common.NetWork;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests.Common
{
    /// <summary>
    /// The connection, the HTTP layer and the one-instance start of the tools.
    /// </summary>
    public class CommonNetWorkTests
    {
        /// <summary>
        /// The launcher stores its login, the passwords not as they are, and a tool's new ConnectionData reads
        /// it back; clearing removes it.
        /// </summary>
        [Fact]
        public void ConnectionDataIsStoredAndReadBack()
        {
            // Read back, these come as Https and TypePTZ; the asserts below compare against those
            // names, not the ones set here.
            var stored = new ConnectionData
            {
                HostName = "camera.example:8080",
                ConnectType = ConnectionData.ConnectionType.USHA_CONNECTION_SSL,
                UserName = "root",
                Password = "camera",
                ProxyUserName = "proxy",
                ProxyPassword = "secret",
                CamType = ConnectionData.CameraType.SelnevelVBH610VE
            };
            // This writes under REGISTRY_SUB_KEY\ConnectionData, which other tests also read, so
            // the clear sits in the finally and runs even when an assert fails.
            stored.SetConnectionData();
            try
            {
                // The raw registry value must not be the plain password.
                Assert.NotEqual("camera", RegistryControlForVBAdminTools.ReadRegistryValue(RegistryControlForVBAdminTools.REGISTRY_SUB_KEY + @"\ConnectionData", "Password"));
                // A ConnectionData made without arguments loads what is stored.
                var read = new ConnectionData();
                Assert.True(read.IsConnectionData());
                Assert.Equal("camera.example:8080", read.HostName);
                Assert.Equal(ConnectionData.ConnectionType.Https, read.ConnectType);
                Assert.Equal(ConnectionData.CameraType.TypePTZ, read.CamType);
                Assert.Equal(new[] { "root", "camera", "proxy", "secret" }, new[] { read.UserName, read.Password, read.ProxyUserName, read.ProxyPassword });
            }
            finally
            {
                stored.ClearConnectionData();
            }

            // After the clear, nothing is stored.
            Assert.False(new ConnectionData().IsConnectionData());
        }

        /// <summary>
        /// ReadLine reads a listing to its end, then gives "".
        /// </summary>
        [Fact]
        public void ReadLineReadsTheAnswerToTheEnd()
        {
            using (var camera = new TestCamera())
            {
                var card = Path.Combine(camera.StateFolder, "sdcard");
                // A second file gives the listing two lines, so ReadLine has to go past the first
                // line before it gives "".
                File.Copy(Path.Combine(card, "E00_001.jpg"), Path.Combine(card, "E00_002.jpg"));
                var lines = new Probe(camera, "camera").ReadLines("-wvdata-/ExFileList?type=E");
                Assert.Equal(new[] { "E00_001 JPEG 20260101001000 0", "E00_002 JPEG 20260101001000 0" }, lines);
            }
        }

        /// <summary>
        /// A wrong password gives a WebException whose response is 401; a refused WV-HTTP request
        /// gives "Livescope-Status:code" with a 200 response.
        /// </summary>
        [Fact]
        public void ErrorsSurfaceAsWebExceptions()
        {
            using (var camera = new TestCamera())
            {
                // A wrong password throws, and the exception's Response carries the 401.
                var unauthorized = Assert.Throws<WebException>(() => new Probe(camera, "wrong").ReadLines("-wvhttp-01-/open.cgi?priority=5&v=null"));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)unauthorized.Response).StatusCode);

                // A closed session is refused: the HTTP status is still 200, and the refusal comes
                // only in the message.
                var refused = Assert.Throws<WebException>(() => new Probe(camera, "camera").ReadLines("-wvhttp-01-/session.cgi?&s=closed"));
                Assert.Equal("Livescope-Status:501", refused.Message);
                Assert.Equal(HttpStatusCode.OK, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        /// <summary>
        /// A second start of a running tool is refused and the launcher sees it running, until it ends.
        /// </summary>
        [Fact]
        public void ExclusiveStartRefusesASecondStart()
        {
            var first = new ExclusiveStartControl();
            Assert.True(first.Start(ExclusiveStartControl.AdminToolsNames.RecordedVideoUtility));
            try
            {
                // The block covers every tool, not only a second copy of the running one.
                Assert.False(new ExclusiveStartControl().Start(ExclusiveStartControl.AdminToolsNames.RecordEditor));
                Assert.False(new ExclusiveStartControl().CheckConflict(ExclusiveStartControl.AdminToolsNames.RecordEditor));
                // Log does not conflict with the running tool.
                Assert.True(new ExclusiveStartControl().CheckConflict(ExclusiveStartControl.AdminToolsNames.Log));
            }
            finally
            {
                // Ending in the finally keeps the lock from blocking the tools in later tests.
                first.End();
            }

            Assert.True(new ExclusiveStartControl().CheckConflict(ExclusiveStartControl.AdminToolsNames.RecordedVideoUtility));
        }

        /// <summary>
        /// Sends one request through HttpProtocol, as its derived classes do.
        /// </summary>
        private class Probe : HttpProtocol
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Probe"/> class for root of the camera.
            /// </summary>
            /// <param name="camera">The camera.</param>
            /// <param name="password">root's password.</param>
            public Probe(TestCamera camera, string password)
                : base(new ConnectionData { HostName = camera.HostName, ConnectType = ConnectionData.ConnectionType.Http, UserName = "root", Password = password, ProxyUserName = string.Empty })
            {
            }

            /// <summary>
            /// Reads the answer's lines until ReadLine gives "".
            /// </summary>
            /// <param name="command">The request.</param>
            /// <returns>The lines.</returns>
            public List<string> ReadLines(string command)
            {
                var lines = new List<string>();
                try
                {
                    string line;
                    // When Connect returns false, the list stays empty.
                    if (this.Connect(command, new RequestSettings()))
                    {
                        while ((line = this.ReadLine()) != string.Empty)
                        {
                            lines.Add(line);
                        }
                    }
                }
                finally
                {
                    // Disconnect runs even when Connect or ReadLine throws, so the error tests
                    // leave no connection open.
                    this.Disconnect();
                }

                return lines;
            }
        }
    }
}
