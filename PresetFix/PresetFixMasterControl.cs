/*
 * Hosts a preset settings tab and a preset tour settings tab alongside a whole-image view, and
 * relays calls between them and the host. The constructor connects the child controls' delegates
 * to this control and to the whole-image control. As a result, previews, save-button state, tab
 * switches and preview-frame moves all pass through here. Camera access, reloading and saving go
 * out through public delegate fields that the host assigns. Previewing needs camera control right,
 * which is either read from camera information or claimed asynchronously, with the result coming
 * back through ClaimControlRightCompleted. Saving tracks which settings are already saved with bit
 * flags and writes one setting per SaveSettings call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.AdminTool.PresetFix
{
    public partial class PresetFixMasterControl : UserControl
    {
        #region constants
        /// <summary>
        /// Names the positions in cameraInfoParameters; CameraInformationCompleted casts each
        /// result index to this enum, so the member order must match the array order.
        /// </summary>
        private enum CameraInfoParameter
        {
            ControlRight,
        }
        #endregion

        #region private fields
        /// <summary>
        /// Parallel to cameraInfoParametersType: entry i is requested with the type at index i, and
        /// result i maps to CameraInfoParameter value i.
        /// </summary>
        private string[] cameraInfoParameters = new string[] { "s.control" };
        private Type[] cameraInfoParametersType = new Type[] { typeof(string) };
        private GetLastCameraInformationArrayDelegate getLastCameraInformationArray;
        /// <summary>
        /// Cached from the last camera information; when true, PreviewCamera moves the camera
        /// without claiming control first.
        /// </summary>
        private bool isControlRight;
        /// <summary>
        /// Set while a control-right claim started by PreviewCamera is pending, so
        /// ClaimControlRightCompleted knows whether to run the preview.
        /// </summary>
        private bool doPreview;
        /// <summary>
        /// A set bit means that setting has nothing left to save; All means both are saved and the
        /// Save button is disabled.
        /// </summary>
        [Flags]
        private enum SavedSettingState
        {
            None = 0,
            Preset = 1,
            PresetTour = 2,
            All = Preset | PresetTour,
        }
        /// <summary>
        /// Starts as All, so Save stays disabled until a child control reports an unsaved change
        /// through SetEnableSaveButton.
        /// </summary>
        private SavedSettingState saveState = SavedSettingState.All;
        /// <summary>
        /// Working copy for one save run; SaveSettings sets each bit as it handles that setting, so
        /// repeated calls move on to the next one.
        /// </summary>
        private SavedSettingState saveStateForSave;
        #endregion

        public PresetFixMasterControl()
        {
            // The subscriptions below use the named child controls, which exist only after
            // InitializeComponent has run.
            InitializeComponent();
            this.Control_UserControl_PresetFixSettingCtrl.DoPreview += new PreviewCameraDelegate(PreviewCamera);
            this.Control_UserControl_PresetFixSettingCtrl.SetSelectedSettingTab += new SetSelectedSettingTabDelegate(SetSelectedSettingTab);
            this.Control_UserControl_PresetFixSettingCtrl.SetEnableSaveButton += new SetEnableSaveButtonDelegate(this.SetEnableSaveButton);
            this.Control_UserControl_PresetFixSettingCtrl.SavePresetSetting += new PresetFixSettingControl.SavePresetSettingDelegate(StartSaveSettings);
            // Preview-frame requests from the children go straight to the whole-image control;
            // this control only connects them.
            this.Control_UserControl_PresetFixSettingCtrl.SetWholeImagePreviewFramePosition += new SetWholeImagePreviewFramePosition(this.Control_UserControl_WholeImageControl.SetPreviewFrame);
            this.Control_UserControl_PresetFixTourSettingCtrl.SetEnableSaveButton += new SetEnableSaveButtonDelegate(this.SetEnableSaveButton);
            this.Control_UserControl_PresetFixTourSettingCtrl.DoPreview += new PreviewCameraDelegate(PreviewCamera);
            this.Control_UserControl_PresetFixTourSettingCtrl.SetWholeImagePreviewFramePosition += new SetWholeImagePreviewFramePosition(this.Control_UserControl_WholeImageControl.SetPreviewFrame);
            this.Control_UserControl_PresetFixTourSettingCtrl.SetOperationFrameVisible += new SetOperationFrameVisibleDelegate(this.Control_UserControl_WholeImageControl.SetOperationFrameStatus);
            this.Control_UserControl_WholeImageControl.IsPresetMode += new PresetFixSettingWholeImageControl.IsPresetModeDelegate(IsPresetMode);
            // Preview-frame edits made in the whole-image view are pushed back to the preset
            // settings control as PTZ values.
            this.Control_UserControl_WholeImageControl.ChangePreviewFrameCompleted += new PresetFixSettingWholeImageControl.ChangePreviewFrameCompletedDelegate(Control_UserControl_PresetFixSettingCtrl.SetPTZValue);
        }

        /// <summary>
        /// Lets the whole-image control ask whether the preset tab, rather than the tour tab, is
        /// active.
        /// </summary>
        private bool IsPresetMode()
        {
            return this.Control_TabItem_PresetSetting.IsSelected;
        }

        #region publics
        #region properties and delegates
        #region delegates
        /// <summary>
        /// Setting this hands the same delegate to both child controls, so all three read camera
        /// information through one provider.
        /// </summary>
        public GetLastCameraInformationArrayDelegate GetLastCameraInfomationArray
        {
            set
            {
                getLastCameraInformationArray = value;
                this.Control_UserControl_PresetFixSettingCtrl.GetLastCameraInformationArray = value;
                this.Control_UserControl_PresetFixTourSettingCtrl.GetLastCameraInformationArray = value;
            }
            get
            {
                return getLastCameraInformationArray;
            }
        }
        public delegate object[] GetLastCameraInformationArrayDelegate(CameraInformation info, string[] parameter, Type[] type, out CameraInformation.CameraOperator[] cameraOperators);

        public ClaimCameraControlRightDelegate ClaimControlRight;
        public delegate bool ClaimCameraControlRightDelegate();

        public ControlCameraDelegate ControlCamera;
        public delegate bool ControlCameraDelegate(bool isSync, ControlCameraParameter controlCameraParam);

        public ReloadPresetSettingDelegate ReloadPresetSetting;
        public delegate void ReloadPresetSettingDelegate(int presetIndex);

        public SavePresetSettingDelegate SavePresetSetting;
        public delegate void SavePresetSettingDelegate(PresetFixCommon.PTZCropInfo info, int presetIndex);

        public SavePresetTourSettingDelegate SavePresetTourSetting;
        public delegate void SavePresetTourSettingDelegate(PresetFixTourInfo presetTourInfo);

        public UpdateWholeImageDelegate UpdateWholeImage;
        public delegate void UpdateWholeImageDelegate();

        public delegate void PreviewCameraDelegate();
        public delegate void SetEnableSaveButtonDelegate(bool isPresetSetting, bool isEnable);
        public delegate void SetOperationFrameVisibleDelegate(bool isVisible);
        public delegate void SetSelectedSettingTabDelegate(bool isSelectedPresetSettingTab);
        public delegate void SetWholeImagePreviewFramePosition(PresetFixCommon.PTZCropInfo info);
        #endregion
        #endregion

        #region functions
        public void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // Without a provider there is nothing to read, and isControlRight keeps its previous
            // value.
            if (getLastCameraInformationArray == null)
            {
                return;
            }
            CameraInformation.CameraOperator[] cameraOperators;
            object[] paramArray = getLastCameraInformationArray(cameraInfo, cameraInfoParameters, cameraInfoParametersType, out cameraOperators);
            // Result index i corresponds to requested parameter i; null results and non-string
            // values leave the state unchanged.
            for (int i = 0; i < paramArray.Length; i++)
            {
                if (paramArray[i] != null)
                {
                    switch ((CameraInfoParameter)i)
                    {
                        case CameraInfoParameter.ControlRight:
                            if (paramArray[i] is string)
                            {
                                // A value containing "enabled" grants control right; any other
                                // string clears it.
                                isControlRight = ((string)paramArray[i]).Contains("enabled");
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Both child controls always receive the list, and the control for the selected tab is
        /// updated last. If neither tab is selected, nothing is updated.
        /// </summary>
        public void SetPresetList(PresetFixCommon.PTZCropInfo[] presetList, PresetFixCommon.HomeInfo homeInfo)
        {
            if (this.Control_TabItem_PresetSetting.IsSelected)
            {
                this.Control_UserControl_PresetFixTourSettingCtrl.SetPresetList(presetList);
                this.Control_UserControl_PresetFixSettingCtrl.SetPresetList(presetList, homeInfo);
                return;
            }
            else if (this.Control_TabItem_PresetTourSetting.IsSelected)
            {
                this.Control_UserControl_PresetFixSettingCtrl.SetPresetList(presetList, homeInfo);
                this.Control_UserControl_PresetFixTourSettingCtrl.SetPresetList(presetList);
            }
        }

        public void SetPresetTourInfo(PresetFixTourInfo info)
        {
            this.Control_UserControl_PresetFixTourSettingCtrl.SetPresetFixTourInfo(info);
        }

        /// <summary>
        /// Called when a claim finishes; every path re-enables this control, which PreviewCamera
        /// left disabled while waiting.
        /// </summary>
        public void ClaimControlRightCompleted(string responseValue)
        {
            if (!doPreview)
            {
                this.IsEnabled = true;
                return;
            }
            // Cleared before previewing, so a later unrelated completion does not start another
            // preview.
            doPreview = false;
            // The preview runs only when the response grants control; isControlRight itself is not
            // changed here.
            if (responseValue.Contains("enabled"))
            {
                DoPreview();
            }
            this.IsEnabled = true;
        }
        #endregion
        #endregion

        #region privates
        #region delegate executes
        /// <summary>
        /// Disables this control for the duration of the preview. With control right it previews at
        /// once. Otherwise it asks the host to claim control and stays disabled until
        /// ClaimControlRightCompleted; if no claim delegate is set, it simply re-enables.
        /// </summary>
        private void PreviewCamera()
        {
            this.IsEnabled = false;
            if (isControlRight)
            {
                DoPreview();
                this.IsEnabled = true;
            }
            else
            {
                if (ClaimControlRight != null)
                {
                    doPreview = true;
                    ClaimControlRight();
                }
                else
                {
                    this.IsEnabled = true;
                }
            }
        }
        #endregion

        #region functions used in PreviewCamera
        /// <summary>
        /// Takes the PTZ values of the preset on the selected tab and sends them to the camera
        /// without waiting (isSync false). It then moves the preview frame in the whole-image view
        /// to match.
        /// </summary>
        private void DoPreview()
        {
            if (ControlCamera == null)
            {
                return;
            }
            PresetFixCommon.PTZCropInfo info = this.Control_TabItem_PresetSetting.IsSelected ?
                this.Control_UserControl_PresetFixSettingCtrl.CurrentPreset.info : this.Control_UserControl_PresetFixTourSettingCtrl.GetCurrentPresetInfo();
            ControlCamera(false, GetControlCameraParameterByPresetInfo(info));
            this.Control_UserControl_WholeImageControl.SetPreviewFrame(info);
        }

        /// <summary>
        /// Converts pan, tilt and zoom to strings; a null preset yields a null parameter, which
        /// ControlCamera then receives as is.
        /// </summary>
        private ControlCameraParameter GetControlCameraParameterByPresetInfo(PresetFixCommon.PTZCropInfo info)
        {
            if (info == null)
            {
                return null;
            }
            return new ControlCameraParameter()
            {
                Pan = info.Pan.ToString(),
                Tilt = info.Tilt.ToString(),
                Zoom = info.Zoom.ToString(),
            };
        }
        #endregion

        #region eventhandlers
        private void Control_TabControl_PresetSettingMaster_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from selectors nested inside
            // the tabs; requiring an added TabItem filters those out.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is TabItem)
            {
                if (this.Control_TabItem_PresetSetting.IsSelected)
                {
                    this.Control_UserControl_PresetFixSettingCtrl.TabChanged();
                    this.Control_UserControl_WholeImageControl.SetOperationFrameStatus(true);
                }
                else if (this.Control_TabItem_PresetTourSetting.IsSelected)
                {
                    // The tour control receives the current preset and the whole-image operation
                    // frame to start from, and operation preview frame control is then switched
                    // off.
                    this.Control_UserControl_PresetFixTourSettingCtrl.TabChanged(this.Control_UserControl_PresetFixSettingCtrl.CurrentPreset, this.Control_UserControl_WholeImageControl.OperationFrameInfo);
                    this.Control_UserControl_WholeImageControl.IsOperationPreviewFrameControl = false;
                }
            }
        }

        private void Control_Button_Reload_Click(object sender, RoutedEventArgs e)
        {
            if (ReloadPresetSetting != null)
            {
                // Reloads the preset chosen in the preset settings control, whichever tab is
                // showing.
                ReloadPresetSetting(this.Control_UserControl_PresetFixSettingCtrl.CurrentPreset.index);
            }
        }

        private void Control_Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // Null means save every setting that is still marked unsaved.
            StartSaveSettings(null);
        }

        /// <summary>
        /// Used by the Save button and by the preset settings control. true pre-marks the tour as
        /// saved so only the preset is written, false does the reverse, and null copies saveState.
        /// For example, with saveState None and saveType true, saveStateForSave becomes PresetTour,
        /// so SaveSettings saves only the preset.
        /// </summary>
        private void StartSaveSettings(bool? saveType)
        {
            if (SavePresetSetting == null || SavePresetTourSetting == null)
            {
                return;
            }
            if (saveType != null)
            {
                // Set only one setting format
                if (saveType == true)
                {
                    saveStateForSave = SavedSettingState.PresetTour;
                }
                else
                {
                    saveStateForSave = SavedSettingState.Preset;
                }
            }
            else
            {
                // Set all setting
                saveStateForSave = saveState;
            }
            SaveSettings();
        }

        /// <summary>
        /// Writes at most one setting per call. With both bits clear, the first call marks Preset,
        /// saves the preset and returns, and a second call marks PresetTour and saves the tour. A
        /// third call then does nothing. If the preset control returns no info, the same call
        /// continues to the tour.
        /// </summary>
        public void SaveSettings()
        {
            if (SavePresetSetting == null || SavePresetTourSetting == null)
            {
                return;
            }
            // when preset setting is not saved
            if ((saveStateForSave & SavedSettingState.Preset) == SavedSettingState.None)
            {
                // Marked before saving, so the next call skips the preset even if this save has
                // not finished.
                saveStateForSave |= SavedSettingState.Preset;
                var info = this.Control_UserControl_PresetFixSettingCtrl.GetCurrentPresetInfoForSave();
                if (info != null)
                {
                    SavePresetSetting(info, this.Control_UserControl_PresetFixSettingCtrl.CurrentPreset.index);
                    // Returning here leaves the tour for the next SaveSettings call.
                    return;
                }
            }
            // when preset tour setting is not saved
            if ((saveStateForSave & SavedSettingState.PresetTour) == SavedSettingState.None)
            {
                saveStateForSave |= SavedSettingState.PresetTour;
                var info = this.Control_UserControl_PresetFixTourSettingCtrl.GetCurrentPresetTourInfo();
                if (info != null)
                {
                    SavePresetTourSetting(info);
                }
            }
        }

        private void SetEnableSaveButton(bool isPresetSetting, bool isEnable)
        {
            // Maps the reporting tab to its flag bit.
            SavedSettingState ssState = isPresetSetting ? SavedSettingState.Preset : SavedSettingState.PresetTour;
            if (isEnable)
            {
                // if can save, delete from state
                saveState &= ~ssState;
            }
            else
            {
                // if can not save, add to state
                saveState |= ssState;
            }
            // Publishes the all-saved state to the application, then enables Save whenever either
            // bit is clear.
            bool isAllSaved = (((App)Application.Current).IsSavedSetting = (this.saveState == SavedSettingState.All));
            this.Control_Button_Save.IsEnabled = !isAllSaved;
            if (System.Windows.Input.Keyboard.FocusedElement == Control_Button_Save && !Control_Button_Save.IsEnabled)
            {
                // if the focus is on Save button and focus it moves after making Save button unable, 
                // the Save or Reload button is focused by using the key uless the other control has been focused. 
                System.Windows.Input.Keyboard.Focus(Control_TabControl_PresetFixSettingMaster);
            }
        }

        /// <summary>
        /// Selecting a tab here raises SelectionChanged, so the tab-switch handling in the handler
        /// above runs as well.
        /// </summary>
        private void SetSelectedSettingTab(bool isSelectedPresetSettingTab)
        {
            if (isSelectedPresetSettingTab)
            {
                this.Control_TabItem_PresetSetting.IsSelected = true;
            }
            else
            {
                this.Control_TabItem_PresetTourSetting.IsSelected = true;
            }
        }
        #endregion

        private void Control_Button_UpdateImage_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if the host has not assigned UpdateWholeImage.
            if (UpdateWholeImage != null)
            {
                UpdateWholeImage();
            }
        }
        #endregion
    }
}
