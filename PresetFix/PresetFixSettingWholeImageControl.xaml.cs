using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// The whole camera image (1920x1080) with the preview frame of a preset on it.
    /// Pan and tilt are the angles of the frame's centre, zoom its horizontal angle (1/100 degrees);
    /// the whole image spans the camera's widest zoom (w.1.zoom.max).
    /// In the preset setting the frame can be dragged (pan, tilt) and resized by the mouse wheel (zoom).
    /// </summary>
    public partial class PresetFixSettingWholeImageControl : UserControl
    {
        /// <summary>
        /// The camera information this control reads.
        /// </summary>
        private enum CameraInfoParameter
        {
            PanMin,
            PanMax,
            TiltMin,
            TiltMax,
            ZoomMin,
            ZoomMax,
        }

        /// <summary>
        /// The camera information keys, in the order of CameraInfoParameter.
        /// </summary>
        private readonly string[] cameraInfoParamList = { "w.1.pan.min", "w.1.pan.max", "w.1.tilt.min", "w.1.tilt.max", "w.1.zoom.min", "w.1.zoom.max" };

        /// <summary>
        /// The types of the camera information values.
        /// </summary>
        private readonly Type[] cameraInfoParamTypeList = { typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int) };

        /// <summary>
        /// The zoom step of one mouse wheel notch (1/100 degrees).
        /// </summary>
        private const int ZOOM_STEP = 100;

        /// <summary>
        /// The movable area (1/100 degrees).
        /// </summary>
        private PresetFixCommon.MovableAreaInfo movableAreaInfo = new PresetFixCommon.MovableAreaInfo();

        /// <summary>
        /// The preset values the frame shows.
        /// </summary>
        private PresetFixCommon.PTZCropInfo frameInfo = new PresetFixCommon.PTZCropInfo();

        /// <summary>
        /// Whether the frame is being dragged.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// The mouse position of the last drag step.
        /// </summary>
        private Point lastDragPoint;

        /// <summary>
        /// Sets the whole image.
        /// </summary>
        /// <param name="jpegImage">The JPEG image.</param>
        public delegate void SetWholeImageDelegate(byte[] jpegImage);

        /// <summary>
        /// Asks whether the preset setting (not the preset tour) is shown.
        /// </summary>
        /// <returns>true in the preset setting.</returns>
        public delegate bool IsPresetModeDelegate();

        /// <summary>
        /// Tells the values of a frame that the user moved.
        /// </summary>
        /// <param name="info">The frame's pan, tilt and zoom.</param>
        public delegate void ChangePreviewFrameCompletedDelegate(PresetFixCommon.PTZCropInfo info);

        /// <summary>
        /// Asks whether the preset setting is shown.
        /// </summary>
        public event IsPresetModeDelegate IsPresetMode;

        /// <summary>
        /// Raised when the user has moved the frame.
        /// </summary>
        public event ChangePreviewFrameCompletedDelegate ChangePreviewFrameCompleted;

        /// <summary>
        /// Constructor
        /// </summary>
        public PresetFixSettingWholeImageControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the pan, tilt and zoom of the frame.
        /// </summary>
        public PresetFixCommon.PTZCropInfo OperationFrameInfo
        {
            get
            {
                PresetFixCommon.PTZCropInfo info = new PresetFixCommon.PTZCropInfo();
                info.Copy(this.frameInfo);
                return info;
            }
        }

        /// <summary>
        /// Sets whether the frame is being operated; false ends a drag.
        /// </summary>
        public bool IsOperationPreviewFrameControl
        {
            set
            {
                if (!value && this.isDragging)
                {
                    this.isDragging = false;
                    this.Control_Canvas_WholeImage.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// Shows a JPEG image as the whole image.
        /// </summary>
        /// <param name="jpegImage">The JPEG image.</param>
        public void SetWholeImage(byte[] jpegImage)
        {
            // Invoke runs the decode on the UI thread and blocks the caller until it is done, so
            // this may be called from any thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream inside EndInit, so the image does not depend on
                // the MemoryStream afterwards; Freeze makes the bitmap immutable.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(jpegImage);
                image.EndInit();
                image.Freeze();
                this.Control_Image_WholeImage.Source = image;
            }));
        }

        /// <summary>
        /// Places the frame at a preset (hidden when the preset has no position).
        /// </summary>
        /// <param name="info">The preset.</param>
        public void SetPreviewFrame(PresetFixCommon.PTZCropInfo info)
        {
            if (info == null)
            {
                return;
            }

            this.frameInfo.Copy(info);
            this.UpdateFrame();
        }

        /// <summary>
        /// Shows by the frame's colour whether the frame lies in the movable area (red) or not (gray); the frame
        /// that the preset setting operates is always red, whatever the preset tour tells.
        /// </summary>
        /// <param name="isInMovableArea">Whether the frame lies in the movable area.</param>
        public void SetOperationFrameStatus(bool isInMovableArea)
        {
            // In the preset setting the frame is red even when isInMovableArea is false.
            this.Control_Rectangle_PreviewFrame.Stroke = isInMovableArea || (this.IsPresetMode != null && this.IsPresetMode()) ? Brushes.Red : Brushes.Gray;
        }

        /// <summary>
        /// Takes the movable area from the camera information.
        /// </summary>
        /// <param name="cameraInfo">The camera information.</param>
        public void CameraInfomationCompleted(CameraInformation cameraInfo)
        {
            CameraInformation.CameraOperator[] operators;
            object[] values = cameraInfo.GetLastCameraInformationArray(this.cameraInfoParamList, this.cameraInfoParamTypeList, out operators);
            if (values == null)
            {
                return;
            }

            // The old IsFill is kept so the frame is redrawn only when the area first becomes
            // complete, not on every later update.
            bool isFill = this.movableAreaInfo.IsFill;
            // The index is cast to CameraInfoParameter, so cameraInfoParamList must stay in the
            // enum's order; values that are not int keep their previous value.
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is int)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.PanMin:
                            this.movableAreaInfo.PanMin = (int)values[i];
                            break;
                        case CameraInfoParameter.PanMax:
                            this.movableAreaInfo.PanMax = (int)values[i];
                            break;
                        case CameraInfoParameter.TiltMin:
                            this.movableAreaInfo.TiltMin = (int)values[i];
                            break;
                        case CameraInfoParameter.TiltMax:
                            this.movableAreaInfo.TiltMax = (int)values[i];
                            break;
                        case CameraInfoParameter.ZoomMin:
                            this.movableAreaInfo.ZoomMin = (int)values[i];
                            break;
                        case CameraInfoParameter.ZoomMax:
                            this.movableAreaInfo.ZoomMax = (int)values[i];
                            break;
                    }
                }
            }

            if (!isFill && this.movableAreaInfo.IsFill)
            {
                this.UpdateFrame();
            }
        }

        /// <summary>
        /// Camera control completion: the camera now shows the previewed frame, which stays where it is.
        /// </summary>
        public void ControlCameraCompleted()
        {
        }

        /// <summary>
        /// Gets the image pixels per 1/100 degree.
        /// </summary>
        private double Scale
        {
            get
            {
                // For example, a canvas 1920 wide and ZoomMax 6000 give 0.32 pixels per 1/100
                // degree.
                return this.Control_Canvas_WholeImage.Width / this.movableAreaInfo.ZoomMax;
            }
        }

        /// <summary>
        /// Draws the frame at frameInfo.
        /// </summary>
        private void UpdateFrame()
        {
            FrameworkElement frame = this.Control_Rectangle_PreviewFrame;
            // int.MinValue marks a preset value as unset; the frame also stays hidden until the
            // movable area is complete, which Scale needs.
            if (!this.movableAreaInfo.IsFill || this.frameInfo.Pan == int.MinValue || this.frameInfo.Tilt == int.MinValue || this.frameInfo.Zoom == int.MinValue)
            {
                frame.Visibility = Visibility.Collapsed;
                return;
            }

            // With zoom 3000 and scale 0.32 the frame is 960 x 540 pixels; its height keeps the
            // 16:9 image ratio.
            frame.Width = this.frameInfo.Zoom * this.Scale;
            frame.Height = frame.Width * 9 / 16;
            // Pan 0 and tilt 0 put the frame's centre at the canvas centre, e.g. left 960 - 480 =
            // 480.
            Canvas.SetLeft(frame, (this.Control_Canvas_WholeImage.Width / 2) + (this.frameInfo.Pan * this.Scale) - (frame.Width / 2));
            // Canvas Y grows downwards, so a larger tilt moves the frame up.
            Canvas.SetTop(frame, (this.Control_Canvas_WholeImage.Height / 2) - (this.frameInfo.Tilt * this.Scale) - (frame.Height / 2));
            frame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Whether the frame may be operated now.
        /// </summary>
        private bool CanOperateFrame
        {
            get
            {
                // A visible frame guarantees valid values and a complete movable area.
                return this.IsPresetMode != null && this.IsPresetMode() && this.Control_Rectangle_PreviewFrame.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Moves and sizes the frame within the movable area, and tells the new values.
        /// </summary>
        /// <param name="pan">The new pan.</param>
        /// <param name="tilt">The new tilt.</param>
        /// <param name="zoom">The new zoom.</param>
        /// <param name="isCompleted">Whether the operation is finished.</param>
        private void MoveFrame(double pan, double tilt, double zoom, bool isCompleted)
        {
            // Each value is clamped to the movable area before rounding, so the frame never leaves
            // it; the zoom clamp also bounds the wheel.
            this.frameInfo.Pan = (int)Math.Round(Math.Min(Math.Max(pan, this.movableAreaInfo.PanMin), this.movableAreaInfo.PanMax));
            this.frameInfo.Tilt = (int)Math.Round(Math.Min(Math.Max(tilt, this.movableAreaInfo.TiltMin), this.movableAreaInfo.TiltMax));
            this.frameInfo.Zoom = (int)Math.Round(Math.Min(Math.Max(zoom, this.movableAreaInfo.ZoomMin), this.movableAreaInfo.ZoomMax));
            this.UpdateFrame();
            // Only a finished operation is reported; drag steps just redraw.
            if (isCompleted && this.ChangePreviewFrameCompleted != null)
            {
                this.ChangePreviewFrameCompleted(this.OperationFrameInfo);
            }
        }

        /// <summary>
        /// Starts dragging the frame.
        /// </summary>
        private void Control_Canvas_WholeImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on the rectangle itself starts a drag, not a press elsewhere on the
            // canvas.
            if (e.OriginalSource == this.Control_Rectangle_PreviewFrame && this.CanOperateFrame)
            {
                this.isDragging = true;
                this.lastDragPoint = e.GetPosition(this.Control_Canvas_WholeImage);
                // Capturing the mouse keeps move and release events coming when the pointer leaves
                // the canvas.
                this.Control_Canvas_WholeImage.CaptureMouse();
            }
        }

        /// <summary>
        /// Drags the frame.
        /// </summary>
        private void Control_Canvas_WholeImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDragging)
            {
                Point point = e.GetPosition(this.Control_Canvas_WholeImage);
                // The pixel delta divided by Scale gives 1/100 degrees, e.g. 32 pixels right at
                // 0.32 adds 100 to pan; Y is inverted as in UpdateFrame.
                this.MoveFrame(this.frameInfo.Pan + ((point.X - this.lastDragPoint.X) / this.Scale), this.frameInfo.Tilt - ((point.Y - this.lastDragPoint.Y) / this.Scale), this.frameInfo.Zoom, false);
                // Deltas are taken from the last step, so after the frame stops at an edge it
                // follows the mouse again as soon as the mouse moves back.
                this.lastDragPoint = point;
            }
        }

        /// <summary>
        /// Ends dragging the frame.
        /// </summary>
        private void Control_Canvas_WholeImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.isDragging)
            {
                // Ends the drag and releases the capture before the completion is reported.
                this.IsOperationPreviewFrameControl = false;
                // The values are unchanged; this call only raises ChangePreviewFrameCompleted.
                this.MoveFrame(this.frameInfo.Pan, this.frameInfo.Tilt, this.frameInfo.Zoom, true);
            }
        }

        /// <summary>
        /// Zooms the frame.
        /// </summary>
        private void Control_Canvas_WholeImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.CanOperateFrame && !this.isDragging)
            {
                // Wheel up (positive delta) narrows the angle, which makes the frame smaller; each
                // event moves one ZOOM_STEP whatever the delta's size.
                this.MoveFrame(this.frameInfo.Pan, this.frameInfo.Tilt, this.frameInfo.Zoom - (Math.Sign(e.Delta) * ZOOM_STEP), true);
            }
        }
    }
}
