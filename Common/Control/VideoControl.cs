using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// Shows the camera's video (its JPEG frames). In click mode (Ctrl held, or the screen locked for
    /// operation) the cursor is a cross and a click turns the camera to centre the point clicked.
    /// </summary>
    public class VideoControl : UserControl
    {
        /// <summary>
        /// Reads the last values of camera-information keys.
        /// </summary>
        public delegate object[] GetLastCameraInformationArrayDelegate(CameraInformation cameraInfo, string[] parameter, Type[] type, out CameraInformation.CameraOperator[] cameraOperators);

        /// <summary>
        /// Turns the camera.
        /// </summary>
        public delegate bool ControlCameraDelegate(bool isSync, ControlCameraParameter controlCameraParam);

        /// <summary>
        /// Reads the camera's pan, tilt and zoom for a click (null: clicks do nothing).
        /// </summary>
        public GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        /// <summary>
        /// Turns the camera for a click (null: clicks do nothing).
        /// </summary>
        public ControlCameraDelegate ControlCamera;

        /// <summary>
        /// The camera-information keys of the pan, tilt and zoom that a click moves from: the view in the
        /// whole image (w.1, which PresetFix shows) unless the caller gives the camera's own (c.1, Mask).
        /// </summary>
        public string[] PositionKeys = { "w.1.pan", "w.1.tilt", "w.1.zoom" };

        /// <summary>
        /// The image the frames are shown in.
        /// </summary>
        private Image Control_Image_Video = new Image();

        /// <summary>
        /// The camera information received last.
        /// </summary>
        private CameraInformation cameraInformation;

        /// <summary>
        /// Whether a Ctrl key is held.
        /// </summary>
        private bool isPushingCtrlKey;

        /// <summary>
        /// Whether the screen is locked for camera operation.
        /// </summary>
        private bool isScreenLock;

        /// <summary>
        /// Creates the video screen.
        /// </summary>
        public VideoControl()
        {
            this.Background = Brushes.Black;
            this.Control_Image_Video.Stretch = Stretch.Fill;
            this.Content = this.Control_Image_Video;
            this.MouseLeftButtonUp += this.Control_Image_Video_MouseLeftButtonUp;
        }

        /// <summary>
        /// Shows a JPEG frame and frees its buffer (allocated with Marshal.AllocCoTaskMem). May be called on any thread.
        /// </summary>
        public void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            byte[] jpeg = new byte[jpegDataSize];
            Marshal.Copy(jpegImageData, jpeg, 0, jpegDataSize);
            Marshal.FreeCoTaskMem(jpegImageData);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(jpeg);
                    image.EndInit();
                    this.Control_Image_Video.Source = image;
                }
                catch (Exception)
                {
                    // A broken frame is skipped.
                }
            }));
        }

        /// <summary>
        /// Keeps the camera information for the clicks.
        /// </summary>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            this.cameraInformation = cameraInfo;
        }

        /// <summary>
        /// A Ctrl key pressed: click mode on.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.isPushingCtrlKey = true;
                this.UpdateCursor();
            }
        }

        /// <summary>
        /// A Ctrl key released: click mode off unless the screen is locked.
        /// </summary>
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.isPushingCtrlKey = false;
                this.UpdateCursor();
            }
        }

        /// <summary>
        /// The focus is back: takes the Ctrl keys' state, which may have changed meanwhile.
        /// </summary>
        public void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            this.isPushingCtrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            this.UpdateCursor();
        }

        /// <summary>
        /// Locks the screen for camera operation (click mode on) or unlocks it.
        /// </summary>
        public void ScreenLock(bool isLock)
        {
            this.isScreenLock = isLock;
            this.UpdateCursor();
        }

        /// <summary>
        /// Sets the size of the video screen.
        /// </summary>
        public void ScreenResize(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Shows the cross cursor in click mode.
        /// </summary>
        private void UpdateCursor()
        {
            this.Cursor = (this.isPushingCtrlKey || this.isScreenLock) ? Cursors.Cross : null;
        }

        /// <summary>
        /// In click mode, turns the camera so that the point clicked comes to the centre of the video
        /// (pan, tilt and zoom in 1/100 degree; zoom is the horizontal angle of view of the 16:9 video).
        /// </summary>
        private void Control_Image_Video_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(this.isPushingCtrlKey || this.isScreenLock) || this.GetLastCameraInformationArray == null || this.ControlCamera == null
                || this.cameraInformation == null)
            {
                return;
            }
            CameraInformation.CameraOperator[] operators;
            object[] values = this.GetLastCameraInformationArray(
                this.cameraInformation,
                this.PositionKeys,
                new Type[] { typeof(int), typeof(int), typeof(int) },
                out operators);
            if (values[0] == null || values[1] == null || values[2] == null)
            {
                return;
            }
            int pan = (int)values[0];
            int tilt = (int)values[1];
            int zoom = (int)values[2];
            Point point = e.GetPosition(this);
            double dx = (point.X / this.ActualWidth - 0.5) * zoom;
            double dy = (point.Y / this.ActualHeight - 0.5) * zoom * 9 / 16;
            this.ControlCamera(false, new ControlCameraParameter()
            {
                Pan = ((int)Math.Round(pan + dx)).ToString(),
                Tilt = ((int)Math.Round(tilt - dy)).ToString(),
                Zoom = zoom.ToString()
            });
        }
    }
}
