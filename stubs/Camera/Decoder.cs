// STAND-IN: the camera's H.264 decoder download, for the Recorded Video Utility's in-app H.264 playback.
// The decoder (H264DecodeController.dll) is the camera's native Windows library and is not rebuilt:
// the file served is the state folder's admin/tools/H264DecodeController.dll, by default the decoder
// stand-in built from stubs/H264Decoder for 64-bit Windows.
//
// Protocol (H264DecDownloader.StartDownloadH264Decoder):
//   GET /admin/tools/H264DecodeController.dll     administrator only (401 challenge / 403)
//     200 application/octet-stream, the file's bytes; 404 when the state folder has no decoder.
using System.IO;
using System.Net;

namespace Selnevel.Stubs.Camera
{
    /// <summary>
    /// The camera stand-in: the decoder download.
    /// </summary>
    public partial class Camera
    {
        /// <summary>
        /// The decoder's path in the state folder, and on the camera.
        /// </summary>
        private const string DecoderPath = "admin/tools/H264DecodeController.dll";

        /// <summary>
        /// Registers the decoder download.
        /// </summary>
        partial void RegisterDecoderHandlers()
        {
            this.routes["/" + DecoderPath] = this.GetDecoder;
        }

        /// <summary>
        /// Serves the decoder.
        /// </summary>
        /// <param name="context">The request.</param>
        private void GetDecoder(HttpListenerContext context)
        {
            if (this.Authorize(context, true) == null)
            {
                return;
            }

            var path = this.StatePath(DecoderPath);
            if (!File.Exists(path))
            {
                context.Response.StatusCode = 404;
                return;
            }

            this.WriteBytes(context, File.ReadAllBytes(path), "application/octet-stream");
        }
    }
}
