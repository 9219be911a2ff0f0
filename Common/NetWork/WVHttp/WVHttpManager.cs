using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Selnevel.Common.NetWork.WVHttp.VideoImage;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// A WV-HTTP session with the camera: video images, the camera information (once or as a stream),
    /// the control right and camera moves. The results reach the caller on the thread that made the call
    /// where it has a dispatcher.
    /// </summary>
    public class WVHttpManager
    {
        /// <summary>The requests (the session is added as "&amp;s=...").</summary>
        private const string URI_OPEN = "-wvhttp-01-/open.cgi?priority=5&v=null";
        private const string URI_CLOSE = "-wvhttp-01-/close.cgi?";
        private const string URI_VIDEO_WHOLE = "-wvhttp-01-/video.cgi?v={0}x{1}";
        private const string URI_VIDEO_CROP = "-wvhttp-01-/video.cgi?crop={0}:{1}";
        private const string URI_IMAGE = "-wvhttp-01-/image.cgi?";
        private const string URI_INFO = "-wvhttp-01-/info.cgi?timeout={0}";
        private const string URI_CLAIM = "-wvhttp-01-/claim.cgi?";
        private const string URI_YIELD = "-wvhttp-01-/yield.cgi?";
        /// <summary>
        /// string.Format writes null as "", so an unset axis is sent empty: Pan "1000" with the
        /// rest null gives "pan=1000&amp;tilt=&amp;zoom=".
        /// </summary>
        private const string URI_CONTROL = "-wvhttp-01-/control.cgi?pan={0}&tilt={1}&zoom={2}";

        /// <summary>
        /// The connection.
        /// </summary>
        private readonly ConnectionData connectionData;

        /// <summary>
        /// Whether a request opens the session when none is open.
        /// </summary>
        private readonly bool isAutoOpen;

        /// <summary>
        /// The request settings.
        /// </summary>
        private readonly RequestSettings requestSettings = new RequestSettings();

        /// <summary>
        /// Guards the opening of the session.
        /// </summary>
        private readonly object sessionLock = new object();

        /// <summary>
        /// Guards the merge of an answer into the camera information last received.
        /// </summary>
        private readonly object informationLock = new object();

        /// <summary>
        /// The session, or null.
        /// </summary>
        private string sessionId;

        /// <summary>
        /// The camera information last received.
        /// </summary>
        private CameraInformation lastCameraInformation;

        /// <summary>
        /// Counts the information streams started; a stream ends when it is no longer the last one.
        /// </summary>
        private int streamNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="WVHttpManager"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        public WVHttpManager(ConnectionData connectionData)
            : this(connectionData, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WVHttpManager"/> class.
        /// </summary>
        /// <param name="connectionData">The connection.</param>
        /// <param name="isAutoOpen">True: a request opens the session itself (no OpenCameraServer needed).</param>
        public WVHttpManager(ConnectionData connectionData, bool isAutoOpen)
        {
            this.connectionData = connectionData;
            this.isAutoOpen = isAutoOpen;
        }

        /// <summary>
        /// Called when the session is open.
        /// </summary>
        public delegate void OpenCameraServerCompletedDelegate();

        /// <summary>
        /// Called with a video image: a JPEG in memory from Marshal.AllocCoTaskMem, which the receiver frees
        /// with Marshal.FreeCoTaskMem.
        /// </summary>
        /// <param name="serialNumber">The serial number of the request (0: the tools number none).</param>
        /// <param name="jpegImageData">The JPEG.</param>
        /// <param name="jpegDataSize">Its size in bytes.</param>
        public delegate void GetVideoImageCompletedPassedByPointerDelegate(int serialNumber, IntPtr jpegImageData, int jpegDataSize);

        /// <summary>
        /// Called with the camera information.
        /// </summary>
        /// <param name="cameraInfo">The information.</param>
        public delegate void GetCameraInformationCompletedDelegate(CameraInformation cameraInfo);

        /// <summary>
        /// Called with the camera's answer to a control-right claim (it holds "enabled" when granted).
        /// </summary>
        /// <param name="responseValue">The answer.</param>
        public delegate void ClaimCameraControlRightCompletedDelegate(string responseValue);

        /// <summary>
        /// Called when the camera has moved.
        /// </summary>
        public delegate void ControlCameraCompletedDelegate();

        /// <summary>
        /// Called when the session shows what was asked.
        /// </summary>
        /// <param name="info">The session.</param>
        public delegate void ChangeSessionCompletedDelegate(SessionInformation info);

        /// <summary>Raised when the session is open.</summary>
        public event OpenCameraServerCompletedDelegate OpenCameraServerCompleted;

        /// <summary>Raised when opening the session fails.</summary>
        public event HttpProtocol.ExceptionDelegate ControlSessionExcept;

        /// <summary>Raised with each video image.</summary>
        public event GetVideoImageCompletedPassedByPointerDelegate GetVideoImageCompletedPassedByPointer;

        /// <summary>Raised when a video image fails.</summary>
        public event HttpProtocol.ExceptionDelegate GetVideoImageExcept;

        /// <summary>Raised with the camera information read once (a negative timeout).</summary>
        public event GetCameraInformationCompletedDelegate GetCameraInformationCompleted;

        /// <summary>Raised when reading the camera information once fails.</summary>
        public event HttpProtocol.ExceptionDelegate GetCameraInformationExcept;

        /// <summary>Raised with each change of the camera information stream.</summary>
        public event GetCameraInformationCompletedDelegate GetCameraInformationStreamCompleted;

        /// <summary>Raised when the camera information stream fails (it then ends).</summary>
        public event HttpProtocol.ExceptionDelegate GetCameraInformationStreamExcept;

        /// <summary>Raised with the answer to a control-right claim.</summary>
        public event ClaimCameraControlRightCompletedDelegate ClaimCameraControlRightCompleted;

        /// <summary>Raised when a control-right claim or yield fails.</summary>
        public event HttpProtocol.ExceptionDelegate ControlRightExcept;

        /// <summary>Raised when the camera has moved.</summary>
        public event ControlCameraCompletedDelegate ControlCameraCompleted;

        /// <summary>Raised when a move fails.</summary>
        public event HttpProtocol.ExceptionDelegate ControlCameraExcept;

        /// <summary>Raised when the session shows what was asked.</summary>
        public event ChangeSessionCompletedDelegate ChangeSessionCompleted;

        /// <summary>Raised when a session change fails.</summary>
        public event HttpProtocol.ExceptionDelegate ChangeSessionExcept;

        /// <summary>
        /// Opens the session and sets what it shows; answers with OpenCameraServerCompleted.
        /// </summary>
        /// <param name="param">What the session shows.</param>
        public void OpenCameraServer(ControlSessionParameter param)
        {
            CameraRequest.Run(
                () =>
                {
                    // Under the lock, so no request in the automatic mode opens a second session
                    // meanwhile. The id is cleared first, so a failed open leaves no session id
                    // rather than the previous one.
                    lock (this.sessionLock)
                    {
                        this.sessionId = null;
                        this.Open();
                    }

                    // Open has just set the id, so this request does not open again; InSession
                    // takes the lock anew.
                    this.Request(GetVideoCommand(param));
                    // The value is not used; OpenCameraServerCompleted takes no argument.
                    return true;
                },
                result => this.OpenCameraServerCompleted?.Invoke(),
                ex => this.ControlSessionExcept?.Invoke(ex));
        }

        /// <summary>
        /// Closes the session (before returning).
        /// </summary>
        public void CloseCameraServer()
        {
            // Taken and cleared before the close is sent, so requests from here on no longer carry
            // this session; in the automatic mode the next one opens a new session.
            string session = this.sessionId;
            this.sessionId = null;
            if (session != null)
            {
                // Any failure is ignored, so closing never throws, even when the camera cannot be
                // reached. The call blocks until the camera answers or the request fails.
                try
                {
                    CameraRequest.GetText(this.connectionData, URI_CLOSE + "&s=" + session, this.requestSettings);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Changes what the session shows; answers with ChangeSessionCompleted.
        /// </summary>
        /// <param name="param">The whole image of a size, or a crop stream.</param>
        public void ChangeSession(ControlSessionParameter param)
        {
            // The camera's answer is not read; the handler receives an empty SessionInformation.
            CameraRequest.Run(
                () => this.Request(GetVideoCommand(param)),
                answer => this.ChangeSessionCompleted?.Invoke(new SessionInformation()),
                ex => this.ChangeSessionExcept?.Invoke(ex));
        }

        /// <summary>
        /// Reads the camera information: once (negative timeout, GetCameraInformationCompleted), or as a stream
        /// (GetCameraInformationStreamCompleted on each change) until StopGetCameraInformationStream.
        /// </summary>
        /// <param name="keys">The keys to read; the tools ask for all (null).</param>
        /// <param name="type">Which information.</param>
        /// <param name="timeout">How long the camera waits for a change, in seconds; negative: read once.</param>
        public void StartGetCameraInformation(string[] keys, CameraInformation.CameraInformationType type, int timeout)
        {
            // The timeout is sent as it is: 10 gives "info.cgi?timeout=10", and -1 gives
            // "info.cgi?timeout=-1".
            string command = string.Format(URI_INFO, timeout);
            if (timeout < 0)
            {
                CameraRequest.Run(
                    () => this.ReadCameraInformation(command),
                    info => this.GetCameraInformationCompleted?.Invoke(info),
                    ex => this.GetCameraInformationExcept?.Invoke(ex));
                return;
            }

            // Taking a new number ends any earlier stream: that stream's thread sees at its next
            // check that its number is no longer the last one, and leaves.
            int number = Interlocked.Increment(ref this.streamNumber);
            // Captured here, on the caller's thread. On the worker thread it would be null, and
            // every result would be raised on the worker.
            SynchronizationContext context = SynchronizationContext.Current;
            Thread thread = new Thread(() =>
            {
                // Checked only between requests: a request under way still runs until the camera
                // answers or its timeout passes.
                while (number == this.streamNumber)
                {
                    try
                    {
                        CameraInformation info = this.ReadCameraInformation(command);
                        // Checked again after the answer, since the wait may end long after the
                        // stream was stopped. The answer is still merged into the last
                        // information.
                        if (number == this.streamNumber)
                        {
                            // info is declared inside the loop, so each posted call raises its own
                            // answer even after the next request has started.
                            Post(context, () => this.GetCameraInformationStreamCompleted?.Invoke(info));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (number == this.streamNumber)
                        {
                            Post(context, () => this.GetCameraInformationStreamExcept?.Invoke(ex));
                        }

                        // Any failure ends the stream; StartGetCameraInformation must be called
                        // again to resume.
                        return;
                    }
                }
            });
            // A background thread, so an open stream does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Ends the camera information stream.
        /// </summary>
        public void StopGetCameraInformationStream()
        {
            // Cancels no request; the stream thread ends after its current answer, without raising
            // it.
            Interlocked.Increment(ref this.streamNumber);
        }

        /// <summary>
        /// Gets the values of keys from camera information.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="keys">The keys.</param>
        /// <param name="types">The type of each value.</param>
        /// <param name="cameraOperators">The operator of each key.</param>
        /// <returns>One value a key, null where missing.</returns>
        public object[] GetLastCameraInformationArray(CameraInformation info, string[] keys, Type[] types, out CameraInformation.CameraOperator[] cameraOperators)
        {
            // A null info falls back to the information last received; keys must not be null.
            info = info ?? this.lastCameraInformation;
            if (info == null)
            {
                // When nothing has been received yet, every value is null and every operator its
                // default, one for each key.
                cameraOperators = new CameraInformation.CameraOperator[keys.Length];
                return new object[keys.Length];
            }

            return info.GetLastCameraInformationArray(keys, types, out cameraOperators);
        }

        /// <summary>
        /// Gets one video image; answers with GetVideoImageCompletedPassedByPointer.
        /// </summary>
        /// <param name="param">The request.</param>
        public void GetVideoImage(VideoImageParameter param)
        {
            CameraRequest.Run(
                () => this.RequestBytes(URI_IMAGE),
                jpeg =>
                {
                    // The JPEG is copied into unmanaged memory that the handler owns from here on.
                    // With no subscriber it is freed at once so it is not lost. Every subscriber
                    // gets the same pointer, so only one of them may free it.
                    IntPtr data = Marshal.AllocCoTaskMem(jpeg.Length);
                    Marshal.Copy(jpeg, 0, data, jpeg.Length);
                    if (this.GetVideoImageCompletedPassedByPointer != null)
                    {
                        // 0 because requests are not numbered.
                        this.GetVideoImageCompletedPassedByPointer(0, data, jpeg.Length);
                    }
                    else
                    {
                        Marshal.FreeCoTaskMem(data);
                    }
                },
                ex => this.GetVideoImageExcept?.Invoke(ex));
        }

        /// <summary>
        /// Claims the control right of the camera; answers with ClaimCameraControlRightCompleted.
        /// </summary>
        /// <returns>True: the claim was sent.</returns>
        public bool ClaimCameraControlRightForFixCamera()
        {
            CameraRequest.Run(
                () => this.Request(URI_CLAIM),
                answer => this.ClaimCameraControlRightCompleted?.Invoke(answer),
                ex => this.ControlRightExcept?.Invoke(ex));
            // Returns before the camera answers; a failure arrives through ControlRightExcept
            // instead.
            return true;
        }

        /// <summary>
        /// Gives the control right of the camera back.
        /// </summary>
        public void YieldCameraControlRight()
        {
            CameraRequest.Run(
                () => this.Request(URI_YIELD),
                answer => { },
                ex => this.ControlRightExcept?.Invoke(ex));
        }

        /// <summary>
        /// Moves the camera; answers with ControlCameraCompleted.
        /// </summary>
        /// <param name="isSync">Whether to move before returning (the tools always ask for false).</param>
        /// <param name="param">The pan, tilt and zoom.</param>
        /// <returns>True: the move was sent.</returns>
        public bool ControlCamera(bool isSync, ControlCameraParameter param)
        {
            CameraRequest.Run(
                () => this.Request(string.Format(URI_CONTROL, param.Pan, param.Tilt, param.Zoom)),
                answer => this.ControlCameraCompleted?.Invoke(),
                ex => this.ControlCameraExcept?.Invoke(ex));
            // Returns before the camera answers; a failure arrives through ControlCameraExcept
            // instead.
            return true;
        }

        /// <summary>
        /// Gets the request that sets what a session shows.
        /// </summary>
        /// <param name="param">What the session shows.</param>
        /// <returns>The request.</returns>
        private static string GetVideoCommand(ControlSessionParameter param)
        {
            if (param.IsCropMode)
            {
                // CropParam must be set in crop mode: stream 2 with On gives
                // "video.cgi?crop=2:on".
                return string.Format(URI_VIDEO_CROP, param.CropParam.StreamNumber, param.CropParam.CropMode == CropImageParameter.OnOff.On ? "on" : "off");
            }

            // VidType must be set outside crop mode: 640 by 480 gives "video.cgi?v=640x480".
            return string.Format(URI_VIDEO_WHOLE, param.VidType.Width, param.VidType.Height);
        }

        /// <summary>
        /// Gets the value of "key:=value" in an answer.
        /// </summary>
        /// <param name="answer">The answer.</param>
        /// <param name="key">The key.</param>
        /// <returns>The value, or null.</returns>
        private static string GetValue(string answer, string key)
        {
            // Multiline makes ^ and $ match at each line, so "s:=1234" on any line of the answer
            // gives "1234". The first match wins.
            Match match = Regex.Match(answer, "^" + Regex.Escape(key) + ":=(.*)$", RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// Runs an action on the given thread context, or here when there is none.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="action">The action.</param>
        private static void Post(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                // Post queues the action and returns at once; the worker does not wait for the
                // handler.
                context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Opens the session.
        /// </summary>
        private void Open()
        {
            string answer = CameraRequest.GetText(this.connectionData, URI_OPEN, this.requestSettings);
            // Null when the answer has no "s:=" line; in the automatic mode the next request then
            // opens again.
            this.sessionId = GetValue(answer, "s");
        }

        /// <summary>
        /// Reads the camera information and keeps it.
        /// </summary>
        /// <param name="command">The request.</param>
        /// <returns>The information.</returns>
        private CameraInformation ReadCameraInformation(string command)
        {
            string answer = this.Request(command);
            // Only the merge is locked, not the request, so a stream waiting on the camera does
            // not hold up a one-off read. The lock keeps two answers from being merged into the
            // same previous information.
            lock (this.informationLock)
            {
                CameraInformation info = new CameraInformation(answer, this.lastCameraInformation);
                this.lastCameraInformation = info;
                return info;
            }
        }

        /// <summary>
        /// Sends a request in the session (opening it first in the automatic mode) and reads its text answer.
        /// </summary>
        /// <param name="command">The request without the session.</param>
        /// <returns>The answer.</returns>
        private string Request(string command)
        {
            return CameraRequest.GetText(this.connectionData, this.InSession(command), this.requestSettings);
        }

        /// <summary>
        /// Sends a request in the session and reads its binary answer.
        /// </summary>
        /// <param name="command">The request without the session.</param>
        /// <returns>The answer.</returns>
        private byte[] RequestBytes(string command)
        {
            return CameraRequest.GetBytes(this.connectionData, this.InSession(command), this.requestSettings);
        }

        /// <summary>
        /// Adds the session to a request, opening it first in the automatic mode.
        /// </summary>
        /// <param name="command">The request.</param>
        /// <returns>The request in the session.</returns>
        private string InSession(string command)
        {
            lock (this.sessionLock)
            {
                // Outside the automatic mode, a request sent before OpenCameraServer carries an
                // empty session, "&s=".
                if (this.sessionId == null && this.isAutoOpen)
                {
                    this.Open();
                }

                // Every request already ends in "?" or a parameter, so "&" fits: "yield.cgi?" with
                // session "abc" gives "yield.cgi?&s=abc".
                return command + "&s=" + this.sessionId;
            }
        }
    }
}
