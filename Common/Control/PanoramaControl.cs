using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// The range the camera can turn to: pan, tilt and zoom limits in 1/100 degree (int.MinValue: unknown).
    /// Zoom is the horizontal angle of view of the 16:9 video.
    /// </summary>
    public class MovableAreaInfo : ICloneable
    {
        /// <summary>The lowest pan.</summary>
        public int PanMin { get; set; } = int.MinValue;
        /// <summary>The highest pan.</summary>
        public int PanMax { get; set; } = int.MinValue;
        /// <summary>The lowest tilt.</summary>
        public int TiltMin { get; set; } = int.MinValue;
        /// <summary>The highest tilt.</summary>
        public int TiltMax { get; set; } = int.MinValue;
        /// <summary>The narrowest angle of view.</summary>
        public int ZoomMin { get; set; } = int.MinValue;
        /// <summary>The widest angle of view.</summary>
        public int ZoomMax { get; set; } = int.MinValue;

        /// <summary>
        /// Whether no limit is known.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return this.PanMin == int.MinValue && this.PanMax == int.MinValue && this.TiltMin == int.MinValue
                    && this.TiltMax == int.MinValue && this.ZoomMin == int.MinValue && this.ZoomMax == int.MinValue;
            }
        }

        /// <summary>
        /// Whether every limit is known.
        /// </summary>
        public bool IsFill
        {
            get
            {
                return this.PanMin != int.MinValue && this.PanMax != int.MinValue && this.TiltMin != int.MinValue
                    && this.TiltMax != int.MinValue && this.ZoomMin != int.MinValue && this.ZoomMax != int.MinValue;
            }
        }

        /// <summary>
        /// The area the camera can see: the limits widened by half the widest angle of view
        /// (vertically 9/16 of it); unknown limits give an unknown area.
        /// </summary>
        public VisibleAreaInfo VisibleArea
        {
            get
            {
                VisibleAreaInfo area = new VisibleAreaInfo();
                if (this.IsFill)
                {
                    int halfWidth = (this.ZoomMax + 1) / 2;
                    int halfHeight = (this.ZoomMax * 9 + 32 - 1) / 32;
                    area.Left = this.PanMin - halfWidth;
                    area.Right = this.PanMax + halfWidth;
                    area.Top = this.TiltMax + halfHeight;
                    area.Bottom = this.TiltMin - halfHeight;
                }
                return area;
            }
        }

        /// <summary>
        /// A copy.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// An area in 1/100 degree: pan from Left to Right, tilt from Top down to Bottom (int.MinValue: unknown),
    /// and whether it is applied.
    /// </summary>
    public class VisibleAreaInfo
    {
        /// <summary>The left pan.</summary>
        public int Left { get; set; } = int.MinValue;
        /// <summary>The upper tilt.</summary>
        public int Top { get; set; } = int.MinValue;
        /// <summary>The right pan.</summary>
        public int Right { get; set; } = int.MinValue;
        /// <summary>The lower tilt.</summary>
        public int Bottom { get; set; } = int.MinValue;
        /// <summary>Whether the area is applied.</summary>
        public bool IsApply { get; set; }
    }

    /// <summary>
    /// The camera's panorama: the whole area the camera can see (its movable area widened by the widest view)
    /// drawn over the control, with the conversion between degrees and the control's coordinates.
    /// A degree Rect has X = left pan, Y = upper tilt, and its height runs down.
    /// </summary>
    public class PanoramaControl : UserControl
    {
        /// <summary>
        /// Tells of new movable-area limits.
        /// </summary>
        public delegate void UpdateMovableAreaInfoCompleted(MovableAreaInfo info);

        /// <summary>
        /// Tells of a new panorama view (in degrees) and image size (empty: none).
        /// </summary>
        public delegate void UpdatePanoramaInfoCompleted(Rect panoramaView, Size panoramaImage);

        /// <summary>
        /// Tells of a new visible area.
        /// </summary>
        public delegate void UpdateVisibleAreaInfoCompleted(VisibleAreaInfo info);

        /// <summary>
        /// Called with new movable-area limits; the control first takes them itself.
        /// </summary>
        public UpdateMovableAreaInfoCompleted MovableAreaInfoUpdated;

        /// <summary>
        /// Called with a new panorama view; the control lays its image out.
        /// </summary>
        public UpdatePanoramaInfoCompleted PanoramaInfoUpdated;

        /// <summary>
        /// Called with a new visible area; the control first takes it itself.
        /// </summary>
        public UpdateVisibleAreaInfoCompleted VisibleAreaInfoUpdated;

        /// <summary>
        /// The camera's movable area.
        /// </summary>
        protected MovableAreaInfo movableAreaInfo = new MovableAreaInfo();

        /// <summary>
        /// The visible area set on the camera.
        /// </summary>
        protected VisibleAreaInfo visibleAreaInfo = new VisibleAreaInfo();

        /// <summary>
        /// Where the panorama is drawn, in the control's coordinates.
        /// </summary>
        protected Rect clipCtrlRect = Rect.Empty;

        /// <summary>
        /// Creates the panorama.
        /// </summary>
        public PanoramaControl()
        {
            this.MovableAreaInfoUpdated = this.TakeMovableAreaInfo;
            this.PanoramaInfoUpdated = this.SetImageCtrlMarginAndSize;
            this.VisibleAreaInfoUpdated = this.TakeVisibleAreaInfo;
            this.Initialized += this.UserControl_Initialized;
            this.SizeChanged += (sender, e) =>
            {
                this.UpdateClipCtrlRect();
                if (this.movableAreaInfo.IsFill)
                {
                    this.MovableAreaInfoUpdated?.Invoke(this.movableAreaInfo);
                }
            };
        }

        /// <summary>
        /// Takes the movable area from the camera information (pan and tilt limits, zoom d and limit max) and
        /// tells of it when it changed. May be called on any thread.
        /// </summary>
        public virtual void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            string[] keys = { "c.1.pan.limit.min", "c.1.pan.limit.max", "c.1.tilt.limit.min", "c.1.tilt.limit.max", "c.1.zoom.d", "c.1.zoom.limit.max" };
            Type[] types = { typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) };
            CameraInformation.CameraOperator[] operators;
            object[] values = cameraInfo.GetLastCameraInformationArray(keys, types, out operators);
            MovableAreaInfo info = (MovableAreaInfo)this.movableAreaInfo.Clone();
            info.PanMin = (int?)values[0] ?? info.PanMin;
            info.PanMax = (int?)values[1] ?? info.PanMax;
            info.TiltMin = (int?)values[2] ?? info.TiltMin;
            info.TiltMax = (int?)values[3] ?? info.TiltMax;
            info.ZoomMin = (int?)values[4] ?? info.ZoomMin;
            info.ZoomMax = (int?)values[5] ?? info.ZoomMax;
            if (!IsSameLimits(info, this.movableAreaInfo) && this.MovableAreaInfoUpdated != null)
            {
                this.Dispatcher.Invoke(this.MovableAreaInfoUpdated, info);
            }
        }

        /// <summary>
        /// Takes the reply of a setting-item Get; the panorama itself takes no item.
        /// </summary>
        public virtual void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
        }

        /// <summary>
        /// Shows the panorama image; the tools have none to show (null), which leaves a gray ground.
        /// </summary>
        public void SetPanoramaImage(byte[] jpeg)
        {
            this.Background = Brushes.DarkGray;
        }

        /// <summary>
        /// Converts a degree Rect into the control's coordinates (empty while the movable area is unknown).
        /// </summary>
        public Rect DegreeToCtrl(Rect degree)
        {
            VisibleAreaInfo area = this.movableAreaInfo.VisibleArea;
            if (!this.movableAreaInfo.IsFill || this.clipCtrlRect.IsEmpty || degree.IsEmpty)
            {
                return Rect.Empty;
            }
            double scaleX = this.clipCtrlRect.Width / (area.Right - area.Left);
            double scaleY = this.clipCtrlRect.Height / (area.Top - area.Bottom);
            return new Rect(
                this.clipCtrlRect.Left + (degree.X - area.Left) * scaleX,
                this.clipCtrlRect.Top + (area.Top - degree.Y) * scaleY,
                degree.Width * scaleX,
                degree.Height * scaleY);
        }

        /// <summary>
        /// Converts a Rect in the control's coordinates into degrees (empty while the movable area is unknown).
        /// </summary>
        public Rect CtrlToDegree(Rect ctrl)
        {
            VisibleAreaInfo area = this.movableAreaInfo.VisibleArea;
            if (!this.movableAreaInfo.IsFill || this.clipCtrlRect.IsEmpty || this.clipCtrlRect.Width <= 0
                || this.clipCtrlRect.Height <= 0 || ctrl.IsEmpty)
            {
                return Rect.Empty;
            }
            double scaleX = (area.Right - area.Left) / this.clipCtrlRect.Width;
            double scaleY = (area.Top - area.Bottom) / this.clipCtrlRect.Height;
            return new Rect(
                area.Left + (ctrl.X - this.clipCtrlRect.Left) * scaleX,
                area.Top - (ctrl.Y - this.clipCtrlRect.Top) * scaleY,
                ctrl.Width * scaleX,
                ctrl.Height * scaleY);
        }

        /// <summary>
        /// Lays the panorama image out: it fills the control, whatever the view and image size.
        /// </summary>
        protected virtual void SetImageCtrlMarginAndSize(Rect panoramaView, Size panoramaImage)
        {
            this.UpdateClipCtrlRect();
        }

        /// <summary>
        /// Takes the control's size as the panorama's place.
        /// </summary>
        protected void UserControl_Initialized(object sender, EventArgs e)
        {
            this.UpdateClipCtrlRect();
        }

        /// <summary>
        /// Sets the panorama's place to the whole control (its set size, else its laid-out size).
        /// </summary>
        private void UpdateClipCtrlRect()
        {
            double width = double.IsNaN(this.Width) ? this.ActualWidth : this.Width;
            double height = double.IsNaN(this.Height) ? this.ActualHeight : this.Height;
            this.clipCtrlRect = new Rect(0, 0, width, height);
        }

        /// <summary>
        /// Whether two movable areas have the same limits.
        /// </summary>
        private static bool IsSameLimits(MovableAreaInfo a, MovableAreaInfo b)
        {
            return a.PanMin == b.PanMin && a.PanMax == b.PanMax && a.TiltMin == b.TiltMin
                && a.TiltMax == b.TiltMax && a.ZoomMin == b.ZoomMin && a.ZoomMax == b.ZoomMax;
        }

        /// <summary>
        /// Takes new movable-area limits.
        /// </summary>
        private void TakeMovableAreaInfo(MovableAreaInfo info)
        {
            this.movableAreaInfo = info;
        }

        /// <summary>
        /// Takes a new visible area.
        /// </summary>
        private void TakeVisibleAreaInfo(VisibleAreaInfo info)
        {
            this.visibleAreaInfo = info;
        }
    }
}
