using System;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.Mask
{
    /// <summary>
    /// Camera operation of the mask tool: pan, tilt and zoom sliders, enabled for a PTZ camera
    /// </summary>
    public class CameraControl : UserControl
    {
        /// <summary>
        /// Camera information keys: position, lower limits, upper limits (pan, tilt, zoom each)
        /// </summary>
        private static readonly string[] CAMERA_INFO_KEYS =
        {
            "c.1.pan", "c.1.tilt", "c.1.zoom",
            "c.1.pan.limit.min", "c.1.tilt.limit.min", "c.1.zoom.limit.min",
            "c.1.pan.limit.max", "c.1.tilt.limit.max", "c.1.zoom.limit.max"
        };

        /// <summary>
        /// Pan, tilt and zoom sliders (0.01 degree)
        /// </summary>
        private readonly Slider[] sliders = new Slider[3];

        /// <summary>
        /// Camera type
        /// </summary>
        private ConnectionData.CameraType camType;

        /// <summary>
        /// Raised when the user has moved a slider: the camera position asked for
        /// </summary>
        public event MoveCameraDelegate MoveCamera;

        /// <summary>
        /// Camera move delegate (pan, tilt, zoom in 0.01 degree)
        /// </summary>
        public delegate void MoveCameraDelegate(int pan, int tilt, int zoom);

        /// <summary>
        /// Camera type: the sliders are enabled for a PTZ camera only
        /// </summary>
        public ConnectionData.CameraType CamType
        {
            get { return this.camType; }
            set
            {
                this.camType = value;
                // IsEnabled also disables the child sliders, so a non-PTZ camera can neither be
                // dragged nor asked to move from here.
                this.IsEnabled = (value == ConnectionData.CameraType.TypePTZ);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraControl()
        {
            StackPanel panel = new StackPanel();
            string[] names = { "Pan", "Tilt", "Zoom" };
            for (int i = 0; i < this.sliders.Length; i++)
            {
                panel.Children.Add(new Label() { Content = names[i] });
                this.sliders[i] = new Slider() { Width = 200 };
                // A move is asked for only on release, not for every value change while dragging.
                // Keyboard changes to a slider send no request.
                this.sliders[i].PreviewMouseLeftButtonUp += this.Slider_PreviewMouseLeftButtonUp;
                panel.Children.Add(this.sliders[i]);
            }
            this.Content = panel;
        }

        /// <summary>
        /// Camera information: updates the ranges and, unless the user holds a slider, the positions
        /// </summary>
        /// <param name="cameraInfo">camera information</param>
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Every key is read as int. The (int) casts below rely on this.
            Type[] types = new Type[CAMERA_INFO_KEYS.Length];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = typeof(int);
            }
            CameraInformation.CameraOperator[] operators;
            object[] values = cameraInfo.GetLastCameraInformationArray(CAMERA_INFO_KEYS, types, out operators);
            // The sliders are touched on the dispatcher thread only. BeginInvoke does not block
            // the caller, and the values are read before it and captured.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < this.sliders.Length; i++)
                {
                    // Indexes follow CAMERA_INFO_KEYS: i is the position, i + 3 the lower limit
                    // and i + 6 the upper limit. Reordering the keys breaks this. A null value
                    // (key absent) leaves that slider setting unchanged.
                    if (values[i + 3] != null)
                    {
                        this.sliders[i].Minimum = (int)values[i + 3];
                    }
                    if (values[i + 6] != null)
                    {
                        this.sliders[i].Maximum = (int)values[i + 6];
                    }
                    // While the user holds a slider, an incoming position would snap the thumb
                    // back under the mouse, so only the range is updated then.
                    if (values[i] != null && !this.sliders[i].IsMouseCaptureWithin)
                    {
                        this.sliders[i].Value = (int)values[i];
                    }
                }
            }));
        }

        /// <summary>
        /// A slider was released: asks for the camera position of the sliders
        /// </summary>
        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.MoveCamera != null)
            {
                // All three values are sent, including those of sliders the user did not move.
                this.MoveCamera((int)this.sliders[0].Value, (int)this.sliders[1].Value, (int)this.sliders[2].Value);
            }
        }
    }
}
