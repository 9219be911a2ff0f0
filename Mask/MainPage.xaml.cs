using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork.WVHttp.VideoImage;

namespace Selnevel.AdminTool.Mask
{
    /// <summary>
    /// Mask tool main page: live video with the mask frame, the masks on the panorama, their settings
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Video size of the session (the mask frames are in pixels of this size)
        /// </summary>
        private const int VIDEO_WIDTH = 960;
        /// <summary>
        /// The mask frames are in pixels of this 960 x 540 video, whatever the display size.
        /// </summary>
        private const int VIDEO_HEIGHT = 540;

        /// <summary>
        /// Camera information keys of the camera position
        /// </summary>
        private static readonly string[] CAMERA_POSITION_KEYS = { "c.1.pan", "c.1.tilt", "c.1.zoom" };

        /// <summary>
        /// The masks as the panorama holds them (kept by its MaskInfoUpdated event)
        /// </summary>
        private MaskInfo[] masks = new MaskInfo[MaskSettingItems.MASK_COUNT];

        /// <summary>
        /// Mask colour
        /// </summary>
        private MaskInfo.ColorType maskColor = MaskInfo.DefaultColor;

        /// <summary>
        /// Whether the camera can pan and tilt
        /// </summary>
        private bool isControlablePT = true;

        /// <summary>
        /// Current camera position (0.01 degree)
        /// </summary>
        private int currentPan = int.MinValue;
        /// <summary>
        /// int.MinValue marks a position not yet received.
        /// </summary>
        private int currentTilt = int.MinValue;
        private int currentZoom = int.MinValue;

        /// <summary>
        /// True until the first camera information has opened the admin settings
        /// </summary>
        private bool isFirstCameraInformation = true;

        /// <summary>
        /// Camera move waiting for the control right
        /// </summary>
        private ControlCameraParameter cameraMove;

        /// <summary>
        /// A network error has been reported
        /// </summary>
        private bool isOccurredNetworkError = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets whether the camera can pan and tilt
        /// </summary>
        /// <param name="isControlablePT">true for a pan/tilt camera</param>
        public void SetControlablePT(bool isControlablePT)
        {
            this.isControlablePT = isControlablePT;
            this.Control_UserControl_MaskVideo.CurrentControlablePT = isControlablePT;
            this.Control_UserControl_Panorama.SetControlablePT(isControlablePT);
        }

        #region Start

        /// <summary>
        /// Page loaded: wires the controls and the managers, and opens the camera session
        /// </summary>
        private void Page_Title_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the page re-enters the visual tree. Unhooking
            // ensures the handlers and the session are set up once.
            this.Loaded -= this.Page_Title_Main_Loaded;

            App app = (App)Application.Current;
            WVHttpManager wvHttpMan = app.WVHttpMan;
            AdminSetManager adminSetMan = app.AdminSetMan;

            // Controls
            this.Control_UserControl_Panorama.MaskInfoUpdated += this.Panorama_MaskInfoUpdated;
            this.Control_UserControl_Panorama.MaskSelected += this.Panorama_MaskSelected;
            this.Control_UserControl_Panorama.StartMaskSelectionByUser += this.Panorama_StartMaskSelectionByUser;
            this.Control_UserControl_Panorama.MaskDragMoved += this.Panorama_MaskDragMoved;
            this.Control_UserControl_Panorama.MaskDragLeft += this.Panorama_MaskDragLeft;
            this.Control_UserControl_MaskVideo.PreviewFrameMoved += this.MaskVideo_PreviewFrameMoved;
            this.Control_CommonControl_Camera.MoveCamera += this.MoveCamera;
            this.PreviewKeyDown += this.Control_UserControl_MaskVideo.OnKeyDown;
            this.PreviewKeyUp += this.Control_UserControl_MaskVideo.OnKeyUp;
            this.GotKeyboardFocus += this.Control_UserControl_MaskVideo.OnGotKeyboardFocus;
            this.Control_UserControl_MaskVideo.Control_CommonControl_Video.GetLastCameraInformationArray += wvHttpMan.GetLastCameraInformationArray;
            this.Control_UserControl_MaskVideo.Control_CommonControl_Video.ControlCamera += wvHttpMan.ControlCamera;
            // These are the same keys as CAMERA_POSITION_KEYS.
            this.Control_UserControl_MaskVideo.Control_CommonControl_Video.PositionKeys = new string[] { "c.1.pan", "c.1.tilt", "c.1.zoom" };

