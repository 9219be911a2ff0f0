using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.PresetFix.Control
{
    /// <summary>
    /// The camera operation around the video: pan and tilt sliders along the video, the zoom slider
    /// (also the mouse wheel over the video), the camera control right and the display size.
    /// Pan, tilt and zoom are in 1/100 degrees.
    /// </summary>
    public partial class CameraControl : UserControl
    {
        /// <summary>
        /// The camera information this control reads.
        /// </summary>
        private enum CameraInfoParameter
        {
            /// <summary>
            /// The order must match cameraInfoParamList and cameraInfoParamTypeList, because
            /// CameraInformationCompleted casts an array index to this enum. The grouping also
            /// matters: SetSliderValue picks the pan slider up to PanMax, the tilt slider up to
            /// TiltMax, and the zoom slider after that.
            /// </summary>
            Control,
            Pan,
            PanMin,
            PanMax,
            Tilt,
            TiltMin,
            TiltMax,
            Zoom,
            ZoomMin,
            ZoomMax,
        }

        /// <summary>
        /// The camera information keys, in the order of CameraInfoParameter.
        /// </summary>
        private readonly string[] cameraInfoParamList = { "s.control", "w.1.pan", "w.1.pan.min", "w.1.pan.max", "w.1.tilt", "w.1.tilt.min", "w.1.tilt.max", "w.1.zoom", "w.1.zoom.min", "w.1.zoom.max" };

        /// <summary>
        /// The types of the camera information values.
        /// </summary>
        private readonly Type[] cameraInfoParamTypeList = { typeof(string), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) };

        /// <summary>
        /// The zoom step of one mouse wheel notch (1/100 degrees).
        /// </summary>
        private const int ZOOM_STEP = 100;

        /// <summary>
        /// Whether this client holds the camera control right.
        /// </summary>
        private bool isControlRight;

        /// <summary>
        /// Whether the user is moving a slider.
        /// </summary>
        private bool isOperating;

        /// <summary>
        /// Locks the video for the camera's operation (a click turns the camera there), or unlocks it.
        /// </summary>
        /// <param name="isLock">true to lock.</param>
        public delegate void ScreenLockDelegate(bool isLock);

        /// <summary>
        /// Changes the display size of the video.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public delegate void ScreenResizeDelegate(int width, int height);

        /// <summary>
        /// Gives up the camera control right.
        /// </summary>
        public delegate void YieldControlRightDelegate();

        /// <summary>
        /// Raised when the video is locked for the camera's operation (the control right is held) or unlocked.
        /// </summary>
        public event ScreenLockDelegate ScreenLock;

        /// <summary>
        /// Raised when the user chooses another display size.
        /// </summary>
        public event ScreenResizeDelegate ScreenResize;

        /// <summary>
        /// Reads values of the camera information.
        /// </summary>
        public PresetFixMasterControl.GetLastCameraInformationArrayDelegate GetLastCameraInformationArray;

        /// <summary>
        /// Claims the camera control right.
        /// </summary>
        public PresetFixMasterControl.ClaimCameraControlRightDelegate ClaimControlRightForFix;

        /// <summary>
        /// Gives up the camera control right.
        /// </summary>
        public YieldControlRightDelegate YieldControlRight;

        /// <summary>
        /// Moves the camera.
        /// </summary>
        public PresetFixMasterControl.ControlCameraDelegate CtrlCamera;

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets the width of the video (and of the pan slider).
        /// </summary>
        public int PanCtrlWidth
        {
            set
            {
                this.Control_Border_VideoArea.Width = value;
                this.Control_Slider_Pan.Width = value;
            }
        }

        /// <summary>
        /// Sets the height of the video (and of the tilt slider).
        /// </summary>
        public int TiltCtrlHeight
        {
            set
            {
                this.Control_Border_VideoArea.Height = value;
                this.Control_Slider_Tilt.Height = value;
            }
        }

        /// <summary>
        /// Zooms by the mouse wheel over the video.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        public void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.IsEnabled && this.isControlRight)
            {
                // Math.Sign makes every wheel event one step of 100 whatever its Delta, and
                // forward lowers the value: zoom 4000 becomes 3900. The slider holds the value
                // within its Minimum and Maximum.
                this.Control_Slider_Zoom.Value -= Math.Sign(e.Delta) * ZOOM_STEP;
                // The wheel moves the camera at once, whereas a slider drag moves it only on mouse
                // up.
                this.ControlCameraBySliders();
            }
        }

        /// <summary>
        /// Shows the camera's position and control right.
        /// </summary>
        /// <param name="cameraInfo">The camera information.</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            if (this.GetLastCameraInformationArray == null)
            {
                return;
            }

            CameraInformation.CameraOperator[] operators;
            // The read happens on the calling thread; the slider update goes to the UI thread, and
            // Invoke waits for it. values lines up with cameraInfoParamList, and entries that are
            // neither string nor int are skipped.
            object[] values = this.GetLastCameraInformationArray(cameraInfo, this.cameraInfoParamList, this.cameraInfoParamTypeList, out operators);
            this.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is string)
                    {
                        // Only s.control is typed string, so a string value always means the
                        // control right. The check looks for "enabled" as a substring.
                        this.SetControlRight(((string)values[i]).Contains("enabled"));
                    }
                    else if (values[i] is int)
                    {
                        this.SetSliderValue((CameraInfoParameter)i, (int)values[i]);
                    }
                }
            }));
        }

        /// <summary>
        /// Claim of the control right completed.
        /// </summary>
        /// <param name="responseValue">The camera's answer, holding "enabled" when granted.</param>
        public void ClaimControlRightCompleted(string responseValue)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A null answer counts as not granted.
                this.SetControlRight(responseValue != null && responseValue.Contains("enabled"));
            }));
        }

        /// <summary>
        /// Camera control completed: the next camera information shows the new position.
        /// </summary>
        public void ControlCameraCompleted()
        {
        }

        /// <summary>
        /// Stops the camera operation (the admin session is closed).
        /// </summary>
        public void CloseAdminControl()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // isControlRight is left as it is. Only the control is disabled and the video
                // unlocked.
                this.IsEnabled = false;
                if (this.ScreenLock != null)
                {
                    this.ScreenLock(false);
                }
            }));
        }

        /// <summary>
        /// Enables the camera operation once the settings are loaded.
        /// </summary>
        /// <param name="isEnable">Whether the operation is enabled.</param>
        public void SetAdminControlFirstStatus(bool isEnable)
        {
            this.IsEnabled = isEnable;
            // Applied again so that ScreenLock sees the new IsEnabled.
            this.SetControlRight(this.isControlRight);
        }

        /// <summary>
        /// Enables the sliders and the operation on the video as the control right says.
        /// </summary>
        /// <param name="isControlRight">Whether the control right is held.</param>
        private void SetControlRight(bool isControlRight)
        {
            this.isControlRight = isControlRight;
            this.Control_Slider_Pan.IsEnabled = isControlRight;
            this.Control_Slider_Tilt.IsEnabled = isControlRight;
            this.Control_Slider_Zoom.IsEnabled = isControlRight;
            this.Control_Button_ControlRight.Content = isControlRight ? "Release camera control" : "Get camera control";
            if (this.ScreenLock != null)
            {
                // The video is locked only while the right is held and the control is enabled.
                this.ScreenLock(isControlRight && this.IsEnabled);
            }
        }

        /// <summary>
        /// Shows a camera information value on its slider (not while the user moves it).
        /// </summary>
        /// <param name="parameter">The value's key.</param>
        /// <param name="value">The value.</param>
        private void SetSliderValue(CameraInfoParameter parameter, int value)
        {
            // Control (index 0) would pick the pan slider, but it never reaches here because its
            // value is a string. For example, TiltMin picks the tilt slider.
            Slider slider = (parameter <= CameraInfoParameter.PanMax) ? this.Control_Slider_Pan : (parameter <= CameraInfoParameter.TiltMax) ? this.Control_Slider_Tilt : this.Control_Slider_Zoom;
            switch (parameter)
            {
                case CameraInfoParameter.PanMin:
                case CameraInfoParameter.TiltMin:
                case CameraInfoParameter.ZoomMin:
                    slider.Minimum = value;
                    break;
                case CameraInfoParameter.PanMax:
                case CameraInfoParameter.TiltMax:
                case CameraInfoParameter.ZoomMax:
                    slider.Maximum = value;
                    break;
                default:
                    // While the user drags, camera positions are ignored so the thumb does not
                    // jump under the mouse. Minimum and Maximum still update.
                    if (!this.isOperating)
                    {
                        slider.Value = value;
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves the camera to the sliders' values.
        /// </summary>
        private void ControlCameraBySliders()
        {
            if (this.CtrlCamera != null)
            {
                // Math.Round rounds half to even: 1234.5 gives "1234" and 1234.6 gives "1235".
                this.CtrlCamera(false, new ControlCameraParameter()
                {
                    Pan = ((int)Math.Round(this.Control_Slider_Pan.Value)).ToString(),
                    Tilt = ((int)Math.Round(this.Control_Slider_Tilt.Value)).ToString(),
                    Zoom = ((int)Math.Round(this.Control_Slider_Zoom.Value)).ToString(),
                });
            }
        }

        /// <summary>
        /// The user starts moving a slider.
        /// </summary>
        private void Control_Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Holds off camera positions in SetSliderValue until the button is released.
            this.isOperating = true;
        }

        /// <summary>
        /// The user has moved a slider: the camera follows.
        /// </summary>
        private void Control_Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.isOperating = false;
            // Queued, so the camera is moved after this handler and the rest of the mouse-up
            // handling have run.
            this.Dispatcher.BeginInvoke(new Action(this.ControlCameraBySliders));
        }

        /// <summary>
        /// Claims or gives up the camera control right.
        /// </summary>
        private void Control_Button_ControlRight_Click(object sender, RoutedEventArgs e)
        {
            if (this.isControlRight)
            {
                if (this.YieldControlRight != null)
                {
                    this.YieldControlRight();
                    // Giving up takes effect locally at once, without waiting for the camera. A
                    // claim instead waits for ClaimControlRightCompleted.
                    this.SetControlRight(false);
                }
            }
            else if (this.ClaimControlRightForFix != null)
            {
                // The right is set only when ClaimControlRightCompleted reports "enabled".
                this.ClaimControlRightForFix();
            }
        }

        /// <summary>
        /// The user chooses another display size.
        /// </summary>
        private void Control_ComboBox_ScreenSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Item text must be "WIDTHxHEIGHT", for example "640x480" giving 640 and 480. Any
            // other form throws from the index or from int.Parse.
            string[] size = ((string)((ComboBoxItem)this.Control_ComboBox_ScreenSize.SelectedItem).Content).Split('x');
            int width = int.Parse(size[0]);
            int height = int.Parse(size[1]);
            this.PanCtrlWidth = width;
            this.TiltCtrlHeight = height;
            if (this.ScreenResize != null)
            {
                this.ScreenResize(width, height);
            }
        }
    }
}
