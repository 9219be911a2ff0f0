/*
 * Wires the page's camera, video and preset controls to the application's WVHttpManager and
 * AdminSetManager, then drives a chain of asynchronous callbacks. Opening the camera server with a
 * 1920x1080 whole-image session starts camera-information polling. The first camera information
 * opens the admin session, and the open result starts a run of Get requests that loads the preset
 * count, each preset, the home position and the preset tour before the canvas is enabled. Video
 * frames arrive in GetImageCompleted, which keeps one whole-field frame, switches the session to
 * crop mode and requests the next frame. Saving goes Set, then Save, then back into the controls,
 * and failures end in ShowMessageAndShutdown or, for some authentication errors, the login
 * control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.Threading;
using Selnevel.Common.Tools;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.NetWork.WVHttp.VideoImage;
using Selnevel.AdminTool.PresetFix.Control;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// Presetfix main page
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Registry key name for use Software Rendering.
        /// </summary>
        private const string REGISTRY_KEY_RENDERINGMODE = "RenderingMode";

        /// <summary>
        /// Whole image size
        /// </summary>
        private const int WHOLE_IMAGE_WIDTH  = 1920;
        /// <summary>
        /// 1920 by 1080 is the size requested when the whole-image session is opened or refreshed,
        /// and GetImageCompleted recognises a whole-field frame by finding these two values in its
        /// header bytes.
        /// </summary>
        private const int WHOLE_IMAGE_HEIGHT = 1080;

        /// <summary>
        /// Parameter for Preset Num
        /// </summary>
        private const string PRESET_NUM_PARAM = "ra04";

        /// <summary>
        /// Parameter for Preset Information
        /// </summary>
        private const string PRESET_INFO_PARAM = "ea00-{0},ea01-{0},ea02-{0},ea03-{0},ea04-{0},ea05-{0},ea06-{0}";

        /// <summary>
        /// Parameter for Home Position
        /// </summary>
        private const string HOME_POSITION_PARAM = "db11-{0},db12-{0},db13-{0}";

        /// <summary>
        /// Parameter for Preset Tour
        /// </summary>
        private const string PRESET_TOUR_PARAM = "ec10,ec11";

        /// <summary>
        /// ConnectionData
        /// </summary>
        private ConnectionData connectionDataForReconnect;
        /// <summary>
        /// Set by the first NetworkExcept call that gets past its guards; later calls see it and
        /// return at once, so a burst of failures from several requests leads to a single
        /// ShowMessageAndShutdown call. Nothing in this file resets it.
        /// </summary>
        private bool isOccurredNetworkError = false;

        /// <summary>
        /// Flag for controlling whether the image of the whole camera field is show in camera operation window.
        /// </summary>
        private bool doReceiveWholeImage = true;

        /// <summary>
        /// Flag whether session information in session start.
        /// </summary>
        private bool isSendStartSession;

        /// <summary>
        /// Preset setting first loaded
        /// </summary>
        private bool isPresetSettingsFirstLoaded = true;

        /// <summary>
        /// Preset or PresetTour
        /// </summary>
        private bool isSavedPresetSetting = true;

        /// <summary>
        /// Delegate for setting an image of the whole field of view
        /// </summary>
        private PresetFixSettingWholeImageControl.SetWholeImageDelegate SetWholeImage;

        /// <summary>
        /// PTZCrop information list
        /// </summary>
        private PresetFixCommon.PTZCropInfo[] presetList;

        /// <summary>
        /// Home Position
        /// </summary>
        private PresetFixCommon.HomeInfo homeInfo;

        /// <summary>
        /// Preset Tour Information
        /// </summary>
        private PresetFixTourInfo presetTourInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();

            // TextFormattingModeをIdealに設定する（Ziplusフォントをきれいに表示する）
            TextFormattingModeSetup.SetTextFormattingMode(this);

            // Set Operation mode of WPF rendering to Software
            object v = RegistryControlForVBAdminTools.ReadRegistryValue(REGISTRY_KEY_RENDERINGMODE);
            // Software rendering is chosen only when the registry value exists, is an Int32 equal
            // to 1, and the main window already exists, because the window handle is needed to
            // reach its composition target; any other value leaves the default rendering mode.
            if ((v != null) && (v is Int32) && ((int)v == 1) && (((App)Application.Current).MainWindow != null))
            {
                // HwndSource wraps the native handle of the application's main window so that its
                // HwndTarget can be reached.
                System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(((App)Application.Current).MainWindow).Handle);
                System.Windows.Interop.HwndTarget ht = source.CompositionTarget;
                // SoftwareOnly makes WPF draw this window without hardware acceleration.
                ht.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }
        }

        /// <summary>
        /// Initializing of the Page.
        /// Runs first, before any layout rules are applied to the page.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event information</param>
        private void Page_Main_Initialized(object sender, EventArgs e)
        {
            // On runtimes older than .NET 4.0, load the C runtime DLL.
            if (CLRInfo.GetRuntimeMajorVersion() < 4)
            {
                LoadCRuntimeDLL.LoadDLL();
            }
        }

        #region Camera Control

        /// <summary>
        /// Page Loaded event
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void Page_Title_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means the handler runs once per Loaded event; LoginWindowClosed also
            // calls this method directly with null arguments to redo all wiring, and there
            // removing an already absent handler is a no-op.
            this.Loaded -= new RoutedEventHandler(Page_Title_Main_Loaded);

            // Get Instances for WVHTTP / AdminSet manager.
            WVHttpManager wvHttpMan   = ((App)Application.Current).WVHttpMan;
            // Both managers are read from App on each call rather than kept in fields, which
            // matters because LoginWindowClosed replaces them with new instances before running
            // this method again.
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            // Add event handlers for controls.
            Control_UserControl_PresetFixSettingMasterCtrl.ReloadPresetSetting   += new PresetFixMasterControl.ReloadPresetSettingDelegate(ReloadPresetSetting);
            // The master control raises these three events when the user reloads or saves; they
            // start the admin Get and Set chains handled further down.
            Control_UserControl_PresetFixSettingMasterCtrl.SavePresetSetting     += new PresetFixMasterControl.SavePresetSettingDelegate(SavePresetSetting);
            Control_UserControl_PresetFixSettingMasterCtrl.SavePresetTourSetting += new PresetFixMasterControl.SavePresetTourSettingDelegate(SavePresetTourSetting);

            // Camera control
            Control_UserControl_CameraControl.ScreenLock   += new CameraControl.ScreenLockDelegate(Control_CommonControl_VideoCtrl.ScreenLock);
            // Key and focus events are caught on the page in the preview phase and forwarded to
            // the video control, so it sees key presses made anywhere within the page before child
            // controls handle them.
            this.PreviewKeyDown             += new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyDown);
            this.PreviewKeyUp               += new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyUp);
            this.GotKeyboardFocus           += new KeyboardFocusChangedEventHandler(Control_CommonControl_VideoCtrl.OnGotKeyboardFocus);
            Control_UserControl_CameraControl.ScreenResize += new CameraControl.ScreenResizeDelegate(Control_CommonControl_VideoCtrl.ScreenResize);
            // A resize from the camera control both resizes the video view and tells App the new
            // display image size, which this method reads again when it is rerun after a re-login.
            Control_UserControl_CameraControl.ScreenResize += new CameraControl.ScreenResizeDelegate(((App)Application.Current).ChangeDisplayImageSize);
            // Mouse-wheel input over the video area is routed to the camera control.
            Control_CommonControl_VideoCtrl.PreviewMouseWheel   += new MouseWheelEventHandler(Control_UserControl_CameraControl.OnPreviewMouseWheel);

            // Add event handler of WVHTTPManager.
            adminSetMan.OpenCompleted      += new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetOpenCompleted);
            // GetCompleted and SetCompleted carry the item names and values that the load and save
            // chains below match on.
            adminSetMan.GetCompleted       += new AdminSetManager.AdminGetSetCompletedDelegate(AdminGetCompleted);
            adminSetMan.SetCompleted       += new AdminSetManager.AdminGetSetCompletedDelegate(AdminSetCompleted);
            adminSetMan.SaveCompleted      += new AdminSetManager.AdminTransactionCompletedDelegate(AdminSaveCompleted);
            adminSetMan.Except             += new AdminSetManager.AdminTransactionCompletedDelegate(AdminException);
            // OpenExcept covers failures of the admin open itself and Except covers later
            // failures; AdminOpenException falls back to AdminException for every code other than
            // AdminAuthError.
            adminSetMan.OpenExcept         += new AdminSetManager.AdminTransactionCompletedDelegate(AdminOpenException);

            // A successful open of the camera server starts camera-information polling in
            // OpenCameraServerCompleted.
            wvHttpMan.OpenCameraServerCompleted   += OpenCameraServerCompleted;
            // Control-session failures go to OpenCameraServerExcept, which sends 401 and 407
            // responses back to the login control and everything else to NetworkExcept.
            wvHttpMan.ControlSessionExcept        += OpenCameraServerExcept;

            // Add event handler of HTTPManager for getting image.
            wvHttpMan.GetVideoImageCompletedPassedByPointer += GetImageCompleted;
            // Frame errors share NetworkExcept, so together with other network failures they
            // produce one message through the isOccurredNetworkError guard.
            wvHttpMan.GetVideoImageExcept += NetworkExcept;
            // SetWholeImage forwards the first whole-field JPEG bytes from GetImageCompleted to
            // the whole-image control.
            SetWholeImage += Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_WholeImageControl.SetWholeImage;

            // The master control's update-image request is handled by UpdateWholeImage, which
            // switches the session back to the full-size stream.
            Control_UserControl_PresetFixSettingMasterCtrl.UpdateWholeImage += new PresetFixMasterControl.UpdateWholeImageDelegate(UpdateWholeImage);

            // Add event handler of WVHTTPManager.
            wvHttpMan.GetCameraInformationStreamCompleted += Control_UserControl_CameraControl.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += Control_CommonControl_VideoCtrl.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += Control_UserControl_PresetFixSettingMasterCtrl.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_WholeImageControl.CameraInfomationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_PresetFixSettingCtrl.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamCompleted += Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_PresetFixTourSettingCtrl.CameraInformationCompleted;
            // Each camera-information update reaches every handler added here; this page's own
            // handler is added last and is the one that opens the admin session.
            wvHttpMan.GetCameraInformationStreamCompleted += this.CameraInformationCompleted;
            wvHttpMan.GetCameraInformationStreamExcept    += NetworkExcept;
            // These are delegate fields the controls call to pull the latest camera information
            // array from the manager on demand, instead of waiting for the next update.
            Control_UserControl_CameraControl.GetLastCameraInformationArray += wvHttpMan.GetLastCameraInformationArray;
            Control_CommonControl_VideoCtrl.GetLastCameraInformationArray   += wvHttpMan.GetLastCameraInformationArray;
            Control_UserControl_PresetFixSettingMasterCtrl.GetLastCameraInfomationArray += wvHttpMan.GetLastCameraInformationArray;

            // Add event handlers for camera controlling
            wvHttpMan.ClaimCameraControlRightCompleted     += Control_UserControl_CameraControl.ClaimControlRightCompleted;
            // Both the camera control and the master control are told when a claim for control
            // right completes, since either of them can issue the claim.
            wvHttpMan.ClaimCameraControlRightCompleted     += Control_UserControl_PresetFixSettingMasterCtrl.ClaimControlRightCompleted;
            // ControlRightExcept acts only on 401 and 407 responses to a claim; other failures are
            // ignored there.
            wvHttpMan.ControlRightExcept += ControlRightExcept;

            // The controls claim and yield camera control right by calling straight into the
            // manager through these delegates.
            Control_UserControl_CameraControl.ClaimControlRightForFix    += wvHttpMan.ClaimCameraControlRightForFixCamera;
            Control_UserControl_CameraControl.YieldControlRight          += wvHttpMan.YieldCameraControlRight;
            Control_UserControl_PresetFixSettingMasterCtrl.ClaimControlRight             += wvHttpMan.ClaimCameraControlRightForFixCamera;

            // Completed camera moves update both the camera control and the whole-image control.
            wvHttpMan.ControlCameraCompleted               += Control_UserControl_CameraControl.ControlCameraCompleted;
            wvHttpMan.ControlCameraCompleted               += Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_WholeImageControl.ControlCameraCompleted;
            // As with control right, ControlCameraExcept reacts only to authentication responses.
            wvHttpMan.ControlCameraExcept += ControlCameraExcept;

            // Three controls send camera commands through the same manager method.
            Control_UserControl_CameraControl.CtrlCamera                 += wvHttpMan.ControlCamera;
            Control_CommonControl_VideoCtrl.ControlCamera                   += wvHttpMan.ControlCamera;
            Control_UserControl_PresetFixSettingMasterCtrl.ControlCamera                += wvHttpMan.ControlCamera;
            // Failures of ChangeSession, used by the whole-image and crop switches, also end in
            // NetworkExcept.
            wvHttpMan.ChangeSessionExcept += NetworkExcept;

            // Initialize camera control width / height after window constructor.
            int viewWidth, viewHeight;
            // The cast truncates the App's display size, so a width of 640.7 becomes 640.
            viewWidth  = (int)((App)Application.Current).DisplayImageSize.Width;
            viewHeight = (int)((App)Application.Current).DisplayImageSize.Height;

            // The pan control's width and the tilt control's height follow the display image size,
            // and the video view is given the same size.
            Control_UserControl_CameraControl.PanCtrlWidth   = viewWidth;
            Control_UserControl_CameraControl.TiltCtrlHeight = viewHeight;
            Control_CommonControl_VideoCtrl.ScreenResize(viewWidth, viewHeight);

            // Open network connection with original image size.
            ControlSessionParameter ctrlPara = new ControlSessionParameter()
            {
                OpnType    = ControlSessionParameter.OpenType.AdminWhole,
                VidType    = new VideoType() { Width = WHOLE_IMAGE_WIDTH, Height = WHOLE_IMAGE_HEIGHT }
            };
            // Opening with OpenType.AdminWhole at 1920x1080 is the first step of the whole load
            // chain; nothing else in this method starts it.
            wvHttpMan.OpenCameraServer(ctrlPara);
        }

        /// <summary>
        /// Open Camera server completion notification
        /// </summary>
        private void OpenCameraServerCompleted()
        {
            // Start getting camera information
            ((App)Application.Current).WVHttpMan.StartGetCameraInformation(null, CameraInformation.CameraInformationType.AdminControl, 30);
        }

        /// <summary>
        /// Broadcast camera information
        /// </summary>
        /// <param name="cameraInfo">camera information</param>
        private void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // connectionDataForReconnect is non-null only after LoginWindowClosed built a new
            // connection; the first camera information on that connection calls SetConnectionData
            // on it and clears the field, so it is applied once.
            if (this.connectionDataForReconnect != null)
            {
                this.connectionDataForReconnect.SetConnectionData();
                // Camera information arrives repeatedly, so the admin open below is gated:
                // isSendStartSession becomes true as soon as any open result arrives, and
                // isPresetSettingsFirstLoaded becomes false when the first full load ends; a
                // re-login resets isSendStartSession so the new connection opens its own admin
                // session.
                this.connectionDataForReconnect = null;
            }

            // If isPresetSettingsFirstLoaded == true, perform a admin_set.cgi open processing.
            if (this.isPresetSettingsFirstLoaded && !this.isSendStartSession)
            {
                // Send Open
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ((App)Application.Current).AdminSetMan.Open();
                }));
            }
        }

        /// <summary>
        /// Image acquisition completion
        /// </summary>
        /// <param name="serialNumber">Serial number passed when you get the video image.</param>
        /// <param name="jpegImageData">JPEG image data (pointer)</param>
        /// <param name="jpegDataSize">JPEG image size (0:An image could not be got)</param>
        private void GetImageCompleted(int serialNumber, IntPtr jpegImageData, int jpegDataSize)
        {
            // A null pointer or a zero size means no image was obtained; the copy and dispatch are
            // skipped, but the next frame is still requested at the end.
            if ((jpegImageData != IntPtr.Zero) && (jpegDataSize > 0))
            {
                // Copy the camera jpeg image.
                byte[] jpegImage = new byte[jpegDataSize];
                // The bytes are copied into a managed array so the header can be inspected and the
                // whole-field image can be handed on as byte[] after the native buffer is freed.
                System.Runtime.InteropServices.Marshal.Copy(jpegImageData, jpegImage, 0, jpegDataSize);

                // Determine whether whole image or crop image.
                bool isWholeImage = false;
                try
                {
                    // A frame counts as the whole field when bytes 36 to 39, read as two
                    // big-endian 16-bit numbers, give 0x0780 = 1920 and 0x0438 = 1080, the
                    // WHOLE_IMAGE_WIDTH and WHOLE_IMAGE_HEIGHT values; any other frame is treated
                    // as a crop image.
                    if ((jpegImage[36] == 0x07) && (jpegImage[37] == 0x80) && (jpegImage[38] == 0x04) && (jpegImage[39] == 0x38))
                    {
                        isWholeImage = true;
                    }
                }
                catch
                {
                    // A buffer shorter than 40 bytes makes the indexing throw; the native buffer
                    // is freed here and the method returns at once without dispatching the frame.
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(jpegImageData);
                    jpegImageData = IntPtr.Zero;
                    jpegImage = null;
                    return;
                }

                // Crop frames go to the video control with the native pointer itself; this method
                // does not free the pointer on this path.
                if (!isWholeImage)
                {
                    // Crop image.
                    Control_CommonControl_VideoCtrl.VideoImageCompleted(serialNumber, jpegImageData, jpegDataSize);
                }
                else
                {
                    // Whole image.
                    if (doReceiveWholeImage)
                    {
                        // The flag is cleared before the image is passed on, so further whole-size
                        // frames are only freed until ChangeWholeImageSessionCompleted sets it
                        // again.
                        doReceiveWholeImage = false;

                        // SetWholeImage is null only when nothing is subscribed; LoginWindowClosed
                        // removes its handler before the rewiring adds it back.
                        if (SetWholeImage != null)
                        {
                            SetWholeImage(jpegImage);
                        }

                        // Once the whole image is captured, the session is changed with IsCropMode
                        // set, on stream 1 and with CropMode Off; the update-image button is
                        // re-enabled when that change completes.
                        ControlSessionParameter ctrlPara = new ControlSessionParameter()
                        {
                            IsCropMode = true,
                            CropParam = new CropImageParameter()
                            {
                                StreamNumber = 1,
                                CropMode = CropImageParameter.OnOff.Off
                            }
                        };

                        WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
                        // The handler is attached before ChangeSession is called so an early
                        // completion is not missed; ChangeCropImageSessionCompleted detaches
                        // itself, keeping each subscription to one call.
                        wvHttpMan.ChangeSessionCompleted += ChangeCropImageSessionCompleted;
                        ((App)Application.Current).WVHttpMan.ChangeSession(ctrlPara);
                    }
                    // For whole-size frames the native buffer is freed here whether or not the
                    // frame was used.
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(jpegImageData);
                    jpegImageData = IntPtr.Zero;
                }

                // Release camera jpeg image.
                jpegImage = null;
            }

            // Get the next video image.
            if ((Application.Current != null) && (((App)Application.Current).WVHttpMan != null))
            {
                ((App)Application.Current).WVHttpMan.GetVideoImage(new VideoImageParameter());
            }
        }

        /// <summary>
        /// Update Whole Image
        /// </summary>
        private void UpdateWholeImage()
        {
            // Cause the new image button to be invalid.
            Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_PresetFixMasterControl.Control_Button_UpdateImage.IsEnabled = false;

            // Requesting the full 1920x1080 video type again brings whole-size frames back; the
            // button stays disabled until the crop switch that follows the next whole frame
            // completes.
            ControlSessionParameter ctrlPara = new ControlSessionParameter()
            {
                VidType = new VideoType()
                {
                    Height = WHOLE_IMAGE_HEIGHT,
                    Width = WHOLE_IMAGE_WIDTH
                }
            };

            WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
            // Attached before the call for the same reason as the crop switch; the handler removes
            // itself when it runs.
            wvHttpMan.ChangeSessionCompleted += ChangeWholeImageSessionCompleted;
            ((App)Application.Current).WVHttpMan.ChangeSession(ctrlPara);
        }

        /// <summary>
        /// ChangeSession of whole image completion notification.
        /// </summary>
        /// <param name="info">Session information</param>
        private void ChangeWholeImageSessionCompleted(SessionInformation info)
        {
             WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
             wvHttpMan.ChangeSessionCompleted -= ChangeWholeImageSessionCompleted;
             // Re-arming doReceiveWholeImage lets GetImageCompleted take the next whole-size
             // frame, which then triggers the crop switch again.
             doReceiveWholeImage = true;
        }

        /// <summary>
        /// ChangeSession of crop image completion notification.
        /// </summary>
        /// <param name="info">Session information</param>
        private void ChangeCropImageSessionCompleted(SessionInformation info)
        {
             WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
             // Self-removal keeps a later ChangeSession from reaching this handler again.
             wvHttpMan.ChangeSessionCompleted -= ChangeCropImageSessionCompleted;

             // Dispatcher.Invoke runs the button update on the page's UI thread and waits for it,
             // since control properties belong to that thread.
             this.Dispatcher.Invoke(new Action(() =>
             {
                 //new image button to be valid.
                 Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_PresetFixMasterControl.Control_Button_UpdateImage.IsEnabled = true;
             }));
        }
        #endregion

        #region Admin control Event
        /// <summary>
        /// AdminSet Open process completion
        /// </summary>
        /// <param name="code">result code</param>
        private void AdminSetOpenCompleted(AdminSetManager.Code code)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            // Set before the result is examined, so CameraInformationCompleted sends no further
            // Open on later camera updates, whatever this result is.
            isSendStartSession = true;

            switch (code)
            {
                case AdminSetManager.Code.Normal:
                    // A normal open on a connection built by LoginWindowClosed also applies and
                    // clears the reconnect data, in case camera information has not done so yet.
                    if (this.connectionDataForReconnect != null)
                    {
                        this.connectionDataForReconnect.SetConnectionData();
                        this.connectionDataForReconnect = null;
                    }
                    // Splitting the single name "ra04" gives a one-item array; its reply in
                    // AdminGetCompleted holds the preset count that sizes presetList.
                    adminSetMan.Get(PRESET_NUM_PARAM.Split(','));
                    break;
                case AdminSetManager.Code.Confilict:
                    // msgRet is captured by the lambda; because Dispatcher.Invoke waits for the
                    // message box, the user's answer is already stored when the check below runs.
                    MessageBoxResult msgRet = MessageBoxResult.No;
                    // Confilict messagebox
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        msgRet = PresetFixMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetFixMessageBox.MessageCode.Information_AdminConflict);
                    }));
                    // Any answer other than Yes clears the admin manager and calls
                    // ApplicationShutdown.
                    if (msgRet == MessageBoxResult.Yes)
                    {
                        // Retry Open after Close completed.
                        adminSetMan.CloseCompleted += new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetCloseCompleted);
                        // The close handler is attached before Close so its completion is caught;
                        // AdminSetCloseCompleted then reopens, which brings the result back into
                        // this method.
                        adminSetMan.Close();
                    }
                    else
                    {
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).ApplicationShutdown();
                    }
                    break;
                case AdminSetManager.Code.AdminAuthError:
                    // On an authentication error the admin controls are closed and the login
                    // control is opened, rather than ending the application.
                    Control_UserControl_CameraControl.CloseAdminControl();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Message
                        PresetFixMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_CameraAuthentication);
                        Control_UserControl_LoginControl.Open(true);
                    }));
                    break;
                // WrongSpec and any code not listed end through ShowMessageAndShutdown, with
                // insufficient privilege or connection error respectively.
                case AdminSetManager.Code.WrongSpec:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;
                default:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// Exception handler( when open camera server failed )
        /// </summary>
        /// <param name="exception">the exception information</param>
        private void OpenCameraServerExcept(Exception exception)
        {
            // Only a WebException carrying an HTTP response can be recognised as an authentication
            // failure here; anything else falls through to the shutdown path.
            WebException webExc = exception as WebException;

            if (webExc != null)
            {
                HttpWebResponse res = webExc.Response as HttpWebResponse;

                if (res != null)
                {
                    // 401 and 407 keep the application running: the admin controls are closed, the
                    // canvas is disabled, and the login control is opened so new credentials can
                    // be entered.
                    if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        Control_UserControl_CameraControl.CloseAdminControl();
                        Control_Canvas_Main.IsEnabled = false;
                        PresetFixMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_CameraAuthentication);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Control_UserControl_LoginControl.Open(true);
                        }));

                        // Returning here keeps the current managers; LoginWindowClosed replaces
                        // them after a confirmed login.
                        return;
                    }
                }
            }

            ((App)Application.Current).AdminSetMan = null;
            ((App)Application.Current).WVHttpMan  = null;

            // The App manager references are cleared before NetworkExcept, which then chooses the
            // message and calls ShowMessageAndShutdown.
            NetworkExcept(exception);
        }

        /// <summary>
        /// Handler for exceptions of NTW communication command execution.
        /// </summary>
        /// <param name="exception">Exception that occurred</param>
        private void NetworkExcept(Exception exception)
        {
            // Returns without action when the application is gone, App reports it is
            // disconnecting, or an earlier error has already been handled.
            if (Application.Current == null || ((App)Application.Current).IsDisconnecting || this.isOccurredNetworkError)
            {
                return;
            }

            this.isOccurredNetworkError = true;

            // Error_Connection is the default; the checks below may replace it, and the transport
            // status switch runs last, so ReceiveFailure and Timeout override whatever the HTTP
            // status chose.
            PresetFixMessageBox.MessageCode msgCode = PresetFixMessageBox.MessageCode.Error_Connection;

            if (exception is WebException)
            {
                if (((WebException)exception).Response is HttpWebResponse)
                {
                    // The HTTP status picks a changed-password warning for 401 and 407, where both
                    // managers are also cleared, an insufficient-privilege warning for 403, and,
                    // for 200, a code carried in the exception message.
                    switch (((HttpWebResponse)((WebException)exception).Response).StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            // Authentication error.
                            msgCode = PresetFixMessageBox.MessageCode.Warning_PasswordChanged;

                            ((App)Application.Current).AdminSetMan = null;
                            ((App)Application.Current).WVHttpMan = null;

                            break;
                        case HttpStatusCode.Forbidden:
                            msgCode = PresetFixMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;
                        case HttpStatusCode.OK:
                            // When you got video image, Livescope-Status is returned from camera.
                            if (((WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                // "Livescope-Status:" is 17 characters long, so Substring(17, 3)
                                // takes the three characters after the colon; for a message
                                // beginning "Livescope-Status:408" that is 408, which selects
                                // Warning_Conflict, while 507 selects
                                // Warning_InsifficientPrivilege and any other value keeps the
                                // earlier choice.
                                switch (((WebException)exception).Message.Substring(17, 3))
                                {
                                    case "408":
                                        // Conflict error.
                                        msgCode = PresetFixMessageBox.MessageCode.Warning_Conflict;
                                        break;
                                    case "507":
                                        // Privilege insufficiency error.
                                        msgCode = PresetFixMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                    }
                }

                // For example, Status Timeout gives Warning_UrgedRestart and clears both managers,
                // ReceiveFailure gives the same message but keeps the managers, and TrustFailure
                // clears them while keeping the message chosen above.
                switch (((WebException)exception).Status)
                {
                    case WebExceptionStatus.ReceiveFailure:
                        msgCode = PresetFixMessageBox.MessageCode.Warning_UrgedRestart;
                        break;

                    case WebExceptionStatus.Timeout:
                        msgCode = PresetFixMessageBox.MessageCode.Warning_UrgedRestart;
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        break;

                    case WebExceptionStatus.TrustFailure:
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        break;
                }
            }

            ((App)Application.Current).ShowMessageAndShutdown(msgCode);
        }

        /// <summary>
        /// Handles failed claims for control right: a 401 or 407 HTTP response clears both App
        /// managers and shows the changed-password message through ShowMessageAndShutdown; every
        /// other exception is ignored here.
        /// </summary>
        private void ControlRightExcept(Exception exception)
        {
            WebException webExc = exception as WebException;

            if (webExc != null)
            {
                HttpWebResponse res = webExc.Response as HttpWebResponse;

                if (res != null)
                {
                    if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;

                        ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_PasswordChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Same handling as ControlRightExcept but for failed camera commands: only 401 and 407
        /// responses lead to the changed-password shutdown, and other failures leave the page
        /// running.
        /// </summary>
        private void ControlCameraExcept(Exception exception)
        {
            WebException webExc = exception as WebException;

            if (webExc != null)
            {
                HttpWebResponse res = webExc.Response as HttpWebResponse;

                if (res != null)
                {
                    if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;

                        ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_PasswordChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Exception handler ( Fail getting, setting )
        /// </summary>
        /// <param name="code">the result code</param>
        private void AdminException(AdminSetManager.Code code)
        {
            // Error_Connection stays the message for codes not listed below, Confilict included,
            // since its case is empty.
            PresetFixMessageBox.MessageCode msgCode = PresetFixMessageBox.MessageCode.Error_Connection;

            // Normal does nothing; any other code ends in ShowMessageAndShutdown, and the
            // AdminAuthError case clears both managers first.
            if ((Application.Current != null) && (code != AdminSetManager.Code.Normal))
            {
                switch (code)
                {
                    case AdminSetManager.Code.WrongSpec:
                        msgCode = PresetFixMessageBox.MessageCode.Warning_InsifficientPrivilege;
                        break;
                    case AdminSetManager.Code.AdminAuthError:
                        msgCode = PresetFixMessageBox.MessageCode.Warning_PasswordChanged;
                        ((App)Application.Current).AdminSetMan = null;
                        ((App)Application.Current).WVHttpMan = null;
                        break;
                    case AdminSetManager.Code.Confilict:
                        break;
                }

                ((App)Application.Current).ShowMessageAndShutdown(msgCode);
            }
        }

        /// <summary>
        /// Exception handler (at open the admin_set)
        /// </summary>
        /// <param name="code">Result code</param>
        private void AdminOpenException(AdminSetManager.Code code)
        {
            if (Application.Current != null)
            {
                // An authentication failure on open is the one case that reopens the login control
                // instead of shutting down; every other code takes the AdminException path.
                if (code == AdminSetManager.Code.AdminAuthError)
                {
                    Control_UserControl_CameraControl.CloseAdminControl();
                    Control_Canvas_Main.IsEnabled = false;
                    PresetFixMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_CameraAuthentication);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Control_UserControl_LoginControl.Open(true);
                    }));
                }
                else
                {
                    this.AdminException(code);
                }
            }
        }

        /// <summary>
        /// Get completion notification
        /// </summary>
        /// <param name="code">Result code</param>
        /// <param name="items">Getting setting items</param>
        /// <param name="values">Setting values</param>
        private void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // Non-Normal results return before the try, so the finally block below sees a
            // non-Normal code only when the catch has set it.
            if (code != AdminSetManager.Code.Normal)
            {
                return;
            }

            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            try
            {
                // Replies are matched on their item names joined back with commas, giving the same
                // string as the request before it was split; for preset 2 that is
                // "ea00-2,ea01-2,ea02-2,ea03-2,ea04-2,ea05-2,ea06-2".
                string input = string.Join(",", items);

                if (input.CompareTo(MainPage.PRESET_NUM_PARAM) == 0)
                {
                    // The first value is the preset count; the array starts empty and is filled by
                    // index as each preset reply arrives, beginning with preset 0. A value
                    // int.Parse rejects throws into the catch below.
                    presetList = new PresetFixCommon.PTZCropInfo[int.Parse(values[0])];
                    adminSetMan.Get(string.Format(MainPage.PRESET_INFO_PARAM, 0).Split(','));
                }
                else if (input.StartsWith(MainPage.PRESET_INFO_PARAM.Substring(0, 5)))
                {
                    // PRESET_INFO_PARAM.Substring(0, 5) is "ea00-", a prefix shared by every
                    // preset request; the loop finds the index the reply belongs to by comparing
                    // against each formatted request.
                    for (int i = 0; i < presetList.Length; i++)
                    {
                        if (input.CompareTo(string.Format(MainPage.PRESET_INFO_PARAM, i)) == 0)
                        {
                            presetList[i] = PresetFixCommon.PTZCropInfo.Parse(values);

                            // During the first load the presets are fetched one after another,
                            // each reply requesting the next index and the last one moving on to
                            // the home position; a later single reload goes straight to the tour
                            // request, whose reply refreshes the controls.
                            if (isPresetSettingsFirstLoaded)
                            {
                                if (i < (presetList.Length - 1))
                                {
                                    adminSetMan.Get(string.Format(MainPage.PRESET_INFO_PARAM, (i + 1)).Split(','));
                                }
                                else
                                {
                                    adminSetMan.Get(string.Format(MainPage.HOME_POSITION_PARAM, 0).Split(','));
                                }
                            }
                            else
                            {
                                adminSetMan.Get(MainPage.PRESET_TOUR_PARAM.Split(','));
                            }
                        }
                    }
                }
                else if (input.StartsWith(HOME_POSITION_PARAM.Substring(0, 5)))
                {
                    // "db11-" is the prefix from HOME_POSITION_PARAM, which this page only formats
                    // with index 0, so this comparison accepts the single home position reply.
                    if (input.CompareTo(string.Format(MainPage.HOME_POSITION_PARAM, 0)) == 0)
                    {
                        homeInfo = PresetFixCommon.HomeInfo.Parse(values);
                        // The tour is requested after the home position both on the first load and
                        // on a home-position reload, and its reply decides what happens next.
                        adminSetMan.Get(MainPage.PRESET_TOUR_PARAM.Split(','));
                    }
                }
                else if (input.CompareTo(MainPage.PRESET_TOUR_PARAM) == 0)
                {
                    // The tour reply ends each load chain: on the first load it fills the
                    // controls, starts the video frame loop and enables the canvas; afterwards it
                    // refreshes the master control and enables it again.
                    this.presetTourInfo = PresetFixTourInfo.Parse(values);

                    if (this.isPresetSettingsFirstLoaded)
                    {
                        if (presetList != null)
                        {
                            // On the first-load path Dispatcher.Invoke updates the controls on the
                            // UI thread and waits for each update to finish.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Control_UserControl_PresetFixSettingMasterCtrl.SetPresetList(presetList, homeInfo);
                            }));
                        }

                        if (presetTourInfo != null)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Control_UserControl_PresetFixSettingMasterCtrl.SetPresetTourInfo(presetTourInfo);
                            }));
                        }

                        // This is the first GetVideoImage call of a load; from then on
                        // GetImageCompleted requests each following frame.
                        WVHttpManager wvHttpMan = ((App)Application.Current).WVHttpMan;
                        wvHttpMan.GetVideoImage(new VideoImageParameter());

                        if (this.isPresetSettingsFirstLoaded)
                        {
                            // Clearing the flag turns later preset replies into single reloads and
                            // stops CameraInformationCompleted from opening the admin session
                            // again.
                            this.isPresetSettingsFirstLoaded = false;

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Control_UserControl_CameraControl.SetAdminControlFirstStatus(true);
                            }));

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // The canvas is disabled on authentication failures and on
                                // re-login; enabling it here makes the page usable once everything
                                // is loaded.
                                Control_Canvas_Main.IsEnabled = true;
                            }));
                        }
                    }
                    else
                    {
                        if (presetList != null)
                        {
                            Control_UserControl_PresetFixSettingMasterCtrl.SetPresetList(presetList, homeInfo);
                        }

                        if (presetTourInfo != null)
                        {
                            Control_UserControl_PresetFixSettingMasterCtrl.SetPresetTourInfo(presetTourInfo);
                        }

                        // Re-enables the master control that ReloadPresetSetting disabled before
                        // sending its Get.
                        Control_UserControl_PresetFixSettingMasterCtrl.IsEnabled = true;
                    }
                }
            }
            catch
            {
                // Any exception while parsing a reply or sending the next Get is turned into the
                // code -100, which the finally block then handles like any other non-Normal code.
                code = (AdminSetManager.Code)(-100);
            }
            finally
            {
                if (code != AdminSetManager.Code.Normal)
                {
                    PresetFixMessageBox.MessageCode msgCode = PresetFixMessageBox.MessageCode.None;

                    switch (code)
                    {
                        case AdminSetManager.Code.WrongSpec:
                            msgCode = PresetFixMessageBox.MessageCode.Error_LoadSettings;
                            break;
                        case AdminSetManager.Code.AdminAuthError:
                            msgCode = PresetFixMessageBox.MessageCode.Warning_PasswordChanged;
                            ((App)Application.Current).AdminSetMan = null;
                            ((App)Application.Current).WVHttpMan = null;
                            break;

                        default:
                            msgCode = PresetFixMessageBox.MessageCode.Error_Connection;
                            break;
                    }

                    // Confilict calls ApplicationShutdown with no message; every other non-Normal
                    // code shows its message through ShowMessageAndShutdown.
                    if (code == AdminSetManager.Code.Confilict)
                    {
                        ((App)Application.Current).ApplicationShutdown();
                    }
                    else
                    {
                        ((App)Application.Current).ShowMessageAndShutdown(msgCode);
                    }
                }
            }
        }

        /// <summary>
        /// Set completion notification
        /// </summary>
        /// <param name="code">Result code</param>
        /// <param name="items">Setting items</param>
        /// <param name="values">Setting values</param>
        private void AdminSetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // Set results arrive here both for a single preset or home save and for a tour save;
            // only Normal goes on to Save, and Canceled is ignored.
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            switch (code)
            {
                case AdminSetManager.Code.WrongSpec:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;

                // Confilict clears only the admin manager, while AdminAuthError clears both
                // managers before its message.
                case AdminSetManager.Code.Confilict:
                    ((App)Application.Current).AdminSetMan = null;
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_Conflict);
                    break;

                case AdminSetManager.Code.AdminAuthError:
                    ((App)Application.Current).AdminSetMan = null;
                    ((App)Application.Current).WVHttpMan = null;
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_PasswordChanged);
                    break;

                case AdminSetManager.Code.Normal:
                    // Update preset data.
                    string input = string.Join(",", items);
                    // "ec10," is the first five characters of PRESET_TOUR_PARAM, so a tour reply
                    // is told apart from preset and home replies by its prefix.
                    if (input.StartsWith(PRESET_TOUR_PARAM.Substring(0, 5)))
                    {
                        presetTourInfo = PresetFixTourInfo.Parse(values);
                        // isSavedPresetSetting tells AdminSaveCompleted which control to refresh
                        // after the save: false for the tour, true for a preset or the home
                        // position.
                        isSavedPresetSetting = false;
                    }
                    else
                    {
                        // Local copies are updated only when both the preset list and the home
                        // position have been loaded; the flag below is set and Save runs either
                        // way.
                        if ((presetList != null) && (homeInfo != null))
                        {
                            // As in AdminGetCompleted, the "ea00-" prefix and an exact comparison
                            // per index find the preset that was written, and the returned values
                            // are parsed back into presetList.
                            if (input.StartsWith(MainPage.PRESET_INFO_PARAM.Substring(0, 5)))
                            {
                                for (int i = 0; i < presetList.Length; i++)
                                {
                                    if (input.CompareTo(string.Format(MainPage.PRESET_INFO_PARAM, i)) == 0)
                                    {
                                        presetList[i] = PresetFixCommon.PTZCropInfo.Parse(values);
                                    }
                                }
                            }
                            else if (input.StartsWith(HOME_POSITION_PARAM.Substring(0, 5)))
                            {
                                if (input.CompareTo(string.Format(MainPage.HOME_POSITION_PARAM, 0)) == 0)
                                {
                                    homeInfo = PresetFixCommon.HomeInfo.Parse(values);
                                }
                            }
                        }

                        // Save is sent after each Normal set, and the controls are refreshed only
                        // when its result reaches AdminSaveCompleted.
                        isSavedPresetSetting = true;
                    }

                    // Save
                    adminSetMan.Save();
                    break;

                // A cancelled set does nothing further, so no Save is sent.
                case AdminSetManager.Code.Canceled:
                    break;

                default:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }

        /// <summary>
        /// Save completion notification
        /// </summary>
        /// <param name="code">result code</param>
        private void AdminSaveCompleted(AdminSetManager.Code code)
        {
            switch (code)
            {
                case AdminSetManager.Code.Normal:
                    // The control refreshed depends on what the last successful set wrote, as
                    // recorded in isSavedPresetSetting.
                    if (isSavedPresetSetting)
                    {
                        Control_UserControl_PresetFixSettingMasterCtrl.SetPresetList(presetList, homeInfo);
                    }
                    else
                    {
                        Control_UserControl_PresetFixSettingMasterCtrl.SetPresetTourInfo(presetTourInfo);
                    }

                    Control_UserControl_PresetFixSettingMasterCtrl.IsEnabled = true;
                    // The master control, disabled when the save began, is enabled again before
                    // SaveSettings is called on it.
                    Control_UserControl_PresetFixSettingMasterCtrl.SaveSettings();
                    break;

                // Save failures map to messages the same way as set failures.
                case AdminSetManager.Code.Confilict:
                    ((App)Application.Current).AdminSetMan = null;
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_Conflict);
                    break;

                case AdminSetManager.Code.AdminAuthError:
                    ((App)Application.Current).AdminSetMan = null;
                    ((App)Application.Current).WVHttpMan = null;
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_PasswordChanged);
                    break;

                case AdminSetManager.Code.WrongSpec:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_InsifficientPrivilege);
                    break;

                default:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_Connection);
                    break;
            }
        }
        #endregion

        #region Call from Control Event Convert
        /// <summary>
        /// Preset setting reloaded.
        /// </summary>
        /// <param name="presetIndex">Preset index</param>
        private void ReloadPresetSetting(int presetIndex)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            // The master control stays disabled until the reload chain ends with the tour reply in
            // AdminGetCompleted.
            Control_UserControl_PresetFixSettingMasterCtrl.IsEnabled = false;

            // Indexes 0 to Length-1 are presets and any higher index means the home position; with
            // five presets, index 5 reloads the home position.
            if(presetIndex < presetList.Length)
            {
                adminSetMan.Get(string.Format(PRESET_INFO_PARAM, presetIndex).Split(','));
            }
            else
            {
                adminSetMan.Get(string.Format(HOME_POSITION_PARAM, 0).Split(','));
            }
        }

        /// <summary>
        /// Save current preset settings
        /// </summary>
        /// <param name="info">preset information to save</param>
        /// <param name="presetIndex">preset index</param>
        private void SavePresetSetting(PresetFixCommon.PTZCropInfo info, int presetIndex)
        {
            // A null preset is ignored and the master control stays enabled.
            if (info == null)
            {
                return;
            }

            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            ((App)Application.Current).MsgBoxEx.HideModeless();

            // Disabled until AdminSaveCompleted enables it again after a successful Set and Save.
            Control_UserControl_PresetFixSettingMasterCtrl.IsEnabled = false;

            // Index selection matches ReloadPresetSetting: below presetList.Length writes that
            // preset, otherwise the home position.
            if (presetIndex < presetList.Length)
            {
                // The seven values follow the seven items of PRESET_INFO_PARAM in order: IsApply
                // becomes "1" or "0", the fourth item is written as "0", and Pan, Tilt and Zoom
                // are divided by 100, so a Pan of 12345 is passed to ConvertString as 123.45,
                // while Int32.MinValue is sent as an empty string.
                string[] values =
                {
                    (info.IsApply)?"1":"0",
                    info.PresetName,
                    info.PresetNameML,
                    "0",
                    (info.Pan == Int32.MinValue)?"":DoubleForVBAdminTools.ConvertString(info.Pan / 100.0,true),
                    (info.Tilt == Int32.MinValue)?"":DoubleForVBAdminTools.ConvertString(info.Tilt / 100.0,true),
                    (info.Zoom == Int32.MinValue)?"":DoubleForVBAdminTools.ConvertString(info.Zoom / 100.0,true)
                };

                adminSetMan.Set(string.Format(PRESET_INFO_PARAM, presetIndex).Split(','), values);
            }
            else
            {
                // The home position takes only Pan, Tilt and Zoom, in the order of
                // HOME_POSITION_PARAM's three items, with the same division by 100 and the same
                // empty string for Int32.MinValue.
                string[] values =
                {
                    (info.Pan == Int32.MinValue)?"":DoubleForVBAdminTools.ConvertString(info.Pan / 100.0,true),
                    (info.Tilt == Int32.MinValue)?"":DoubleForVBAdminTools.ConvertString(info.Tilt / 100.0,true),
                    (info.Zoom == Int32.MinValue)?"":DoubleForVBAdminTools.ConvertString(info.Zoom / 100.0,true)
                };

                adminSetMan.Set(string.Format(HOME_POSITION_PARAM, 0).Split(','), values);
            }
        }

        /// <summary>
        /// Save current preset tour settings
        /// </summary>
        /// <param name="presetTourInfo">Preset tour information to save</param>
        private void SavePresetTourSetting(PresetFixTourInfo presetTourInfo)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;

            // Disabled until the Set and Save chain ends in AdminSaveCompleted.
            Control_UserControl_PresetFixSettingMasterCtrl.IsEnabled = false;

            // Perform set as the number of tour setting values are indefinite.
            string[] values = new string[2];
            // The first item carries the PresetTour value as text and the second holds the whole
            // schedule in a single string.
            values[0] = presetTourInfo.PresetTour.ToString();
            values[1] = String.Empty;

            if(presetTourInfo.TourSchedule!= null)
            {
                for (int i = 0; i < presetTourInfo.TourSchedule.Length; i++)
                {
                    if (presetTourInfo.TourSchedule[i] != null)
                    {
                        // A comma is added only after something has been written, so the first
                        // entry has no leading comma.
                        if (!String.IsNullOrEmpty(values[1]))
                        {
                            values[1] += ",";
                        }

                        // Each non-null schedule entry becomes "preset:speed:pause"; entries (3,
                        // 2, 10) and (5, 1, 0) give "3:2:10,5:1:0", and a null or all-null
                        // schedule leaves an empty string.
                        values[1] += presetTourInfo.TourSchedule[i].PresetNumber.ToString() + ":";
                        values[1] += presetTourInfo.TourSchedule[i].MoveSpeed.ToString() + ":";
                        values[1] += presetTourInfo.TourSchedule[i].PauseTime.ToString();
                    }
                }
            }

            adminSetMan.Set(PRESET_TOUR_PARAM.Split(','), values);
        }
        #endregion

        /// <summary>
        /// Login result to return to user.
        /// </summary>
        /// <param name="isOk">Result</param>
        private void LoginWindowClosed(bool isOk)
        {
            // isOk is true when the user confirmed the login; otherwise the entered host, user and
            // proxy user are stored with empty passwords and the method ends through
            // ShowMessageAndShutdown with Warning_UrgedRestart.
            if (isOk)
            {
                if (Control_UserControl_LoginControl.IsProxyAuthVersion)
                {
                    int ret = 0;
                    // For proxy-authenticating versions the port must parse as an integer from 1
                    // to 65535; an empty or out-of-range port shows a could-not-connect warning
                    // and reopens the login control.
                    if (!Int32.TryParse(Control_UserControl_LoginControl.PortNumber, out ret) || ret < 1 || 65535 < ret)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            PresetFixMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, PresetFixMessageBox.MessageCode.Warning_CouldNotConnect);
                        }));

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            Control_UserControl_LoginControl.Open();
                        }));
                        return;
                    }
                }

                // Remove event handlers for controls.
                Control_UserControl_PresetFixSettingMasterCtrl.ReloadPresetSetting -= new PresetFixMasterControl.ReloadPresetSettingDelegate(ReloadPresetSetting);
                // The control events attached in Page_Title_Main_Loaded are detached because that
                // method runs again below and would otherwise attach each one a second time;
                // delegates built from the same target and method compare equal, so removing a new
                // instance works.
                Control_UserControl_PresetFixSettingMasterCtrl.SavePresetSetting -= new PresetFixMasterControl.SavePresetSettingDelegate(SavePresetSetting);
                Control_UserControl_PresetFixSettingMasterCtrl.SavePresetTourSetting -= new PresetFixMasterControl.SavePresetTourSettingDelegate(SavePresetTourSetting);

                // Camera control
                Control_UserControl_CameraControl.ScreenLock -= new CameraControl.ScreenLockDelegate(Control_CommonControl_VideoCtrl.ScreenLock);
                this.PreviewKeyDown -= new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyDown);
                this.PreviewKeyUp -= new KeyEventHandler(Control_CommonControl_VideoCtrl.OnKeyUp);
                this.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(Control_CommonControl_VideoCtrl.OnGotKeyboardFocus);
                Control_UserControl_CameraControl.ScreenResize -= new CameraControl.ScreenResizeDelegate(Control_CommonControl_VideoCtrl.ScreenResize);
                Control_UserControl_CameraControl.ScreenResize -= new CameraControl.ScreenResizeDelegate(((App)Application.Current).ChangeDisplayImageSize);
                Control_CommonControl_VideoCtrl.PreviewMouseWheel -= new MouseWheelEventHandler(Control_UserControl_CameraControl.OnPreviewMouseWheel);

                Control_UserControl_PresetFixSettingMasterCtrl.UpdateWholeImage -= new PresetFixMasterControl.UpdateWholeImageDelegate(UpdateWholeImage);

                // Remove event handlers for controls.
                SetWholeImage -= new PresetFixSettingWholeImageControl.SetWholeImageDelegate(Control_UserControl_PresetFixSettingMasterCtrl.Control_UserControl_WholeImageControl.SetWholeImage);
                
                // These delegate fields point at the old WVHttpManager; setting them to null means
                // the rerun's += leaves only the new manager's methods attached.
                Control_UserControl_CameraControl.GetLastCameraInformationArray = null;
                Control_CommonControl_VideoCtrl.GetLastCameraInformationArray = null;
                Control_UserControl_PresetFixSettingMasterCtrl.GetLastCameraInfomationArray = null;

                Control_UserControl_CameraControl.ClaimControlRightForFix = null;
                Control_UserControl_CameraControl.YieldControlRight = null;
                Control_UserControl_PresetFixSettingMasterCtrl.ClaimControlRight = null;

                Control_UserControl_CameraControl.CtrlCamera = null;
                Control_CommonControl_VideoCtrl.ControlCamera = null;
                Control_UserControl_PresetFixSettingMasterCtrl.ControlCamera = null;

                bool isUseSSL = Control_UserControl_LoginControl.IsUseSSL;
                // A non-empty port is appended after a colon, so host "cam" with port "8080"
                // becomes "cam:8080".
                string hostname = Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + Control_UserControl_LoginControl.PortNumber);
                string username = Control_UserControl_LoginControl.UserName;
                string password = Control_UserControl_LoginControl.Password;
                string proxyUsername = Control_UserControl_LoginControl.ProxyUserName;
                string proxyPassword = Control_UserControl_LoginControl.ProxyPassword;

                // Kept in connectionDataForReconnect until the new connection returns camera
                // information or a normal admin open, where SetConnectionData is called on it.
                this.connectionDataForReconnect = new ConnectionData()
                {
                    HostName = hostname,
                    ConnectType = isUseSSL ? ConnectionData.ConnectionType.HTTPS : ConnectionData.ConnectionType.HTTP,
                    UserName = username,
                    Password = password,
                    ProxyUserName = proxyUsername,
                    ProxyPassword = proxyPassword,
                    CamType = ConnectionData.CameraType.VBWB
                };

                ((App)Application.Current).AdminSetMan = new AdminSetManager(this.connectionDataForReconnect);
                ((App)Application.Current).WVHttpMan = new WVHttpManager(this.connectionDataForReconnect);
                ((App)Application.Current).MainWindow.Title = ((App)Application.Current).MsgBoxEx.Caption + " - " + this.connectionDataForReconnect.HostNameForWindowTitle;

                // The canvas stays disabled until the load chain enables it again.
                Control_Canvas_Main.IsEnabled = false;

                // The new admin session is opened again by the next camera information.
                this.isSendStartSession = false;

                // Rerunning the Loaded handler subscribes the page to the new managers and opens
                // the camera server again; the admin open follows only while
                // isPresetSettingsFirstLoaded is still true.
                Page_Title_Main_Loaded(null, null);
            }
            else
            {
                // Device login setting.
                ConnectionData conData = new ConnectionData()
                {
                    HostName = Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + Control_UserControl_LoginControl.PortNumber),
                    ConnectType = (Control_UserControl_LoginControl.IsUseSSL) ? ConnectionData.ConnectionType.HTTPS : ConnectionData.ConnectionType.HTTP,
                    UserName = (string.IsNullOrEmpty(Control_UserControl_LoginControl.UserName)) ? String.Empty : Control_UserControl_LoginControl.UserName,
                    Password = String.Empty,
                    ProxyUserName = Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = String.Empty,
                    CamType = ConnectionData.CameraType.VBWB
                };
                // SetConnectionData is applied with both passwords emptied before the restart
                // message.
                conData.SetConnectionData();

                ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Warning_UrgedRestart);
            }
        }

        /// <summary>
        /// Close Completed event
        /// </summary>
        /// <param name="code">Result code</param>
        private void AdminSetCloseCompleted(AdminSetManager.Code code)
        {
            AdminSetManager adminSetMan = ((App)Application.Current).AdminSetMan;
            // Detached first, so only the close started from the conflict prompt reaches this
            // handler.
            adminSetMan.CloseCompleted -= new AdminSetManager.AdminTransactionCompletedDelegate(AdminSetCloseCompleted);

            switch (code)
            {
                // A successful close reopens the admin session, whose result comes back to
                // AdminSetOpenCompleted and may show the conflict prompt again.
                case AdminSetManager.Code.Normal:
                    // Re-open
                    adminSetMan.Open();
                    break;

                // Any other close result ends with a connection error message.
                default:
                    ((App)Application.Current).ShowMessageAndShutdown(PresetFixMessageBox.MessageCode.Error_Connection);
                    break;

            }
        }
    }
}