            // Admin settings
            adminSetMan.OpenCompleted += this.AdminSetOpenCompleted;
            adminSetMan.GetCompleted += this.AdminGetCompleted;
            adminSetMan.SetCompleted += this.AdminSetCompleted;
            adminSetMan.SaveCompleted += this.AdminSaveCompleted;
            adminSetMan.Except += this.AdminException;
            adminSetMan.OpenExcept += this.AdminException;

            // Session, video, camera information, control right
            wvHttpMan.OpenCameraServerCompleted += this.OpenCameraServerCompleted;
            wvHttpMan.ControlSessionExcept += this.NetworkExcept;
            wvHttpMan.GetVideoImageCompletedPassedByPointer += this.GetImageCompleted;
            wvHttpMan.GetVideoImageExcept += this.NetworkExcept;
            wvHttpMan.GetCameraInformationStreamCompleted += this.Control_UserControl_Panorama.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += this.Control_UserControl_MaskVideo.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += this.Control_UserControl_MaskVideo.Control_CommonControl_Video.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += this.Control_CommonControl_Camera.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += this.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamExcept += this.NetworkExcept;
            wvHttpMan.ClaimCameraControlRightCompleted += this.ClaimControlRightCompleted;
            wvHttpMan.ControlRightExcept += this.ControlRightExcept;
            wvHttpMan.ControlCameraExcept += this.ControlCameraExcept;

            // The frame is moved and resized by dragging; placed on the video before the video takes the display size
            this.Control_UserControl_MaskVideo.Control_UserControl_PreviewFrame.IsDraggable = true;
            this.Control_UserControl_MaskVideo.OverlayMaskPreviewFrame(null);
            this.Control_UserControl_MaskVideo.ScreenResize((int)app.DisplayImageSize.Width, (int)app.DisplayImageSize.Height);

