// STAND-IN: the camera's file requests, as FileList and FileDataGet use them. The camera's files are those
// of the state folder at the same paths (var/log/messages, mnt/card/selnevel001/log/MSG..., ...); names
// match without regard to case, as on the camera's card. Only the administrator may send them.
//
//   -wvdata-/FileList?path=<directory>   one line an entry: "<D|F> <yyyyMMddHHmmss, UTC> <size> <name>"
//   -wvdata-/FileData?path=<file>        application/octet-stream: the file's bytes
// A missing directory or file: 404.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Selnevel.Stubs.Camera
{
    /// <summary>
    /// The camera stand-in: the camera's files.
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// Registers the file requests.
        /// </summary>
        partial void RegisterWVDataHandlers()
        {
            this.routes["/-wvdata-/FileList"] = this.FileList;
            this.routes["/-wvdata-/FileData"] = this.FileData;
        }

        /// <summary>
        /// Finds a file or directory of the state folder, matching the names without regard to case.
        /// </summary>
        /// <param name="path">The camera's path.</param>
        /// <returns>The full path, or null.</returns>
        private string FindCameraFile(string path)
        {
            var found = this.StateFolder;
            foreach (var name in (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = Directory.Exists(found) ? Directory.GetFileSystemEntries(found).FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase)) : null;
                if (found == null)
                {
                    return null;
                }
            }

            return found;
        }

        /// <summary>
        /// Lists a directory.
        /// </summary>
        /// <param name="context">The request.</param>
        private void FileList(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var directory = this.FindCameraFile(context.Request.QueryString["path"]);
            if (directory == null || !Directory.Exists(directory))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var entries = Directory.GetFileSystemEntries(directory).OrderBy(entry => entry, StringComparer.Ordinal).Select(entry =>
            {
                var isDirectory = Directory.Exists(entry);
                return (isDirectory ? "D " : "F ") + File.GetLastWriteTimeUtc(entry).ToString("yyyyMMddHHmmss") + " " + (isDirectory ? 0 : new FileInfo(entry).Length) + " " + Path.GetFileName(entry) + "\n";
            });
            this.WriteText(context, string.Concat(entries));
        }

        /// <summary>
        /// Answers a file.
        /// </summary>
        /// <param name="context">The request.</param>
        private void FileData(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var file = this.FindCameraFile(context.Request.QueryString["path"]);
            if (file == null || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }

            this.WriteBytes(context, File.ReadAllBytes(file), "application/octet-stream");
        }
    }
}
