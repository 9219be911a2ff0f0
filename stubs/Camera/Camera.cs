// STAND-IN: the Selnevel network camera. The camera is a device and is not rebuilt: this small
// HttpListener server on 127.0.0.1 answers the requests that Common and the tools send, from the
// state kept in one folder, and changes that state on set, save, control and delete.
//
// Usage: Camera.exe <port> <state folder>
//
// The state folder (written with a new camera's defaults where a file is missing):
//   users.txt          user=password, one a line; "root" is the administrator
//   settings.txt       the admin setting items (ra00, ma01, ea00-0, ec11, ...), item=value a line
//   information.txt    the camera-information keys (c.1.*, w.1.*, s.control), key=value a line
//   var/log/..., mnt/card/...   the camera's files, served at the same paths
// A new state folder takes the files of defaults/ (beside Camera.exe); in a folder that exists, the
// item=value files (*.txt) take the default items they lack.
//
// Every answer is text with LF line ends unless a handler says otherwise. Requests that the camera
// refuses get the HTTP status, or 200 with a "Livescope-Status: <code>" header where the camera does so.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Selnevel.Stubs.Camera
{
    /// <summary>
    /// The camera stand-in.
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// The handlers by request path (without the query).
        /// </summary>
        private readonly Dictionary<string, Action<HttpListenerContext>> routes = new Dictionary<string, Action<HttpListenerContext>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The listener.
        /// </summary>
        private HttpListener listener;

        /// <summary>
        /// Guards the state.
        /// </summary>
        private readonly object stateLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera"/> class.
        /// </summary>
        /// <param name="port">The loopback port.</param>
        /// <param name="stateFolder">The state folder.</param>
        public Camera(int port, string stateFolder)
        {
            this.Port = port;
            this.StateFolder = Path.GetFullPath(stateFolder);
            var isNew = !Directory.Exists(this.StateFolder);
            Directory.CreateDirectory(this.StateFolder);
            var defaults = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaults");
            foreach (var file in Directory.GetFiles(defaults, "*", SearchOption.AllDirectories))
            {
                var relativePath = file.Substring(defaults.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                if (isNew)
                {
                    this.WriteDefault(relativePath, File.ReadAllBytes(file));
                }
                else if (file.EndsWith(".txt"))
                {
                    var present = this.ReadItems(relativePath);
                    this.WriteItems(relativePath, this.ReadItems(file).Where(item => !present.ContainsKey(item.Key)).ToDictionary(item => item.Key, item => item.Value));
                }
            }

            this.RegisterHandlers();
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the state folder.
        /// </summary>
        public string StateFolder { get; private set; }

        /// <summary>
        /// The program: starts the stand-in and serves until Enter or the end of the input.
        /// </summary>
        /// <param name="args">The port and the state folder.</param>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Camera.exe <port> <state folder>");
                Environment.Exit(2);
            }

            var camera = new Camera(int.Parse(args[0]), args[1]);
            camera.Start();
            Console.WriteLine("camera stand-in on http://127.0.0.1:{0}/ state {1}", camera.Port, camera.StateFolder);
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }

            camera.Stop();
        }

        /// <summary>
        /// Starts serving.
        /// </summary>
        public void Start()
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add("http://127.0.0.1:" + this.Port + "/");
            this.listener.Start();
            var thread = new Thread(this.Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Stops serving.
        /// </summary>
        public void Stop()
        {
            this.listener.Close();
        }

        /// <summary>
        /// Registers the handlers of each group of requests.
        /// </summary>
        private void RegisterHandlers()
        {
            this.RegisterRecordHandlers();
            this.RegisterAdminSetHandlers();
            this.RegisterWVHttpHandlers();
            this.RegisterWVDataHandlers();
            this.RegisterDecoderHandlers();
        }

        partial void RegisterRecordHandlers();

        partial void RegisterAdminSetHandlers();

        partial void RegisterWVHttpHandlers();

        partial void RegisterWVDataHandlers();

        partial void RegisterDecoderHandlers();

        /// <summary>
        /// Accepts requests, each on its own thread.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => this.Handle(context));
            }
        }

        /// <summary>
        /// Answers one request.
        /// </summary>
        /// <param name="context">The request.</param>
        private void Handle(HttpListenerContext context)
        {
            try
            {
                Action<HttpListenerContext> handler;
                if (this.routes.TryGetValue(context.Request.Url.AbsolutePath, out handler))
                {
                    handler(context);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    context.Response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }

            try
            {
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the user of a request whose Basic credentials match users.txt, or null.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <returns>The user name, or null.</returns>
        protected string GetUser(HttpListenerContext context)
        {
            var header = context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            string password;
            return pair.Length == 2 && this.ReadItems("users.txt").TryGetValue(pair[0], out password) && password == pair[1] ? pair[0] : null;
        }

        /// <summary>
        /// Checks the credentials of a request: 401 with a Basic challenge when they don't match,
        /// 403 when the administrator is asked for and the user is another.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <param name="administrator">Whether only "root" may send it.</param>
        /// <returns>The user, or null when the request was refused.</returns>
        protected string Authorize(HttpListenerContext context, bool administrator)
        {
            var user = this.GetUser(context);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                return null;
            }

            if (administrator && user != "root")
            {
                context.Response.StatusCode = 403;
                return null;
            }

            return user;
        }

        /// <summary>
        /// Writes a text answer with LF line ends.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <param name="text">The text.</param>
        protected void WriteText(HttpListenerContext context, string text)
        {
            this.WriteBytes(context, Encoding.UTF8.GetBytes(text.Replace("\r\n", "\n")), "text/plain");
        }

        /// <summary>
        /// Writes a binary answer.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <param name="data">The bytes.</param>
        /// <param name="contentType">The content type.</param>
        protected void WriteBytes(HttpListenerContext context, byte[] data, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Refuses a request the camera's way: 200 with a Livescope-Status header.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <param name="code">The status code, e.g. 501.</param>
        protected void WriteLivescopeStatus(HttpListenerContext context, int code)
        {
            context.Response.AddHeader("Livescope-Status", code.ToString());
            this.WriteText(context, string.Empty);
        }

        /// <summary>
        /// Gets the full path of a file of the state folder.
        /// </summary>
        /// <param name="relativePath">The path inside the folder ('/' separated).</param>
        /// <returns>The full path.</returns>
        protected string StatePath(string relativePath)
        {
            return Path.Combine(this.StateFolder, relativePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Writes a state file with its default content when it doesn't exist.
        /// </summary>
        /// <param name="relativePath">The path inside the state folder.</param>
        /// <param name="content">The default content.</param>
        protected void WriteDefault(string relativePath, byte[] content)
        {
            var path = this.StatePath(relativePath);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
            }
        }

        /// <summary>
        /// Reads an item=value state file, in the file's order.
        /// </summary>
        /// <param name="relativePath">The path inside the state folder.</param>
        /// <returns>The items.</returns>
        protected Dictionary<string, string> ReadItems(string relativePath)
        {
            lock (this.stateLock)
            {
                var items = new Dictionary<string, string>();
                var path = Path.IsPathRooted(relativePath) ? relativePath : this.StatePath(relativePath);
                if (File.Exists(path))
                {
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var i = line.IndexOf('=');
                        if (i > 0)
                        {
                            items[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                    }
                }

                return items;
            }
        }

        /// <summary>
        /// Changes items of an item=value state file, keeping the others.
        /// </summary>
        /// <param name="relativePath">The path inside the state folder.</param>
        /// <param name="changes">The items to change.</param>
        protected void WriteItems(string relativePath, IDictionary<string, string> changes)
        {
            lock (this.stateLock)
            {
                var items = this.ReadItems(relativePath);
                foreach (var change in changes)
                {
                    items[change.Key] = change.Value;
                }

                File.WriteAllText(this.StatePath(relativePath), string.Concat(items.Select(item => item.Key + "=" + item.Value + "\n")));
            }
        }
    }
}