            wvHttpMan.OpenCameraServer(new ControlSessionParameter()
            {
                VidType = new VideoType() { Width = VIDEO_WIDTH, Height = VIDEO_HEIGHT }
            });
        }

        /// <summary>
        /// Session opened: starts the camera information and the video
        /// </summary>
        private void OpenCameraServerCompleted()
        {
            WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
            wvHttpMan.StartGetCameraInformation(null, CameraInformation.CameraInformationType.AdminControl, 30);
            wvHttpMan.GetVideoImage(new VideoImageParameter());
        }

        /// <summary>
        /// Camera information: keeps the camera position; the first one opens the admin settings
        /// </summary>
        /// <param name="cameraInfo">camera information</param>
        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            if (this.isControlablePT)
            {
                CameraInformation.CameraOperator[] operators;
                object[] values = cameraInfo.GetLastCameraInformationArray(CAMERA_POSITION_KEYS, new Type[] { typeof(int), typeof(int), typeof(int) }, out operators);
                // A null value keeps the previous position. int.MinValue remains until the first
                // value arrives.
                this.currentPan = (values[0] != null) ? (int)values[0] : this.currentPan;
                this.currentTilt = (values[1] != null) ? (int)values[1] : this.currentTilt;
                this.currentZoom = (values[2] != null) ? (int)values[2] : this.currentZoom;
            }
            else
            {
                // A camera without pan/tilt gets a fixed position (0, 0, ZOOM_POSOTION_VALUE), so
                // its masks are all at one position.
                this.currentPan = 0;
                this.currentTilt = 0;
                this.currentZoom = MaskInfo.ZOOM_POSOTION_VALUE;
            }

            // The flag is cleared before the open, so later camera information never opens the
            // settings again. The settings load only after a camera position is known.
            if (this.isFirstCameraInformation)
            {
                this.isFirstCameraInformation = false;
                // Invoke blocks until the open has been issued on the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ((App)Application.Current).AdminSetMan.Open();
                }));
            }
        }

        /// <summary>
        /// Video image: shows it and asks for the next one
        /// </summary>
        private void GetImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            // With no image data nothing is shown, but the next image is still asked for.
            if (jpegImageData != IntPtr.Zero)
            {
                this.Control_UserControl_MaskVideo.VideoImageCompleted(serialNumber, jpegImageData, jpegDataSize);
            }

            // Each image asks for the next, so only one request is open at a time. Shutdown paths
            // null the manager, which ends the chain.
            if ((Application.Current != null) && (((App)Application.Current).WVHttpMan != null))
            {
                ((App)Application.Current).WVHttpMan.GetVideoImage(new VideoImageParameter());
            }
        }

        #endregion

        #region Admin settings

        /// <summary>
        /// Admin settings opened: loads the masks
        /// </summary>
        /// <param name="code">result code</param>
        private void AdminSetOpenCompleted(AdminSetManager.Code code)
        {
            App app = (App)Application.Current;
            switch (code)
            {
                case AdminSetManager.Code.OK:
                    app.AdminSetMan.Get(new string[] { MaskSettingItems.COLOR_ITEM });
                    break;
                case AdminSetManager.Code.Confilict:
                    // The answer defaults to No. Invoke is synchronous, so the answer is set
                    // before it is read below.
                    MessageBoxResult result = MessageBoxResult.No;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        result = MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Information_AdminConflict, null);
                    }));
                    if (result == MessageBoxResult.Yes)
                    {
                        // Take over: open again after closing
                        app.AdminSetMan.CloseCompleted += this.AdminSetCloseCompleted;
                        app.AdminSetMan.Close();
                    }
                    else
                    {
                        app.AdminSetMan = null;
                        app.ApplicationShutdown();
                    }
                    break;
                case AdminSetManager.Code.AdminAuthError:
                    app.ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_CameraAuthentication);
                    break;
                default:
                    this.AdminException(code);
                    break;
            }
        }

        /// <summary>
        /// Admin settings closed to take them over: opens them again
        /// </summary>
        /// <param name="code">result code</param>
        private void AdminSetCloseCompleted(AdminSetManager.Code code)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            adminSetMan.CloseCompleted -= this.AdminSetCloseCompleted;
            if (code == AdminSetManager.Code.OK)
            {
                adminSetMan.Open();
            }
            else
            {
                this.AdminException(code);
            }
        }

        /// <summary>
        /// Items got: the colour, then the masks, are handed to the panorama
        /// </summary>
        /// <param name="code">result code</param>
        /// <param name="items">items</param>
        /// <param name="values">values</param>
        private void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            App app = (App)Application.Current;
            if (code != AdminSetManager.Code.OK)
            {
                // An authentication error here, after a successful open, is reported as a changed
                // password.
                app.ShowMessageAndShutdown(code == AdminSetManager.Code.AdminAuthError ?
                    MaskMessageBox.MessageCode.Warning_PasswordChanged : MaskMessageBox.MessageCode.Error_LoadSettings);
                return;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Control_UserControl_Panorama.AdminGetCompleted(code, items, values);
                // The colour reply and the mask reply both arrive here; items[0] tells them apart.
                // The colour reply chains the mask request, so a load or reload always fetches the
                // colour first and then the masks.
                if (items[0] == MaskSettingItems.COLOR_ITEM)
                {
                    // maskColor is assigned before SelectedIndex. The SelectionChanged this raises
                    // then finds the same colour and returns, so loading does not mark the
                    // settings unsaved.
                    this.maskColor = (MaskInfo.ColorType)int.Parse(values[0]);
                    this.Control_ComboBox_Color.SelectedIndex = (int)this.maskColor;
                    this.Control_UserControl_MaskVideo.SetPreviewFrameColor(MaskInfo.ConvertColorTypeToColor(this.maskColor));
                    app.AdminSetMan.Get(MaskSettingItems.MASK_ITEMS);
                }
                else
                {
                    // Only the mask reply re-enables the page, which Reload and Save disabled.
                    app.IsSavedSetting = true;
                    this.Control_StackPanel_Main.IsEnabled = true;
                    // Show the selected mask as loaded
                    this.Control_UserControl_Panorama.Select = this.Control_UserControl_Panorama.Select;
                }
            }));
        }

        /// <summary>
        /// Masks set: saves them
        /// </summary>
        private void AdminSetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // A successful set is always followed by a save. A failure shuts the tool down through
            // AdminException.
            if (code == AdminSetManager.Code.OK)
            {
                ((App)Application.Current).AdminSetMan.Save();
            }
            else
            {
                this.AdminException(code);
            }
        }

        /// <summary>
        /// Masks saved
        /// </summary>
        /// <param name="code">result code</param>
        private void AdminSaveCompleted(AdminSetManager.Code code)
        {
            if (code != AdminSetManager.Code.OK)
            {
                this.AdminException(code);
                return;
            }

            App app = (App)Application.Current;
            app.IsSavedSetting = true;
            app.IsSavedSettingOnce = true;
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Control_StackPanel_Main.IsEnabled = true;
                MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Warning_PrivacyMask, null);
            }));
        }

        /// <summary>
        /// Admin setting error: shows it and closes
        /// </summary>
        /// <param name="code">result code</param>
        private void AdminException(AdminSetManager.Code code)
        {
            App app = (App)Application.Current;
            if (app == null)
            {
                return;
            }

            switch (code)
            {
                case AdminSetManager.Code.Confilict:
                    app.AdminSetMan = null;
                    app.ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_Conflict);
                    break;
                case AdminSetManager.Code.AdminAuthError:
                    app.AdminSetMan = null;
                    app.WVHttpMan = null;
                    app.ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_PasswordChanged);
                    break;
                case AdminSetManager.Code.WrongSpec:
                    app.ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;
                default:
                    app.ShowMessageAndShutdown(MaskMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        #endregion

        #region Masks

        /// <summary>
        /// A mask of the panorama was updated: keeps it as the panorama does (SetMaskInfo)
        /// </summary>
        private void Panorama_MaskInfoUpdated(MaskInfo info, int maskNum, MaskInfo.ItemFlag setItem)
        {
            // A negative mask number is stored as mask 0.
            maskNum = Math.Max(maskNum, 0);
            if (info == null)
            {
                this.masks[maskNum] = null;
                return;
            }
            if (this.masks[maskNum] == null)
            {
                this.masks[maskNum] = new MaskInfo();
            }
            // A None update of a stored non-empty mask is taken as clearing it. The location items
            // are then copied from an empty MaskInfo, as the Delete button's SetMask with
            // ItemFlag.None does.
            if (!this.masks[maskNum].IsEmpty && setItem == MaskInfo.ItemFlag.None)
            {
                info = new MaskInfo();
                setItem = MaskInfo.ItemFlag.LocationItems;
            }
            this.masks[maskNum].SetInfo(info, setItem, this.isControlablePT);
        }

        /// <summary>
        /// A mask was selected (null: none): shows its frame on the video and turns the camera to it
        /// </summary>
        /// <param name="info">the selected mask</param>
        private void Panorama_MaskSelected(MaskInfo info)
        {
            // A null or empty mask counts as no selection.
            bool isSelected = (info != null && !info.IsEmpty);
            this.Control_Button_Delete.IsEnabled = isSelected;
            this.Control_CheckBox_Apply.IsEnabled = isSelected;
            this.Control_CheckBox_Apply.IsChecked = isSelected && info.IsApply;
            this.Control_UserControl_MaskVideo.OverlayMaskPreviewFrame(info);
            // A camera without pan/tilt is never moved.
            if (isSelected && this.isControlablePT)
            {
                this.MoveCamera(info.Pan, info.Tilt, info.Zoom);
            }
        }

        /// <summary>
        /// The user is selecting another mask: asks whether to go on without saving
        /// </summary>
        private void Panorama_StartMaskSelectionByUser()
        {
            App app = (App)Application.Current;
            if (!app.IsSavedSetting &&
                MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Information_SelectWithoutSavingAndCancel, null) != MessageBoxResult.Yes)
            {
                // The panorama raised this event, and the exception is how the refusal reaches it
                // to cancel the selection.
                throw new UserCancelException();
            }
        }

        /// <summary>
        /// The frame was moved or resized on the video: sets it to the selected mask at the camera position
        /// </summary>
        private void MaskVideo_PreviewFrameMoved(MaskInfo info, MaskInfo.ItemFlag item)
        {
            int select = this.Control_UserControl_Panorama.Select;
            if (select < 0)
            {
                // No mask selected: the frame is the one of the next added mask
                return;
            }
            // The frame is in video pixels at the current camera position. The pan, tilt and zoom
            // flags make the panorama store that position as well.
            info.Pan = this.currentPan;
            info.Tilt = this.currentTilt;
            info.Zoom = this.currentZoom;
            this.Control_UserControl_Panorama.SetMask(info, select, item | MaskInfo.ItemFlag.Pan | MaskInfo.ItemFlag.Tilt | MaskInfo.ItemFlag.Zoom);
            ((App)Application.Current).IsSavedSetting = false;
        }

        /// <summary>
        /// A mask is dragged on the panorama
        /// </summary>
        private void Panorama_MaskDragMoved(MaskInfo info, MaskInfo.ItemFlag setItem)
        {
            ((App)Application.Current).IsSavedSetting = false;
        }

        /// <summary>
        /// A mask was dropped on the panorama: turns the camera to it
        /// </summary>
        private void Panorama_MaskDragLeft()
        {
            // The dropped mask is the selected one. With no selection, mask 0 is used.
            MaskInfo info = this.masks[Math.Max(this.Control_UserControl_Panorama.Select, 0)];
            this.MoveCamera(info.Pan, info.Tilt, info.Zoom);
        }

        /// <summary>
        /// Add: a mask of the frame on the video (the default frame while a mask is selected) at the camera position
        /// </summary>
        private void Control_Button_Add_Click(object sender, RoutedEventArgs e)
        {
            MaskInfo info;
            MaskInfo.ItemFlag errItem;
            this.Control_UserControl_MaskVideo.TakeInMaskPreviewFrame(out info, out errItem);
            // The frame is still taken in for its error flag. While a mask is selected, the frame
            // on the video belongs to that mask.
            if (this.Control_UserControl_Panorama.Select >= 0)
            {
                // The frame is the selected mask's own: the new mask starts from the default frame
                info = MaskInfo.Default;
            }
            info.IsApply = true;
            info.Pan = this.currentPan;
            info.Tilt = this.currentTilt;
            info.Zoom = this.currentZoom;
            // An invalid frame, an empty mask or a full mask list adds nothing and gives no
            // message.
            if (errItem != MaskInfo.ItemFlag.None || info.IsEmpty || this.Control_UserControl_Panorama.VisibleMaskCount >= MaskSettingItems.MASK_COUNT)
            {
                return;
            }
            // -1 compares against every stored mask.
            if (this.HasSameMask(info, -1))
            {
                MaskMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, MaskMessageBox.MessageCode.Warning_AddMaskBySameParameter, null);
                return;
            }
            this.Control_UserControl_Panorama.AddMaskRectangle(info);
            ((App)Application.Current).IsSavedSetting = false;
        }

        /// <summary>
        /// Delete: removes the selected mask after confirmation
        /// </summary>
        private void Control_Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            int select = this.Control_UserControl_Panorama.Select;
            if (select < 0 ||
                MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Information_ConfirmDelete, null) != MessageBoxResult.Yes)
            {
                return;
            }
            this.Control_UserControl_Panorama.SetMask(new MaskInfo(), select, MaskInfo.ItemFlag.None);
            app.IsSavedSetting = false;
        }

        /// <summary>
        /// Apply: shows or hides the selected mask on the camera's video
        /// </summary>
        private void Control_CheckBox_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (this.Control_UserControl_Panorama.Select >= 0)
            {
                this.Control_UserControl_Panorama.SetMaskApply(this.Control_CheckBox_Apply.IsChecked == true);
                ((App)Application.Current).IsSavedSetting = false;
            }
        }

        /// <summary>
        /// Colour: the colour of all masks
        /// </summary>
        private void Control_ComboBox_Color_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The colour index equals the combo box index.
            MaskInfo.ColorType color = (MaskInfo.ColorType)this.Control_ComboBox_Color.SelectedIndex;
            // The index is cast before the check, but the cast value is used only when the index
            // is not negative.
            if (this.Control_ComboBox_Color.SelectedIndex < 0 || color == this.maskColor)
            {
                return;
            }
            this.maskColor = color;
            this.Control_UserControl_Panorama.SetMaskColor(color);
            this.Control_UserControl_MaskVideo.SetPreviewFrameColor(MaskInfo.ConvertColorTypeToColor(color));
            ((App)Application.Current).IsSavedSetting = false;
        }

        /// <summary>
        /// Reload: loads the masks from the camera again, after confirmation if they are not saved
        /// </summary>
        private void Control_Button_Reload_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (!app.IsSavedSetting &&
                MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Information_ReloadWithoutSavingAndCancel, null) != MessageBoxResult.Yes)
            {
                return;
            }
            // The page stays disabled until the mask reply of the reload arrives.
            this.Control_StackPanel_Main.IsEnabled = false;
            app.AdminSetMan.Get(new string[] { MaskSettingItems.COLOR_ITEM });
        }

        /// <summary>
        /// Save: sets the masks (degrees from the frames) and the colour to the camera, and saves them
        /// </summary>
        private void Control_Button_Save_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            for (int mask = 0; mask < this.masks.Length; mask++)
            {
                // Duplicates are refused before any value is built, so nothing is sent to the
                // camera.
                if (this.masks[mask] != null && !this.masks[mask].IsEmpty && this.HasSameMask(this.masks[mask], mask))
                {
                    MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Warning_AddMaskBySameParameter, null);
                    return;
                }
            }
            string[] items;
            string[] values;
            // The result is the index of the first invalid mask, or negative if all are valid. The
            // message shows it counting from 1.
            int invalidMask = MaskSettingItems.GetSetValues(this.masks, this.maskColor, this.Control_UserControl_MaskVideo.CurrentISMode, out items, out values);
            if (invalidMask >= 0)
            {
                MaskMessageBox.ShowMessage(app.MsgBoxEx, MaskMessageBox.MessageCode.Warning_InvalidSettings,
                    string.Format("Mask {0}: {1}", invalidMask + 1, this.FindResource("Other_OverVideoCtrlStatusMessage")));
                return;
            }
            // The page stays disabled until the save completes. A failure shuts the tool down.
            this.Control_StackPanel_Main.IsEnabled = false;
            app.AdminSetMan.Set(items, values);
        }

        /// <summary>
        /// Whether a mask other than the one numbered except has the same frame at the same camera position
        /// </summary>
        /// <param name="info">the mask</param>
        /// <param name="except">the number of the mask itself, or -1</param>
        private bool HasSameMask(MaskInfo info, int except)
        {
            for (int mask = 0; mask < this.masks.Length; mask++)
            {
                if (mask != except && this.masks[mask] != null && !this.masks[mask].IsEmpty &&
                    this.masks[mask].Equals(info, MaskInfo.ItemFlag.LocationItems))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Camera control

        /// <summary>
        /// Turns the camera (0.01 degree) once the control right is got
        /// </summary>
        private void MoveCamera(int pan, int tilt, int zoom)
        {
            // Only the latest request is kept. A move asked for while the control right is pending
            // replaces the earlier one.
            this.cameraMove = new ControlCameraParameter()
            {
                Pan = pan.ToString(),
                Tilt = tilt.ToString(),
                Zoom = zoom.ToString()
            };
            ((App)Application.Current).WVHttpMan.ClaimCameraControlRightForFixCamera();
        }

        /// <summary>
        /// Control right answer: turns the camera, or (refused) tells it and puts a dragged mask back
        /// </summary>
        /// <param name="responseValue">answer of the camera</param>
        private void ClaimControlRightCompleted(string responseValue)
        {
            this.Control_UserControl_Panorama.ClaimControlRightCompleted(responseValue);
            // The pending move is taken and cleared before the answer is checked, so a refused
            // claim drops it rather than replaying it on a later grant.
            ControlCameraParameter move = this.cameraMove;
            this.cameraMove = null;
            // An answer without "enabled" counts as refused.
            if (!responseValue.Contains("enabled"))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MaskMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, MaskMessageBox.MessageCode.Warning_CanNotGetCameraControlRight, null);
                }));
            }
            else if (move != null)
            {
                ((App)Application.Current).WVHttpMan.ControlCamera(false, move);
            }
        }

        /// <summary>
        /// Control right error
        /// </summary>
        private void ControlRightExcept(Exception exception)
        {
            this.Control_UserControl_Panorama.ControlRightExcept(exception);
            this.CameraOperationExcept(exception, MaskMessageBox.MessageCode.Warning_CanNotGetCameraControlRight);
        }

        /// <summary>
        /// Camera control error
        /// </summary>
        private void ControlCameraExcept(Exception exception)
        {
            this.CameraOperationExcept(exception, MaskMessageBox.MessageCode.Error_OperateCamera);
        }

        /// <summary>
        /// Camera operation error: closes on an authentication error, else tells it
        /// </summary>
        private void CameraOperationExcept(Exception exception, MaskMessageBox.MessageCode msgCode)
        {
            App app = (App)Application.Current;
            WebException webExc = exception as WebException;
            HttpWebResponse res = (webExc != null) ? webExc.Response as HttpWebResponse : null;
            // Rejected credentials (401 or 407) are taken as a changed password. The managers are
            // dropped before the shutdown.
            if (res != null && (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
            {
                app.AdminSetMan = null;
                app.WVHttpMan = null;
                app.ShowMessageAndShutdown(MaskMessageBox.MessageCode.Warning_PasswordChanged);
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                MaskMessageBox.ShowMessage(app.MsgBoxEx, msgCode, null);
            }));
        }

        /// <summary>
        /// Session, video or camera information error: shows it and closes
        /// </summary>
        /// <param name="exception">the error</param>
        private void NetworkExcept(Exception exception)
        {
            // Only the first error is reported, because one failure can arrive through several
            // streams. Errors during a disconnect are not reported.
            if (Application.Current == null || ((App)Application.Current).IsDisconnecting || this.isOccurredNetworkError)
            {
                return;
            }
            this.isOccurredNetworkError = true;

            // Any status not matched below keeps the connection error.
            MaskMessageBox.MessageCode msgCode = MaskMessageBox.MessageCode.Error_Connection;
            WebException webExc = exception as WebException;
            HttpWebResponse res = (webExc != null) ? webExc.Response as HttpWebResponse : null;
            if (res != null)
            {
                switch (res.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        msgCode = MaskMessageBox.MessageCode.Warning_CameraAuthentication;
                        break;
                    case HttpStatusCode.Forbidden:
                        msgCode = MaskMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                }
            }
            // 17 is the length of the prefix, so these are the three characters right after it.
            // This mapping runs after the HTTP status mapping and overrides it.
            if (webExc != null && webExc.Message.StartsWith("Livescope-Status:"))
            {
                switch (webExc.Message.Substring(17, 3))
                {
                    case "408":
                        msgCode = MaskMessageBox.MessageCode.Warning_Conflict;
                        break;
                    case "507":
                        msgCode = MaskMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                }
            }
            ((App)Application.Current).ShowMessageAndShutdown(msgCode);
        }

        #endregion
    }
}
