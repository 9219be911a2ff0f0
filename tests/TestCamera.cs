using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Selnevel.Stubs.Camera;
using Xunit;

// The tests share the registry (the stored connection) and the tools' exclusive start: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selnevel.Tests
{
    /// <summary>
    /// Starts the camera stand-in in-process on a free loopback port, with a new state folder.
    /// </summary>
    public sealed class TestCamera : IDisposable
    {
        /// <summary>
        /// The ports of this run's stand-ins.
        /// </summary>
        private static readonly HashSet<int> UsedPorts = new HashSet<int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCamera"/> class.
        /// </summary>
        public TestCamera()
        {
            // A port is used once a run: a kept-alive connection to an earlier stand-in must not answer.
            do
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                this.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            while (!UsedPorts.Add(this.Port));
            this.StateFolder = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N"));
            this.Camera = new Camera(this.Port, this.StateFolder);
            this.Camera.Start();
        }

        /// <summary>
        /// Gets the stand-in.
        /// </summary>
        public Camera Camera { get; private set; }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the state folder.
        /// </summary>
        public string StateFolder { get; private set; }

        /// <summary>
        /// Gets the camera's "host:port".
        /// </summary>
        public string HostName
        {
            get { return "127.0.0.1:" + this.Port; }
        }

        /// <summary>
        /// Stops the stand-in and removes its state.
        /// </summary>
        public void Dispose()
        {
            // Stopped before its state folder is deleted, so the folder is no longer in use when
            // it goes.
            this.Camera.Stop();
            Directory.Delete(this.StateFolder, true);
        }
    }
}
