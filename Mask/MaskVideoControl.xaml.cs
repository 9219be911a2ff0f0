/*
 * Hosts a video view that forwards JPEG frames and keyboard events to an inner video control and
 * overlays a draggable preview frame standing for one mask. Rectangles move between a mask's base
 * image size and the control's size by proportional scaling in OverlayMaskPreviewFrame,
 * TakeInMaskPreviewFrame and ScreenResize. A finished drag is reported through PreviewFrameMoved
 * with all four position flags. The frame is hidden whenever click operation is on, which happens
 * while Ctrl is held, the screen is locked, or the video control shows a cross cursor.
 * CameraInformationCompleted separately caches the camera's pan, tilt, zoom, limits and IS mode.
 */
namespace Selnevel.AdminTool.Mask {
    using Selnevel.Common.Tools;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using Selnevel.Common.NetWork.WVHttp;

    public partial class MaskVideoControl {
        public event MaskVideoControl.MovePreviewFrameCompleted PreviewFrameMoved;
        private bool isFirstCameraInfoLoading;

        /// <summary>
        /// Holds a MaskInfo.ISMode value, taken from the camera's IS string or forced to Off when
        /// pan/tilt is not controllable.
        /// </summary>
        private int currentISMode;
        /// <summary>
        /// int.MinValue marks a value not yet received from the camera.
        /// </summary>
        private int currentPan = int.MinValue;
        private int currentTilt = int.MinValue;
        private int currentZoom = int.MinValue;
        private int currentPanLimitMin = int.MinValue;
        private int currentPanLimitMax = int.MinValue;
        private int currentTiltLimitMin = int.MinValue;
        private int currentTiltLimitMax = int.MinValue;
        private int currentZoomLimitMin = int.MinValue;
        private int currentZoomLimitMax = int.MinValue;
        private bool currentControlablePT = true;
        private bool currentControlRight;
        private bool isPushingCtrlKey;
        private bool isScreenLock;
        public bool CurrentControlablePT {
            get { return this.currentControlablePT; }
            set { this.currentControlablePT = value; }
        }
        public int CurrentISMode {
            get { return this.currentISMode; }
            set { this.currentISMode = value; }
        }
        public bool IsScreenLocked {
            // True while Ctrl is held or ScreenLock(true) is in effect.
            get { return this.isPushingCtrlKey || this.isScreenLock; }
        }            
        public MaskVideoControl() {
            this.InitializeComponent();
            // Routes each completed drag of the frame to PreviewFrameMoved.
            Control_UserControl_PreviewFrame.DragMoveCompleted = new Selnevel.Common.Control.RectControl.DragDelegate(Control_UserControl_PreviewFrame_DragMoveCompleted);
            Control_UserControl_PreviewFrame.BorderThickness = 1.5;
            this.isFirstCameraInfoLoading = true;
        }
        public void CameraInformationCompleted(CameraInformation cameraInfo) {
            if (this.currentControlablePT) {
                // The loop pairs infoArray[i] with infoNameArray[i], so these arrays must stay in
                // the same order. A null value leaves the earlier field unchanged.
                string[] infoNameArray = {
                    "c.1.pan",
                    "c.1.pan.limit.min",
                    "c.1.pan.limit.max",
                    "c.1.tilt.limit.min",
                    "c.1.tilt.limit.max",
                    "c.1.tilt",
                    "c.1.zoom",
                    "c.1.zoom.limit.min",
                    "c.1.zoom.limit.max",
                    "c.1.zoom.d",
                    "c.1.is"
                };
                Type[] TypeArray = {
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(int), 
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(int),
                    typeof(string)
                };
                object[] infoArray;
                string strIS = string.Empty;
                CameraInformation.CameraOperator[] OperatorArray;
                infoArray = cameraInfo.GetLastCameraInformationArray(infoNameArray, TypeArray, out OperatorArray);
                for (int i = 0; i < infoArray.Length; ++i) {
                    if (infoArray[i] != null) {
                        switch (infoNameArray[i]) {
                            case "c.1.pan":
                                currentPan = RoundPTValue.RoundPan((int)infoArray[i]);
                                break;

                            case "c.1.pan.limit.min":
                                this.currentPanLimitMin = (int)infoArray[i];
                                break;

                            case "c.1.pan.limit.max":
                                this.currentPanLimitMax = (int)infoArray[i];
                                break;

                            case "c.1.tilt":
                                // Tilt rounding reads the tilt limits. Their names come before
                                // "c.1.tilt" in the array, so limits from this same reply are
                                // already stored. The flag says whether the lower limit is smaller
                                // in magnitude than the upper.
                                currentTilt = RoundPTValue.RoundTilt((int)infoArray[i],
                                                        (Math.Abs(this.currentTiltLimitMin) < Math.Abs(this.currentTiltLimitMax)));
                                break;

                            case "c.1.tilt.limit.min":
                                this.currentTiltLimitMin = (int)infoArray[i];
                                break;

                            case "c.1.tilt.limit.max":
                                this.currentTiltLimitMax = (int)infoArray[i];
                                break;

                            case "c.1.zoom":
                                this.currentZoom = (int)infoArray[i];
                                break;

                            case "c.1.zoom.limit.min":
                                this.currentZoomLimitMin = (int)infoArray[i];
                                break;

                            case "c.1.zoom.limit.max":
                                this.currentZoomLimitMax = (int)infoArray[i];
                                break;

                            case "c.1.is":
                                strIS = String.Copy((string)infoArray[i]);
                                break;
                        }
                    }
                }
                // A missing or empty IS string keeps the previous mode, and any unknown string
                // maps to Off.
                if (!string.IsNullOrEmpty(strIS)) {
                    switch (strIS) {
                        case "on1":
                            this.currentISMode = (int)MaskInfo.ISMode.On1;
                            break;

                        case "on2":
                            this.currentISMode = (int)MaskInfo.ISMode.On2;
                            break;

                        case "off":
                        default:
                            this.currentISMode = (int)MaskInfo.ISMode.Off;
                            break;
                    }
                }
            }
            else {
                this.currentISMode = (int)MaskInfo.ISMode.Off;
                // Without pan/tilt control, the fixed values are set only on the first call. Later
                // calls change only the IS mode.
                if (this.isFirstCameraInfoLoading) {
                    this.currentPan = 0;
                    this.currentPanLimitMax = 0;
                    this.currentPanLimitMin = 0;
                    this.currentTilt = 0;
                    this.currentTiltLimitMax = 0;
                    this.currentTiltLimitMin = 0;
                    this.currentZoom = MaskInfo.ZOOM_POSOTION_VALUE;
                    this.currentZoomLimitMax = MaskInfo.ZOOM_POSOTION_VALUE;
                    this.currentZoomLimitMin = MaskInfo.ZOOM_POSOTION_VALUE;
                    this.isFirstCameraInfoLoading = false;
                }
            }
        }
        public void VideoImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize) {
            Control_CommonControl_Video.VideoImageCompleted(
                serialNumber,
                jpegImageData,
                jpegDataSize);
        }
        public void OverlayMaskPreviewFrame(MaskInfo info) {
            // Falls back to the default rectangle and base size when the mask is null or empty.
            Rect tempRect = new Rect(MaskInfo.Default.MaskLocation, MaskInfo.Default.MaskSize);
            Size tempBaseSize = MaskInfo.Default.BaseImageSize;

            if (info != null && !info.IsEmpty) {
                tempRect = new Rect(info.Left, info.Top, info.Width, info.Height);
                tempBaseSize = info.BaseImageSize;
            }
            // Scales from the base image size to the control size, rounding up. Example: base
            // width 960, control width 640 and left 100 give ceil(66.67) = 67.
            if (Width != tempBaseSize.Width) {
                tempRect.X = Math.Ceiling(tempRect.X * Width / tempBaseSize.Width);
                tempRect.Width = Math.Ceiling(tempRect.Width * Width / tempBaseSize.Width);
            }
            if (Height != tempBaseSize.Height) {
                tempRect.Y = Math.Ceiling(tempRect.Y * Height / tempBaseSize.Height);
                tempRect.Height = Math.Ceiling(tempRect.Height * Height / tempBaseSize.Height);
            }
            Control_UserControl_PreviewFrame.RectValue = tempRect;
            Control_UserControl_PreviewFrame.MovableRegion = new Rect(0, 0, this.Width, this.Height);
        }

