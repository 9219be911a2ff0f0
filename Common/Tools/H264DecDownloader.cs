using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Downloads the H.264 decoder library (H264DecodeController.dll) that the camera serves into the
    /// program's folder, where the tool loads it, and keeps the list of the users of this PC registered
    /// to use it (a file beside the library, one user a line).
    /// </summary>
    public class H264DecDownloader
    {
        /// <summary>
        /// The decoder's address on the camera.
        /// </summary>
        private const string DECODER_COMMAND = "admin/tools/H264DecodeController.dll";

        /// <summary>
        /// The decoder's file name.
        /// </summary>
        private const string DECODER_FILE_NAME = "H264DecodeController.dll";

        /// <summary>
        /// The registered-user list's file name.
        /// </summary>
        private const string REGISTER_LIST_FILE_NAME = "H264DecodeController.lst";

        /// <summary>
        /// The most users of this PC the decoder's licence lets register.
        /// </summary>
        private const int MAX_REGISTERED_USERS = 5;

        /// <summary>
        /// The folder of the decoder and of the list.
        /// </summary>
        private readonly string folder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Called on the starting thread when a download ended.
        /// </summary>
        public DownloadCompletedDeleagete DownloadCompleted;

        /// <summary>
        /// Called when a download ended.
        /// </summary>
        /// <param name="downloadResult">The result.</param>
        public delegate void DownloadCompletedDeleagete(DownloadResult downloadResult);

        /// <summary>
        /// The results of a download.
        /// </summary>
        public enum DownloadResult
        {
            /// <summary>The decoder was saved.</summary>
            Success,

            /// <summary>The camera did not give the decoder, or it could not be saved.</summary>
            Failure,
        }

        /// <summary>
        /// Gets the decoder's path.
        /// </summary>
        private string DecoderPath
        {
            get { return Path.Combine(this.folder, DECODER_FILE_NAME); }
        }

        /// <summary>
        /// Gets the registered-user list's path.
        /// </summary>
        private string RegisterListPath
        {
            get { return Path.Combine(this.folder, REGISTER_LIST_FILE_NAME); }
        }

        /// <summary>
        /// Gets the name of the current user.
        /// </summary>
        private static string UserName
        {
            get { return Environment.UserDomainName + "\\" + Environment.UserName; }
        }

        /// <summary>
        /// Starts downloading the decoder from the camera; DownloadCompleted gets the result.
        /// </summary>
        /// <param name="connectionData">The camera.</param>
        public void StartDownloadH264Decoder(ConnectionData connectionData)
        {
            CameraRequest.Run(
                () =>
                {
                    byte[] data = CameraRequest.GetBytes(connectionData, DECODER_COMMAND, new RequestSettings { KeepAlive = false, ConnectTimeout = 300000 });
                    if (data.Length == 0)
                    {
                        return DownloadResult.Failure;
                    }

                    string temporaryPath = this.DecoderPath + ".tmp";
                    File.WriteAllBytes(temporaryPath, data);
                    this.DeleteH264Decoder();
                    File.Move(temporaryPath, this.DecoderPath);
                    return DownloadResult.Success;
                },
                result => this.DownloadCompleted?.Invoke(result),
                ex => this.DownloadCompleted?.Invoke(DownloadResult.Failure));
        }

        /// <summary>
        /// Gets whether the decoder was downloaded.
        /// </summary>
        /// <returns>true when the decoder is there.</returns>
        public bool IsDownloadedH264Decoder()
        {
            return File.Exists(this.DecoderPath);
        }

        /// <summary>
        /// Deletes the decoder.
        /// </summary>
        public void DeleteH264Decoder()
        {
            File.Delete(this.DecoderPath);
        }

        /// <summary>
        /// Gets whether the current user is registered to use the decoder.
        /// </summary>
        /// <returns>true when registered.</returns>
        public bool IsRegisteredUser()
        {
            return this.ReadRegisterList().Contains(UserName);
        }

        /// <summary>
        /// Registers the current user, unless the licence's number of users is reached.
        /// </summary>
        /// <returns>true when the user is registered.</returns>
        public bool AddRegisteredUser()
        {
            List<string> users = this.ReadRegisterList();
            if (!users.Contains(UserName))
            {
                if (users.Count >= MAX_REGISTERED_USERS)
                {
                    return false;
                }

                users.Add(UserName);
                File.WriteAllLines(this.RegisterListPath, users);
            }

            return true;
        }

        /// <summary>
        /// Removes the current user's registration.
        /// </summary>
        /// <returns>The number of users still registered.</returns>
        public int RemoveRegisteredUser()
        {
            List<string> users = this.ReadRegisterList();
            if (users.Remove(UserName))
            {
                File.WriteAllLines(this.RegisterListPath, users);
            }

            return users.Count;
        }

        /// <summary>
        /// Gets whether the registered-user list exists.
        /// </summary>
        /// <returns>true when it exists.</returns>
        public bool IsRegisterListExists()
        {
            return File.Exists(this.RegisterListPath);
        }

        /// <summary>
        /// Deletes the registered-user list.
        /// </summary>
        public void DeleteRegisterList()
        {
            File.Delete(this.RegisterListPath);
        }

        /// <summary>
        /// Reads the registered users.
        /// </summary>
        /// <returns>The users.</returns>
        private List<string> ReadRegisterList()
        {
            return this.IsRegisterListExists() ? File.ReadAllLines(this.RegisterListPath).Where(line => line.Length > 0).ToList() : new List<string>();
        }
    }
}