        public void SetPreviewFrameColor(System.Windows.Media.Color color) {
            this.Control_UserControl_PreviewFrame.BorderBrush = new System.Windows.Media.SolidColorBrush(color);
            }

        /// <summary>
        /// Reverses OverlayMaskPreviewFrame by converting the frame from control coordinates to the
        /// HD540 size. A width or height below one pixel is flagged in errItem, which callers check
        /// before using info.
        /// </summary>
        public void TakeInMaskPreviewFrame(out MaskInfo info, out MaskInfo.ItemFlag errItem) {
            info = new MaskInfo();
            errItem = MaskInfo.ItemFlag.None;
            Size currentSize = MaskInfo.ConvertImageSizeTypeToSize(MaskInfo.ImageSizeType.HD540);
            Rect maskFrameRect = Control_UserControl_PreviewFrame.RectValue;

            if (Width != currentSize.Width) {
                // Each coordinate is first rounded with (int)(v + 0.5f) and then scaled. Example:
                // with Width 640 and a target width of 960, X 66.6 becomes 67 and then 100.5,
                // which Math.Round below turns into 100 because it rounds halves to even.
                maskFrameRect.X = (int)(maskFrameRect.X + 0.5f) * currentSize.Width / Width;
                maskFrameRect.Width = (int)(maskFrameRect.Width + 0.5f) * currentSize.Width / Width;
            }
            if (Height != currentSize.Height) {
                maskFrameRect.Y = (int)(maskFrameRect.Y + 0.5f) * currentSize.Height / Height;
                maskFrameRect.Height = (int)(maskFrameRect.Height + 0.5f) * currentSize.Height / Height;
            }
            info.Left = (int)Math.Round(maskFrameRect.Left);
            info.Top = (int)Math.Round(maskFrameRect.Top);
            // Width and height come from the rounded right and bottom edges, so Left + Width
            // matches the rounded right edge.
            info.Width = (int)Math.Round(maskFrameRect.Right) - info.Left;
            info.Height = (int)Math.Round(maskFrameRect.Bottom) - info.Top;
            if (info.Width < 1) {
                errItem |= MaskInfo.ItemFlag.Width;
            }
            if (info.Height < 1) {
                errItem |= MaskInfo.ItemFlag.Height;
            }
        }
        /// <summary>
        /// Raises the event only when someone listens, and drops a drag whose mask is under one
        /// pixel wide or high.
        /// </summary>
        public void Control_UserControl_PreviewFrame_DragMoveCompleted() {
            if (this.PreviewFrameMoved != null) {
                MaskInfo info;
                MaskInfo.ItemFlag errItem;

                this.TakeInMaskPreviewFrame(out info, out errItem);
                if (errItem != MaskInfo.ItemFlag.None) {
                    return;
                }
                this.PreviewFrameMoved(info,
                                    MaskInfo.ItemFlag.Left |
                                    MaskInfo.ItemFlag.Top |
                                    MaskInfo.ItemFlag.Width |
                                    MaskInfo.ItemFlag.Height);
            }
        }
        /// <summary>
        /// Only Ctrl keys are handled. If the screen is unlocked, pressing Ctrl enables click
        /// operation, which hides the preview frame; under a lock, visibility is left as it is.
        /// </summary>
        public void OnKeyDown(object sender, KeyEventArgs e) {
            if ((e.Key != System.Windows.Input.Key.RightCtrl) && 
                (e.Key != System.Windows.Input.Key.LeftCtrl)) {
                return;
            }
            this.isPushingCtrlKey = true;
            Control_CommonControl_Video.OnKeyDown(sender, e);
            if (!this.isScreenLock) {
                this.SetClickOperateEnable(true);
            }
        }        
        /// <summary>
        /// Releasing Ctrl shows the frame again unless the screen is locked.
        /// </summary>
        public void OnKeyUp(object sender, KeyEventArgs e) {
            if ((e.Key != Key.RightCtrl) && 
                (e.Key != Key.LeftCtrl)) {
                return;
            }
            this.isPushingCtrlKey = false;
            Control_CommonControl_Video.OnKeyUp(sender, e);
            if (!this.isScreenLock) {
                this.SetClickOperateEnable(false);
            }
        }
        public void OnGotKeyboardFocus(object sender, RoutedEventArgs e) {
            // The cursor is sampled before forwarding so that a change by the video control can be
            // seen. A cross cursor is taken to mean click operation, which hides the frame.
            Cursor tempCursor = Control_CommonControl_Video.Cursor;

            Control_CommonControl_Video.OnGotKeyboardFocus(sender, e);
            if (Control_CommonControl_Video.Cursor != tempCursor) {
                if (Control_CommonControl_Video.Cursor == System.Windows.Input.Cursors.Cross) {
                    this.SetClickOperateEnable(true);
                }
                else {
                    this.SetClickOperateEnable(false);
                }
            }
        }
        /// <summary>
        /// The frame stays hidden while either the lock or a held Ctrl key calls for click
        /// operation.
        /// </summary>
        public void ScreenLock(bool isLock) {
            this.isScreenLock = isLock;
            Control_CommonControl_Video.ScreenLock(isLock);
            if (isLock || this.isPushingCtrlKey) {
                this.SetClickOperateEnable(true);
            }
            else {
                this.SetClickOperateEnable(false);
            }
        }
        /// <summary>
        /// Click operation and the preview frame exclude each other: enabling click operation hides
        /// the frame.
        /// </summary>
        public void SetClickOperateEnable(bool isEnable) {
            SetPreviewFrameVisibility(!isEnable);
        }
        public void SetPreviewFrameVisibility(bool isVisible) {
            Control_UserControl_PreviewFrame.Visibility = isVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        public void ScreenResize(int width, int height) {
            // The old size and frame are captured before Width and Height change, because the new
            // frame is scaled by the ratio of new to old, rounding up. For example, going from 640
            // to 1280 moves a left edge of 67 to 134.
            Size OldSize = new Size(Width, Height);
            Rect OldPreviewFrameRect = Control_UserControl_PreviewFrame.RectValue;
            Width = width;
            Height = height;
            double X = Math.Ceiling(OldPreviewFrameRect.Left * Width / OldSize.Width);
            double Y = Math.Ceiling(OldPreviewFrameRect.Top * Height / OldSize.Height);
            double FrameWidth = Math.Ceiling(OldPreviewFrameRect.Width * this.Width / OldSize.Width);
            double FrameHeight = Math.Ceiling(OldPreviewFrameRect.Height * this.Height / OldSize.Height);

            Control_UserControl_PreviewFrame.RectValue = new Rect(X, Y, FrameWidth, FrameHeight);
            Control_UserControl_PreviewFrame.MovableRegion = new Rect(0, 0, width, height);
            Control_CommonControl_Video.ScreenResize(width, height);
        }
        public void CurrentControlRightUpdated(bool? isControl) {
            // A null value keeps the last known control right.
            if (isControl.HasValue) {
                this.currentControlRight = isControl.Value;
            }
        }
        /// <summary>
        /// Carries the mask rectangle in HD540 coordinates and the flags naming which fields
        /// changed.
        /// </summary>
        public delegate void MovePreviewFrameCompleted(MaskInfo info, MaskInfo.ItemFlag item);
        private delegate void OverlayMaskPreviewFrameDelegate(MaskInfo info);
    }
}
